/*
 * Turns timed controller snapshots into an editable sequence. Start resets the recorder, Observe
 * is fed each physical frame with a time in seconds, and Stop, Cancel or a limit ends the run.
 * Recording arms only after an all-neutral frame, and the first non-neutral frame after that sets
 * time zero. Frames are normalized so that small jitter never adds steps, and each change becomes
 * release, press, trigger and stick steps preceded by waits. A finished run always ends by
 * returning every control to neutral. TakeResult hands out a copy and returns the recorder to
 * idle, and one lock guards all state.
 */
namespace Aster.Core;

public sealed class MacroRecorder
{
    public const int MaximumDurationMs = 120_000;
    public const int MaximumSteps = 128;

    /// <summary>
    /// Mask applied in Normalize; any other bits in a frame's Buttons are dropped and never
    /// recorded.
    /// </summary>
    private const PadButton KnownButtons =
        PadButton.A | PadButton.B | PadButton.X | PadButton.Y |
        PadButton.DPadUp | PadButton.DPadDown | PadButton.DPadLeft | PadButton.DPadRight |
        PadButton.LeftShoulder | PadButton.RightShoulder |
        PadButton.LeftThumb | PadButton.RightThumb |
        PadButton.Back | PadButton.Start | PadButton.Guide;

    /// <summary>
    /// Guards every field below; each public member holds it for its whole body.
    /// </summary>
    private readonly object gate = new();
    private readonly List<MacroStep> steps = new();
    private MacroRecordingState state;
    private bool includeSticks;
    /// <summary>
    /// Last accepted normalized frame; transitions are computed against it, and Complete releases
    /// whatever it still holds.
    /// </summary>
    private InputFrame previous;
    /// <summary>
    /// Time in seconds of the first Observe after Start; it anchors the two-minute limit while
    /// waiting or armed.
    /// </summary>
    private double? firstObservation;
    /// <summary>
    /// Time of the first non-neutral frame; elapsed milliseconds and the limit are measured from
    /// here once recording begins.
    /// </summary>
    private double? recordingStart;
    /// <summary>
    /// Latest accepted time, kept non-decreasing, which Status uses to report elapsed time.
    /// </summary>
    private double lastNow;
    /// <summary>
    /// Milliseconds already covered by Wait steps; the next wait is the gap from here to the
    /// current elapsed time.
    /// </summary>
    private int timelineMs;
    private MacroDefinition? result;
    private string message = "Ready to record physical controller input.";

    public MacroRecordingStatus Status
    {
        get
        {
            lock (gate)
            {
                // Elapsed is 0 until recording has started, because Elapsed returns 0 without a
                // recordingStart.
                return new(state, Elapsed(lastNow), steps.Count, includeSticks, message);
            }
        }
    }

    /// <summary>
    /// Discards any untaken result and can be called in any state; no input counts until a neutral
    /// frame arms the recorder.
    /// </summary>
    public void Start(bool includeSticks = false)
    {
        lock (gate)
        {
            this.includeSticks = includeSticks;
            steps.Clear();
            result = null;
            previous = InputFrame.Neutral;
            firstObservation = null;
            recordingStart = null;
            lastNow = 0;
            timelineMs = 0;
            state = MacroRecordingState.WaitingForNeutral;
            message = includeSticks
                ? "Release all buttons and triggers and center both sticks to arm recording."
                : "Release all buttons and triggers to arm recording.";
        }
    }

