/*
 * Tests of turbo macros: the interval split that Create writes and TryRead reads back.
 */
using Aster.Core;

namespace Aster.Tests;

/// <summary>
/// Checks that TurboMacro.Create turns an interval into a press half and a release half, and that
/// TryRead recovers the interval from those steps. It also checks that Create refuses bad input.
/// </summary>
public sealed class TurboMacroTests
{
    [Fact]
    public void CreateSplitsTheIntervalOddMillisecondFirstAndTryReadReadsItBack()
    {
        var button = TurboMacro.Create(PadButton.A, 33, MacroRunMode.Toggle);
        var trigger = TurboMacro.Create(MacroTriggerKind.RightTrigger, 33);

        // 33 ms splits as 17 + 16, with the odd millisecond first. Trigger turbos use ValueX 1
        // then 0 in place of Press and Release.
        Assert.Equal(new[] { "Press 17 0", "Release 16 0" }, button.Steps.Select(step => $"{step.Kind} {step.DurationMs} {step.ValueX}"));
        Assert.Equal(new[] { "SetRightTrigger 17 1", "SetRightTrigger 16 0" }, trigger.Steps.Select(step => $"{step.Kind} {step.DurationMs} {step.ValueX}"));
        // TryRead adds the halves back to 33 for both kinds.
        Assert.True(TurboMacro.TryRead(button, out var buttonInterval));
        Assert.True(TurboMacro.TryRead(trigger, out var triggerInterval));
        Assert.Equal((33, 33), (buttonInterval, triggerInterval));
    }

    [Fact]
    public void CreateRefusesBadInputAndTryReadRefusesASwappedSplit()
    {
        // More than one button, Once mode, and a LeftTrigger turbo at 31 ms all throw
        // ArgumentOutOfRangeException.
        Assert.Throws<ArgumentOutOfRangeException>(() => TurboMacro.Create(PadButton.A | PadButton.B, 100, MacroRunMode.WhileHeld));
        Assert.Throws<ArgumentOutOfRangeException>(() => TurboMacro.Create(PadButton.A, 100, MacroRunMode.Once));
        Assert.Throws<ArgumentOutOfRangeException>(() => TurboMacro.Create(MacroTriggerKind.LeftTrigger, 31));

        var swapped = TurboMacro.Create(PadButton.A, 33, MacroRunMode.WhileHeld);
        (swapped.Steps[0].DurationMs, swapped.Steps[1].DurationMs) = (16, 17);
        // A 16 + 17 split adds up to the same 33 ms but is not read as a turbo.
        Assert.False(TurboMacro.TryRead(swapped, out _));
    }
}
