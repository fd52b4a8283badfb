/*
 * Keeps one screen window per layout slot number in step with a layout that has been matched
 * against the detected monitors, and reports the layout through the save callback. OpenLayout is
 * the main path: it normalizes the layout and resolves its slots, closes windows whose slots are
 * gone, then updates or creates the rest and saves. Windows report back through two events: a
 * bounds change rewrites that slot in _layout and saves at once, and a close drops the window's
 * entry. The _windows map and _layout are shared by every path, and _closingAll tells the close
 * handler to ignore closes while CloseAll runs.
 */
namespace TelteZo.Desktop;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

public sealed class DesktopMultiScreenManager : IDisposable
{
    private readonly Action<DesktopScreenLayout> _saveLayout;
    private readonly Action<string> _openExternalUrl;
    private readonly Func<Keys, bool>? _processHotKey;
    /// <summary>
    /// Keyed by slot number, so a slot has at most one window; entries can go stale when a window
    /// is disposed outside this class, and FocusScreen and OpenOrUpdateWindow prune those.
    /// </summary>
    private readonly Dictionary<int, DesktopScreenWindow> _windows = new();
    private DesktopScreenLayout _layout;
    /// <summary>
    /// True only inside CloseAll, so ScreenWindow_WindowClosed leaves the map alone while CloseAll
    /// is working through it.
    /// </summary>
    private bool _closingAll;

    public DesktopMultiScreenManager(DesktopScreenLayout layout, Action<DesktopScreenLayout> saveLayout, Action<string> openExternalUrl, Func<Keys, bool>? processHotKey = null)
    {
        // A null layout falls back to the default, and everything after this line works on the
        // normalized copy.
        _layout = (layout ?? DesktopScreenLayout.CreateDefault()).Normalized();
        _saveLayout = saveLayout;
        _openExternalUrl = openExternalUrl;
        _processHotKey = processHotKey;
    }

    public IReadOnlyDictionary<int, DesktopScreenWindow> Windows => _windows;

    /// <summary>
    /// Each screen's working area becomes the monitor bounds, and blank device names get a
    /// one-based placeholder: a third screen with no name becomes DISPLAY3, labelled Display 3
    /// unless it is the primary.
    /// </summary>
    public static IReadOnlyList<DesktopMonitorInfo> DetectMonitors()
    {
        var monitors = Screen.AllScreens
            .Select((screen, index) => new DesktopMonitorInfo(
                string.IsNullOrWhiteSpace(screen.DeviceName) ? $"DISPLAY{index + 1}" : screen.DeviceName,
                screen.Primary ? "Primary Display" : $"Display {index + 1}",
                screen.Primary,
                new DesktopWindowBounds(screen.WorkingArea.X, screen.WorkingArea.Y, screen.WorkingArea.Width, screen.WorkingArea.Height)))
            .ToList();
        // The list is never empty, so MoveAllToPrimary can index monitors[0] without a range
        // check.
        if (monitors.Count == 0)
        {
            monitors.Add(DesktopMonitorInfo.FallbackPrimary());
        }

        return monitors;
    }

    public void OpenLayout(DesktopScreenLayout layout, IEnumerable<DesktopMonitorInfo>? monitors = null)
    {
        _layout = (layout ?? DesktopScreenLayout.CreateDefault()).Normalized();
        var resolved = _layout.ResolveSlots(monitors ?? DetectMonitors());
        var activeSlotNumbers = resolved.Select(resolvedSlot => resolvedSlot.Slot.SlotNumber).ToHashSet();

        // The keys are copied with ToList because CloseWindow removes entries, and changing a
        // Dictionary while enumerating its keys throws.
        foreach (var staleSlotNumber in _windows.Keys.Where(slotNumber => !activeSlotNumbers.Contains(slotNumber)).ToList())
        {
            CloseWindow(staleSlotNumber);
        }

        foreach (var resolvedSlot in resolved)
        {
            OpenOrUpdateWindow(resolvedSlot);
        }

        // Saving comes last, so the callback receives the normalized layout that the windows were
        // just built from.
        SaveLayout();
    }

