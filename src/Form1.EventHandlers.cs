/*
 * Routes the main window's menu clicks, buttons, timer ticks, tray-icon events and keyboard
 * shortcuts to the panel, browser, chat, update and scanning helpers of the same partial class.
 * The fuel receipt, invoice and DQF scan handlers share one path. Each disables its workflow's
 * buttons, scans through _scannerService, and enqueues every page in _uploadQueue under one batch
 * id. It then adds each queued item to that workflow's pending list and uploads at once if the
 * auto-upload box is checked. The upload methods walk a snapshot of the pending list, mark each
 * item uploaded or failed in the queue, and stop at the first failure. Most outcomes are reported
 * through txtResponse.Text rather than message boxes.
 */
namespace TelteZo.Desktop;

public partial class Form1 : Form
{
    /// <summary>
    /// Shows the browser panel and turns the loading indicator on before asking for a reload. If
    /// _browser or its underlying browser is null, the indicator is still switched on but nothing
    /// reloads. The false argument asks for a normal reload that does not bypass the cache.
    /// </summary>
    private void browserRefreshToolStripMenuItem_Click(object sender, EventArgs e)
    {
        ShowBrowserPanel();
        SetBrowserLoadingIndicator(true);
        _browser?.GetBrowser()?.Reload(false);
    }

    /// <summary>
    /// Does nothing when there is no browser or its address is null, empty or whitespace, so the
    /// external opener never receives a blank URL.
    /// </summary>
    private void openCurrentPageExternallyToolStripMenuItem_Click(object sender, EventArgs e)
    {
        var url = _browser?.Address;
        if (!string.IsNullOrWhiteSpace(url))
        {
            OpenExternalUrl(url);
        }
    }

    private void systemOperationsToolStripMenuItem_Click(object sender, EventArgs e)
    {
        OpenInternalUrl(DesktopBrowserPolicy.SystemOperationsUrl);
    }

    private void userProfileToolStripMenuItem_Click(object sender, EventArgs e)
    {
        OpenInternalUrl(DesktopBrowserPolicy.UserProfileUrl);
    }

    /// <summary>
    /// The button and the menu item below run the same install path, and both ask for the browser
    /// to be shown again afterwards.
    /// </summary>
    private async void btnOpenUpdate_Click(object sender, EventArgs e)
    {
        await InstallUpdateAsync(openBrowserAfter: true);
    }

    private async void openUpdateInstallerToolStripMenuItem_Click(object sender, EventArgs e)
    {
        await InstallUpdateAsync(openBrowserAfter: true);
    }

    /// <summary>
    /// Builds the dialog in code each time it opens. The using declaration disposes the form and
    /// its child controls when the method returns, which happens only after the modal dialog
    /// closes. Controls are placed at fixed points inside a 460 by 292 client area, and most labels
    /// are fixed at 410 pixels wide.
    /// </summary>
    private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
    {
        using var about = new Form
        {
            Text = "About PRIVETIX Fleet",
            StartPosition = FormStartPosition.CenterParent,
            FormBorderStyle = FormBorderStyle.FixedDialog,
            MaximizeBox = false,
            MinimizeBox = false,
            ClientSize = new Size(460, 292),
            ShowIcon = true,
            Icon = Icon
        };

        var productName = new Label
        {
            AutoSize = false,
            Text = "PRIVETIX Fleet",
            Font = new Font("Segoe UI", 16f, FontStyle.Bold),
            Location = new Point(22, 18),
            Size = new Size(410, 30)
        };
        var tagline = new Label
        {
            AutoSize = false,
            Text = "Fleet Management Software Built From the Driver's Seat™",
            Location = new Point(24, 55),
            Size = new Size(410, 24)
        };
        var description = new Label
        {
            AutoSize = false,
            Text = "Track maintenance, compliance, dispatching, and fleet operations with one easy-to-use platform designed for real trucking companies.",
            Location = new Point(24, 88),
            Size = new Size(410, 54)
        };
        // The version and build are read when the dialog is built, so the text matches the running
        // assembly at that moment.
        var version = new Label
        {
            AutoSize = false,
            Text = $"Version {DesktopAppVersion.CurrentVersion()} build {DesktopAppVersion.CurrentBuild()}",
            Location = new Point(24, 148),
            Size = new Size(410, 24)
        };
        var websiteLink = new LinkLabel
        {
            AutoSize = true,
            Text = "https://www.teltezo.example",
            Location = new Point(24, 180)
        };
        // The link goes through OpenExternalUrl rather than the embedded browser.
        websiteLink.LinkClicked += (_, _) => OpenExternalUrl("https://www.teltezo.example");
        var copyright = new Label
        {
            AutoSize = false,
            Text = "© 2026 Contoso Freight Systems, LLC. All Rights Reserved.",
            Location = new Point(24, 214),
            Size = new Size(410, 24)
        };
        // Setting DialogResult on the button closes the modal dialog when it is clicked, with no
        // click handler needed.
        var ok = new Button
        {
            Text = "OK",
            DialogResult = DialogResult.OK,
            Location = new Point(354, 251),
            Size = new Size(82, 28)
        };

        about.Controls.Add(productName);
        about.Controls.Add(tagline);
        about.Controls.Add(description);
        about.Controls.Add(version);
        about.Controls.Add(websiteLink);
        about.Controls.Add(copyright);
        about.Controls.Add(ok);
        // AcceptButton lets Enter press OK. ShowDialog(this) makes the main form the owner and
        // blocks until the dialog closes.
        about.AcceptButton = ok;
        about.ShowDialog(this);
    }