    /// <summary>
    /// Non-finite times throw before the lock is taken, and calls in any state other than waiting,
    /// armed or recording are ignored.
    /// </summary>
    public void Observe(InputFrame physical, double now)
    {
        if (!double.IsFinite(now))
        {
            throw new ArgumentOutOfRangeException(nameof(now));
        }

        lock (gate)
        {
            if (!IsActive)
            {
                return;
            }

            // Once a time has been seen, earlier timestamps are raised to the last one, so elapsed
            // time never runs backwards.
            now = firstObservation is not null ? Math.Max(now, lastNow) : now;
            var first = firstObservation ?? (firstObservation = now).Value;
            lastNow = now;
            var start = recordingStart ?? first;
            // The limit runs from the first observation until recording starts, then from
            // recordingStart, so a recorder left waiting also ends after 120 s and, with nothing
            // recorded, cancels.
            if (now - start >= MaximumDurationMs / 1000.0)
            {
                Complete(start + (MaximumDurationMs / 1000.0), "Recording stopped at the two-minute limit.");
                return;
            }

            // Normalized frames are compared by value, so only changes that survive quantization
            // produce steps.
            var normalized = Normalize(physical);
            if (state == MacroRecordingState.WaitingForNeutral)
            {
                if (normalized == InputFrame.Neutral)
                {
                    state = MacroRecordingState.Armed;
                    message = "Ready. The first controller input starts the recording.";
                }
                return;
            }

            // The starting frame does not return here; it falls through and its presses become the
            // first steps with no wait before them, since elapsed is 0.
            if (state == MacroRecordingState.Armed)
            {
                if (normalized == InputFrame.Neutral)
                {
                    return;
                }
                state = MacroRecordingState.Recording;
                recordingStart = now;
                message = "Recording physical controller input. Stop to edit the sequence.";
            }

            if (normalized == previous)
            {
                return;
            }

            var transitions = Transitions(previous, normalized);
            var elapsed = Elapsed(now);
            var waitSteps = WaitCount(elapsed - timelineMs);
            // Reserves room for this frame's waits and transitions, the steps needed to release
            // what it holds, and 2 for the final waits Complete may add, because the rest of a 120
            // 000 ms window splits into at most two 60 000 ms chunks. On overflow the frame is
            // discarded and Complete releases the previous frame, whose room the earlier check
            // already reserved.
            if (steps.Count + waitSteps + transitions.Count + CleanupCount(normalized) + 2 > MaximumSteps)
            {
                Complete(now, "Recording stopped at the 128-step limit; the final held controls were released.");
                return;
            }

            AppendWait(elapsed);
            steps.AddRange(transitions);
            previous = normalized;
        }
    }

    public void Stop(double now)
    {
        if (!double.IsFinite(now))
        {
            throw new ArgumentOutOfRangeException(nameof(now));
        }

        lock (gate)
        {
            if (!IsActive)
            {
                return;
            }

            // Keeps the stop time no earlier than the last observation and no later than the
            // two-minute mark, so the final wait never exceeds the limit.
            now = firstObservation is not null ? Math.Max(now, lastNow) : now;
            if ((recordingStart ?? firstObservation) is { } phaseStart)
            {
                now = Math.Min(now, phaseStart + (MaximumDurationMs / 1000.0));
            }
            Complete(now, "Recording complete. Review the sequence and choose its playback trigger.");
        }
    }

    /// <summary>
    /// Does nothing when idle; otherwise it discards steps and any untaken result and leaves the
    /// Canceled state, from which only Start resumes recording.
    /// </summary>
    public void Cancel(string reason = "Recording canceled.")
    {
        lock (gate)
        {
            if (state == MacroRecordingState.Idle)
            {
                return;
            }
            steps.Clear();
            result = null;
            previous = InputFrame.Neutral;
            firstObservation = null;
            recordingStart = null;
            timelineMs = 0;
            state = MacroRecordingState.Canceled;
            message = reason;
        }
    }

    /// <summary>
    /// Returns null without changing state when there is no result; otherwise it copies each step
    /// so the caller owns them, then resets to Idle. The copy is a new MacroDefinition, so it gets
    /// a fresh Id from that class's initializer.
    /// </summary>
    public MacroDefinition? TakeResult()
    {
        lock (gate)
        {
            if (result is null)
            {
                return null;
            }
            var taken = new MacroDefinition
            {
                Name = result.Name,
                Enabled = result.Enabled,
                TriggerKind = result.TriggerKind,
                Trigger = result.Trigger,
                Mode = result.Mode,
                SuppressTrigger = result.SuppressTrigger,
                Steps = result.Steps.Select(CloneStep).ToList()
            };
            result = null;
            steps.Clear();
            state = MacroRecordingState.Idle;
            firstObservation = null;
            recordingStart = null;
            timelineMs = 0;
            message = "Recording added to the sequence editor.";
            return taken;
        }
    }

