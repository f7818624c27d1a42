/*
 * Copies saved profiles; a clone shares no list or settings object with its source.
 */
using System.Text.Json;

namespace Aster.Core;

public static class ProfileStore
{
    /// <summary>
    /// A JSON round trip, so the copy follows the profile classes' JsonIgnore rules.
    /// </summary>
    public static ControllerProfile Clone(ControllerProfile profile) =>
        JsonSerializer.Deserialize<ControllerProfile>(JsonSerializer.SerializeToUtf8Bytes(profile))!;
}