    private void helpCenterToolStripMenuItem_Click(object sender, EventArgs e)
    {
        OpenHelpCenterWindow();
    }

    private void whatsNewToolStripMenuItem_Click(object sender, EventArgs e)
    {
        // Receives the shared _settings and is shown modally, then disposed by the using
        // declaration when this handler returns.
        using var whatsNew = new WhatsNewForm(_settings)
        {
            Icon = Icon
        };
        whatsNew.ShowDialog(this);
    }

    /// <summary>
    /// Shown modeless with Show(this), so it is not disposed here. As an owned form it stays above
    /// the main window and closes with it. OpenExternalUrl is passed as a delegate so links in the
    /// help window open through the same path as the rest of the app.
    /// </summary>
    private void OpenHelpCenterWindow()
    {
        var helpCenter = new HelpCenterForm(OpenExternalUrl)
        {
            Icon = Icon
        };

        helpCenter.Show(this);
    }

    private void serverSettingsToolStripMenuItem_Click(object sender, EventArgs e)
    {
        ShowServerSettingsPanel();
    }

    private void multiScreenLayoutToolStripMenuItem_Click(object sender, EventArgs e)
    {
        ShowMultiScreenLayoutDialog();
    }

    /// <summary>
    /// Passes the current saved layout and whether the sysop menu is visible. If the dialog is
    /// cancelled or closed without OK, nothing is saved or opened.
    /// </summary>
    private void ShowMultiScreenLayoutDialog()
    {
        using var layoutForm = new DesktopMultiScreenLayoutForm(_settings.MultiScreenLayout, sysopToolStripMenuItem.Visible)
        {
            Icon = Icon
        };

        if (layoutForm.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }

        // Save stores the layout only. SaveAndOpen stores it first so the open uses the new
        // layout. Restore opens the stored layout without saving the dialog's edits.
        // BringAllToPrimary sets no status text here. CloseAll is skipped when _multiScreenManager
        // is null, but the status message is still set. Any other action value does nothing.
        switch (layoutForm.RequestedAction)
        {
            case DesktopMultiScreenLayoutAction.Save:
                SaveMultiScreenLayout(layoutForm.ScreenLayout);
                txtResponse.Text = "Multi-screen layout saved.";
                break;
            case DesktopMultiScreenLayoutAction.SaveAndOpen:
                SaveMultiScreenLayout(layoutForm.ScreenLayout);
                OpenSavedMultiScreenLayout();
                txtResponse.Text = "Multi-screen layout saved and opened.";
                break;
            case DesktopMultiScreenLayoutAction.Restore:
                OpenSavedMultiScreenLayout();
                txtResponse.Text = "Saved multi-screen layout restored.";
                break;
            case DesktopMultiScreenLayoutAction.BringAllToPrimary:
                MoveAllMultiScreenWindowsToPrimary();
                break;
            case DesktopMultiScreenLayoutAction.CloseAll:
                _multiScreenManager?.CloseAll();
                txtResponse.Text = "Secondary screens closed.";
                break;
        }
    }

    private async void fuelReceiptsToolStripMenuItem_Click(object sender, EventArgs e)
    {
        await OpenFuelReceiptsPanelAsync();
    }

    /// <summary>
    /// Shows the panel first, then enumerates scanners only when the list is empty. Reopening the
    /// panel therefore does not rescan devices; the refresh button forces that.
    /// </summary>
    private async Task OpenFuelReceiptsPanelAsync()
    {
        ShowFuelReceiptsPanel();

        if (cboScannerDevices.Items.Count == 0)
        {
            await RefreshScannerDevicesAsync();
        }
    }

    private async void invoiceReceivingToolStripMenuItem_Click(object sender, EventArgs e)
    {
        await OpenInvoiceReceivingPanelAsync();
    }

