using System.Text.Json;

namespace TelteZo.Desktop;

/// <summary>
/// Keeps DesktopServiceSettings, multi-screen layout included, in settings.json in the per-user
/// app folder. The update feed (UpdateBaseUrl, UpdatePath) has no control on the form, so it is
/// changed by editing that file.
/// </summary>
public static class DesktopSettingsStore
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true
    };

    public static string SettingsPath()
    {
        return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "PRIVETIX Fleet",
            "Desktop",
            "settings.json");
    }

    /// <summary>
    /// A missing, unreadable or null file gives the defaults, so a damaged file never stops the
    /// app from starting.
    /// </summary>
    public static DesktopServiceSettings Load()
    {
        try
        {
            var path = SettingsPath();
            if (File.Exists(path))
            {
                return JsonSerializer.Deserialize<DesktopServiceSettings>(File.ReadAllText(path), JsonOptions)
                    ?? DesktopServiceSettings.CreateDefault();
            }
        }
        catch (Exception)
        {
        }

        return DesktopServiceSettings.CreateDefault();
    }

    public static void Save(DesktopServiceSettings settings)
    {
        var path = SettingsPath();
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, JsonSerializer.Serialize(settings, JsonOptions));
    }
}
