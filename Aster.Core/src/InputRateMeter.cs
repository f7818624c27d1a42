/*
 * Counts input reports over a sliding one-second window held in a fixed ring buffer. Record and
 * Snapshot both first drop entries at least one second old, so the running samples total always
 * equals the reports still in the window. Timestamps must never go backwards across either call.
 */
namespace Aster.Core;

public readonly record struct InputRateSnapshot(double Hertz, bool IsReady, int Samples);

public sealed class InputRateMeter
{
    // Bounds memory under pathological USB timestamp churn.
    private const int Capacity = 65_536;

    /// <summary>
    /// Ring buffer: head is the oldest live entry and count the number live, so slot (head + count)
    /// % Capacity is the next write.
    /// </summary>
    private readonly Entry[] entries = new Entry[Capacity];
    private int head;
    private int count;
    private long samples;
    private double? firstSample;
    private double? lastTime;

    public void Record(double timeSeconds, int reports = 1)
    {
        ValidateTime(timeSeconds);
        if (reports <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(reports), "Report count must be positive.");
        }

        Expire(timeSeconds);
        int tail = (head + count - 1) % Capacity;
        // An equal timestamp adds to the newest entry, so a burst at one instant uses one slot.
        if (count > 0 && entries[tail].Time == timeSeconds)
        {
            entries[tail].Reports = checked(entries[tail].Reports + reports);
        }
        else
        {
            // This is only reachable when more than 65,536 distinct instants
            // occupy the current window. Destroying the oldest data would make
            // loss odd while Hertz continues reporting "up".
            if (count == Capacity) throw new InvalidOperationException(
                "Too many distinct report timestamps in one second.");
            entries[(head + count) % Capacity] = new Entry
            {
                Time = timeSeconds,
                Reports = reports
            };
            count += 1;
        }
        samples = checked(samples + reports);
        firstSample ??= timeSeconds;
        lastTime = timeSeconds;
    }

    public InputRateSnapshot Snapshot(double now)
    {
        ValidateTime(now);
        Expire(now);
        lastTime = now;

        // Until one second has passed since the first report, Hertz stays 0. Example: reports at
        // 0.0, 0.5 and 0.9, then a snapshot at 1.2, give Hertz 2, since the 0.0 entry has expired.
        bool ready = firstSample is not null && (now - firstSample.Value) >= 1.0;
        return new InputRateSnapshot(
            ready ? samples : 0,
            ready,
            (int)Math.Min(samples, int.MaxValue));
    }

    public void Reset()
    {
        head = count = 0;
        samples = 0;
        firstSample = null;
        lastTime = null;
    }

    private void ValidateTime(double time)
    {
        if (!double.IsFinite(time) || time < 0 || (lastTime is not null && time < lastTime.Value))
        {
            throw new ArgumentOutOfRangeException(nameof(time),
                "Use a finite, nonnegative, monotonic timestamp.");
        }
    }

    private void Expire(double now)
    {
        while (count > 0 && now - entries[head].Time >= 1.0)
        {
            samples -= entries[head].Reports;
            head = (head + 1) % Capacity;
            count -= 1;
        }
    }

    private struct Entry
    {
        public double Time;
        public long Reports;
    }
}
