/*
 * Tests of the macro-pause shortcut: the modifier-plus-action chord and what it hides.
 */
using Aster.Core;

namespace Aster.Tests;

/// <summary>
/// Drives a MacroPauseShortcutState one frame at a time and checks the MacroPauseShortcutFrame it
/// returns, which says whether a toggle is requested and which buttons are hidden. The state
/// remembers earlier frames between Update calls, so each scenario starts from a new instance.
/// </summary>
public sealed class MacroPauseShortcutStateTests
{
    /// <summary>
    /// Back as modifier plus DPadUp as action, the pair these tests expect when a profile sets only
    /// Enabled.
    /// </summary>
    private const PadButton Chord = PadButton.Back | PadButton.DPadUp;

    [Fact]
    public void BackThenDPadUpTogglesOnceAndHidesBoth()
    {
        var profile = new ControllerProfile { MacroPauseShortcut = { Enabled = true } };
        var state = new MacroPauseShortcutState();
        // The modifier alone gives the default frame, with no toggle and nothing hidden.
        Assert.Equal(default, state.Update(PadButton.Back, profile, true));

        // Adding DPadUp while Back is held requests a toggle and hides both buttons, and the next
        // frame with the same chord hides them without toggling again.
        Assert.Equal(new MacroPauseShortcutFrame(true, Chord), state.Update(Chord, profile, true));
        Assert.Equal(new MacroPauseShortcutFrame(false, Chord), state.Update(Chord, profile, true));
    }

    [Fact]
    public void HeldActionAndDisabledShortcutDoNotToggle()
    {
        var state = new MacroPauseShortcutState();
        // The chord is already down on the first frame, so there is no press edge and no toggle.
        Assert.False(state.Update(Chord, new ControllerProfile { MacroPauseShortcut = { Enabled = true } }, true).ToggleRequested);

        var disabled = new ControllerProfile();
        state = new MacroPauseShortcutState();
        state.Update(PadButton.Back, disabled, true);
        // While the shortcut is disabled, nothing is hidden either.
        Assert.Equal(default, state.Update(Chord, disabled, true));
    }
}
