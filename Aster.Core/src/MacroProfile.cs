/*
 * Macro settings: activation gestures, recording stages, run modes, step kinds and trigger kinds,
 * plus the button flags used throughout profiles.
 */
using System;

namespace Aster.Core;

public enum MacroActivationGesture
{
    Press,
    TapOrHold,
}
public enum MacroRecordingState
{
    Idle,
    WaitingForNeutral,
    Armed,
    Recording,
    Completed,
    Canceled,
}
public enum MacroRunMode { Once, WhileHeld, Toggle }
public enum MacroStepKind
{
    Press,
    Release,
    Wait,
    SetLeftTrigger,
    SetRightTrigger,
    SetLeftStick,
    SetRightStick,
}
public enum MacroTriggerKind { Button, LeftTrigger, RightTrigger }
/// <summary>
/// Each button owns one bit, so sets combine with | and membership is tested with &amp;; None is
/// the empty set.
/// </summary>
[Flags]
public enum PadButton : uint
{
    None = 0,
    A = 1 << 0,
    B = 1 << 1,
    X = 1 << 2,
    Y = 1 << 3,
    DPadUp = 1 << 4,
    DPadDown = 1 << 5,
    DPadLeft = 1 << 6,
    DPadRight = 1 << 7,
    LeftShoulder = 1 << 8,
    RightShoulder = 1 << 9,
    LeftThumb = 1 << 10,
    RightThumb = 1 << 11,
    Back = 1 << 12,
    Start = 1 << 13,
    Guide = 1 << 14
}
