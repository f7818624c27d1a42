/*
 * Recoil preset slots and the stages a recoil recording passes through.
 */
namespace Aster.Core;

public enum RecoilSlot { A, B, Baseline }

public enum RecoilRecordingState
{
    Idle,
    WaitingForRelease,
    Armed,
    Recording,
    Completed,
    Canceled,
}
