/*
 * Models a saved layout of up to three screen slots and maps those slots onto the monitors
 * currently attached. The Normalized methods trim and lowercase keys, cap and renumber the slots,
 * and force URLs and refresh intervals to allowed values. ResolveSlots cleans the monitor list and
 * pairs each enabled slot with the monitor it names. When the name matches nothing, it uses the
 * primary or first monitor instead. It then picks window bounds that fit that monitor's working
 * area.
 */
namespace TelteZo.Desktop;

public sealed record DesktopScreenLayout
{
    public const int MaxScreens = 3;

    public bool Enabled { get; init; }

    public bool RestoreOnStartup { get; init; }

    public string ProfileKey { get; init; } = string.Empty;

    public List<DesktopScreenSlot> Slots { get; init; } = [];

    public static DesktopScreenLayout CreateDefault()
    {
        return new DesktopScreenLayout();
    }

    public DesktopScreenLayout Normalized()
    {
        // Slots beyond MaxScreens are dropped and the rest are renumbered by position, so five
        // stored slots become slots 1, 2 and 3 whatever SlotNumber values they held.
        var normalizedSlots = Slots
            .Take(MaxScreens)
            .Select((slot, index) => slot.Normalized(index + 1))
            .ToList();

        return this with
        {
            ProfileKey = Clean(ProfileKey).ToLowerInvariant(),
            Slots = normalizedSlots
        };
    }

    public IReadOnlyList<DesktopResolvedScreenSlot> ResolveSlots(IEnumerable<DesktopMonitorInfo> availableMonitors)
    {
        // A disabled layout resolves to no slots, even when some of its slots are enabled.
        if (!Enabled)
        {
            return [];
        }

        // Monitors with blank device names are discarded, since slots identify their monitor only
        // by device name.
        var monitors = availableMonitors
            .Where(monitor => !string.IsNullOrWhiteSpace(monitor.DeviceName))
            .Select(monitor => monitor.Normalized())
            .ToList();
        if (monitors.Count == 0)
        {
            monitors.Add(DesktopMonitorInfo.FallbackPrimary());
        }

        var fallbackMonitor = monitors.FirstOrDefault(monitor => monitor.Primary) ?? monitors[0];
        var resolved = new List<DesktopResolvedScreenSlot>();
        // Slots are normalized here so device names are trimmed before the case-insensitive match
        // with the trimmed monitor names.
        foreach (var slot in Normalized().Slots.Where(slot => slot.Enabled))
        {
            var monitor = monitors.FirstOrDefault(candidate => string.Equals(candidate.DeviceName, slot.MonitorDeviceName, StringComparison.OrdinalIgnoreCase));
            // The missing flag is taken before the fallback replaces null, so callers can tell a
            // matched slot from one moved to the fallback monitor.
            var monitorMissing = monitor is null;
            monitor ??= fallbackMonitor;
            // Saved bounds are kept only if IsUsableWithin accepts them for the chosen monitor's
            // working area; otherwise the window takes the whole working area.
            var usableBounds = slot.Bounds is not null && slot.Bounds.IsUsableWithin(monitor.WorkingArea) ? slot.Bounds : monitor.WorkingArea;
            resolved.Add(new DesktopResolvedScreenSlot(slot, monitor, usableBounds, monitorMissing));
        }

        return resolved;
    }

    private static string Clean(string value)
    {
        return (value ?? string.Empty).Trim();
    }
}

public sealed record DesktopScreenSlot
{
    /// <summary>
    /// During normalization, any RefreshIntervalSeconds value not in this list becomes 0; for
    /// example, 10 becomes 0 while 15 is kept.
    /// </summary>
    public static IReadOnlyList<int> AllowedRefreshIntervalsSeconds { get; } = [0, 5, 15, 30, 60, 120];

    public int SlotNumber { get; init; } = 1;

    public bool Enabled { get; init; }

    public string Title { get; init; } = string.Empty;

    public string WorkspaceKey { get; init; } = "dashboard";

    public string Url { get; init; } = "https://cloud.vehicle-portal.example/admin/dashboard.php";

    public string MonitorDeviceName { get; init; } = string.Empty;

    public int RefreshIntervalSeconds { get; init; }

    public DesktopWindowBounds? Bounds { get; init; }

    public DesktopScreenSlot Normalized(int slotNumber)
    {
        // Clamp keeps SlotNumber within 1 to MaxScreens even for an out-of-range position, and a
        // blank WorkspaceKey goes back to "dashboard".
        return this with
        {
            SlotNumber = Math.Clamp(slotNumber, 1, DesktopScreenLayout.MaxScreens),
            Title = Clean(Title),
            WorkspaceKey = string.IsNullOrWhiteSpace(WorkspaceKey) ? "dashboard" : Clean(WorkspaceKey).ToLowerInvariant(),
            Url = NormalizeUrl(Url),
            MonitorDeviceName = Clean(MonitorDeviceName),
            RefreshIntervalSeconds = NormalizeRefreshInterval(RefreshIntervalSeconds),
            Bounds = Bounds?.Normalized()
        };
    }

    private static string NormalizeUrl(string url)
    {
        // A blank URL, or one that NormalizeInternalUrl rejects with InvalidOperationException,
        // falls back to the default dashboard URL, while other exception types propagate.
        if (string.IsNullOrWhiteSpace(url))
        {
            return "https://cloud.vehicle-portal.example/admin/dashboard.php";
        }

        try
        {
            return DesktopBrowserPolicy.NormalizeInternalUrl(url.Trim()).ToString();
        }
        catch (InvalidOperationException)
        {
            return "https://cloud.vehicle-portal.example/admin/dashboard.php";
        }
    }

    private static int NormalizeRefreshInterval(int seconds)
    {
        return AllowedRefreshIntervalsSeconds.Contains(seconds) ? seconds : 0;
    }

    private static string Clean(string value)
    {
        return (value ?? string.Empty).Trim();
    }
}

public sealed record DesktopMonitorInfo(
    string DeviceName,
    string DisplayName,
    bool Primary,
    DesktopWindowBounds WorkingArea)
{
    public DesktopMonitorInfo Normalized()
    {
        // Names are trimmed so the later device-name comparison in ResolveSlots is not thrown off
        // by surrounding whitespace.
        return this with
        {
            DeviceName = (DeviceName ?? string.Empty).Trim(),
            DisplayName = (DisplayName ?? string.Empty).Trim(),
            WorkingArea = WorkingArea.Normalized()
        };
    }

    public static DesktopMonitorInfo FallbackPrimary()
    {
        return new DesktopMonitorInfo("PRIMARY", "Primary Display", true, new DesktopWindowBounds(0, 0, 1280, 720));
    }
}
