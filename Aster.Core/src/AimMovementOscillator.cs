/*
 * Keeps one stick's wobble state across frames. Process is called each tick with a timestamp and
 * ramps the radius toward its target through a Transition. It advances a phase by integrating the
 * frequency Transition and returns an X/Y offset. State is cleared on a hard stop or once both the
 * target and the ramped radius reach zero, so the next activation ramps up from zero again.
 */
using System;

namespace Aster.Core;

internal sealed class AimMovementOscillator
{
    private readonly Transition _radius = new();
    private readonly Transition _frequency = new();
    private bool _initialized;
    private double _lastTime;
    /// <summary>
    /// Fraction of a cycle, kept in [0, 1).
    /// </summary>
    private double _phase;
    /// <summary>
    /// First activation time; the alternating pattern measures from it.
    /// </summary>
    private double _started;

    public void Reset()
    {
        _initialized = false;
        _lastTime = _phase = _started = 0;
        _radius.Reset();
        _frequency.Reset();
    }

    public (float X, float Y, bool Active) Process(
        double now,
        bool active,
        bool hardStop,
        float radius,
        float frequencyHz,
        int transitionMs,
        float fade,
        bool clockwise,
        AimMovementShape shape = AimMovementShape.Circle,
        float verticalScale = 1,
        LeftStickMovementPattern leftPattern = LeftStickMovementPattern.Circle,
        int leftDirectionMs = 100)
    {
        if (hardStop)
        {
            Reset();
            return default;
        }

        float target = active ? radius : 0;
        double duration = transitionMs / 1000.0;
        if (!_initialized)
        {
            // An idle stick with no target returns zero without creating state.
            if (target <= 0)
            {
                return default;
            }

            _initialized = true;
            _lastTime = _started = now;
            // Frequency starts settled at its value with zero duration, so only the radius ramps
            // in.
            _frequency.Start(frequencyHz, frequencyHz, now, 0);
            _radius.Start(0, target, now, duration);
        }
        else
        {
            if (leftPattern == LeftStickMovementPattern.Circle)
            {
                // The phase is advanced with the old frequency transition before SetTarget
                // replaces it, so each interval is integrated against the curve that was in
                // effect.
                _phase = (_phase + _frequency.CyclesBetween(_lastTime, now)) % 1;
            }

            _lastTime = now;
            _radius.SetTarget(target, now, duration);
            _frequency.SetTarget(frequencyHz, now, duration);
        }

        double amount = _radius.At(now);
        // Written with negations so a NaN target or amount also ends the movement.
        if (!(target > 0) && !(amount > 0))
        {
            Reset();
            return default;
        }

        amount *= fade;
        if (leftPattern == LeftStickMovementPattern.Alternating)
        {
            double sign = AlternatingDirection(now, _started, leftDirectionMs);
            return ((float)(amount * sign), 0, true);
        }

        // For example, phase 0.25, amount 0.02, Ellipse with scale 0.5 and not clockwise gives x ≈
        // 0 and y = 0.01.
        double angle = _phase * Math.Tau;
        double x = amount * Math.Cos(angle);
        double y = shape == AimMovementShape.Horizontal
            ? 0
            : amount * Math.Sin(angle) * (clockwise ? -1 : 1) *
              (shape == AimMovementShape.Ellipse ? verticalScale : 1);
        return ((float)x, (float)y, true);
    }

    /// <summary>
    /// Returns 1 at or below start and 0 at or beyond end. For example, start 0.1, end 0.75 and
    /// magnitude 0.425 give 0.5.
    /// </summary>
    internal static float Fade(float magnitude, float start, float end)
        => (float)Math.Clamp((end - magnitude) / (end - start), 0.0, 1.0);

    internal static float EstimateRadius(float radius, AimMovementSettings settings)
        => radius <= 0 || !settings.CompensateGameDeadzone
            ? radius
            : settings.GameDeadzone + ((1 - settings.GameDeadzone) * radius);

