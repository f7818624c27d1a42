/*
 * Tests of the free-tier profile.
 */
using Aster.Core;

namespace Aster.Tests;

/// <summary>
/// Builds a saved profile that uses paid features, passes it to MembershipProfile.Free and checks
/// that mappings, macros and both shortcuts are cleared while name, deadzone and stick tuning carry
/// over. It also checks that the saved profile stays unchanged.
/// </summary>
public sealed class MembershipProfileTests
{
    [Fact]
    public void FreeClearsPaidPartsKeepsTheRestAndLeavesTheSavedProfileAlone()
    {
        var saved = new ControllerProfile
        {
            Name = "Pad", Deadzone = .2f, RightStickTuning = new() { Sensitivity = 2 },
            MacroPauseShortcut = { Enabled = true }, TurboShortcut = { Enabled = true }, AimMovement = { LeftEnabled = true },
        };
        saved.Mappings.Add(new ButtonMapping { Source = PadButton.A, Target = PadButton.B });
        saved.Macros.Add(TurboMacro.Create(PadButton.X, 100, MacroRunMode.WhileHeld));

        var free = MembershipProfile.Free(saved);
        // Changing the free copy here must not reach the saved profile, as the last assertion
        // shows.
        free.AimMovement.LeftEnabled = false;

        Assert.Empty(free.Mappings);
        Assert.Empty(free.Macros);
        Assert.False(free.MacroPauseShortcut.Enabled || free.TurboShortcut.Enabled);
        Assert.Equal(("Pad", .2f, saved.RightStickTuning), (free.Name, free.Deadzone, free.RightStickTuning));
        // The saved profile keeps its mapping, its macro and all three enabled flags.
        Assert.Equal((1, 1), (saved.Mappings.Count, saved.Macros.Count));
        Assert.True(saved.MacroPauseShortcut.Enabled && saved.TurboShortcut.Enabled && saved.AimMovement.LeftEnabled);
    }
}
