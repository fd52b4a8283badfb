/*
 * Hosts one embedded Chromium browser for a single screen slot inside a WinForms window, with a
 * status strip that reports loading, navigation, download and error messages. The constructor
 * wires the browser's handlers to private callbacks that can run off the UI thread, so each
 * callback either marshals itself with BeginInvoke or checks IsDisposed before posting work.
 * ApplyResolvedSlot places the window, sets its title and restarts the auto-refresh timer. User
 * moves and resizes are reported through WindowBoundsChanged and closing through WindowClosed,
 * both keyed by slot number.
 */
using System.Drawing;
using CefSharp;
using CefSharp.WinForms;

namespace TelteZo.Desktop;

public sealed class DesktopScreenWindow : Form
{
    private readonly System.Windows.Forms.Timer _refreshTimer = new();
    private readonly ToolStripStatusLabel _statusLabel = new("Loading PRIVETIX Fleet");
    private readonly ChromiumWebBrowser _browser;
    private readonly Action<string> _openExternalUrl;
    private readonly Func<Keys, bool>? _processHotKey;
    /// <summary>
    /// True only while ApplyResolvedSlot assigns Bounds and WindowState, so placement done by code
    /// is not echoed back as a user move.
    /// </summary>
    private bool _suppressBoundsEvents;
    /// <summary>
    /// Set by UpdateLoadingState; the refresh timer skips its tick while this is true, so a reload
    /// never cuts into a load already in progress.
    /// </summary>
    private bool _isLoading;

    public DesktopScreenWindow(
        DesktopResolvedScreenSlot resolvedSlot,
        Action<string> openExternalUrl,
        Func<Keys, bool>? processHotKey = null)
    {
        Slot = resolvedSlot.Slot;
        _openExternalUrl = openExternalUrl;
        _processHotKey = processHotKey;
        Text = ScreenTitle(Slot);
        StartPosition = FormStartPosition.Manual;
        MinimumSize = new Size(760, 520);
        ShowIcon = true;
        // ExtractAssociatedIcon can return null, and in that case the form keeps its default icon.
        var executableIcon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
        if (executableIcon != null)
        {
            Icon = executableIcon;
        }

        var statusStrip = new StatusStrip();
        statusStrip.Items.Add(_statusLabel);
        _browser = new ChromiumWebBrowser(Slot.Url, null)
        {
            Dock = DockStyle.Fill,
            KeyboardHandler = new DesktopBrowserKeyboardHandler(ProcessBrowserHotKey),
            RequestHandler = new DesktopBrowserRequestHandler(OpenExternalUrl, ShowBrowserHttpError),
            LifeSpanHandler = new DesktopBrowserLifeSpanHandler(OpenInternalUrl, OpenExternalUrl),
            DownloadHandler = new DesktopBrowserDownloadHandler(
                UpdateDownloadStatus,
                OpenDownloadedFile)
        };
        // LoadingStateChanged arrives off the UI thread, so the handler posts the update to the
        // form thread and stops once the form is disposed, because BeginInvoke on a disposed form
        // would throw.
        _browser.LoadingStateChanged += (_, args) =>
        {
            if (IsDisposed)
            {
                return;
            }

            BeginInvoke(() => UpdateLoadingState(args.IsLoading));
        };
        _browser.LoadError += Browser_LoadError;
        _refreshTimer.Tick += RefreshTimer_Tick;
        Controls.Add(_browser);
        Controls.Add(statusStrip);
        // LocationChanged and SizeChanged are subscribed only after this call, so the first
        // placement raises no WindowBoundsChanged.
        ApplyResolvedSlot(resolvedSlot);

        LocationChanged += (_, _) => PublishBoundsChanged();
        SizeChanged += (_, _) => PublishBoundsChanged();
        // The timer is stopped and disposed before closure is announced, so no refresh tick can
        // run against the closing form.
        FormClosed += (_, _) =>
        {
            _refreshTimer.Stop();
            _refreshTimer.Dispose();
            WindowClosed?.Invoke(this, new DesktopScreenWindowClosedEventArgs(Slot.SlotNumber));
        };
    }

    public event EventHandler<DesktopScreenWindowBoundsChangedEventArgs>? WindowBoundsChanged;
    public event EventHandler<DesktopScreenWindowClosedEventArgs>? WindowClosed;
    public DesktopScreenSlot Slot { get; private set; }

