/*
 * Tests of output-frame composition.
 */
using Aster.Core;

namespace Aster.Tests;

public sealed class ControllerOutputFrameTests
{
    [Fact]
    public void ComposeTakesGuideFromATouchpadPressAndClearsTheFlags()
    {
        var transformed = new InputFrame(.5f, 0, 0, 0, 0, 1, PadButton.A | PadButton.Guide) { MutePressed = true, TouchpadPressed = true };
        var touchpad = InputFrame.Neutral with { TouchpadPressed = true };

        // Against a neutral second frame, Compose drops Guide and clears MutePressed and
        // TouchpadPressed, since record equality also compares those flags.
        Assert.Equal(new InputFrame(.5f, 0, 0, 0, 0, 1, PadButton.A), ControllerOutputFrame.Compose(transformed, InputFrame.Neutral));
        // A touchpad press in the second frame keeps Guide in the output.
        Assert.Equal(new InputFrame(.5f, 0, 0, 0, 0, 1, PadButton.A | PadButton.Guide), ControllerOutputFrame.Compose(transformed, touchpad));
    }
}
