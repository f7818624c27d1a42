/*
 * Holds the mutable wobble settings record and an immutable status snapshot. In the oscillator,
 * EstimateRadius reads GameDeadzone and CompensateGameDeadzone from the settings.
 */
namespace Aster.Core;

public sealed record AimMovementSettings
{
    public AimMovementMode Mode { get; set; }
    public AimMovementShape Shape { get; set; }
    public float VerticalScale { get; set; } = 0.5f;
    public int TransitionMs { get; set; } = 100;
    public float ManualFadeStart { get; set; } = 0.1f;
    public float ManualFadeEnd { get; set; } = 0.75f;
    public bool SeparateFireSettings { get; set; }
    public float FireRadius { get; set; } = 0.025f;
    public float FireFrequencyHz { get; set; } = 5f;
    /// <summary>
    /// When CompensateGameDeadzone is set, a positive radius r becomes GameDeadzone + (1 −
    /// GameDeadzone)·r. For example, a deadzone of 0.1 and a radius of 0.02 give 0.118.
    /// </summary>
    public float GameDeadzone { get; set; }
    public bool CompensateGameDeadzone { get; set; }
    public bool LeftEnabled { get; set; }
    public float LeftRadius { get; set; } = 0.02f;
    public float LeftFrequencyHz { get; set; } = 2f;
    public LeftStickMovementPattern LeftPattern { get; set; }
    public int LeftDirectionMs { get; set; } = 100;
    public ActivationMode LeftActivation { get; set; } = ActivationMode.DedicatedHold;
    public PadButton LeftHoldButton { get; set; } = PadButton.LeftThumb;
    public float LeftOverrideThreshold { get; set; } = 0.2f;
}

/// <summary>
/// Positional record, so its values are fixed once it is built.
/// </summary>
public sealed record AimMovementStatus(
    bool RightActive,
    bool LeftActive,
    bool RightBlockedByMacro,
    bool LeftBlockedByMacro,
    float AddedLeftX,
    float AddedLeftY);
