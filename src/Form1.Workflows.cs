using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO.Compression;
using System.Media;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text.Json;
using CefSharp;
using CefSharp.WinForms;

namespace TelteZo.Desktop;

public partial class Form1 : Form
{
    private async Task UpdateChatAwarenessAsync(bool allowNotify)
    {
        // This re-entrancy guard lets overlapping calls (a timer tick plus the chat-form close
        // handler) return without polling. It works without a lock because every caller runs on
        // the UI thread and the flag is read before the first await.
        if (_chatAwarenessBusy)
        {
            return;
        }

        _chatAwarenessBusy = true;

        try
        {
            var token = _installedToken ?? LoadInstalledToken();
            if (token is null || string.IsNullOrWhiteSpace(token.Token))
            {
                UpdateChatUnreadDisplay(0);
                // Clearing the primed flag means the first successful poll after a token is
                // installed only records a baseline and does not alert.
                _chatAwarenessPrimed = false;
                return;
            }

            var client = new DesktopApiClient(_settings);
            var response = await client.GetChatThreadsAsync(token.Token, CancellationToken.None);
            if (!response.Ok)
            {
                // A failed response leaves the previous counts and primed state unchanged, so the
                // next good poll compares against the last known values.
                return;
            }

            // Negative unread counts from the server are clamped to 0 so they cannot lower the
            // total. For example, counts 3, -1 and 2 give 5.
            var unreadCount = response.Threads.Sum(thread => Math.Max(0, thread.UnreadCount));
            // The alert names the unread thread with the highest LatestMessageId. When nothing is
            // unread this is null, and latestMessageId falls back to 0.
            var latestThread = response.Threads
                .Where(thread => thread.UnreadCount > 0)
                .OrderByDescending(thread => thread.LatestMessageId)
                .FirstOrDefault();
            var latestMessageId = latestThread?.LatestMessageId ?? 0;
            UpdateChatUnreadDisplay(unreadCount);

            // Notify only after at least one earlier successful poll has set the baseline, so the
            // first poll after start or re-sign-in never alerts. Both the unread total and the
            // newest message id must rise: a rise in the count alone (for example an old thread
            // marked unread again) stays silent.
            if (_chatAwarenessPrimed
                && allowNotify
                && unreadCount > _lastChatUnreadCount
                && latestMessageId > _lastChatLatestMessageId
                && !TeamChatIsActive()
                && ShouldShowChatNotification(response.NotificationPreferences))
            {
                // The thread id is remembered so a click on the balloon can open this thread. It
                // is 0 when no unread thread was found.
                _lastChatNotificationThreadId = latestThread?.Id ?? 0;
                var body = latestThread is null
                    ? "New team chat message"
                    : $"New message: {latestThread.DisplayName}";

                chatNotifyIcon.BalloonTipTitle = "PRIVETIX Fleet Team Chat";
                chatNotifyIcon.BalloonTipText = body;
                chatNotifyIcon.ShowBalloonTip(5000);
                if (ShouldPlayChatNotification(response.NotificationPreferences))
                {
                    SystemSounds.Exclamation.Play();
                }
            }

            _lastChatUnreadCount = unreadCount;
            // Taking the max keeps the baseline from falling when threads are read and
            // latestMessageId drops to 0. Without it, the next unread message in an older thread
            // would look new and trigger an alert again.
            _lastChatLatestMessageId = Math.Max(_lastChatLatestMessageId, latestMessageId);
            _chatAwarenessPrimed = true;
        }
        catch
        {
            // Keep the desktop app usable if chat polling has a transient server/network problem.
        }
        finally
        {
            _chatAwarenessBusy = false;
        }
    }

    private void UpdateChatUnreadDisplay(int unreadCount)
    {
        teamChatToolStripMenuItem.Text = unreadCount > 0
            ? $"Team Chat ({unreadCount})"
            : "Team Chat";
        chatNotifyIcon.Text = unreadCount > 0
            ? $"PRIVETIX Fleet Team Chat ({unreadCount})"
            : "PRIVETIX Fleet Team Chat";
    }