    private bool IsActive => state is MacroRecordingState.WaitingForNeutral or MacroRecordingState.Armed or MacroRecordingState.Recording;

    /// <summary>
    /// Rounds seconds since recordingStart to whole milliseconds, halves away from zero, and clamps
    /// the result to 0..120 000; for example, start 10 and now 12.3456 give 2345.6, which rounds to
    /// 2346.
    /// </summary>
    private int Elapsed(double now)
    {
        if (recordingStart is not { } start)
        {
            return 0;
        }
        var elapsed = Math.Round((now - start) * 1000.0, MidpointRounding.AwayFromZero);
        return (int)Math.Clamp(elapsed, 0.0, MaximumDurationMs);
    }

    /// <summary>
    /// Ceiling division by the 60 000 ms chunk size, matching how AppendWait splits a gap: 0 gives
    /// 0, 60 000 gives 1 and 60 001 gives 2.
    /// </summary>
    private static int WaitCount(int milliseconds)
    {
        return (milliseconds + 59_999) / 60_000;
    }

    /// <summary>
    /// Covers the gap since timelineMs with waits of at most 60 000 ms each, so 90 000 ms becomes
    /// 60 000 then 30 000; a gap of 0 adds nothing.
    /// </summary>
    private void AppendWait(int elapsed)
    {
        var delta = elapsed - timelineMs;
        while (delta > 0)
        {
            var chunk = Math.Min(delta, 60_000);
            steps.Add(new() { Kind = MacroStepKind.Wait, Button = PadButton.None, DurationMs = chunk });
            delta -= chunk;
        }
        timelineMs = elapsed;
    }

    /// <summary>
    /// With no recording start or no steps, the run becomes a cancel with an explanatory message.
    /// Otherwise it pads the timeline to now and appends transitions back to neutral, so playback
    /// never ends with controls held, and it builds the result disabled.
    /// </summary>
    private void Complete(double now, string completionMessage)
    {
        lastNow = now;
        if (recordingStart is null || steps.Count == 0)
        {
            Cancel("No input was recorded. Release the controls, start recording, then perform the sequence.");
            return;
        }

        AppendWait(Elapsed(now));
        steps.AddRange(Transitions(previous, InputFrame.Neutral));
        previous = InputFrame.Neutral;
        result = new()
        {
            Name = "Recorded sequence",
            Enabled = false,
            Steps = steps.Select(CloneStep).ToList()
        };
        state = MacroRecordingState.Completed;
        message = completionMessage;
    }

    /// <summary>
    /// Sticks are zeroed unless includeSticks is set. Triggers ignore values up to 0.03 and snap to
    /// 0.05 steps: 0.52 is 10.4 steps, rounded to 10, giving 0.5. The rebuilt frame leaves
    /// MutePressed and TouchpadPressed false, so they never affect comparison.
    /// </summary>
    private InputFrame Normalize(InputFrame frame)
    {
        var (leftX, leftY) = includeSticks ? Stick(frame.LeftX, frame.LeftY) : (0, 0);
        var (rightX, rightY) = includeSticks ? Stick(frame.RightX, frame.RightY) : (0, 0);
        return new(
            leftX,
            leftY,
            rightX,
            rightY,
            Quantize(frame.LeftTrigger, 0, 1, 0.03f, 0.05f),
            Quantize(frame.RightTrigger, 0, 1, 0.03f, 0.05f),
            frame.Buttons & KnownButtons);
    }

