/*
 * Expresses button or analog-trigger turbo as an ordinary two-step macro: a press or full pull
 * followed by a release or zero, whose durations split the interval, with the odd millisecond
 * going to the first step. Both Create overloads apply the same interval and mode rules and
 * suppress the physical trigger. TryRead works in reverse: it accepts only a macro with exactly
 * the shape Create produces and recovers its interval, so a macro edited into any other shape is
 * not reported as turbo.
 */
namespace Aster.Core;

/// <summary>Rate-limited controller button repeat represented by a normal macro steady state.</summary>
public static class TurboMacro
{
    /// <summary>
    /// Both Create overloads and TryRead use these bounds, so an interval outside them is never
    /// produced or recognised.
    /// </summary>
    public const int MinimumIntervalMs = 32;
    public const int MaximumIntervalMs = 60_000;

    public static MacroDefinition Create(PadButton button, int intervalMs, MacroRunMode mode)
    {
        // Combined flags or a button outside the accepted bit range are rejected here, the same
        // test TryRead applies.
        if (!IsSingleButton(button)) throw new ArgumentOutOfRangeException(nameof(button), "Choose one controller button.");
        if (intervalMs is < MinimumIntervalMs or > MaximumIntervalMs) throw new ArgumentOutOfRangeException(nameof(intervalMs),
            $"Turbo intervals must be between {MinimumIntervalMs} and {MaximumIntervalMs} milliseconds.");
        if (mode is not (MacroRunMode.WhileHeld or MacroRunMode.Toggle))
            throw new ArgumentOutOfRangeException(nameof(mode), "Turbo must repeat while held or toggle on and off.");

        return new MacroDefinition
        {
            Name = $"Turbo {button}", Enabled = true, Trigger = button, SuppressTrigger = true, Mode = mode,
            Steps = [
                new MacroStep { Kind = MacroStepKind.Press, Button = button, DurationMs = (intervalMs + 1) / 2 },
                new MacroStep { Kind = MacroStepKind.Release, Button = button, DurationMs = intervalMs / 2 }
            ]
        };
    }

    /// <summary>Creates bounded full-pull/zero pulses for an analog trigger.</summary>
    public static MacroDefinition Create(MacroTriggerKind triggerKind, int intervalMs,
        MacroRunMode mode = MacroRunMode.WhileHeld)
    {
        if (triggerKind is not (MacroTriggerKind.LeftTrigger or MacroTriggerKind.RightTrigger))
            throw new ArgumentOutOfRangeException(nameof(triggerKind), "Choose one analog controller trigger.");
        if (intervalMs is < MinimumIntervalMs or > MaximumIntervalMs) throw new ArgumentOutOfRangeException(nameof(intervalMs),
            $"Turbo intervals must be between {MinimumIntervalMs} and {MaximumIntervalMs} milliseconds.");
        if (mode is not (MacroRunMode.WhileHeld or MacroRunMode.Toggle))
            throw new ArgumentOutOfRangeException(nameof(mode), "Turbo must repeat while held or toggle on and off.");
        var kind = triggerKind == MacroTriggerKind.LeftTrigger ? MacroStepKind.SetLeftTrigger : MacroStepKind.SetRightTrigger;
        return new MacroDefinition
        {
            Name = $"Turbo {triggerKind}", Enabled = true, TriggerKind = triggerKind, Trigger = PadButton.None,
            SuppressTrigger = true, Mode = mode,
            Steps = [
                new MacroStep { Kind = kind, Button = PadButton.None, ValueX = 1, DurationMs = (intervalMs + 1) / 2 },
                new MacroStep { Kind = kind, Button = PadButton.None, ValueX = 0, DurationMs = intervalMs / 2 }
            ]
        };
    }

    public static bool TryRead(MacroDefinition? macro, out int intervalMs)
    {
        intervalMs = 0;
        // Every mismatch returns false with intervalMs left at 0.
        if (macro is null || macro.Gesture != MacroActivationGesture.Press || !macro.SuppressTrigger ||
            macro.Mode is not (MacroRunMode.WhileHeld or MacroRunMode.Toggle) || macro.Steps is not { Count: 2 })
            return false;
        var press = macro.Steps[0];
        var release = macro.Steps[1];
        // Null steps and negative durations are rejected before the durations are added.
        if (press is null || release is null || press.DurationMs < 0 || release.DurationMs < 0) return false;
        if (macro.TriggerKind == MacroTriggerKind.Button)
        {
            if (!IsSingleButton(macro.Trigger) || press.Kind != MacroStepKind.Press || release.Kind != MacroStepKind.Release
                || press.Button != macro.Trigger || release.Button != macro.Trigger)
                return false;
        }
        else if (macro.TriggerKind is MacroTriggerKind.LeftTrigger or MacroTriggerKind.RightTrigger)
        {
            var expected = macro.TriggerKind == MacroTriggerKind.LeftTrigger
                ? MacroStepKind.SetLeftTrigger : MacroStepKind.SetRightTrigger;
            if (macro.Trigger != PadButton.None || press.Kind != expected || release.Kind != expected
                || press.Button != PadButton.None || release.Button != PadButton.None || press.ValueX != 1 || release.ValueX != 0
                || press.ValueY != 0 || release.ValueY != 0)
                return false;
        }
        else return false;
        // The sum is taken in long so that two large int durations cannot overflow before the
        // range check.
        long interval = (long)press.DurationMs + release.DurationMs;
        // The exact split Create uses is required: 17 then 16 gives 33 and passes, but 16 then 17
        // fails because (33+1)/2 is 17, not 16.
        if (interval is < MinimumIntervalMs or > MaximumIntervalMs
            || press.DurationMs != (interval + 1) / 2 || release.DurationMs != interval / 2)
            return false;
        intervalMs = (int)interval;
        return true;
    }

    /// <summary>
    /// Requires a nonzero value with exactly one bit set (x &amp; (x-1) clears the lowest set bit,
    /// so it is 0 only for a single bit), and the mask rejects any bit at position 15 or higher.
    /// </summary>
    private static bool IsSingleButton(PadButton button) => button != PadButton.None
        && ((uint)button & ((uint)button - 1)) is 0 && ((uint)button & 0xFFFF8000u) is 0;
}
