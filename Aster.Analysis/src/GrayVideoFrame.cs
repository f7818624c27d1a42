/*
 * Holds one frame's timestamp, width, height and raw pixel bytes.
 */
namespace Aster.Analysis;

public sealed record GrayVideoFrame(
    double TimeSeconds,
    int Width,
    int Height,
    byte[] Pixels);
