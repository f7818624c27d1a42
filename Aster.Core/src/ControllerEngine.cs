/*
 * Timing shared by the per-frame pieces: frame times are seconds, rules compare milliseconds.
 */
namespace Aster.Core;

public static class ControllerEngine
{
    /// <summary>
    /// Rounds halves away from zero, as MacroRecorder does, so 0.1 s to 0.7 s gives 600.
    /// </summary>
    public static double ElapsedMilliseconds(double now, double started) =>
        Math.Round((now - started) * 1000.0, MidpointRounding.AwayFromZero);
}