    private static bool ShouldShowChatNotification(DesktopNotificationPreferences preferences)
    {
        return preferences.DesktopChatAlertsEnabled && !preferences.ChatQuietHoursActive;
    }

    private static bool ShouldPlayChatNotification(DesktopNotificationPreferences preferences)
    {
        // A sound plays only when the alert itself would be shown, so quiet hours or disabled
        // alerts also mute it.
        return ShouldShowChatNotification(preferences) && preferences.ChatSoundEnabled;
    }

    private bool TeamChatIsActive()
    {
        var form = _chatForm;
        // The chat counts as active only when its form exists, is visible and holds focus. A
        // minimized or background chat window still gets alerts.
        return form is not null
            && !form.IsDisposed
            && form.Visible
            && (form.ContainsFocus || form.Focused);
    }

    private void OpenTeamChat(int? threadId = null)
    {
        if (_chatForm is null || _chatForm.IsDisposed)
        {
            _chatForm = new DesktopChatForm(_settings)
            {
                StartPosition = FormStartPosition.CenterParent,
                Icon = Icon
            };
            // Closing the chat drops the reference so the next open builds a new form. It also
            // polls again without notifying, so the unread badge reflects what was read while the
            // chat was open.
            _chatForm.FormClosed += (_, _) =>
            {
                _chatForm = null;
                _ = UpdateChatAwarenessAsync(false);
            };
            _chatForm.Show(this);
        }
        else
        {
            if (_chatForm.WindowState == FormWindowState.Minimized)
            {
                _chatForm.WindowState = FormWindowState.Normal;
            }

            _chatForm.Show();
            _chatForm.BringToFront();
            _chatForm.Activate();
        }

        // `is > 0` filters out both null and non-positive ids, such as the 0 stored when no unread
        // thread was found.
        if (threadId is > 0)
        {
            _chatForm.ActivateThread(threadId.Value);
        }
    }

    private void SetTokenBusy(string statusText)
    {
        lblLoginLight.BackColor = Color.Goldenrod;
        lblStatus.Text = statusText;
    }

    private void SaveCurrentSettings()
    {
        _settings = SettingsFromForm();
        DesktopSettingsStore.Save(_settings);
    }

    private void SaveMultiScreenLayout(DesktopScreenLayout layout)
    {
        // The layout is normalized before it is stored, so the settings never hold an unnormalized
        // layout.
        _settings = _settings with { MultiScreenLayout = layout.Normalized() };
        DesktopSettingsStore.Save(_settings);
    }

    private void OpenSavedMultiScreenLayout(bool requireStartupPreference = false)
    {
        var layout = _settings.MultiScreenLayout.Normalized();
        // At startup a saved layout is only restored when the user chose that. An explicit open
        // ignores the preference.
        if (requireStartupPreference && !layout.RestoreOnStartup)
        {
            return;
        }

        // A disabled layout closes any open slot windows instead of leaving stale ones on screen.
        if (!layout.Enabled)
        {
            _multiScreenManager?.CloseAll();
            return;
        }

        _multiScreenManager?.OpenLayout(layout);
    }

    private void FocusMultiScreenSlot(int slotNumber)
    {
        if (_multiScreenManager?.FocusScreen(slotNumber) == true)
        {
            txtResponse.Text = $"Focused multi-screen slot {slotNumber}.";
            return;
        }

        // If focusing fails, the saved layout is reopened once and the focus is retried before the
        // slot is reported as not open.
        OpenSavedMultiScreenLayout();
        if (_multiScreenManager?.FocusScreen(slotNumber) == true)
        {
            txtResponse.Text = $"Restored and focused multi-screen slot {slotNumber}.";
            return;
        }

        txtResponse.Text = $"Multi-screen slot {slotNumber} is not open.";
    }