    private async Task OpenInvoiceReceivingPanelAsync()
    {
        ShowInvoiceReceivingPanel();

        if (cboInvoiceScannerDevices.Items.Count == 0)
        {
            await RefreshInvoiceScannerDevicesAsync();
        }
    }

    private async void dqfDocumentsToolStripMenuItem_Click(object sender, EventArgs e)
    {
        await OpenDqfDocumentsPanelAsync();
    }

    /// <summary>
    /// Driver and document options are reloaded on every open, while scanners are listed only the
    /// first time or after the list has been emptied.
    /// </summary>
    private async Task OpenDqfDocumentsPanelAsync()
    {
        ShowDqfDocumentsPanel();
        await LoadDqfDocumentOptionsAsync();

        if (cboDqfScannerDevices.Items.Count == 0)
        {
            await RefreshDqfScannerDevicesAsync();
        }
    }

    private async void scannerDiagnosticsToolStripMenuItem_Click(object sender, EventArgs e)
    {
        await OpenScannerDiagnosticsPanelAsync();
    }

    private async Task OpenScannerDiagnosticsPanelAsync()
    {
        ShowScannerDiagnosticsPanel();
        await RefreshScannerDiagnosticsAsync();
    }

    private void teamChatToolStripMenuItem_Click(object sender, EventArgs e)
    {
        OpenTeamChat();
    }

    /// <summary>
    /// Each tick runs the chat check with notifications allowed; the poll interval is set wherever
    /// the timer is configured.
    /// </summary>
    private async void chatPollTimer_Tick(object? sender, EventArgs e)
    {
        await UpdateChatAwarenessAsync(allowNotify: true);
    }

    private void chatNotifyIcon_BalloonTipClicked(object? sender, EventArgs e)
    {
        // A last thread id of 0 or below means no thread was recorded, so null is passed and chat
        // opens without a specific thread.
        OpenTeamChat(_lastChatNotificationThreadId > 0 ? _lastChatNotificationThreadId : null);
    }

    private void chatNotifyIcon_DoubleClick(object? sender, EventArgs e)
    {
        OpenTeamChat();
    }

    private void btnBackToLogin_Click(object sender, EventArgs e)
    {
        ShowLoginOverlay();
    }

    private void btnFuelReceiptsBackToLogin_Click(object sender, EventArgs e)
    {
        ShowLoginOverlay();
    }

    private void btnInvoiceReceivingBackToLogin_Click(object sender, EventArgs e)
    {
        ShowLoginOverlay();
    }

    private void btnCloseServerSettingsPanel_Click(object sender, EventArgs e)
    {
        CloseUtilityOverlay();
    }

    /// <summary>
    /// The login overlay can only be dismissed once a token is connected. Otherwise it stays open,
    /// the server update box is shown, and the user is told to import and validate the token first.
    /// </summary>
    private void btnCloseLoginPanel_Click(object sender, EventArgs e)
    {
        if (_tokenConnected)
        {
            HideLoginOverlay();
            HideServerUpdateBox();
        }
        else
        {
            txtResponse.Text = "Import and validate privetix_token.privetix before closing this connection status.";
            ShowServerUpdateBox();
        }
    }

    private void btnCloseFuelReceiptsPanel_Click(object sender, EventArgs e)
    {
        CloseUtilityOverlay();
    }

    private void btnCloseInvoiceReceivingPanel_Click(object sender, EventArgs e)
    {
        CloseUtilityOverlay();
    }

    private void btnCloseDqfDocumentsPanel_Click(object sender, EventArgs e)
    {
        CloseUtilityOverlay();
    }

    private void btnCloseScannerDiagnosticsPanel_Click(object sender, EventArgs e)
    {
        CloseUtilityOverlay();
    }

    private async void btnRefreshScannerDiagnostics_Click(object sender, EventArgs e)
    {
        await RefreshScannerDiagnosticsAsync();
    }

    private void scannerDiagnosticsFilter_SelectedIndexChanged(object sender, EventArgs e)
    {
        RenderScannerDiagnosticsQueue();
    }

    private void lstScannerDiagnosticsQueue_SelectedIndexChanged(object sender, EventArgs e)
    {
        UpdateScannerDiagnosticsActionButtons();
    }

    private async void btnRetryScannerDiagnosticFailed_Click(object sender, EventArgs e)
    {
        await RetryScannerDiagnosticFailedAsync();
    }

    private void btnOpenScannerDiagnosticImage_Click(object sender, EventArgs e)
    {
        OpenScannerDiagnosticImage();
    }

    private async void btnDeleteScannerDiagnosticItem_Click(object sender, EventArgs e)
    {
        await DeleteScannerDiagnosticItemAsync();
    }