    public void CloseAll()
    {
        _closingAll = true;
        try
        {
            foreach (var slotNumber in _windows.Keys.ToList())
            {
                CloseWindow(slotNumber);
            }
        }
        finally
        {
            _closingAll = false;
            // Clearing in finally empties the map even if closing a window throws partway through.
            _windows.Clear();
        }
    }

    public void MoveAllToPrimary()
    {
        var monitors = DetectMonitors();
        // If no monitor is flagged primary, the first detected one is used.
        var primary = monitors.FirstOrDefault(monitor => monitor.Primary) ?? monitors[0];
        var normalized = _layout.Normalized();
        // Every slot gets the primary's device name and full working area, so all windows land on
        // that one display with the same bounds.
        var updatedSlots = normalized.Slots.Select(slot => slot with
        {
            MonitorDeviceName = primary.DeviceName,
            Bounds = primary.WorkingArea
        }).ToList();
        OpenLayout(normalized with { Slots = updatedSlots }, monitors);
    }

    public bool FocusScreen(int slotNumber)
    {
        // A missing or disposed entry returns false, and Remove also clears out the disposed
        // entry; removing an absent key does nothing.
        if (!_windows.TryGetValue(slotNumber, out var window) || window.IsDisposed)
        {
            _windows.Remove(slotNumber);
            return false;
        }

        window.FocusScreenWindow();
        return true;
    }

    public void Dispose()
    {
        CloseAll();
    }

    private void OpenOrUpdateWindow(DesktopResolvedScreenSlot resolvedSlot)
    {
        // A disposed entry is dropped and control falls through to build a new window for the
        // slot.
        if (_windows.TryGetValue(resolvedSlot.Slot.SlotNumber, out var existing))
        {
            if (existing.IsDisposed)
            {
                _windows.Remove(resolvedSlot.Slot.SlotNumber);
            }
            else
            {
                // A changed slot address is loaded; an unchanged one keeps the window's page.
                var urlChanged = existing.Slot.Url != resolvedSlot.Slot.Url;
                // urlChanged is computed before this call, so it compares against the slot the
                // window held before this update.
                existing.ApplyResolvedSlot(resolvedSlot);
                if (urlChanged)
                {
                    existing.LoadInternalUrl(resolvedSlot.Slot.Url);
                }

                existing.Show();
                existing.BringToFront();
                return;
            }
        }

        var window = new DesktopScreenWindow(resolvedSlot, _openExternalUrl, _processHotKey);
        // The handlers are attached before the window is stored and shown, so moves and closes
        // from the first display onward reach this manager.
        window.WindowBoundsChanged += ScreenWindow_WindowBoundsChanged;
        window.WindowClosed += ScreenWindow_WindowClosed;
        _windows[resolvedSlot.Slot.SlotNumber] = window;
        window.Show();
    }

    private void CloseWindow(int slotNumber)
    {
        if (!_windows.TryGetValue(slotNumber, out var window))
        {
            return;
        }

        // Unsubscribing before Close stops the window's own closing from calling back into the
        // handlers while its entry is being removed.
        window.WindowBoundsChanged -= ScreenWindow_WindowBoundsChanged;
        window.WindowClosed -= ScreenWindow_WindowClosed;
        _windows.Remove(slotNumber);
        if (!window.IsDisposed)
        {
            window.Close();
        }
    }

    /// <summary>
    /// Only the slot whose number matches the event is replaced, with its bounds normalized, and
    /// the layout is saved on every report.
    /// </summary>
    private void ScreenWindow_WindowBoundsChanged(object? sender, DesktopScreenWindowBoundsChangedEventArgs args)
    {
        var normalized = _layout.Normalized();
        var updatedSlots = normalized.Slots.Select(slot => slot.SlotNumber == args.SlotNumber
            ? slot with { Bounds = args.Bounds.Normalized() }
            : slot).ToList();
        _layout = normalized with { Slots = updatedSlots };
        SaveLayout();
    }

    private void ScreenWindow_WindowClosed(object? sender, DesktopScreenWindowClosedEventArgs args)
    {
        if (_closingAll)
        {
            return;
        }

        _windows.Remove(args.SlotNumber);
    }

    /// <summary>
    /// Normalizing again here means the callback always receives a normalized layout, whichever
    /// path changed _layout.
    /// </summary>
    private void SaveLayout()
    {
        _layout = _layout.Normalized();
        _saveLayout(_layout);
    }
}