    private void MoveAllMultiScreenWindowsToPrimary()
    {
        _multiScreenManager?.MoveAllToPrimary();
        txtResponse.Text = "Secondary screens moved to the primary monitor.";
    }

    /// <summary>
    /// This always reloads from disk and overwrites the cached token and error. A missing or
    /// unreadable file clears the cache to null, so callers that use `_installedToken ??` will read
    /// the disk again next time.
    /// </summary>
    private DesktopTokenFile? LoadInstalledToken()
    {
        var path = DesktopTokenFile.InstalledPath();
        _installedTokenPath = path;
        _installedTokenError = string.Empty;
        txtTokenPath.Text = File.Exists(path) ? path : "No token installed";

        if (!File.Exists(path))
        {
            _installedToken = null;
            return null;
        }

        try
        {
            _installedToken = DesktopTokenFile.Load(path);
            return _installedToken;
        }
        catch (InvalidOperationException ex)
        {
            _installedToken = null;
            // A loader message that already tells the user to re-import is shown as is. Any other
            // parse failure is replaced with a generic re-import instruction.
            _installedTokenError = ex.Message.Contains("Re-import", StringComparison.OrdinalIgnoreCase)
                ? ex.Message
                : "Installed token could not be read. Re-import privetix_token.privetix from your profile.";
            txtResponse.Text = _installedTokenError;
            return null;
        }
    }

    private async Task ValidateInstalledTokenAsync(bool userInitiated)
    {
        SetTokenBusy("Checking token...");

        try
        {
            var token = LoadInstalledToken();
            if (token is null)
            {
                UpdateSysopMenuVisibility(null);
                SetTokenIndicator(false, "No token installed");
                lblWelcome.Text = string.Empty;
                ShowLoginOverlay();
                if (userInitiated)
                {
                    txtResponse.Text = string.IsNullOrWhiteSpace(_installedTokenError)
                        ? "Import privetix_token.privetix from your profile first."
                        : _installedTokenError;
                }
                return;
            }

            // The server URL and API path from the token file replace the form values and are
            // saved before validation. This way the API client is built against the server the
            // token was issued for.
            if (!string.IsNullOrWhiteSpace(token.ServerUrl))
            {
                txtServerUrl.Text = token.ServerUrl.Trim();
            }

            if (!string.IsNullOrWhiteSpace(token.ApiPath))
            {
                txtApiPath.Text = token.ApiPath.Trim();
            }

            SaveCurrentSettings();

            var client = new DesktopApiClient(_settings);
            var status = await client.ValidateTokenAsync(token.Token, CancellationToken.None);
            SetTokenIndicator(status.Ok, status.Ok ? "Connected" : "Token failed");
            // On failure the sysop menu is hidden, so a rejected token never leaves elevated menu
            // items visible.
            UpdateSysopMenuVisibility(status.Ok ? status.User : null);
            lblWelcome.Text = status.Ok ? $"Welcome, {status.User?.Name ?? status.User?.Email ?? "User"}" : string.Empty;
            txtResponse.Text = status.Ok
                ? $"{status.Message}{Environment.NewLine}API base: {_settings.EffectiveBaseUri()}"
                : !string.IsNullOrWhiteSpace(status.Error) ? status.Error : status.Message;

            if (status.Ok)
            {
                HideLoginOverlay();
                HideServerUpdateBox();
            }
            else
            {
                ShowLoginOverlay();
            }
        }
        catch (Exception ex)
        {
            UpdateSysopMenuVisibility(null);
            SetTokenIndicator(false, "Token failed");
            lblWelcome.Text = string.Empty;
            ShowLoginOverlay();
            // Errors are only written to the response box on a user-initiated check. Background
            // checks still update the indicator and overlay.
            if (userInitiated)
            {
                txtResponse.Text = ex.Message;
            }
        }
    }