    /// <summary>
    /// Can be called again on an open window to move it to a new slot. WindowState is reset to
    /// Normal first so that assigning Bounds moves the restored window. The window is then
    /// maximized if its bounds cover the whole working area: for example, bounds of 1920x1080 on a
    /// monitor whose working area is 1920x1040 end up maximized.
    /// </summary>
    public void ApplyResolvedSlot(DesktopResolvedScreenSlot resolvedSlot)
    {
        Slot = resolvedSlot.Slot;
        Text = ScreenTitle(Slot);
        _suppressBoundsEvents = true;

        try
        {
            WindowState = FormWindowState.Normal;
            Bounds = ToRectangle(resolvedSlot.Bounds);
            if (Bounds.Width >= resolvedSlot.Monitor.WorkingArea.Width &&
                Bounds.Height >= resolvedSlot.Monitor.WorkingArea.Height)
            {
                WindowState = FormWindowState.Maximized;
            }

            _statusLabel.Text = resolvedSlot.UsedFallbackMonitor
                ? "Monitor not found. Opened on " + resolvedSlot.Monitor.DisplayName + "."
                : "Ready on " + resolvedSlot.Monitor.DisplayName + ".";
            ApplyRefreshInterval(Slot.RefreshIntervalSeconds);
        }
        finally
        {
            // Cleared in finally so an exception during placement cannot leave bounds events muted
            // for good.
            _suppressBoundsEvents = false;
        }
    }

    /// <summary>
    /// Public entry point that funnels into OpenInternalUrl, which normalizes the URL and marshals
    /// the load to the UI thread.
    /// </summary>
    public void LoadInternalUrl(string url)
    {
        OpenInternalUrl(url);
    }

    /// <summary>
    /// From another thread it re-posts itself to the UI thread. It then restores a minimized
    /// window, shows, raises and activates it, and gives keyboard focus to the browser.
    /// </summary>
    public void FocusScreenWindow()
    {
        if (IsDisposed)
        {
            return;
        }

        if (InvokeRequired)
        {
            BeginInvoke(new Action(FocusScreenWindow));
            return;
        }

        if (WindowState == FormWindowState.Minimized)
        {
            WindowState = FormWindowState.Normal;
        }

        Show();
        BringToFront();
        Activate();
        _browser.Focus();
    }

    /// <summary>
    /// A zero or negative interval leaves the timer stopped, which turns auto-refresh off.
    /// Otherwise seconds are converted to milliseconds, so 30 becomes 30000.
    /// </summary>
    private void ApplyRefreshInterval(int refreshIntervalSeconds)
    {
        _refreshTimer.Stop();
        if (refreshIntervalSeconds <= 0)
        {
            return;
        }

        _refreshTimer.Interval = refreshIntervalSeconds * 1000;
        _refreshTimer.Start();
    }

    private void RefreshTimer_Tick(object? sender, EventArgs e)
    {
        if (IsDisposed || _isLoading)
        {
            return;
        }

        _statusLabel.Text = "Auto-refreshing " + ScreenTitle(Slot) + "...";
        _browser.Reload();
    }

    /// <summary>
    /// If NormalizeInternalUrl throws, the catch clears the loading state and shows the exception
    /// message instead of navigating.
    /// </summary>
    private void OpenInternalUrl(string url)
    {
        if (InvokeRequired)
        {
            BeginInvoke(() => OpenInternalUrl(url));
            return;
        }

        try
        {
            var normalized = DesktopBrowserPolicy.NormalizeInternalUrl(url);
            UpdateLoadingState(true);
            _browser.Load(normalized.ToString());
            _statusLabel.Text = "Opened " + normalized;
        }
        catch (Exception ex)
        {
            UpdateLoadingState(false);
            _statusLabel.Text = ex.Message;
        }
    }

