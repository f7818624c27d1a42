/*
 * Detects a modifier-plus-action chord that toggles macro pausing, and reports which buttons to
 * hide from output. Update runs once per frame; it keeps the previous frame's buttons to find
 * newly pressed ones, and a set of action buttons to keep hiding until they are released. A change
 * of profile name or shortcut settings, or tracking being off, restarts that history. Reset clears
 * everything.
 */
namespace Aster.Core;

public sealed class MacroPauseShortcutSettings
{
    public bool Enabled { get; set; }
    public PadButton Modifier { get; set; } = PadButton.Back;
    public PadButton Action { get; set; } = PadButton.DPadUp;
}

public readonly record struct MacroPauseShortcutFrame(
    bool ToggleRequested, PadButton SuppressedButtons);

public sealed class MacroPauseShortcutState
{
    private const PadButton TrackedButtons =
        PadButton.A | PadButton.B | PadButton.X | PadButton.Y |
        PadButton.DPadUp | PadButton.DPadDown | PadButton.DPadLeft | PadButton.DPadRight |
        PadButton.LeftShoulder | PadButton.RightShoulder | PadButton.LeftThumb | PadButton.RightThumb |
        PadButton.Back | PadButton.Start | PadButton.Guide;

    private readonly record struct ShortcutSettings(
        bool Enabled, PadButton Modifier, PadButton Action);

    private string? profileName;
    private ShortcutSettings? previousSettings;
    private PadButton previousButtons;
    private PadButton consumedActions;
    private bool wasTracking;

    public void Reset()
    {
        profileName = null;
        previousSettings = null;
        previousButtons = consumedActions = PadButton.None;
        wasTracking = false;
    }

    public MacroPauseShortcutFrame Update(
        PadButton buttons, ControllerProfile profile, bool tracking)
    {
        ArgumentNullException.ThrowIfNull(profile);
        // Only these buttons count; other flags in the input are dropped before any comparison.
        buttons &= TrackedButtons;
        MacroPauseShortcutSettings settings = profile.MacroPauseShortcut;
        var current = new ShortcutSettings(
            settings.Enabled, settings.Modifier, settings.Action);
        // A disabled shortcut behaves as if tracking were off: no toggle and nothing suppressed.
        tracking &= settings.Enabled;

        bool switched = !string.Equals(profileName, profile.Name, StringComparison.Ordinal)
            || previousSettings != current;
        // Taking the current buttons as the previous ones means a button already held when
        // tracking begins or settings change is not seen as a new press.
        if (switched || !wasTracking || !tracking)
        {
            previousButtons = buttons;
        }

        if (switched || !tracking)
        {
            consumedActions = PadButton.None;
        }

        // Releasing a consumed action button stops suppressing it.
        consumedActions &= buttons;

        // These are bits set now but not last frame. For example, Back held and then DPadUp
        // pressed gives DPadUp here and a toggle, while holding both afterwards gives nothing new.
        PadButton newlyPressed = buttons & ~previousButtons;
        bool modifierPressed = (buttons & settings.Modifier) != 0;
        bool actionPressed = (buttons & settings.Action) != 0;
        bool toggle = tracking && modifierPressed && (newlyPressed & settings.Action) != 0;

        // Once the player chords the action, hide every later hold/release,
        // including a second chord and the eventual action-only release.
        if (tracking && modifierPressed && actionPressed)
        {
            consumedActions |= settings.Action;
        }

        profileName = profile.Name;
        previousSettings = current;
        previousButtons = buttons;
        wasTracking = tracking;

        // Keep the modifier while still suppressing its action so releasing
        // them in either order cannot make the remaining action leak.
        var suppressed = tracking && consumedActions != PadButton.None
            ? settings.Modifier | consumedActions
            : PadButton.None;
        return new MacroPauseShortcutFrame(toggle, suppressed);
    }
}
