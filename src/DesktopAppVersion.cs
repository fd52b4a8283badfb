/*
 * Returns the app's display version and build number from the running assembly's metadata.
 */
using System.Reflection;

namespace TelteZo.Desktop;

public static class DesktopAppVersion
{
    public static string CurrentVersion()
    {
        var assembly = Assembly.GetExecutingAssembly();
        var informationalVersion = assembly
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?
            .InformationalVersion;
        if (!string.IsNullOrWhiteSpace(informationalVersion))
        {
            // Build metadata after '+' is dropped, so "1.4.2+abc123" becomes "1.4.2".
            var metadataStart = informationalVersion.IndexOf('+');
            return metadataStart < 0
                ? informationalVersion
                : informationalVersion[..metadataStart];
        }

        var version = assembly.GetName().Version;
        return version == null ? "0.0.0" : $"{version.Major}.{version.Minor}.{version.Build}";
    }

    public static int CurrentBuild()
    {
        var version = Assembly.GetExecutingAssembly().GetName().Version;
        // An undefined revision is -1, which is reported as 0.
        return version == null || version.Revision < 0 ? 0 : version.Revision;
    }
}
