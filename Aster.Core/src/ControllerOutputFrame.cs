/*
 * Builds the output frame from the transformed input; Guide is set only by a physical touchpad
 * press, and the mute and touchpad flags are cleared.
 */
namespace Aster.Core;

public static class ControllerOutputFrame
{
    public static InputFrame Compose(InputFrame transformed, InputFrame physical)
    {
        return transformed with
        {
            Buttons = (transformed.Buttons & ~PadButton.Guide)
                | (physical.TouchpadPressed ? PadButton.Guide : 0),
            MutePressed = false,
            TouchpadPressed = false,
        };
    }
}
