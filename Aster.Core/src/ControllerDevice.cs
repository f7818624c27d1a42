/*
 * A controller that an input source found in its scan, picked later by its id.
 */
namespace Aster.Core;

public sealed record ControllerDevice(string Id, string Name);
