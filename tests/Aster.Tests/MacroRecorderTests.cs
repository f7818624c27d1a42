/*
 * Tests of the macro recorder: arming, steps and waits, cancel, hand-out and the step limit.
 */
using Aster.Core;

namespace Aster.Tests;

/// <summary>
/// Feeds a MacroRecorder timed InputFrames between Start and Stop, then checks the steps TakeResult
/// hands out and the recorder's status. Timestamps are in seconds, and the waits between changes
/// become Wait steps in milliseconds.
/// </summary>
public sealed class MacroRecorderTests
{
    [Fact]
    public void RecordsPressesAndTriggerWithWaitsAndEndsAtNeutral()
    {
        var recorder = new MacroRecorder();
        recorder.Start();
        // A non-neutral first frame holds the recorder in WaitingForNeutral, so input already down
        // at Start is not recorded.
        recorder.Observe(Pad(PadButton.A), 0);
        Assert.Equal(MacroRecordingState.WaitingForNeutral, recorder.Status.State);
        recorder.Observe(InputFrame.Neutral, 0.5);
        recorder.Observe(Pad(PadButton.A), 1.0);
        recorder.Observe(Pad(PadButton.A, 1), 1.5);
        recorder.Observe(Pad(PadButton.A | PadButton.B, 1), 2.0);
        recorder.Observe(InputFrame.Neutral, 2.25);
        recorder.Stop(3.0);

        var macro = recorder.TakeResult()!;

        // Trace: A at 1.0 gives the first Press with no lead-in wait, a trigger at 1.5 follows 500
        // ms later, B at 2.0 follows another 500, the release at 2.25 follows 250 and clears A, B
        // and the trigger, and Stop at 3.0 adds the closing 750 ms wait.
        Assert.Equal(new[]
        {
            "Press A 0 0", "Wait None 500 0", "SetRightTrigger None 0 1", "Wait None 500 0", "Press B 0 0",
            "Wait None 250 0", "Release A, B 0 0", "SetRightTrigger None 0 0", "Wait None 750 0",
        }, macro.Steps.Select(step => $"{step.Kind} {step.Button} {step.DurationMs} {step.ValueX}"));
        // The result is handed out once: the recorder goes back to Idle and a second TakeResult is
        // null.
        Assert.Equal(MacroRecordingState.Idle, recorder.Status.State);
        Assert.Null(recorder.TakeResult());
    }

    [Fact]
    public void StopWithNothingRecordedCancels()
    {
        var recorder = new MacroRecorder();
        recorder.Start();
        recorder.Observe(InputFrame.Neutral, 0);
        recorder.Stop(1);

        // When no step was recorded, Stop ends in Canceled.
        Assert.Equal(MacroRecordingState.Canceled, recorder.Status.State);
    }

    [Fact]
    public void StepLimitReleasesTheHeldControls()
    {
        var recorder = new MacroRecorder();
        recorder.Start();
        recorder.Observe(InputFrame.Neutral, 0);
        // A toggles on and off every 10 ms until the recorder stops on its own at the step limit.
        for (var i = 0; recorder.Status.IsActive; i++)
        {
            recorder.Observe(Pad(i % 2 == 0 ? PadButton.A : PadButton.None), 1 + i * 0.01);
        }

        var steps = recorder.TakeResult()!.Steps;

        // The count may fall up to two below MaximumSteps, and the last step must release A so the
        // macro never ends with it held.
        Assert.InRange(steps.Count, MacroRecorder.MaximumSteps - 2, MacroRecorder.MaximumSteps);
        Assert.Equal((MacroStepKind.Release, PadButton.A), (steps[^1].Kind, steps[^1].Button));
    }

    /// <summary>
    /// All other axes are zero, and the sixth value is the right trigger.
    /// </summary>
    private static InputFrame Pad(PadButton buttons, float rightTrigger = 0) => new(0, 0, 0, 0, 0, rightTrigger, buttons);
}
