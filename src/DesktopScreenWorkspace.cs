/*
 * Maps a workspace key or URL to one of a fixed list of named pages, or else to a custom entry or
 * the first preset. Resolve tries, in order, blank input, a case-insensitive key match, and then
 * the normalized URL matched against the preset URLs.
 */
namespace TelteZo.Desktop;

public sealed record DesktopScreenWorkspace(
    string Key,
    string Label,
    string Url,
    bool SysopOnly = false)
{
    public static IReadOnlyList<DesktopScreenWorkspace> Presets => PresetList;

    /// <summary>
    /// For example, "FLEET" matches the "fleet" key. A URL whose normalized form equals a preset's
    /// URL returns that preset, and any other accepted URL returns a new "custom" entry that
    /// carries it. An InvalidOperationException from normalization falls back to the first preset,
    /// while other exception types propagate.
    /// </summary>
    public static DesktopScreenWorkspace Resolve(string keyOrUrl)
    {
        // Null is treated as an empty string, so it also resolves to the first preset.
        var value = (keyOrUrl ?? string.Empty).Trim();
        if (string.IsNullOrWhiteSpace(value))
        {
            return PresetList[0];
        }

        var preset = PresetList.FirstOrDefault(workspace =>
            string.Equals(workspace.Key, value, StringComparison.OrdinalIgnoreCase));
        if (preset is not null)
        {
            return preset;
        }

        try
        {
            var normalizedUrl = DesktopBrowserPolicy.NormalizeInternalUrl(value).ToString();
            return PresetList.FirstOrDefault(workspace =>
                string.Equals(workspace.Url, normalizedUrl, StringComparison.OrdinalIgnoreCase))
                ?? new DesktopScreenWorkspace("custom", "Custom PRIVETIX Fleet URL", normalizedUrl);
        }
        catch (InvalidOperationException)
        {
            return PresetList[0];
        }
    }

    /// <summary>
    /// Returns Label so a workspace shown as text displays its label.
    /// </summary>
    public override string ToString()
    {
        return Label;
    }

    /// <summary>
    /// Order matters here. Index 0 is the fallback for blank or rejected input, and the final
    /// "custom" entry shares the dashboard URL, so a URL lookup for that address returns the
    /// earlier "dashboard" preset because FirstOrDefault stops at the first match.
    /// </summary>
    private static readonly IReadOnlyList<DesktopScreenWorkspace> PresetList =
    [
        new("dashboard", "Main Dashboard", "https://cloud.vehicle-portal.example/admin/dashboard.php"),
        new("fleet", "Fleet Dashboard", "https://cloud.vehicle-portal.example/admin/fleet_health.php"),
        new("command-map", "Fleet Command Map", "https://cloud.vehicle-portal.example/admin/fleet_command_map.php"),
        new("maintenance", "Maintenance Dashboard", "https://cloud.vehicle-portal.example/admin/maintenance_dashboard.php"),
        new("service-records", "Service Records", "https://cloud.vehicle-portal.example/admin/service_records.php"),
        new("fuel", "Fuel Management", "https://cloud.vehicle-portal.example/admin/fuel_management.php"),
        new("daily-trips", "Daily Trip Reports", "https://cloud.vehicle-portal.example/admin/daily_trip_reports.php"),
        new("reports", "Reports", "https://cloud.vehicle-portal.example/admin/reports.php"),
        new("driver-management", "Driver Management", "https://cloud.vehicle-portal.example/admin/driver_management.php"),
        new("dqf-documents", "DQF Documents", "https://cloud.vehicle-portal.example/admin/dqf_documents.php"),
        new("compliance", "Compliance Vault", "https://cloud.vehicle-portal.example/admin/compliance_vault.php"),
        new("team-chat", "Team Chat", "https://cloud.vehicle-portal.example/admin/chat.php"),
        new("help-center", "Help Center", "https://help.vehicle-portal.example/"),
        new("system-operations", "System Operations", "https://cloud.vehicle-portal.example/system/index.php", SysopOnly: true),
        new("custom", "Custom PRIVETIX Fleet URL", "https://cloud.vehicle-portal.example/admin/dashboard.php")
    ];
}
