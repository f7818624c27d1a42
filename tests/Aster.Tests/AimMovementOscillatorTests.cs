/*
 * Tests of the aim-movement wobble: radius ramp, phase, hard stop, fade and deadzone estimate.
 */
using Aster.Core;

namespace Aster.Tests;

public sealed class AimMovementOscillatorTests
{
    [Fact]
    public void ProcessRampsInCirclesAndStopsHard()
    {
        var oscillator = new AimMovementOscillator();

        // Each assertion pins a returned triple at a later time: zero with true at 0, length 0.01
        // at 0.05, and (0, 0.01) with the Ellipse shape at 0.25.
        Assert.Equal((0f, 0f, true), oscillator.Process(0, true, false, .02f, 1, 100, 1, false));
        var half = oscillator.Process(.05, true, false, .02f, 1, 100, 1, false);
        Assert.Equal(.01, Math.Sqrt(half.X * half.X + half.Y * half.Y), 4);
        var quarter = oscillator.Process(.25, true, false, .02f, 1, 100, 1, false, AimMovementShape.Ellipse, .5f);
        Assert.Equal((0.0, .01), (Math.Round(quarter.X, 4), Math.Round(quarter.Y, 4)));
        // With the third argument true the result is zero with false, the hard stop the test name
        // refers to.
        Assert.Equal((0f, 0f, false), oscillator.Process(.3, true, true, .02f, 1, 100, 1, false));
    }

    [Fact]
    public void FadeAndEstimateRadiusGiveTheirExamples()
    {
        var settings = new AimMovementSettings { GameDeadzone = .1f, CompensateGameDeadzone = true };

        // The expected 0.5 equals (0.425 - 0.1) / (0.75 - 0.1); both checks compare to four
        // decimal places.
        Assert.Equal(.5, AimMovementOscillator.Fade(.425f, .1f, .75f), 4);
        Assert.Equal(.118, AimMovementOscillator.EstimateRadius(.02f, settings), 4);
    }
}
