/*
 * Describes a macro recording; IsActive is true while waiting for a neutral frame, armed, or
 * recording.
 */
namespace Aster.Core;

public sealed record MacroRecordingStatus(
    MacroRecordingState State, int ElapsedMs, int StepCount, bool IncludeSticks,
    string Message)
{
    public bool IsActive => State is MacroRecordingState.Armed
        or MacroRecordingState.WaitingForNeutral or MacroRecordingState.Recording;
}
