/*
 * Stores timed position samples with their source size and region, and counts usable versus
 * missing samples.
 */
using System.Collections.Generic;
using System.Linq;

namespace Aster.Analysis;

public readonly record struct PatternPoint(
    double TimeSeconds,
    double X,
    double Y,
    double Confidence)
{
    /// <summary>
    /// A sample counts as valid only when confidence is above zero and both coordinates are finite.
    /// </summary>
    public bool IsValid =>
        Confidence > 0.0
        && double.IsFinite(X)
        && double.IsFinite(Y);
}

public sealed record PatternResult(
    IReadOnlyList<PatternPoint> Samples,
    int SourceWidth,
    int SourceHeight,
    TrackingRegion Region)
{
    /// <summary>
    /// Each read rescans all samples.
    /// </summary>
    public int ValidCount => Samples.Count(point => point.IsValid);
    public int MissingCount => Samples.Count - ValidCount;
}
