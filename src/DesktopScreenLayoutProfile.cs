/*
 * Defines window bounds with minimum-size clamping and containment checks, plus a fixed list of
 * named layout presets that each map three workspace slots onto the current monitors. CreateLayout
 * normalizes the incoming monitors, drops any with a blank device name, and substitutes a fallback
 * primary monitor when none remain. It then assigns slot i to monitor i and sends extra slots to
 * the primary monitor. The assembled layout is normalized before it is returned.
 */
using System.Text.Json.Serialization;

namespace TelteZo.Desktop;

/// <summary>
/// Immutable window bounds. X/Y may be negative for monitors
/// positioned to the left of or above the primary monitor.
/// </summary>
public sealed record DesktopWindowBounds(int X, int Y, int Width, int Height)
{
    public int Right => X + Width;
    public int Bottom => Y + Height;

    /// <summary>
    /// Keeps the position and raises the width to at least 320 and the height to at least 240; for
    /// example, 200x100 at (10,10) becomes 320x240 at (10,10).
    /// </summary>
    public DesktopWindowBounds Normalized() => this with
    {
        Width = Math.Max(320, Width),
        Height = Math.Max(240, Height)
    };

    /// <summary>
    /// Both rectangles are clamped first, so an undersized window is tested at its minimum size;
    /// edges that coincide with the container's edges still count as inside.
    /// </summary>
    public bool IsUsableWithin(DesktopWindowBounds container)
    {
        var candidate = Normalized();
        var boundary = container.Normalized();
        return candidate.X >= boundary.X
            && candidate.Y >= boundary.Y
            && candidate.Right <= boundary.Right
            && candidate.Bottom <= boundary.Bottom;
    }
}

/// <summary>Runtime result for one saved slot after it has been matched to a current monitor.</summary>
public sealed record DesktopResolvedScreenSlot(
    DesktopScreenSlot Slot,
    DesktopMonitorInfo Monitor,
    DesktopWindowBounds Bounds,
    bool UsedFallbackMonitor);

public sealed record DesktopScreenLayoutProfile(
    string Key,
    string Label,
    IReadOnlyList<DesktopScreenProfileSlot> Slots,
    bool SysopOnly = false)
{
    public static IReadOnlyList<DesktopScreenLayoutProfile> Presets => PresetList;

    /// <summary>
    /// The sysop-only preset is filtered out unless allowSysopProfiles is true.
    /// </summary>
    public static IReadOnlyList<DesktopScreenLayoutProfile> VisiblePresets(bool allowSysopProfiles) =>
        PresetList.Where(profile => allowSysopProfiles || !profile.SysopOnly).ToList();

    /// <summary>
    /// The key is trimmed and lowercased, so matching ignores case and surrounding spaces; a null,
    /// blank or unknown key falls back to the first preset.
    /// </summary>
    public static DesktopScreenLayoutProfile Resolve(string? key)
    {
        var cleanKey = Clean(key).ToLowerInvariant();
        return PresetList.FirstOrDefault(profile => profile.Key == cleanKey) ?? PresetList[0];
    }

    public DesktopScreenLayout CreateLayout(IEnumerable<DesktopMonitorInfo> availableMonitors, bool restoreOnStartup)
    {
        var monitors = availableMonitors
            .Select(monitor => monitor.Normalized())
            .Where(monitor => !string.IsNullOrWhiteSpace(monitor.DeviceName))
            .ToList();
        // This guarantees that MonitorForSlot always has at least one monitor to index into.
        if (monitors.Count == 0) monitors.Add(DesktopMonitorInfo.FallbackPrimary());

        // Slots beyond DesktopScreenLayout.MaxScreens are ignored. Slot numbers are 1-based, and
        // each window fills its monitor's working area.
        var assigned = Slots.Take(DesktopScreenLayout.MaxScreens).Select((slot, index) =>
        {
            var monitor = MonitorForSlot(monitors, index);
            var workspace = DesktopScreenWorkspace.Resolve(slot.WorkspaceKey);
            return new DesktopScreenSlot
            {
                SlotNumber = index + 1,
                Enabled = true,
                Title = string.IsNullOrWhiteSpace(slot.Title) ? workspace.Label : slot.Title.Trim(),
                WorkspaceKey = workspace.Key,
                Url = workspace.Url,
                MonitorDeviceName = monitor.DeviceName,
                Bounds = monitor.WorkingArea
            };
        }).ToList();

        return new DesktopScreenLayout
        {
            Enabled = true,
            RestoreOnStartup = restoreOnStartup,
            ProfileKey = Key,
            Slots = assigned
        }.Normalized();
    }

    private static DesktopMonitorInfo MonitorForSlot(IReadOnlyList<DesktopMonitorInfo> monitors, int slotIndex)
    {
        // With two monitors and three slots, indices 0 and 1 take monitors 0 and 1. Index 2 goes
        // to the monitor flagged primary, or to monitor 0 if none is flagged.
        if (slotIndex < monitors.Count) return monitors[slotIndex];
        return monitors.FirstOrDefault(monitor => monitor.Primary) ?? monitors[0];
    }

    private static string Clean(string? value) => (value ?? string.Empty).Trim();

    public override string ToString() => Label;

    /// <summary>
    /// Order matters, because Resolve falls back to the first entry (dispatch) when no key matches.
    /// </summary>
    private static readonly IReadOnlyList<DesktopScreenLayoutProfile> PresetList =
    [
        new("dispatch", "Dispatch Mode",
        [
            new DesktopScreenProfileSlot("Command Center", "dashboard"),
            new DesktopScreenProfileSlot("Fleet Command Map", "command-map"),
            new DesktopScreenProfileSlot("Team Chat", "team-chat")
        ]),
        new("maintenance", "Maintenance Mode",
        [
            new DesktopScreenProfileSlot("Maintenance", "maintenance"),
            new DesktopScreenProfileSlot("Service Records", "service-records"),
            new DesktopScreenProfileSlot("DQF Documents", "dqf-documents")
        ]),
        new("fuel-ifta", "Fuel / IFTA Mode",
        [
            new DesktopScreenProfileSlot("Fuel Management", "fuel"),
            new DesktopScreenProfileSlot("Daily Trip Reports", "daily-trips"),
            new DesktopScreenProfileSlot("Reports", "reports")
        ]),
        new("compliance", "Compliance Mode",
        [
            new DesktopScreenProfileSlot("Driver Management", "driver-management"),
            new DesktopScreenProfileSlot("Compliance Vault", "compliance"),
            new DesktopScreenProfileSlot("DQF Documents", "dqf-documents")
        ]),
        new("sysop", "Sysop Mode",
        [
            new DesktopScreenProfileSlot("System Operations", "system-operations"),
            new DesktopScreenProfileSlot("Reports", "reports"),
            new DesktopScreenProfileSlot("Help Center", "help-center")
        ], SysopOnly: true)
    ];
}

public sealed record DesktopScreenProfileSlot(string Title, string WorkspaceKey);
