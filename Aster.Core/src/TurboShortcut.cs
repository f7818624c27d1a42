/*
 * Checks the saved turbo on/off shortcut against every other input the profile already uses.
 * ReservedButtons gives the one button an enabled button-kind shortcut claims. FindConflict runs a
 * fixed series of checks and returns the first user-facing message, or null if none match.
 * ChordOwnsButton decides, for the buttons currently held, whether a loadout or macro-pause chord
 * that includes the turbo button owns the press.
 */
using System.Linq;

namespace Aster.Core;

/// <summary>
/// The safety contract for the turbo on/off shortcut. A button shortcut is
/// reserved only while it is enabled.
/// </summary>
public static class TurboShortcut
{
    /// <summary>
    /// Returns None for a disabled or Mute-kind shortcut, so None means nothing is reserved.
    /// </summary>
    public static PadButton ReservedButtons(ControllerProfile profile) =>
        profile.TurboShortcut is { Enabled: true, Kind: TurboShortcutKind.Button } shortcut
            ? shortcut.Button
            : PadButton.None;

    /// <summary>
    /// True when the raw pad transition is exclusively owned by a currently
    /// enabled in-app shortcut. Such presses control the app and must not leak
    /// normally through a mapping, macro trigger, turbo or sticky hold button.
    /// </summary>
    public static bool ChordOwnsButton(PadButton buttons, ControllerProfile profile)
    {
        // A Mute-kind turbo shortcut has no pad button, so no chord can involve it.
        if (profile.TurboShortcut.Kind != TurboShortcutKind.Button)
            return false;
        var turbo = profile.TurboShortcut.Button;
        var loadout = profile.RecoilLoadout;
        var macroPause = profile.MacroPauseShortcut;
        // && binds tighter than ||, which gives two cases: the loadout chord or the macro-pause
        // chord. Example: modifier LeftShoulder, SelectAButton DPadUp, turbo DPadUp and buttons
        // LeftShoulder|DPadUp gives true.
        return loadout.Enabled
            && (buttons & loadout.ShortcutModifier) != 0
            && (turbo & (loadout.SelectAButton | loadout.SelectBButton | loadout.SelectBaselineButton)) != PadButton.None
            || macroPause.Enabled
            && turbo == macroPause.Action
            && (buttons & macroPause.Modifier) != 0;
    }

    /// <summary>
    /// Checks the configuration as saved, not as currently gestured. This keeps
    /// a user from saving a shortcut that would collide when its feature engages.
    /// </summary>
    public static string? FindConflict(ControllerProfile profile)
    {
        ArgumentNullException.ThrowIfNull(profile);
        if (!profile.TurboShortcut.Enabled)
            return null;

        var turbo = profile.TurboShortcut;
        var processing = profile.ProcessingShortcut;
        // This runs before the button lookup because a Mute/Mute clash has no pad button and the
        // later checks would miss it.
        if (processing.Enabled &&
            ((turbo.Kind == TurboShortcutKind.Mute && processing.Kind == ProcessingShortcutKind.Mute) ||
             (turbo.Kind == TurboShortcutKind.Button && processing.Kind == ProcessingShortcutKind.Button &&
              turbo.Button == processing.Button)))
        {
            return "This input already toggles all processing. Choose a different turbo shortcut input or disable the processing shortcut first.";
        }

        var button = ReservedButtons(profile);
        // None here means a Mute-kind shortcut or an unset button, so nothing further can clash.
        if (button == PadButton.None)
            return null;
        // Tests for overlapping bits, not equality, so any value containing Start (1 << 13) or
        // Back is rejected.
        if ((button & (PadButton.Back | PadButton.Start)) != PadButton.None)
            return "Back and Start are reserved for emergency stop. Choose another turbo shortcut button.";

        var macroPause = profile.MacroPauseShortcut;
        // Only the modifier is refused here; a turbo button equal to the pause action is treated
        // as a chord by ChordOwnsButton.
        if (macroPause.Enabled && button == macroPause.Modifier)
            return "This button is used by the macro-pause shortcut. Choose another turbo shortcut button.";

        var loadout = profile.RecoilLoadout;
        if (loadout.Enabled)
        {
            // The swap button counts only when AutoSwitch is on; the select buttons are handled as
            // chords instead.
            if (button == loadout.ShortcutModifier ||
                (loadout.AutoSwitch && button == loadout.SwapButton))
                return "This button is used by the weapon loadout. Choose another turbo shortcut button.";
        }
        // A mapping clashes when its source equals the button exactly or its target bits include
        // it.
        if (profile.Mappings.Any(mapping =>
            mapping.Source == button || (mapping.Target & button) != PadButton.None))
            return "A button mapping uses this input or output. Choose another turbo shortcut button or remove that mapping.";

        foreach (var macro in profile.Macros)
        {
            if (!macro.Enabled)
                continue;
            // Matches an exact button trigger or any Press step whose bits overlap the button;
            // other step kinds are ignored.
            if ((macro.TriggerKind == MacroTriggerKind.Button && macro.Trigger == button) ||
                macro.Steps.Any(step =>
                    step.Kind == MacroStepKind.Press && (step.Button & button) != PadButton.None))
            {
                return $"“{macro.Name}” uses this input or output. Choose another turbo shortcut button or disable that sequence first.";
            }
        }

        // Without a loadout, the profile-wide hold button is compared; with one, only presets in
        // slot A, B or the baseline count.
        if (profile.RecoilEnabled &&
            ((!loadout.Enabled &&
                profile.RecoilActivation == ActivationMode.DedicatedHold &&
                profile.RecoilHoldButton == button) ||
             (loadout.Enabled && profile.RecoilPresets.Any(preset =>
                (preset.Id == loadout.SlotAId || preset.Id == loadout.SlotBId || preset.Id == loadout.BaselineId) &&
                preset.Activation == ActivationMode.DedicatedHold &&
                preset.HoldButton == button))))
        {
            return "Recoil uses this hold button. Choose another turbo shortcut button.";
        }

        // Also clashes through the left-stick hold button when adaptive aim movement with left
        // movement is on.
        if (profile.MicroEnabled &&
            ((profile.MicroActivation == ActivationMode.DedicatedHold &&
              profile.MicroHoldButton == button) ||
             (profile.AimMovement.Mode == AimMovementMode.Adaptive &&
              profile.AimMovement.LeftEnabled &&
              profile.AimMovement.LeftActivation == ActivationMode.DedicatedHold &&
              profile.AimMovement.LeftHoldButton == button)))
        {
            return "Sticky aim uses this hold button. Choose another turbo shortcut button.";
        }

        return null;
    }
}
