/*
 * Data types for input and saved profiles. InputFrame is an immutable snapshot of one controller
 * read with value equality. The classes hold settings, button mappings and sequences as mutable
 * properties with defaults. JsonIgnore drops null stick tuning from written JSON.
 */
using System.Text.Json.Serialization;

namespace Aster.Core;

public readonly record struct InputFrame(
    float LeftX,
    float LeftY,
    float RightX,
    float RightY,
    float LeftTrigger,
    float RightTrigger,
    PadButton Buttons)
{
    /// <summary>
    /// Not part of the positional constructor, but still included in record equality, so frames
    /// that differ only here compare unequal.
    /// </summary>
    public bool MutePressed { get; init; }

    public bool TouchpadPressed { get; init; }

    /// <summary>
    /// All axes and triggers are 0, no buttons are set and both flags are false.
    /// </summary>
    public static InputFrame Neutral => default;

    /// <summary>
    /// True only when every bit of the given mask is held, so IsDown(A | B) needs both; None always
    /// gives false.
    /// </summary>
    public bool IsDown(PadButton button) => button != PadButton.None && (Buttons & button) == button;
}

public sealed class ButtonMapping
{
    public PadButton Source { get; set; }
    public PadButton Target { get; set; }
    public bool Toggle { get; set; }
}

public sealed class MacroStep
{
    public MacroStepKind Kind { get; set; } = MacroStepKind.Wait;
    /// <summary>
    /// Recorded steps that are not button steps set Button to None rather than keeping this
    /// default.
    /// </summary>
    public PadButton Button { get; set; } = PadButton.A;
    public int DurationMs { get; set; } = 100;
    /// <summary>
    /// Target value for trigger and stick steps: triggers use ValueX alone, while sticks use both
    /// axes.
    /// </summary>
    public float ValueX { get; set; }
    public float ValueY { get; set; }
}

public sealed class MacroDefinition
{
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public string Name { get; set; } = "New sequence";
    public bool Enabled { get; set; } = true;
    public MacroTriggerKind TriggerKind { get; set; }
    public PadButton Trigger { get; set; } = PadButton.RightShoulder;
    public MacroRunMode Mode { get; set; }
    public int HoldThresholdMs { get; set; } = 250;
    public MacroActivationGesture Gesture { get; set; }
    public bool SuppressTrigger { get; set; }
    public List<MacroStep> Steps { get; set; } = new();
}

public sealed class ControllerProfile
{
    public int Version { get; set; } = 1;
    public string Name { get; set; } = "My controller";
    public string Notes { get; set; } = "";

    public float TriggerThreshold { get; set; } = 0.15f;
    public float ManualOverrideThreshold { get; set; } = 0.85f;
    public bool ManualOverrideEnabled { get; set; } = true;
    public float Deadzone { get; set; } = 0.05f;
    public float Sensitivity { get; set; } = 1f;
    public float ResponseExponent { get; set; } = 1f;
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public StickTuningSettings? LeftStickTuning { get; set; }
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public StickTuningSettings? RightStickTuning { get; set; }
    public bool CalibrationEnabled { get; set; }

    public List<ButtonMapping> Mappings { get; set; } = new();
    public List<MacroDefinition> Macros { get; set; } = new();
    public MacroPauseShortcutSettings MacroPauseShortcut { get; set; } = new();
    public ProcessingShortcutSettings ProcessingShortcut { get; set; } = new();
    public TurboShortcutSettings TurboShortcut { get; set; } = new();

    public bool RecoilEnabled { get; set; }
    public ActivationMode RecoilActivation { get; set; }
    public PadButton RecoilHoldButton { get; set; }
    public List<RecoilPreset> RecoilPresets { get; set; } = new();
    public RecoilLoadoutSettings RecoilLoadout { get; set; } = new();
    public bool MicroEnabled { get; set; }
    public ActivationMode MicroActivation { get; set; }
    public PadButton MicroHoldButton { get; set; }
    public AimMovementSettings AimMovement { get; set; } = new();
}

public sealed class ProcessingShortcutSettings
{
    public bool Enabled { get; set; }
    public ProcessingShortcutKind Kind { get; set; }
    public PadButton Button { get; set; }
}

public sealed class RecoilPreset
{
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public ActivationMode Activation { get; set; }
    public PadButton HoldButton { get; set; }
}

/// <summary>
/// The slots name presets by their Id.
/// </summary>
public sealed class RecoilLoadoutSettings
{
    public bool Enabled { get; set; }
    public PadButton ShortcutModifier { get; set; }
    public PadButton SelectAButton { get; set; }
    public PadButton SelectBButton { get; set; }
    public PadButton SelectBaselineButton { get; set; }
    public bool AutoSwitch { get; set; }
    public PadButton SwapButton { get; set; }
    public string? SlotAId { get; set; }
    public string? SlotBId { get; set; }
    public string? BaselineId { get; set; }
}
