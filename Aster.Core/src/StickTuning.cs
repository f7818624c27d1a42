/*
 * Turns a raw stick position into a tuned output by subtracting a centre offset, zeroing anything
 * inside the inner deadzone, passing the remaining radius through a clamped power curve times
 * sensitivity, lifting it by the anti-deadzone floor, scaling each axis, capping the vector at
 * unit length and finally flipping axes. Effective picks a profile's per-stick settings or builds
 * them from profile-wide values. Validate enforces the ranges Apply depends on, including a
 * deadzone-to-maximum span of about 1% so the division in Apply stays bounded.
 */
namespace Aster.Core;

/// <summary>Per-stick response tuning. Values are validated by <see cref="StickTuning"/>.</summary>
public sealed record StickTuningSettings
{
    public float InnerDeadzone { get; init; } = .05f;
    public float MaxInput { get; init; } = 1;
    public float ResponseExponent { get; init; } = 1;
    public float Sensitivity { get; init; } = 1;
    public float HorizontalScale { get; init; } = 1;
    public float VerticalScale { get; init; } = 1;
    public float CenterX { get; init; }
    public float CenterY { get; init; }
    public float AntiDeadzone { get; init; }
    public bool InvertX { get; init; }
    public bool InvertY { get; init; }
}

/// <summary>Mathematical stick tuning shared by the live pipeline and tests.</summary>
public static class StickTuning
{
    /// <summary>
    /// The fallback is built only when the per-stick tuning is null; its other fields keep their
    /// defaults (maximum input 1, scales 1, no centre offset, anti-deadzone or inversion).
    /// </summary>
    public static StickTuningSettings Effective(ControllerProfile profile, bool left) =>
        (left ? profile.LeftStickTuning : profile.RightStickTuning) ?? new StickTuningSettings
        { InnerDeadzone = profile.Deadzone, Sensitivity = profile.Sensitivity, ResponseExponent = profile.ResponseExponent };

    public static (float X, float Y) Apply(float x, float y, StickTuningSettings settings)
    {
        x -= settings.CenterX;
        y -= settings.CenterY;
        float magnitude = MathF.Sqrt(x * x + y * y);
        // The explicit zero test still protects the later division by magnitude when settings that
        // skipped Validate carry a negative deadzone.
        if (magnitude <= settings.InnerDeadzone || magnitude == 0) return (0, 0);
        float span = settings.MaxInput - settings.InnerDeadzone;
        // Example: deadzone .05, maximum .95, exponent 2, sensitivity 1 and magnitude .5 give
        // (.5-.05)/.9 = .5, squared to a response of .25.
        float response = Math.Clamp(MathF.Pow(Math.Clamp((magnitude - settings.InnerDeadzone) / span, 0, 1), settings.ResponseExponent) * settings.Sensitivity, 0, 1);
        // With anti-deadzone .2 and response .25 the output is .2 + .8*.25 = .4, so any input just
        // past the deadzone jumps straight to at least .2.
        float outputMagnitude = settings.AntiDeadzone + (1 - settings.AntiDeadzone) * response;
        x = x / magnitude * outputMagnitude * settings.HorizontalScale;
        y = y / magnitude * outputMagnitude * settings.VerticalScale;
        float adjustedMagnitude = MathF.Sqrt(x * x + y * y);
        // Axis scales above 1 can push the vector past unit length, so it is renormalised without
        // changing direction: a full diagonal with horizontal scale 2 becomes (1.414, .707),
        // length 1.581, then (.894, .447).
        if (adjustedMagnitude > 1) { x /= adjustedMagnitude; y /= adjustedMagnitude; }
        return (settings.InvertX ? -x : x, settings.InvertY ? -y : y);
    }

    public static void Validate(StickTuningSettings? settings)
    {
        if (settings is null) return;
        Check(settings.InnerDeadzone, 0, .95f, "Inner deadzone");
        Check(settings.MaxInput, .01f, 1, "Maximum-input point");
        // The threshold sits just under .01 so that a pair exactly 1% apart is not rejected by
        // float rounding.
        if (settings.MaxInput - settings.InnerDeadzone < .00999f) throw new InvalidDataException("Maximum-input point must exceed the inner deadzone by at least 1%.");
        Check(settings.ResponseExponent, .1f, 5, "Stick response exponent");
        Check(settings.Sensitivity, .1f, 5, "Stick sensitivity");
        Check(settings.HorizontalScale, .1f, 5, "Horizontal scale");
        Check(settings.VerticalScale, .1f, 5, "Vertical scale");
        Check(settings.CenterX, -.25f, .25f, "Horizontal center");
        Check(settings.CenterY, -.25f, .25f, "Vertical center");
        Check(settings.AntiDeadzone, 0, .95f, "Anti-deadzone");
    }

    /// <summary>
    /// The finiteness test is needed because every comparison with NaN is false, so NaN would
    /// otherwise pass the range check.
    /// </summary>
    private static void Check(float value, float min, float max, string name)
    { if (!float.IsFinite(value) || value < min || value > max) throw new InvalidDataException($"{name} must be between {min} and {max}."); }
}