    /// <summary>
    /// Returns −1 for the first directionMs of each 2·directionMs period and +1 for the rest. For
    /// example, 100 ms and an elapsed time of 150 ms give +1.
    /// </summary>
    private static int AlternatingDirection(double now, double started, int directionMs)
    {
        double seconds = now - started;
        double ms = seconds * 1000;
        if (double.IsFinite(ms))
        {
            double rounded = Math.Round(ms);
            // ms values within the rounding error of the timestamps snap to whole milliseconds, so
            // an exact 100 ms boundary does not flip on float noise.
            double tolerance = ((Spacing(now) + Spacing(started)) * 500) + (Spacing(ms) * 0.5);
            if (Math.Abs(ms - rounded) <= tolerance)
            {
                ms = rounded;
            }
            ms %= directionMs * 2;
        }
        else
        {
            // When ms overflows, the same 2·directionMs period is taken in seconds
            // (directionMs/500).
            ms = seconds % (directionMs / 500.0) * 1000;
        }

        return ms < directionMs ? -1 : 1;
    }

    /// <summary>
    /// Gap to the next representable double; at the top of the range it uses the gap below instead.
    /// </summary>
    private static double Spacing(double value)
    {
        double next = Math.BitIncrement(value);
        return double.IsFinite(next) ? next - value : value - Math.BitDecrement(value);
    }

    private sealed class Transition
    {
        private double _from;
        private double _started;
        private double _to;
        private double _duration;

        public void Reset() => _from = _to = _started = _duration = 0;

        public void Start(double from, double to, double now, double duration)
        {
            _from = from;
            _to = to;
            _started = now;
            _duration = duration;
        }

        public double At(double now)
        {
            if (_duration == 0)
            {
                return _to;
            }

            double elapsed = now - _started;
            double tolerance = Spacing(now) + Spacing(_started);
            // Only clamp endpoints covered by represented-timestamp error.
            if (elapsed > 0 && _duration - elapsed <= tolerance)
            {
                return _to;
            }

            // Linear interpolation, clamped so times before the start or past the end stay at the
            // endpoints.
            return _from + ((_to - _from) * Math.Clamp(elapsed / _duration, 0, 1));
        }

        public void SetTarget(double target, double now, double duration)
        {
            // Restarts only on a real change, from the current value, so reversing mid-ramp
            // continues smoothly.
            if (target != _to)
            {
                Start(At(now), target, now, duration);
            }
        }

        /// <summary>
        /// Integrates frequency over the window and returns only the fractional cycles. The ramp
        /// part uses a trapezoid: from 2 to 4 Hz over 0.1 s gives 0.1·(2+4)/2 = 0.3.
        /// </summary>
        public double CyclesBetween(double from, double to)
        {
            double start = Math.Max(0, from - _started);
            double end = Math.Max(start, to - _started);
            if (_duration == 0)
            {
                return ConstantCycles(end - start, _to);
            }

            double firstElapsed = Math.Min(_duration, start);
            double secondElapsed = Math.Min(_duration, end);
            double firstFrequency = _from + ((_to - _from) * (firstElapsed / _duration));
            double secondFrequency = _from + ((_to - _from) * (secondElapsed / _duration));
            double transitionCycles = (secondElapsed - firstElapsed) * (firstFrequency + secondFrequency) / 2;
            double settled = Math.Max(0, end - Math.Max(_duration, start));
            return (transitionCycles % 1 + ConstantCycles(settled, _to)) % 1;
        }

        private static double ConstantCycles(double seconds, double frequency)
        {
            double cycles = seconds * frequency;
            // If the product overflows, the reduction is done in seconds per cycle instead.
            return double.IsFinite(cycles)
                ? cycles % 1
                : seconds % (1 / frequency) * frequency;
        }

        private static double Spacing(double value)
        {
            double next = Math.BitIncrement(value);
            return double.IsFinite(next) ? next - value : value - Math.BitDecrement(value);
        }
    }
}