    private async Task RefreshScannerDevicesAsync()
    {
        btnRefreshScanners.Enabled = false;
        txtResponse.Text = "Refreshing scanner list...";

        try
        {
            // This list is shared with the diagnostics view, which falls back to it when
            // enumeration fails, so it is replaced only once GetDevicesAsync has returned.
            var devices = await _scannerService.GetDevicesAsync(CancellationToken.None);
            _scannerDevices.Clear();
            _scannerDevices.AddRange(devices);
            cboScannerDevices.Items.Clear();

            foreach (var device in _scannerDevices)
            {
                cboScannerDevices.Items.Add(device);
            }

            if (cboScannerDevices.Items.Count > 0)
            {
                SelectDefaultScanner(cboScannerDevices, _scannerDevices, _settings.FuelReceiptScannerName);
                txtResponse.Text = $"{cboScannerDevices.Items.Count} scanner{(cboScannerDevices.Items.Count == 1 ? string.Empty : "s")} found.";
                return;
            }

            txtResponse.Text = "No WIA scanners found. Confirm the scanner is connected and visible in Windows.";
        }
        catch (Exception ex)
        {
            txtResponse.Text = $"Scanner refresh failed: {ex.Message}";
        }
        finally
        {
            btnRefreshScanners.Enabled = true;
        }
    }

    private async Task RefreshInvoiceScannerDevicesAsync()
    {
        btnRefreshInvoiceScanners.Enabled = false;
        txtResponse.Text = "Refreshing scanner list...";

        try
        {
            var devices = await _scannerService.GetDevicesAsync(CancellationToken.None);
            cboInvoiceScannerDevices.Items.Clear();

            foreach (var device in devices)
            {
                cboInvoiceScannerDevices.Items.Add(device);
            }

            if (cboInvoiceScannerDevices.Items.Count > 0)
            {
                SelectDefaultScanner(cboInvoiceScannerDevices, devices, _settings.InvoiceReceivingScannerName);
                txtResponse.Text = $"{cboInvoiceScannerDevices.Items.Count} scanner{(cboInvoiceScannerDevices.Items.Count == 1 ? string.Empty : "s")} found.";
                return;
            }

            txtResponse.Text = "No WIA scanners found. Confirm the scanner is connected and visible in Windows.";
        }
        catch (Exception ex)
        {
            txtResponse.Text = $"Scanner refresh failed: {ex.Message}";
        }
        finally
        {
            btnRefreshInvoiceScanners.Enabled = true;
        }
    }

    private async Task RefreshDqfScannerDevicesAsync()
    {
        btnRefreshDqfScanners.Enabled = false;
        txtResponse.Text = "Refreshing scanner list...";

        try
        {
            var devices = await _scannerService.GetDevicesAsync(CancellationToken.None);
            cboDqfScannerDevices.Items.Clear();

            foreach (var device in devices)
            {
                cboDqfScannerDevices.Items.Add(device);
            }

            if (cboDqfScannerDevices.Items.Count > 0)
            {
                SelectDefaultScanner(cboDqfScannerDevices, devices, _settings.DqfDocumentScannerName);
                txtResponse.Text = $"{cboDqfScannerDevices.Items.Count} scanner{(cboDqfScannerDevices.Items.Count == 1 ? string.Empty : "s")} found.";
                return;
            }

            txtResponse.Text = "No WIA scanners found. Confirm the scanner is connected and visible in Windows.";
        }
        catch (Exception ex)
        {
            txtResponse.Text = $"Scanner refresh failed: {ex.Message}";
        }
        finally
        {
            btnRefreshDqfScanners.Enabled = true;
        }
    }

