/*
 * Decides each frame whether to toggle turbo. It fires once on the press edge for a tap, or once
 * when a hold reaches HoldMs for a long press. The state remembers the previous frame's profile,
 * settings snapshot, button state and tracking flag, and any change to these re-arms detection. A
 * button that is already down at that moment is then blocked until it is released, so a press that
 * began earlier cannot fire. Reset clears everything, CancelPendingHold abandons a hold in
 * progress, and every result also carries the profile's reserved buttons for suppression.
 */
namespace Aster.Core;

/// <summary>Per-profile physical shortcut that toggles macro-backed Turbo rules.</summary>
public sealed class TurboShortcutSettings
{
    public bool Enabled { get; set; }
    public TurboShortcutKind Kind { get; set; } = TurboShortcutKind.Button;
    public PadButton Button { get; set; } = PadButton.Guide;
    public TurboShortcutGesture Gesture { get; set; } = TurboShortcutGesture.LongPress;
    public int HoldMs { get; set; } = 600;
}

/// <summary>One per-frame routing decision for the optional Turbo shortcut.</summary>
public readonly record struct TurboShortcutFrame(bool ToggleRequested, PadButton SuppressedButtons);

/// <summary>Detects tap/long-press shortcut requests without owning profile or runtime state.</summary>
public sealed class TurboShortcutState
{
    private string? profileName;
    /// <summary>
    /// This is a value snapshot, so in-place edits to the mutable settings object are still caught
    /// by record equality.
    /// </summary>
    private ShortcutSettings? previousSettings;
    private bool previousDown;
    private bool wasTracking;
    private bool pendingHold;
    private bool blockedUntilRelease;
    private double holdStarted;
    private double lastTime;

    public void Reset()
    {
        profileName = null; previousSettings = null;
        previousDown = wasTracking = pendingHold = blockedUntilRelease = false;
        holdStarted = lastTime = 0;
    }

    /// <summary>Drops an incomplete hold while still refusing until the button is physically released.</summary>
    public void CancelPendingHold()
    {
        pendingHold = false;
        // The |= keeps any existing block and adds one only if the button was down in the previous
        // frame.
        blockedUntilRelease |= previousDown;
    }

    public TurboShortcutFrame Update(InputFrame physical, ControllerProfile profile, bool tracking, double now)
    {
        ArgumentNullException.ThrowIfNull(profile);
        if (!double.IsFinite(now) || now < 0) throw new ArgumentOutOfRangeException(nameof(now));
        // A clock that goes backwards is held at the last seen time, so the elapsed time for a
        // hold is never negative.
        now = Math.Max(now, lastTime);
        lastTime = now;
        var settings = profile.TurboShortcut;
        var current = new ShortcutSettings(settings.Enabled, settings.Kind, settings.Button, settings.Gesture, settings.HoldMs);
        bool down = settings.Kind == TurboShortcutKind.Mute ? physical.MutePressed : physical.IsDown(settings.Button);
        // A disabled shortcut forces tracking off, and the reset below then re-arms detection once
        // the shortcut is enabled again.
        tracking &= settings.Enabled;

        // Physical Steam Chord buttons are not tap shortcuts. If their chord becomes applicable mid-press,
        // ignore that button until it is released rather than deferring the shortcut to a later unrelated press.
        if (TurboShortcut.ChordOwnsButton(physical.Buttons, profile))
        {
            pendingHold = false;
            blockedUntilRelease |= down;
        }

        if (profileName != profile.Name || previousSettings != current || !(wasTracking && tracking))
        {
            // Copying the current state into previousDown means no press edge is seen this frame,
            // so a button held through the change cannot tap.
            previousDown = down;
            pendingHold = false;
            blockedUntilRelease = down;
        }
        bool toggle = false;
        if (!down)
        {
            // Any release clears both the pending hold and the block, so the next press starts
            // fresh.
            pendingHold = false;
            blockedUntilRelease = false;
        }
        else if (tracking && !blockedUntilRelease)
        {
            if (!previousDown)
            {
                if (settings.Gesture == TurboShortcutGesture.Press) toggle = true;
                else { pendingHold = true; holdStarted = now; }
            }
            // now > holdStarted means a hold never fires in the frame it began, even with a HoldMs
            // of 0. Clearing pendingHold below makes a longer hold fire only once.
            if (pendingHold && now > holdStarted && ControllerEngine.ElapsedMilliseconds(now, holdStarted) >= settings.HoldMs)
            {
                pendingHold = false;
                toggle = true;
            }
        }

        // These are saved after the decision, so the next frame compares against this frame's
        // values.
        profileName = profile.Name; previousSettings = current; previousDown = down; wasTracking = tracking;
        // Reserved buttons are reported in every frame, whether or not a toggle fired.
        return new TurboShortcutFrame(toggle, TurboShortcut.ReservedButtons(profile));
    }

    private readonly record struct ShortcutSettings(bool Enabled, TurboShortcutKind Kind, PadButton Button,
        TurboShortcutGesture Gesture, int HoldMs);
}
