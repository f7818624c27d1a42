/*
 * Tests of the turbo shortcut: when a press toggles turbo, and what it may clash with.
 */
using Aster.Core;

namespace Aster.Tests;

/// <summary>
/// Drives a TurboShortcutState with timed frames for long-press and press gestures and for the Mute
/// kind. It then checks TurboShortcut.FindConflict, which names an input the turbo button shares
/// with another feature, and ChordOwnsButton, which decides whether a chord takes the turbo button
/// away. The Turbo helper builds each profile with turbo enabled on a chosen button and lets each
/// case add a rival feature.
/// </summary>
public sealed class TurboShortcutTests
{
    /// <summary>
    /// Only Guide is down, and every other input keeps its neutral value.
    /// </summary>
    private static readonly InputFrame Guide = InputFrame.Neutral with { Buttons = PadButton.Guide };

    [Fact]
    public void LongPressFiresOnceWhenTheHoldReachesHoldMsAndReservesItsButton()
    {
        // Setting only Enabled leaves the gesture as long press on Guide, as the frames below
        // show.
        var profile = new ControllerProfile { TurboShortcut = { Enabled = true } };
        var state = new TurboShortcutState();

        // Guide goes down at 1.1 and has been held 0.3 s at 1.4 and 0.6 s at 1.7. The toggle fires
        // once at 1.7, and 1.9 stays quiet because the hold already fired.
        var frames = new[] { 1.0, 1.1, 1.4, 1.7, 1.9 }
            .Select(now => state.Update(now == 1.0 ? InputFrame.Neutral : Guide, profile, true, now)).ToList();

        Assert.Equal(new[] { false, false, false, true, false }, frames.Select(frame => frame.ToggleRequested));
        // Guide is reported as suppressed on every frame, including the neutral first one, so it
        // never reaches the game.
        Assert.All(frames, frame => Assert.Equal(PadButton.Guide, frame.SuppressedButtons));
    }

    [Fact]
    public void PressFiresOnTheEdgeButNotForAButtonHeldWhenTrackingStarts()
    {
        var profile = new ControllerProfile { TurboShortcut = { Enabled = true, Gesture = TurboShortcutGesture.Press } };
        var state = new TurboShortcutState();

        // Guide is already down when tracking starts, so it only counts after the release at 0.2.
        Assert.False(state.Update(Guide, profile, true, 0).ToggleRequested);
        Assert.False(state.Update(Guide, profile, true, 0.1).ToggleRequested);
        state.Update(InputFrame.Neutral, profile, true, 0.2);
        Assert.True(state.Update(Guide, profile, true, 0.3).ToggleRequested);
    }

    [Fact]
    public void MuteKindReadsMutePressed()
    {
        var profile = new ControllerProfile { TurboShortcut = { Enabled = true, Kind = TurboShortcutKind.Mute, Gesture = TurboShortcutGesture.Press } };
        var state = new TurboShortcutState();
        state.Update(InputFrame.Neutral, profile, true, 0);

        // With the Mute kind, Guide does nothing and only MutePressed toggles.
        Assert.False(state.Update(Guide, profile, true, 0.1).ToggleRequested);
        Assert.True(state.Update(InputFrame.Neutral with { MutePressed = true }, profile, true, 0.2).ToggleRequested);
    }

    [Fact]
    public void FindConflictNamesEachClashOnce()
    {
        // Each case sets up one clash, paired with the start of the message FindConflict is
        // expected to return for it.
        var cases = new (string Expected, ControllerProfile Profile)[]
        {
            ("This input already toggles all processing.", Turbo(PadButton.Y, profile => profile.ProcessingShortcut = new() { Enabled = true, Kind = ProcessingShortcutKind.Button, Button = PadButton.Y })),
            ("Back and Start are reserved", Turbo(PadButton.Start, _ => { })),
            ("This button is used by the macro-pause shortcut.", Turbo(PadButton.LeftShoulder, profile => profile.MacroPauseShortcut = new() { Enabled = true, Modifier = PadButton.LeftShoulder })),
            ("This button is used by the weapon loadout.", Turbo(PadButton.Y, profile => profile.RecoilLoadout = new() { Enabled = true, ShortcutModifier = PadButton.Y })),
            ("A button mapping uses this input", Turbo(PadButton.Y, profile => profile.Mappings.Add(new() { Source = PadButton.X, Target = PadButton.Y }))),
            ("“Jump” uses this input", Turbo(PadButton.Y, profile => profile.Macros.Add(new() { Name = "Jump", Steps = [new() { Kind = MacroStepKind.Press, Button = PadButton.Y }] }))),
            ("Recoil uses this hold button.", Turbo(PadButton.Y, profile => (profile.RecoilEnabled, profile.RecoilActivation, profile.RecoilHoldButton) = (true, ActivationMode.DedicatedHold, PadButton.Y))),
            ("Sticky aim uses this hold button.", Turbo(PadButton.Y, profile => (profile.MicroEnabled, profile.MicroActivation, profile.MicroHoldButton) = (true, ActivationMode.DedicatedHold, PadButton.Y))),
        };

        // StartsWith lets a message carry more text after the checked prefix.
        Assert.All(cases, item => Assert.StartsWith(item.Expected, TurboShortcut.FindConflict(item.Profile)));
        // With nothing else using Y, there is no conflict and the result is null.
        Assert.Null(TurboShortcut.FindConflict(Turbo(PadButton.Y, _ => { })));
    }

    [Fact]
    public void ChordOwnsTheTurboButtonInALoadoutOrMacroPauseChord()
    {
        // Both profiles put turbo on DPadUp, which also serves as the action of a loadout chord or
        // of the macro-pause chord (Back by default).
        var loadout = Turbo(PadButton.DPadUp, profile => profile.RecoilLoadout = new() { Enabled = true, ShortcutModifier = PadButton.LeftShoulder, SelectAButton = PadButton.DPadUp });
        var macroPause = Turbo(PadButton.DPadUp, profile => profile.MacroPauseShortcut.Enabled = true);

        // The chord takes the button only while its modifier is held too, and DPadUp alone still
        // belongs to turbo.
        Assert.True(TurboShortcut.ChordOwnsButton(PadButton.LeftShoulder | PadButton.DPadUp, loadout));
        Assert.False(TurboShortcut.ChordOwnsButton(PadButton.DPadUp, loadout));
        Assert.True(TurboShortcut.ChordOwnsButton(PadButton.Back | PadButton.DPadUp, macroPause));
        Assert.False(TurboShortcut.ChordOwnsButton(PadButton.DPadUp, macroPause));
    }

    /// <summary>
    /// Enables turbo on the given button, then lets the case add the rival setting.
    /// </summary>
    private static ControllerProfile Turbo(PadButton button, Action<ControllerProfile> setup)
    {
        var profile = new ControllerProfile { TurboShortcut = { Enabled = true, Button = button } };
        setup(profile);
        return profile;
    }
}