    private async Task LoadDqfDocumentOptionsAsync()
    {
        var token = LoadInstalledToken();
        if (token is null || string.IsNullOrWhiteSpace(token.Token))
        {
            cboDqfDrivers.Items.Clear();
            cboDqfDocumentTypes.Items.Clear();
            _dqfDocumentOptions.Clear();
            txtResponse.Text = "Import and validate privetix_token.privetix before loading DQF document choices.";
            return;
        }

        try
        {
            // The previous driver and document are remembered by id, so the selection survives the
            // reload. Index 0 is used when the previous driver is gone.
            var previousDriverId = (cboDqfDrivers.SelectedItem as DesktopDqfDriverOption)?.Id ?? 0;
            var previousDocumentId = (cboDqfDocumentTypes.SelectedItem as DesktopDqfDocumentOption)?.Id ?? 0;

            var client = new DesktopApiClient(_settings);
            var response = await client.GetDqfDocumentOptionsAsync(token.Token, CancellationToken.None);
            if (!response.Ok)
            {
                throw new InvalidOperationException(string.IsNullOrWhiteSpace(response.Error)
                    ? "Could not load DQF document choices."
                    : response.Error);
            }

            _dqfDocumentOptions.Clear();
            // Only documents with a positive id and driver id are kept. Items the server sends
            // without ids cannot be picked.
            _dqfDocumentOptions.AddRange(response.Documents.Where(document => document.Id > 0 && document.DriverId > 0));

            cboDqfDrivers.Items.Clear();
            foreach (var driver in response.Drivers.Where(driver => driver.Id > 0).OrderBy(driver => driver.Name))
            {
                cboDqfDrivers.Items.Add(driver);
            }

            if (cboDqfDrivers.Items.Count > 0)
            {
                var selectedDriverIndex = 0;
                for (var i = 0; i < cboDqfDrivers.Items.Count; i++)
                {
                    if (cboDqfDrivers.Items[i] is DesktopDqfDriverOption driver && driver.Id == previousDriverId)
                    {
                        selectedDriverIndex = i;
                        break;
                    }
                }

                // Setting SelectedIndex raises SelectedIndexChanged, which refills the document
                // types before the previous document is selected again below.
                cboDqfDrivers.SelectedIndex = selectedDriverIndex;
            }
            else
            {
                cboDqfDocumentTypes.Items.Clear();
            }

            SelectDqfDocumentOption(previousDocumentId);
            txtResponse.Text = cboDqfDrivers.Items.Count == 0
                ? "No driver DQF requirements are available. Add drivers to DQF Management first."
                : $"Loaded {cboDqfDrivers.Items.Count} driver{(cboDqfDrivers.Items.Count == 1 ? string.Empty : "s")} for DQF scanning.";
        }
        catch (Exception ex)
        {
            txtResponse.Text = $"DQF document choices failed to load: {ex.Message}";
        }
    }

    private void cboDqfDrivers_SelectedIndexChanged(object? sender, EventArgs e)
    {
        PopulateDqfDocumentTypes();
    }

    /// <summary>
    /// The document list is rebuilt from the cached options for the selected driver, sorted by
    /// category and then label. The first item is selected by default.
    /// </summary>
    private void PopulateDqfDocumentTypes()
    {
        cboDqfDocumentTypes.Items.Clear();

        if (cboDqfDrivers.SelectedItem is not DesktopDqfDriverOption driver)
        {
            return;
        }

        foreach (var document in _dqfDocumentOptions
            .Where(document => document.DriverId == driver.Id)
            .OrderBy(document => document.Category)
            .ThenBy(document => document.ItemLabel))
        {
            cboDqfDocumentTypes.Items.Add(document);
        }

        if (cboDqfDocumentTypes.Items.Count > 0)
        {
            cboDqfDocumentTypes.SelectedIndex = 0;
        }
    }

    private void SelectDqfDocumentOption(int documentId)
    {
        // An id of 0 means there was no earlier selection, so the default first item chosen by
        // PopulateDqfDocumentTypes stays selected.
        if (documentId <= 0 || cboDqfDocumentTypes.Items.Count == 0)
        {
            return;
        }

        for (var i = 0; i < cboDqfDocumentTypes.Items.Count; i++)
        {
            if (cboDqfDocumentTypes.Items[i] is DesktopDqfDocumentOption document && document.Id == documentId)
            {
                cboDqfDocumentTypes.SelectedIndex = i;
                return;
            }
        }
    }