    private async void btnClearScannerDiagnosticUploaded_Click(object sender, EventArgs e)
    {
        await ClearScannerDiagnosticUploadedAsync();
    }

    private void btnCloseServerUpdatePanel_Click(object sender, EventArgs e)
    {
        HideServerUpdateBox();
    }

    /// <summary>
    /// ProcessCmdKey runs before the focused control sees the key, so the app's shortcuts take
    /// precedence. Keys that TryProcessDesktopHotKey declines fall through to the base handling.
    /// </summary>
    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
        return TryProcessDesktopHotKey(keyData) || base.ProcessCmdKey(ref msg, keyData);
    }

    /// <summary>
    /// Returns true when the key was handled. The switch matches the exact modifier combination, so
    /// Ctrl+1 and Ctrl+Shift+1 reach different cases.
    /// </summary>
    private bool TryProcessDesktopHotKey(Keys keyData)
    {
        // Escape and Ctrl+W close an overlay only when one is visible. Otherwise neither key
        // matches a case below, the method returns false, and the base class handles them
        // normally.
        if ((keyData == Keys.Escape || keyData == (Keys.Control | Keys.W)) && AnyOverlayVisible())
        {
            CloseUtilityOverlay();
            return true;
        }

        switch (keyData)
        {
            case Keys.Control | Keys.H:
                OpenInternalUrl(DesktopBrowserPolicy.HomeUrl);
                return true;
            case Keys.Control | Keys.L:
                ShowWebsiteLoginDialog();
                return true;
            case Keys.Control | Keys.Shift | Keys.L:
                logoutToolStripMenuItem_Click(this, EventArgs.Empty);
                return true;
            case Keys.Control | Keys.I:
                // Async work is started and its task discarded, so the shortcut returns true at
                // once while the import continues in the background.
                _ = ImportTokenAsync();
                return true;
            case Keys.Control | Keys.Shift | Keys.V:
                _ = ValidateInstalledTokenAsync(true);
                return true;
            case Keys.Alt | Keys.Left:
                browserBackToolStripMenuItem_Click(this, EventArgs.Empty);
                return true;
            case Keys.Alt | Keys.Right:
                browserForwardToolStripMenuItem_Click(this, EventArgs.Empty);
                return true;
            case Keys.F5:
                browserRefreshToolStripMenuItem_Click(this, EventArgs.Empty);
                return true;
            case Keys.Control | Keys.Shift | Keys.O:
                openCurrentPageExternallyToolStripMenuItem_Click(this, EventArgs.Empty);
                return true;
            case Keys.Control | Keys.U:
                _ = CheckForUpdatesAsync(reportAvailableUpdate: true, manual: true);
                return true;
            // Ctrl+comma opens server settings.
            case Keys.Control | Keys.Oemcomma:
                ShowServerSettingsPanel();
                return true;
            case Keys.Control | Keys.Shift | Keys.M:
                ShowMultiScreenLayoutDialog();
                return true;
            case Keys.Control | Keys.Shift | Keys.R:
                OpenSavedMultiScreenLayout();
                // The status text is set right after the call, whether or not a saved layout
                // actually opened.
                txtResponse.Text = "Saved multi-screen layout restored.";
                return true;
            case Keys.Control | Keys.Shift | Keys.Home:
                MoveAllMultiScreenWindowsToPrimary();
                return true;
            // The top-row digit and the numeric keypad digit with Ctrl+Shift both focus the same
            // multi-screen slot.
            case Keys.Control | Keys.Shift | Keys.D1:
            case Keys.Control | Keys.Shift | Keys.NumPad1:
                FocusMultiScreenSlot(1);
                return true;
            case Keys.Control | Keys.Shift | Keys.D2:
            case Keys.Control | Keys.Shift | Keys.NumPad2:
                FocusMultiScreenSlot(2);
                return true;
            case Keys.Control | Keys.Shift | Keys.D3:
            case Keys.Control | Keys.Shift | Keys.NumPad3:
                FocusMultiScreenSlot(3);
                return true;
            // Ctrl plus a top-row digit, without Shift, opens the fuel receipts, invoice or DQF
            // panel. Numeric keypad digits with Ctrl alone have no case here.
            case Keys.Control | Keys.D1:
                _ = OpenFuelReceiptsPanelAsync();
                return true;
            case Keys.Control | Keys.D2:
                _ = OpenInvoiceReceivingPanelAsync();
                return true;
            case Keys.Control | Keys.D3:
                _ = OpenDqfDocumentsPanelAsync();
                return true;
            case Keys.Control | Keys.Shift | Keys.D:
                _ = OpenScannerDiagnosticsPanelAsync();
                return true;
            case Keys.Control | Keys.M:
                OpenTeamChat();
                return true;
            case Keys.Control | Keys.Shift | Keys.S:
                // Ctrl+Shift+S is handled only while the sysop menu is visible. When it is hidden
                // the method returns false, so the key passes on to the base class and the focused
                // control.
                if (sysopToolStripMenuItem.Visible)
                {
                    systemOperationsToolStripMenuItem_Click(this, EventArgs.Empty);
                    return true;
                }
                return false;
            case Keys.F1:
                helpCenterToolStripMenuItem_Click(this, EventArgs.Empty);
                return true;
        }

        return false;
    }

    private async void btnRefreshScanners_Click(object sender, EventArgs e)
    {
        await RefreshScannerDevicesAsync();
    }

    private async void btnRefreshInvoiceScanners_Click(object sender, EventArgs e)
    {
        await RefreshInvoiceScannerDevicesAsync();
    }

    private async void btnRefreshDqfScanners_Click(object sender, EventArgs e)
    {
        await RefreshDqfScannerDevicesAsync();
    }

    private async void btnScanFuelReceipts_Click(object sender, EventArgs e)
    {
        // A scan needs a DesktopScannerDevice selected in the combo box; any other or null
        // selection stops here with a message.
        if (cboScannerDevices.SelectedItem is not DesktopScannerDevice scanner)
        {
            txtResponse.Text = "Select a scanner before scanning fuel receipts.";
            return;
        }

        // Feeder mode is chosen only when the mode text equals "ADF stack", ignoring case. A null
        // selection or any other text scans a single page.
        var useFeeder = string.Equals(cboFuelReceiptScanMode.SelectedItem?.ToString(), "ADF stack", StringComparison.OrdinalIgnoreCase);
        // Buttons are disabled before scanning so a second scan or upload cannot start meanwhile.
        // The finally block turns them back on even when the scan throws.
        ToggleFuelReceiptButtons(false);
        txtResponse.Text = useFeeder ? "Scanning receipt stack..." : "Scanning receipt...";

        try
        {
            var scans = await _scannerService.ScanAsync(scanner, new DesktopScanOptions(useFeeder, 25, "fuel-receipt"), CancellationToken.None);
            // The batch id is "desktop-", then a 14-digit UTC timestamp, a hyphen, and the first 8
            // hex characters of a new Guid in N format (32 hex digits, no hyphens). Every page of
            // this scan shares it.
            var batchId = "desktop-" + DateTime.UtcNow.ToString("yyyyMMddHHmmss") + "-" + Guid.NewGuid().ToString("N")[..8];
            foreach (var scan in scans)
            {
                // Each page is written to the persistent queue with its page number and TotalPages
                // set to the page count. For example, a three-page stack gives items numbered by
                // the scanner with TotalPages 3, all under one batch id.
                var queued = await _uploadQueue.EnqueueAsync(new DesktopUploadQueueItem
                {
                    Workflow = DesktopUploadWorkflow.FuelReceipt,
                    FilePath = scan.FilePath,
                    FileName = scan.FileName,
                    ContentType = scan.ContentType,
                    ScannerName = scanner.Name,
                    ScanMode = useFeeder ? "adf" : "single",
                    ScanBatchId = batchId,
                    PageNumber = scan.PageNumber,
                    TotalPages = scans.Count
                }, CancellationToken.None);
                // The scanner's file path is deleted once the item is queued. Uploads later read
                // pending.FilePath from the queued item, not scan.FilePath.
                DeletePendingScanFile(scan.FilePath);
                _pendingFuelReceiptScans.Add(queued);
            }

            RefreshPendingFuelReceiptList();
            await RefreshUploadQueueStatusAsync();
            // With auto-upload on, the "Uploading..." text is replaced by the upload method's own
            // result or error. One page reads "image" and any other count reads "images".
            if (chkAutoUploadFuelReceiptScans.Checked)
            {
                txtResponse.Text = $"Scanned {scans.Count} fuel receipt image{(scans.Count == 1 ? "" : "s")}. Uploading...";
                await UploadFuelReceiptScansAsync();
            }
            else
            {
                txtResponse.Text = $"Scanned {scans.Count} fuel receipt image{(scans.Count == 1 ? "" : "s")}.";
            }
        }
        catch (Exception ex)
        {
            // Catches failures from the scan or from enqueueing. Pages queued before the failure
            // stay in _pendingFuelReceiptScans.
            txtResponse.Text = "Fuel receipt scan failed: " + ex.Message;
        }
        finally
        {
            ToggleFuelReceiptButtons(true);
            // Queue status is refreshed again here so counts are current even after a failure.
            await RefreshUploadQueueStatusAsync();
        }
    }

    private async void btnUploadFuelReceiptScans_Click(object sender, EventArgs e)
    {
        await UploadFuelReceiptScansAsync();
    }

    /// <summary>
    /// The installed token is checked first. Without a non-blank token the method returns before
    /// touching the buttons or the pending list.
    /// </summary>
    private async Task UploadFuelReceiptScansAsync()
    {
        var tokenFile = LoadInstalledToken();
        if (tokenFile is null || string.IsNullOrWhiteSpace(tokenFile.Token))
        {
            txtResponse.Text = "Import and validate privetix_token.privetix before uploading scans.";
            return;
        }

        if (_pendingFuelReceiptScans.Count == 0)
        {
            txtResponse.Text = "No scanned fuel receipts are waiting to upload.";
            return;
        }

        ToggleFuelReceiptButtons(false);
        var uploaded = 0;
        var uploadMessages = new List<string>();

        try
        {
            var client = new DesktopApiClient(_settings);
            // The loop walks a ToList snapshot because successful items are removed from
            // _pendingFuelReceiptScans inside it; changing a List while enumerating it directly
            // would throw.
            foreach (var pending in _pendingFuelReceiptScans.ToList())
            {
                try
                {
                    var bytes = await File.ReadAllBytesAsync(pending.FilePath);
                    var response = await client.UploadFuelReceiptAsync(tokenFile.Token, new DesktopFuelReceiptUploadRequest(
                        pending.FileName,
                        pending.ContentType,
                        bytes,
                        pending.ScannerName,
                        pending.ScanMode,
                        pending.ScanBatchId,
                        pending.PageNumber,
                        pending.TotalPages), CancellationToken.None);

                    // The count and messages grow only after EnsureFuelReceiptUploadConfirmed
                    // returns. If it throws, the item is handled by the failure path below and not
                    // counted.
                    var uploadMessage = EnsureFuelReceiptUploadConfirmed(response);
                    uploaded++;
                    uploadMessages.Add(uploadMessage);
                    // The queue records the server message and receipt id before the item leaves
                    // the in-memory pending list.
                    await _uploadQueue.MarkUploadedAsync(pending.Id, uploadMessage, response.ReceiptId, CancellationToken.None);
                    _pendingFuelReceiptScans.Remove(pending);
                    RefreshPendingFuelReceiptList();
                }
                catch (Exception ex)
                {
                    // Marks the item failed in the queue, reloads the queues, and rethrows so the
                    // outer catch stops the loop. For example, with five pending items and a
                    // failure on the third, two are uploaded, the message reads "Uploaded 2 before
                    // an error...", and the loop never reaches the last two.
                    await _uploadQueue.MarkFailedAsync(pending.Id, ex.Message, CancellationToken.None);
                    await ReloadUploadQueuesAsync();
                    throw;
                }
            }

            // One upload reads "1 fuel receipt scan was", and any other count reads "scans were".
            // The server's confirmation messages follow, one per line.
            txtResponse.Text = $"{uploaded} fuel receipt scan{(uploaded == 1 ? " was" : "s were")} uploaded and confirmed by the server." +
                               Environment.NewLine +
                               string.Join(Environment.NewLine, uploadMessages);
        }
        catch (Exception ex)
        {
            txtResponse.Text = $"Uploaded {uploaded} before an error. Fuel receipt upload failed: {ex.Message}";
        }
        finally
        {
            // Re-enables the buttons and refreshes queue status whether the loop finished, failed
            // on an item, or failed before it started.
            ToggleFuelReceiptButtons(true);
            await RefreshUploadQueueStatusAsync();
        }
    }

    /// <summary>
    /// Follows the fuel receipt scan path, but uses the invoice controls, the "invoice" scan tag,
    /// the InvoiceReceiving workflow and the _pendingInvoiceScans list.
    /// </summary>
    private async void btnScanInvoiceReceiving_Click(object sender, EventArgs e)
    {
        if (cboInvoiceScannerDevices.SelectedItem is not DesktopScannerDevice scanner)
        {
            txtResponse.Text = "Select a scanner before scanning invoices.";
            return;
        }

        var useFeeder = string.Equals(cboInvoiceScanMode.SelectedItem?.ToString(), "ADF stack", StringComparison.OrdinalIgnoreCase);
        ToggleInvoiceButtons(false);
        txtResponse.Text = useFeeder ? "Scanning invoice stack..." : "Scanning invoice...";

        try
        {
            var scans = await _scannerService.ScanAsync(scanner, new DesktopScanOptions(useFeeder, 25, "invoice"), CancellationToken.None);
            // Same batch id shape as the fuel receipt scan, with an "invoice-" prefix.
            var batchId = "invoice-" + DateTime.UtcNow.ToString("yyyyMMddHHmmss") + "-" + Guid.NewGuid().ToString("N")[..8];
            foreach (var scan in scans)
            {
                var queued = await _uploadQueue.EnqueueAsync(new DesktopUploadQueueItem
                {
                    Workflow = DesktopUploadWorkflow.InvoiceReceiving,
                    FilePath = scan.FilePath,
                    FileName = scan.FileName,
                    ContentType = scan.ContentType,
                    ScannerName = scanner.Name,
                    ScanMode = useFeeder ? "adf" : "single",
                    ScanBatchId = batchId,
                    PageNumber = scan.PageNumber,
                    TotalPages = scans.Count
                }, CancellationToken.None);
                // As with fuel receipts, the scanner's file is removed after queueing, and uploads
                // read the queued item's path.
                DeletePendingScanFile(scan.FilePath);
                _pendingInvoiceScans.Add(queued);
            }

            RefreshPendingInvoiceList();
            await RefreshUploadQueueStatusAsync();
            if (chkAutoUploadInvoiceScans.Checked)
            {
                txtResponse.Text = $"Scanned {scans.Count} invoice image{(scans.Count == 1 ? "" : "s")}. Uploading...";
                await UploadInvoiceScansAsync();
            }
            else
            {
                txtResponse.Text = $"Scanned {scans.Count} invoice image{(scans.Count == 1 ? "" : "s")}.";
            }
        }
        catch (Exception ex)
        {
            txtResponse.Text = "Invoice scan failed: " + ex.Message;
        }
        finally
        {
            ToggleInvoiceButtons(true);
            await RefreshUploadQueueStatusAsync();
        }
    }

    private async void btnUploadInvoiceScans_Click(object sender, EventArgs e)
    {
        await UploadInvoiceScansAsync();
    }

    /// <summary>
    /// Follows UploadFuelReceiptScansAsync step for step, but sends each page through
    /// UploadInvoiceImageAsync and confirms it with EnsureInvoiceUploadConfirmed.
    /// </summary>
    private async Task UploadInvoiceScansAsync()
    {
        var tokenFile = LoadInstalledToken();
        if (tokenFile is null || string.IsNullOrWhiteSpace(tokenFile.Token))
        {
            txtResponse.Text = "Import and validate privetix_token.privetix before uploading scans.";
            return;
        }

        if (_pendingInvoiceScans.Count == 0)
        {
            txtResponse.Text = "No scanned invoices are waiting to upload.";
            return;
        }

        ToggleInvoiceButtons(false);
        var uploaded = 0;
        var uploadMessages = new List<string>();

        try
        {
            var client = new DesktopApiClient(_settings);
            // Snapshot enumeration is needed here too, because confirmed items are removed from
            // _pendingInvoiceScans during the loop.
            foreach (var pending in _pendingInvoiceScans.ToList())
            {
                try
                {
                    var bytes = await File.ReadAllBytesAsync(pending.FilePath);
                    var response = await client.UploadInvoiceImageAsync(tokenFile.Token, new DesktopInvoiceReceivingUploadRequest(
                        pending.FileName,
                        pending.ContentType,
                        bytes,
                        pending.ScannerName,
                        pending.ScanMode,
                        pending.ScanBatchId,
                        pending.PageNumber,
                        pending.TotalPages), CancellationToken.None);

                    var uploadMessage = EnsureInvoiceUploadConfirmed(response);
                    uploaded++;
                    uploadMessages.Add(uploadMessage);
                    // The invoice response's ReceiptId is stored in the queue the same way as for
                    // fuel receipts.
                    await _uploadQueue.MarkUploadedAsync(pending.Id, uploadMessage, response.ReceiptId, CancellationToken.None);
                    _pendingInvoiceScans.Remove(pending);
                    RefreshPendingInvoiceList();
                }
                catch (Exception ex)
                {
                    // The first failure is recorded, the queues are reloaded, and the rethrow ends
                    // the batch. Later invoices are not attempted.
                    await _uploadQueue.MarkFailedAsync(pending.Id, ex.Message, CancellationToken.None);
                    await ReloadUploadQueuesAsync();
                    throw;
                }
            }

            txtResponse.Text = $"{uploaded} invoice scan{(uploaded == 1 ? " was" : "s were")} uploaded and confirmed by the server." +
                               Environment.NewLine +
                               string.Join(Environment.NewLine, uploadMessages);
        }
        catch (Exception ex)
        {
            txtResponse.Text = $"Uploaded {uploaded} before an error. Invoice upload failed: {ex.Message}";
        }
        finally
        {
            ToggleInvoiceButtons(true);
            await RefreshUploadQueueStatusAsync();
        }
    }

    /// <summary>
    /// Clearing also deletes the files. The confirmation text is set after the await completes,
    /// without checking what was removed.
    /// </summary>
    private async void btnClearInvoiceScans_Click(object sender, EventArgs e)
    {
        await ClearPendingInvoiceScansAsync(deleteFiles: true);
        txtResponse.Text = "Pending invoice scans cleared.";
    }

    private async void btnClearFuelReceiptScans_Click(object sender, EventArgs e)
    {
        await ClearPendingFuelReceiptScansAsync(deleteFiles: true);
        txtResponse.Text = "Pending fuel receipt scans cleared.";
    }

    /// <summary>
    /// DQF scans have two preconditions: a scanner and a selected driver/document option. Both are
    /// checked before the buttons are disabled.
    /// </summary>
    private async void btnScanDqfDocuments_Click(object sender, EventArgs e)
    {
        if (cboDqfScannerDevices.SelectedItem is not DesktopScannerDevice scanner)
        {
            txtResponse.Text = "Select a scanner before scanning DQF documents.";
            return;
        }

        // SelectedDqfDocumentOption returns null when the driver or document type is not chosen,
        // and no scan starts.
        var documentOption = SelectedDqfDocumentOption();
        if (documentOption is null)
        {
            txtResponse.Text = "Select a driver and DQF document type before scanning.";
            return;
        }

        var useFeeder = string.Equals(cboDqfScanMode.SelectedItem?.ToString(), "ADF stack", StringComparison.OrdinalIgnoreCase);
        ToggleDqfButtons(false);
        // The status line names the driver so the operator can confirm whose file is being
        // scanned.
        txtResponse.Text = useFeeder
            ? "Scanning DQF document stack for " + documentOption.DriverName + "..."
            : "Scanning DQF document for " + documentOption.DriverName + "...";

        try
        {
            var scans = await _scannerService.ScanAsync(scanner, new DesktopScanOptions(useFeeder, 25, "dqf-document"), CancellationToken.None);
            // Same batch id shape, with a "dqf-" prefix.
            var batchId = "dqf-" + DateTime.UtcNow.ToString("yyyyMMddHHmmss") + "-" + Guid.NewGuid().ToString("N")[..8];
            foreach (var scan in scans)
            {
                // Besides the shared page fields, each DQF page carries the driver id, the
                // compliance item id and the driver name. The document label is ItemLabel when it
                // is not blank, and Label otherwise.
                var queued = await _uploadQueue.EnqueueAsync(new DesktopUploadQueueItem
                {
                    Workflow = DesktopUploadWorkflow.DqfDocument,
                    FilePath = scan.FilePath,
                    FileName = scan.FileName,
                    ContentType = scan.ContentType,
                    ScannerName = scanner.Name,
                    ScanMode = useFeeder ? "adf" : "single",
                    ScanBatchId = batchId,
                    PageNumber = scan.PageNumber,
                    TotalPages = scans.Count,
                    DriverId = documentOption.DriverId,
                    ComplianceItemId = documentOption.Id,
                    DocumentLabel = string.IsNullOrWhiteSpace(documentOption.ItemLabel) ? documentOption.Label : documentOption.ItemLabel,
                    DriverName = documentOption.DriverName
                }, CancellationToken.None);
                // The scanner's file is removed after queueing, as in the other two workflows.
                DeletePendingScanFile(scan.FilePath);
                _pendingDqfScans.Add(queued);
            }

            RefreshPendingDqfList();
            await RefreshUploadQueueStatusAsync();
            if (chkAutoUploadDqfScans.Checked)
            {
                txtResponse.Text = $"Scanned {scans.Count} DQF document image{(scans.Count == 1 ? "" : "s")}. Uploading...";
                // With auto-upload on, the queued pages go straight to the DQF upload method,
                // whose result replaces this message.
                await UploadDqfScansAsync();
            }
            else
            {
                txtResponse.Text = $"Scanned {scans.Count} DQF document image{(scans.Count == 1 ? "" : "s")}.";
            }
        }
        catch (Exception ex)
        {
            // Pages queued before a failure remain in _pendingDqfScans.
            txtResponse.Text = "DQF document scan failed: " + ex.Message;
        }
        finally
        {
            ToggleDqfButtons(true);
            await RefreshUploadQueueStatusAsync();
        }
    }

    /// <summary>
    /// Hands the pending DQF pages to UploadDqfScansAsync, which is defined with the other DQF
    /// upload code.
    /// </summary>
    private async void btnUploadDqfScans_Click(object sender, EventArgs e)
    {
        await UploadDqfScansAsync();
    }
}