    /// <summary>
    /// Blank URLs are dropped before any thread marshalling. The injected opener runs on the UI
    /// thread, and any failure it raises is shown in the status bar instead of being propagated.
    /// </summary>
    private void OpenExternalUrl(string url)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return;
        }

        if (InvokeRequired)
        {
            BeginInvoke(() => OpenExternalUrl(url));
            return;
        }

        try
        {
            _openExternalUrl(url);
            _statusLabel.Text = "Opened outside link in the default browser: " + url;
        }
        catch (Exception ex)
        {
            _statusLabel.Text = "Unable to open outside link: " + ex.Message;
        }
    }

    /// <summary>
    /// Called by the request handler when an HTTP error occurs. External URLs are skipped, and so
    /// is the offline page itself, so the offline page is never replaced by another copy of itself.
    /// </summary>
    private void ShowBrowserHttpError(string failedUrl, int httpStatusCode, string? statusText)
    {
        if (!DesktopBrowserPolicy.IsInternalUrl(failedUrl))
        {
            return;
        }

        if (string.Equals(failedUrl, DesktopOfflinePage.OfflinePageUrl, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        // For example, 503 with "Service Unavailable" gives "HTTP 503 - Service Unavailable", and
        // 503 with blank status text gives just "HTTP 503".
        var details = string.IsNullOrWhiteSpace(statusText)
            ? "HTTP " + httpStatusCode
            : "HTTP " + httpStatusCode + " - " + statusText;
        // The page is rendered on the calling thread and only the load is posted. IsDisposed is
        // checked again inside the lambda because the form may close between posting and running.
        var offlineHtml = DesktopOfflinePage.Render(failedUrl, details);
        if (IsDisposed)
        {
            return;
        }

        BeginInvoke(() =>
        {
            if (IsDisposed)
            {
                return;
            }

            UpdateLoadingState(false);
            _browser.LoadHtml(offlineHtml, DesktopOfflinePage.OfflinePageUrl);
        });
    }

    /// <summary>
    /// Only failures in the main frame are handled. Aborted errors are ignored because they come
    /// from navigations that were cancelled or replaced. The same internal-URL and offline-page
    /// filters as for HTTP errors apply, and the browser's error text becomes the details.
    /// </summary>
    private void Browser_LoadError(object? sender, LoadErrorEventArgs args)
    {
        if (args.Frame is null || !args.Frame.IsMain)
        {
            return;
        }

        if (args.ErrorCode == CefErrorCode.Aborted)
        {
            return;
        }

        if (!DesktopBrowserPolicy.IsInternalUrl(args.FailedUrl))
        {
            return;
        }

        if (string.Equals(args.FailedUrl, DesktopOfflinePage.OfflinePageUrl, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        var offlineHtml = DesktopOfflinePage.Render(args.FailedUrl, args.ErrorText);
        if (IsDisposed)
        {
            return;
        }

        BeginInvoke(() =>
        {
            if (IsDisposed)
            {
                return;
            }

            UpdateLoadingState(false);
            _browser.LoadHtml(offlineHtml, DesktopOfflinePage.OfflinePageUrl);
        });
    }

    /// <summary>
    /// Returns true only when the key is a desktop hot key, a handler was supplied and the form is
    /// still alive. The handler runs later on the UI thread, so its return value is discarded and
    /// the browser is told the key was handled.
    /// </summary>
    private bool ProcessBrowserHotKey(Keys keyData)
    {
        if (!DesktopBrowserKeyboardHandler.IsDesktopHotKey(keyData))
        {
            return false;
        }

        // Copied to a local so the posted lambda captures the same delegate that was checked for
        // null here.
        var processHotKey = _processHotKey;
        if (processHotKey is null)
        {
            return false;
        }

        if (IsDisposed)
        {
            return false;
        }

        BeginInvoke(() => processHotKey(keyData));
        return true;
    }

    /// <summary>
    /// Shows "Loading Data" during a load and the browser's current address after it. Callers in
    /// this class reach it only on the UI thread.
    /// </summary>
    private void UpdateLoadingState(bool isLoading)
    {
        if (IsDisposed)
        {
            return;
        }

        _isLoading = isLoading;

        _statusLabel.Text = isLoading ? "Loading Data" : _browser.Address;
    }

    /// <summary>
    /// Download callbacks can arrive off the UI thread, so the status text is set only after
    /// marshalling.
    /// </summary>
    private void UpdateDownloadStatus(string message)
    {
        if (InvokeRequired)
        {
            BeginInvoke(() => UpdateDownloadStatus(message));
            return;
        }

        _statusLabel.Text = message;
    }

    /// <summary>
    /// Checks that the file still exists and then opens it with the shell's default program through
    /// UseShellExecute. A missing file or a launch failure is reported in the status bar.
    /// </summary>
    private void OpenDownloadedFile(string path)
    {
        if (InvokeRequired)
        {
            BeginInvoke(() => OpenDownloadedFile(path));
            return;
        }

        try
        {
            if (!System.IO.File.Exists(path))
            {
                _statusLabel.Text = "Downloaded file was not found: " + path;
                return;
            }

            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(path)
            {
                UseShellExecute = true
            });
            _statusLabel.Text = "Downloaded and opened: " + path;
        }
        catch (Exception ex)
        {
            _statusLabel.Text = "Downloaded file, but Windows could not open it: " + ex.Message;
        }
    }

    private void PublishBoundsChanged()
    {
        if (_suppressBoundsEvents || IsDisposed)
        {
            return;
        }

        // When the window is maximized or minimized, RestoreBounds is published instead of Bounds,
        // so listeners always receive the normal-window rectangle.
        var bounds = WindowState == FormWindowState.Normal
            ? Bounds
            : RestoreBounds;
        WindowBoundsChanged?.Invoke(
            this,
            new DesktopScreenWindowBoundsChangedEventArgs(
                Slot.SlotNumber,
                new DesktopWindowBounds(bounds.X, bounds.Y, bounds.Width, bounds.Height)));
    }

    /// <summary>
    /// A blank title falls back to the slot number, so slot 3 with no title gets a title ending in
    /// "Screen 3". Otherwise the trimmed title is used.
    /// </summary>
    private static string ScreenTitle(DesktopScreenSlot slot)
    {
        return string.IsNullOrWhiteSpace(slot.Title)
            ? "PRIVETIX Fleet Screen " + slot.SlotNumber
            : "PRIVETIX Fleet - " + slot.Title.Trim();
    }

    private static Rectangle ToRectangle(DesktopWindowBounds bounds)
    {
        // Bounds go through Normalized() before being turned into the Rectangle that is assigned
        // to the form.
        var normalized = bounds.Normalized();
        return new Rectangle(normalized.X, normalized.Y, normalized.Width, normalized.Height);
    }
}

public sealed record DesktopScreenWindowClosedEventArgs(int SlotNumber);
public sealed record DesktopScreenWindowBoundsChangedEventArgs(int SlotNumber, DesktopWindowBounds Bounds);