    private DesktopDqfDocumentOption? SelectedDqfDocumentOption()
    {
        return cboDqfDocumentTypes.SelectedItem as DesktopDqfDocumentOption;
    }

    private void RefreshPendingFuelReceiptList()
    {
        lstFuelReceiptScans.Items.Clear();
        foreach (var item in _pendingFuelReceiptScans)
        {
            lstFuelReceiptScans.Items.Add($"{FormatUploadQueueStatus(item)} {item.FileName} - {item.ScannerName} - page {item.PageNumber}/{item.TotalPages}");
        }

        btnUploadFuelReceiptScans.Enabled = _pendingFuelReceiptScans.Count > 0;
        btnClearFuelReceiptScans.Enabled = _pendingFuelReceiptScans.Count > 0;
    }

    private async Task ClearPendingFuelReceiptScansAsync(bool deleteFiles)
    {
        // The persistent queue is cleared first and the in-memory list afterwards. If the queue
        // clear throws, the list still shows the items that were not removed.
        await _uploadQueue.ClearActiveAsync(DesktopUploadWorkflow.FuelReceipt, deleteFiles, CancellationToken.None);
        _pendingFuelReceiptScans.Clear();
        RefreshPendingFuelReceiptList();
        await RefreshUploadQueueStatusAsync();
    }

    private void RefreshPendingInvoiceList()
    {
        lstInvoiceScans.Items.Clear();
        foreach (var item in _pendingInvoiceScans)
        {
            lstInvoiceScans.Items.Add($"{FormatUploadQueueStatus(item)} {item.FileName} - {item.ScannerName} - page {item.PageNumber}/{item.TotalPages}");
        }

        btnUploadInvoiceScans.Enabled = _pendingInvoiceScans.Count > 0;
        btnClearInvoiceScans.Enabled = _pendingInvoiceScans.Count > 0;
    }

    private async Task ClearPendingInvoiceScansAsync(bool deleteFiles)
    {
        await _uploadQueue.ClearActiveAsync(DesktopUploadWorkflow.InvoiceReceiving, deleteFiles, CancellationToken.None);
        _pendingInvoiceScans.Clear();
        RefreshPendingInvoiceList();
        await RefreshUploadQueueStatusAsync();
    }

    private void RefreshPendingDqfList()
    {
        lstDqfScans.Items.Clear();
        foreach (var item in _pendingDqfScans)
        {
            lstDqfScans.Items.Add($"{FormatUploadQueueStatus(item)} {item.FileName} - {item.DriverName} - {item.DocumentLabel} - page {item.PageNumber}/{item.TotalPages}");
        }

        btnUploadDqfScans.Enabled = _pendingDqfScans.Count > 0;
        btnClearDqfScans.Enabled = _pendingDqfScans.Count > 0;
    }

    private async Task ClearPendingDqfScansAsync(bool deleteFiles)
    {
        await _uploadQueue.ClearActiveAsync(DesktopUploadWorkflow.DqfDocument, deleteFiles, CancellationToken.None);
        _pendingDqfScans.Clear();
        RefreshPendingDqfList();
        await RefreshUploadQueueStatusAsync();
    }

    private async Task ReloadUploadQueuesAsync()
    {
        var allItems = await _uploadQueue.HistoryAsync();
        // Failed items count as active along with pending ones, so they stay in the workflow lists
        // for retry. Uploaded items only appear in the summary counts.
        var active = allItems.Where(item => item.Status is DesktopUploadQueueStatus.Pending or DesktopUploadQueueStatus.Failed).ToList();

        _pendingFuelReceiptScans.Clear();
        _pendingFuelReceiptScans.AddRange(active.Where(item => item.Workflow == DesktopUploadWorkflow.FuelReceipt));

        _pendingInvoiceScans.Clear();
        _pendingInvoiceScans.AddRange(active.Where(item => item.Workflow == DesktopUploadWorkflow.InvoiceReceiving));

        _pendingDqfScans.Clear();
        _pendingDqfScans.AddRange(active.Where(item => item.Workflow == DesktopUploadWorkflow.DqfDocument));

        RefreshPendingFuelReceiptList();
        RefreshPendingInvoiceList();
        RefreshPendingDqfList();
        UpdateUploadQueueStatusLabel(allItems);
    }

