/*
 * Stores a rectangle's position and size as doubles, with no validation.
 */
namespace Aster.Analysis;

public readonly record struct TrackingRegion(
    double X,
    double Y,
    double Width,
    double Height);
