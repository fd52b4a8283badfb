/*
 * Reports sysop only when the user's trimmed role equals sysop, ignoring case; a null user or role
 * gives false.
 */
namespace TelteZo.Desktop;

using System;

public static class DesktopRoleAccess
{
    public static bool IsSysop(DesktopLoginUser? user)
    {
        return string.Equals(user?.Role?.Trim(), "sysop", StringComparison.OrdinalIgnoreCase);
    }
}