    private async Task RefreshUploadQueueStatusAsync()
    {
        try
        {
            var items = await _uploadQueue.HistoryAsync();
            UpdateUploadQueueStatusLabel(items);
        }
        catch
        {
            uploadQueueStatusToolStripLabel.Text = "Queue: Check failed";
            uploadQueueStatusToolStripLabel.ForeColor = Color.Firebrick;
        }
    }

    private void UpdateUploadQueueStatusLabel(IReadOnlyCollection<DesktopUploadQueueItem> history)
    {
        uploadQueueStatusToolStripLabel.Text = FormatUploadQueueSummary(history);
        // The colour uses the most urgent state: any failed item shows red, otherwise any pending
        // item shows gold, otherwise teal.
        uploadQueueStatusToolStripLabel.ForeColor = history.Any(item => item.Status == DesktopUploadQueueStatus.Failed)
            ? Color.Firebrick
            : history.Any(item => item.Status == DesktopUploadQueueStatus.Pending)
                ? Color.DarkGoldenrod
                : Color.FromArgb(15, 118, 110);
    }

    private static string FormatUploadQueueSummary(IEnumerable<DesktopUploadQueueItem> items)
    {
        var list = items.ToList();
        var pending = list.Count(item => item.Status == DesktopUploadQueueStatus.Pending);
        var failed = list.Count(item => item.Status == DesktopUploadQueueStatus.Failed);
        var uploaded = list.Count(item => item.Status == DesktopUploadQueueStatus.Uploaded);

        // A queue with no pending, failed or uploaded items reads "Ready". Items in any other
        // status are not counted.
        if (pending == 0 && failed == 0 && uploaded == 0)
        {
            return "Queue: Ready";
        }

        var parts = new List<string>();
        if (pending > 0) parts.Add($"{pending} pending");
        if (failed > 0) parts.Add($"{failed} retry");
        if (uploaded > 0) parts.Add($"{uploaded} done");
        return "Queue: " + string.Join(", ", parts);
    }

    private async Task RefreshScannerDiagnosticsAsync()
    {
        btnRefreshScannerDiagnostics.Enabled = false;
        txtScannerDiagnostics.Text = "Refreshing scanner diagnostics...";

        var scannerError = string.Empty;
        IReadOnlyList<DesktopScannerDevice> devices;

        try
        {
            devices = await _scannerService.GetDevicesAsync(CancellationToken.None);
            _scannerDevices.Clear();
            _scannerDevices.AddRange(devices);
        }
        catch (Exception ex)
        {
            scannerError = ex.Message;
            devices = _scannerDevices.ToList();
        }

        try
        {
            // Reloading first keeps the workflow lists in step with the same queue history that
            // the report shows.
            await ReloadUploadQueuesAsync();
            var queueItems = await _uploadQueue.HistoryAsync();
            _scannerDiagnosticQueueItems.Clear();
            _scannerDiagnosticQueueItems.AddRange(queueItems);

            var report = DesktopScannerDiagnostics.RenderScannerDiagnosticReport(
                devices,
                _settings,
                queueItems,
                DateTimeOffset.Now);

            if (!string.IsNullOrWhiteSpace(scannerError))
            {
                report += $"{Environment.NewLine}{Environment.NewLine}Scanner service note: {scannerError.Trim()}";
            }

            txtScannerDiagnostics.Text = report;
            RenderScannerDiagnosticsQueue();
        }
        catch (Exception ex)
        {
            txtScannerDiagnostics.Text = $"Scanner diagnostics failed: {ex.Message}";
            _scannerDiagnosticQueueItems.Clear();
            RenderScannerDiagnosticsQueue();
        }
        finally
        {
            btnRefreshScannerDiagnostics.Enabled = true;
        }
    }
}