    /// <summary>
    /// Non-finite axes become 0, and a radial deadzone of 0.15 centers the stick: (0.1, 0.1), with
    /// squared length 0.02 against 0.0225, reads as neutral. Outside the deadzone, each axis snaps
    /// to 0.1 steps with no per-axis deadzone.
    /// </summary>
    private static (float X, float Y) Stick(float x, float y)
    {
        x = float.IsFinite(x) ? Math.Clamp(x, -1, 1) : 0;
        y = float.IsFinite(y) ? Math.Clamp(y, -1, 1) : 0;
        if ((x * x) + (y * y) <= 0.15f * 0.15f)
        {
            return (0, 0);
        }
        return (
            Quantize(x, -1, 1, 0, 0.1f),
            Quantize(y, -1, 1, 0, 0.1f));
    }

    /// <summary>
    /// Returns 0 for non-finite input or a magnitude within the deadzone. Otherwise it clamps the
    /// value, rounds value/quantum to a whole number with MathF.Round's default ties-to-even rule,
    /// and clamps the scaled result again.
    /// </summary>
    private static float Quantize(float value, float min, float max, float deadzone, float quantum)
    {
        if (!float.IsFinite(value) || Math.Abs(value) <= deadzone)
        {
            return 0;
        }
        return Math.Clamp(MathF.Round(Math.Clamp(value, min, max) / quantum) * quantum, min, max);
    }

    /// <summary>
    /// Released buttons share one Release step and newly pressed ones share one Press step as
    /// combined flags, with releases first. Triggers and sticks then get steps carrying their
    /// absolute target values, and triggers use only ValueX.
    /// </summary>
    private static List<MacroStep> Transitions(InputFrame from, InputFrame to)
    {
        var changes = new List<MacroStep>();
        var released = from.Buttons & ~to.Buttons;
        var pressed = to.Buttons & ~from.Buttons;
        if (released != PadButton.None)
        {
            changes.Add(new() { Kind = MacroStepKind.Release, Button = released, DurationMs = 0 });
        }
        if (pressed != PadButton.None)
        {
            changes.Add(new() { Kind = MacroStepKind.Press, Button = pressed, DurationMs = 0 });
        }

        if (from.LeftTrigger != to.LeftTrigger)
        {
            Set(MacroStepKind.SetLeftTrigger, to.LeftTrigger, 0);
        }
        if (from.RightTrigger != to.RightTrigger)
        {
            Set(MacroStepKind.SetRightTrigger, to.RightTrigger, 0);
        }
        if (from.LeftX != to.LeftX || from.LeftY != to.LeftY)
        {
            Set(MacroStepKind.SetLeftStick, to.LeftX, to.LeftY);
        }
        if (from.RightX != to.RightX || from.RightY != to.RightY)
        {
            Set(MacroStepKind.SetRightStick, to.RightX, to.RightY);
        }
        return changes;

        void Set(MacroStepKind kind, float x, float y = 0)
        {
            changes.Add(new()
            {
                Kind = kind,
                Button = PadButton.None,
                DurationMs = 0,
                ValueX = x,
                ValueY = y
            });
        }
    }

    /// <summary>
    /// Counts the steps Transitions(frame, Neutral) would produce: one release for any held
    /// buttons, plus one for each nonzero trigger and each off-center stick.
    /// </summary>
    private static int CleanupCount(InputFrame frame)
    {
        return (frame.Buttons == PadButton.None ? 0 : 1) +
               (frame.LeftTrigger == 0 ? 0 : 1) +
               (frame.RightTrigger == 0 ? 0 : 1) +
               (frame.LeftX == 0 && frame.LeftY == 0 ? 0 : 1) +
               (frame.RightX == 0 && frame.RightY == 0 ? 0 : 1);
    }

    /// <summary>
    /// A field-by-field copy, so later edits to a returned sequence cannot alter the recorder's
    /// steps or another copy.
    /// </summary>
    private static MacroStep CloneStep(MacroStep step)
    {
        return new()
        {
            Kind = step.Kind,
            Button = step.Button,
            DurationMs = step.DurationMs,
            ValueX = step.ValueX,
            ValueY = step.ValueY
        };
    }
}
