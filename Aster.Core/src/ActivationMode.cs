/*
 * When assisted features engage, and aim movement modes and shapes.
 */
namespace Aster.Core;

public enum ActivationMode
{
    Fire,
    AimAndFire,
    Aim,
    DedicatedHold,
    Always,
}
public enum AimMovementMode { Legacy, Adaptive }
public enum AimMovementShape { Circle, Ellipse, Horizontal }
