/*
 * Left-stick movement patterns, turbo shortcut gestures, and the Mute-or-Button kinds for the
 * turbo and processing shortcuts.
 */
namespace Aster.Core;

public enum LeftStickMovementPattern
{
    Circle,
    Alternating,
}
public enum TurboShortcutGesture
{
    Press,
    LongPress,
}

public enum TurboShortcutKind { Mute, Button }

public enum ProcessingShortcutKind { Mute, Button }
