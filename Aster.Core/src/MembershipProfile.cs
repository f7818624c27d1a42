/*
 * Builds the free-tier form of a profile from a clone, removing mappings and sequences and
 * resetting the pause and turbo shortcuts.
 */
namespace Aster.Core;

public static class MembershipProfile
{
    public static ControllerProfile Free(ControllerProfile saved)
    {
        var profile = ProfileStore.Clone(saved);
        profile.Mappings.Clear();
        profile.Macros.Clear();
        profile.MacroPauseShortcut = new();
        profile.TurboShortcut = new();
        return profile;
    }
}
