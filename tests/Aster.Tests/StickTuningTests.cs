/*
 * Tests of stick tuning: the profile fallback, the response curve and the settings' ranges.
 */
using Aster.Core;

namespace Aster.Tests;

/// <summary>
/// Checks how StickTuning picks the settings for each stick, how Apply shapes a stick position and
/// which settings Validate refuses.
/// </summary>
public sealed class StickTuningTests
{
    [Fact]
    public void EffectiveFallsBackToProfileValuesWhenStickTuningIsNull()
    {
        var right = new StickTuningSettings { MaxInput = .9f };
        var profile = new ControllerProfile { Deadzone = .1f, Sensitivity = 2, ResponseExponent = 3, RightStickTuning = right };

        // With no per-stick settings, the left stick gets a new object built from the profile's
        // Deadzone, Sensitivity and ResponseExponent.
        Assert.Equal(new StickTuningSettings { InnerDeadzone = .1f, Sensitivity = 2, ResponseExponent = 3 }, StickTuning.Effective(profile, left: true));
        // Set per-stick settings are returned as the same instance, not a copy.
        Assert.Same(right, StickTuning.Effective(profile, left: false));
    }

    [Fact]
    public void ApplyCurvesTheRadiusAndRenormalisesScaledDiagonals()
    {
        var (x, y) = StickTuning.Apply(.5f, 0, new StickTuningSettings { InnerDeadzone = .05f, MaxInput = .95f, ResponseExponent = 2 });
        // Trace: (0.5 − 0.05) / (0.95 − 0.05) = 0.5, and with exponent 2 that gives 0.25.
        Assert.Equal((.25f, 0f), (MathF.Round(x, 3), y));

        (x, y) = StickTuning.Apply(1, 1, new StickTuningSettings { HorizontalScale = 2 });
        // Scaling (1, 1) gives (2, 1), and dividing by its length √5 ≈ 2.236 gives (0.894, 0.447),
        // which is back on the unit circle.
        Assert.Equal((.894f, .447f), (MathF.Round(x, 3), MathF.Round(y, 3)));
    }

    [Fact]
    public void ValidateRefusesANarrowSpanAndNaN()
    {
        // A 0.01 span between the deadzone and MaxInput passes, a 0.005 span throws, and a NaN
        // setting throws too.
        StickTuning.Validate(new StickTuningSettings { InnerDeadzone = .5f, MaxInput = .51f });
        Assert.Throws<InvalidDataException>(() => StickTuning.Validate(new StickTuningSettings { InnerDeadzone = .5f, MaxInput = .505f }));
        Assert.Throws<InvalidDataException>(() => StickTuning.Validate(new StickTuningSettings { Sensitivity = float.NaN }));
    }
}
