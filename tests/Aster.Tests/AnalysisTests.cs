/*
 * Tests of the tracking records: a result counts its valid and missing samples.
 */
using Aster.Analysis;

namespace Aster.Tests;

public sealed class AnalysisTests
{
    [Fact]
    public void PatternResultCountsValidAndMissingSamples()
    {
        var result = new PatternResult(
            [new(0.0, 10, 20, 0.9), new(0.1, double.NaN, 20, 0.9), new(0.2, 10, 20, 0)],
            640, 480, new TrackingRegion(0, 0, 640, 480));

        Assert.Equal(1, result.ValidCount);
        Assert.Equal(2, result.MissingCount);
    }
}
