/*
 * This part of Form1 hosts an embedded Chromium browser that fills browserHostPanel. It switches
 * that view between the browser, five mutually exclusive utility panels, a login overlay and a
 * response box (pnlServerUpdate with txtResponse) that reports results. Browser callbacks can
 * arrive off the UI thread, so each handler either re-posts itself with BeginInvoke or posts only
 * its UI work. A failed main-frame load of an internal page is replaced by a rendered offline
 * page. Update checks cache their result in _lastUpdate, _lastPatch and _lastUpdateMandatory, and
 * InstallUpdateAsync reads those fields later. Queued DQF scans are uploaded one at a time, and
 * the run stops at the first failure.
 */
using System.Diagnostics;
using CefSharp;
using CefSharp.WinForms;

namespace TelteZo.Desktop;

public partial class Form1 : Form
{
    /// <summary>
    /// Creates the browser at the home address, wires the handlers for hot keys, outside links,
    /// HTTP errors, pop-ups and downloads, and adds it to browserHostPanel.
    /// </summary>
    private void InitializeBrowser()
    {
        _browser = new ChromiumWebBrowser(DesktopBrowserPolicy.HomeUrl, null)
        {
            Dock = DockStyle.Fill,
            KeyboardHandler = new DesktopBrowserKeyboardHandler(ProcessBrowserHotKey),
            RequestHandler = new DesktopBrowserRequestHandler(OpenExternalUrl, ShowBrowserHttpError),
            LifeSpanHandler = new DesktopBrowserLifeSpanHandler(OpenInternalUrl, OpenExternalUrl),
            // A finished download is opened the same way as an outside link: by the user's
            // default program.
            DownloadHandler = new DesktopBrowserDownloadHandler(ShowBrowserStatus, OpenExternalUrl)
        };
        // CefSharp raises this event on a browser thread, so the indicator is changed through
        // BeginInvoke. The IsDisposed check keeps a late event from posting to a closed form.
        _browser.LoadingStateChanged += (_, args) =>
        {
            if (IsDisposed)
            {
                return;
            }

            BeginInvoke(() => SetBrowserLoadingIndicator(args.IsLoading));
        };
        _browser.LoadError += (_, args) =>
        {
            // Only a main-frame failure replaces the page; an aborted load is a navigation the
            // user or the app cancelled.
            if (args.Frame is not null && args.Frame.IsMain && args.ErrorCode != CefErrorCode.Aborted)
            {
                // ShowOfflinePage itself ignores outside addresses and failures of the offline
                // page.
                ShowOfflinePage(args.FailedUrl, args.ErrorText);
            }
        };
        browserHostPanel.Controls.Add(_browser);
    }

    /// <summary>
    /// The life-span handler calls this, possibly from a browser thread, so it first re-posts
    /// itself to the UI thread. It hides the utility panels before loading. If NormalizeInternalUrl
    /// throws, nothing loads: the indicator is cleared and the message goes to the response box.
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
            ShowBrowserPanel();
            SetBrowserLoadingIndicator(true);
            _browser?.Load(normalized.ToString());
        }
        catch (Exception ex)
        {
            SetBrowserLoadingIndicator(false);
            txtResponse.Text = ex.Message;
        }
    }

    /// <summary>
    /// Passes the address to the shell with UseShellExecute, so Windows opens it in its registered
    /// default program. A blank address is dropped before any thread switch. Failures are written
    /// to the response box rather than thrown, because this runs as a callback from the browser
    /// handlers.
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
            Process.Start(new ProcessStartInfo(url)
            {
                UseShellExecute = true
            });
            txtResponse.Text = "Opened outside the app: " + url;
        }
        catch (Exception ex)
        {
            txtResponse.Text = "Unable to open " + url + ": " + ex.Message;
        }
    }

    /// <summary>
    /// Lets the download handler post status text from its own thread.
    /// </summary>
    private void ShowBrowserStatus(string message)
    {
        if (InvokeRequired)
        {
            BeginInvoke(() => ShowBrowserStatus(message));
            return;
        }

        txtResponse.Text = message;
    }

    /// <summary>
    /// Builds the offline-page detail from the status. For example, 404 with "Not Found" gives
    /// "HTTP 404 - Not Found", and 404 with a blank status text gives just "HTTP 404".
    /// </summary>
    private void ShowBrowserHttpError(string failedUrl, int httpStatusCode, string? statusText)
    {
        ShowOfflinePage(failedUrl, string.IsNullOrWhiteSpace(statusText)
            ? "HTTP " + httpStatusCode
            : "HTTP " + httpStatusCode + " - " + statusText);
    }

    private void ShowOfflinePage(string failedUrl, string details)
    {
        // Outside pages keep their own error, and a failure of the offline page itself must not
        // load the offline page again.
        if (IsDisposed
            || !DesktopBrowserPolicy.IsInternalUrl(failedUrl)
            || string.Equals(failedUrl, DesktopOfflinePage.OfflinePageUrl, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        // The HTML is rendered on the calling thread, which is often a browser thread, and only
        // the load is posted to the UI thread. LoadHtml gives the page OfflinePageUrl as its
        // address, and that address is what the check above recognises.
        var offlineHtml = DesktopOfflinePage.Render(failedUrl, details);
        BeginInvoke(() =>
        {
            SetBrowserLoadingIndicator(false);
            _browser?.LoadHtml(offlineHtml, DesktopOfflinePage.OfflinePageUrl);
        });
    }

    /// <summary>
    /// The browser calls this from its own thread; the command runs on the UI thread and the key is
    /// taken from the page.
    /// </summary>
    private bool ProcessBrowserHotKey(Keys keyData)
    {
        if (IsDisposed)
        {
            // False once the form is disposed, so the page keeps the key.
            return false;
        }

        // True is returned before the command has run, so the key is consumed even if
        // TryProcessDesktopHotKey later finds nothing to do.
        BeginInvoke(() => TryProcessDesktopHotKey(keyData));
        return true;
    }

    private void SetBrowserLoadingIndicator(bool isLoading)
    {
        loadingDataToolStripLabel.Visible = isLoading;
    }

    /// <summary>
    /// Only these five panels replace one another. pnlLogin and pnlServerUpdate are left out
    /// because they are shown alongside them.
    /// </summary>
    private Panel[] UtilityPanels()
    {
        return [pnlServerSettings, pnlFuelReceipts, pnlInvoiceReceiving, pnlDqfDocuments, pnlScannerDiagnostics];
    }

    private void LayoutBrowserHostPanel()
    {
        var top = mainMenu.Bottom;
        // Fills the client area below the menu. Math.Max keeps the height at zero when the window
        // is shorter than the menu.
        browserHostPanel.SetBounds(0, top, ClientSize.Width, Math.Max(0, ClientSize.Height - top));
    }

    private void CenterVisibleOverlayPanels()
    {
        // Panels are centred in the space above the response box, so the two do not overlap.
        var freeHeight = ClientSize.Height - pnlServerUpdate.Height - 32;
        // Example: a 1000x700 client area with a 150-high response box gives freeHeight 518. A
        // 300x200 panel then goes to x 350 and y max(menu bottom + 12, 159). The floors keep
        // panels off the left edge and below the menu.
        foreach (var panel in UtilityPanels().Append(pnlLogin).Where(panel => panel.Visible))
        {
            panel.Location = new Point(
                Math.Max(0, (ClientSize.Width - panel.Width) / 2),
                Math.Max(mainMenu.Bottom + 12, (freeHeight - panel.Height) / 2));
        }
    }

    /// <summary>
    /// Uses the same 32-pixel bottom margin as CenterVisibleOverlayPanels. Math.Max stops a short
    /// window from pushing the box above the menu bottom.
    /// </summary>
    private void LayoutServerUpdateBox()
    {
        // The response box sits centred above the bottom edge, over whichever panel is showing.
        pnlServerUpdate.Location = new Point(
            Math.Max(0, (ClientSize.Width - pnlServerUpdate.Width) / 2),
            Math.Max(mainMenu.Bottom, ClientSize.Height - pnlServerUpdate.Height - 32));
    }

    /// <summary>
    /// The utility panels give way to the browser. The login panel stays until it is hidden on its
    /// own, since it closes only with a connected token.
    /// </summary>
    private void ShowBrowserPanel()
    {
        foreach (var panel in UtilityPanels())
        {
            panel.Visible = false;
        }

        browserHostPanel.Visible = true;
    }

    /// <summary>
    /// Visibility is set before centring because CenterVisibleOverlayPanels places only visible
    /// panels. The response box is raised last so it stays above the panel.
    /// </summary>
    private void ShowUtilityPanel(Panel shown)
    {
        foreach (var panel in UtilityPanels())
        {
            panel.Visible = panel == shown;
        }

        shown.BringToFront();
        CenterVisibleOverlayPanels();
        // Every utility panel reports its results in the response box.
        ShowServerUpdateBox();
    }

    /// <summary>
    /// The utility panels are hidden first, so only the login panel sits over the browser. The
    /// response box is left as it is.
    /// </summary>
    private void ShowLoginOverlay()
    {
        ShowBrowserPanel();
        pnlLogin.Visible = true;
        pnlLogin.BringToFront();
        CenterVisibleOverlayPanels();
    }

    private void HideLoginOverlay()
    {
        pnlLogin.Visible = false;
    }

    private void ShowServerSettingsPanel()
    {
        ShowUtilityPanel(pnlServerSettings);
    }

    private void ShowFuelReceiptsPanel()
    {
        ShowUtilityPanel(pnlFuelReceipts);
    }

    private void ShowInvoiceReceivingPanel()
    {
        ShowUtilityPanel(pnlInvoiceReceiving);
    }

    private void ShowDqfDocumentsPanel()
    {
        ShowUtilityPanel(pnlDqfDocuments);
    }

    private void ShowScannerDiagnosticsPanel()
    {
        ShowUtilityPanel(pnlScannerDiagnostics);
    }

    private void ShowServerUpdateBox()
    {
        LayoutServerUpdateBox();
        pnlServerUpdate.Visible = true;
        pnlServerUpdate.BringToFront();
    }

    /// <summary>
    /// Clearing the text means a reopened box never shows an earlier result.
    /// </summary>
    private void HideServerUpdateBox()
    {
        pnlServerUpdate.Visible = false;
        txtResponse.Clear();
    }

    /// <summary>
    /// Returns to the plain browser view and gives keyboard focus back to the page.
    /// </summary>
    private void CloseUtilityOverlay()
    {
        ShowBrowserPanel();
        HideServerUpdateBox();
        _browser?.Focus();
    }

    /// <summary>
    /// Only the utility panels count. A visible login overlay or response box on its own gives
    /// false.
    /// </summary>
    private bool AnyOverlayVisible()
    {
        return UtilityPanels().Any(panel => panel.Visible);
    }

    /// <summary>
    /// _tokenConnected keeps the same state the light shows: green when connected, red otherwise.
    /// </summary>
    private void SetTokenIndicator(bool connected, string status)
    {
        _tokenConnected = connected;
        lblLoginLight.BackColor = connected ? Color.ForestGreen : Color.Firebrick;
        lblStatus.Text = status;
    }

    private void UpdateSysopMenuVisibility(DesktopLoginUser? user = null)
    {
        // Called with no argument, this passes null to IsSysop.
        sysopToolStripMenuItem.Visible = DesktopRoleAccess.IsSysop(user);
    }

    /// <summary>
    /// The start-up check passes false for both flags and stays silent: it only enables the install
    /// commands. A user check reports an available update (reportAvailableUpdate) and also reports
    /// "current" and any error (manual).
    /// </summary>
    private async Task CheckForUpdatesAsync(bool reportAvailableUpdate, bool manual)
    {
        var currentVersion = DesktopAppVersion.CurrentVersion();
        var currentBuild = DesktopAppVersion.CurrentBuild();
        try
        {
            // A new client is built from _settings for each check, so changed server settings
            // apply to the next check.
            var result = await new DesktopApiClient(_settings).CheckForUpdateAsync(currentVersion, currentBuild, CancellationToken.None);
            if (!result.Ok)
            {
                // A failure reported by the server is turned into an exception. It then takes the
                // same path as a network error and is shown only for a manual check.
                throw new InvalidOperationException(string.IsNullOrWhiteSpace(result.Error) ? "Update check failed." : result.Error);
            }

            // On success the three cached fields are replaced together. With no update available,
            // _lastUpdate and _lastPatch become null and both install commands are disabled.
            _lastUpdate = result.UpdateAvailable ? result.Latest : null;
            // BestPatchFor picks a patch that applies to the running version and build. Null here
            // means the full installer will be used.
            _lastPatch = _lastUpdate?.BestPatchFor(currentVersion, currentBuild);
            _lastUpdateMandatory = result.Mandatory;
            openUpdateInstallerToolStripMenuItem.Enabled = btnOpenUpdate.Enabled = _lastUpdate is not null;
            if (manual || (reportAvailableUpdate && _lastUpdate is not null))
            {
                // Example: a required patch to 2.4.0 build 120 gives the server message followed
                // by "Version 2.4.0 build 120 (patch). This update is required."
                txtResponse.Text = _lastUpdate is null
                    ? $"{result.Message} Version {currentVersion} build {currentBuild}."
                    : $"{result.Message} Version {_lastUpdate.Version} build {_lastUpdate.BuildNumber}"
                      + (_lastPatch is null ? " (full installer)." : " (patch).")
                      + (_lastUpdateMandatory ? " This update is required." : string.Empty);
                ShowServerUpdateBox();
            }
        }
        catch (Exception ex)
        {
            // A failed silent check leaves the cached fields and the menu states as they were.
            if (manual)
            {
                txtResponse.Text = "Update check failed: " + ex.Message;
                ShowServerUpdateBox();
            }
        }
    }

    /// <summary>
    /// A patch matching the running build is preferred over the full installer. Once either is
    /// started the app closes so its files can be replaced. When the install fails and
    /// openBrowserAfter is set, the installer address is opened in the default browser so the
    /// update can still be fetched by hand.
    /// </summary>
    private async Task InstallUpdateAsync(bool openBrowserAfter)
    {
        // Taken into a local before the awaits, so a check that finishes during the download
        // cannot change which installer address the failure path opens.
        var update = _lastUpdate;
        ShowServerUpdateBox();
        if (update is null)
        {
            txtResponse.Text = "No newer desktop release is known. Check for updates first.";
            return;
        }

        // Both install commands stay disabled while this install runs. They are re-enabled only on
        // failure, because on success the form closes.
        openUpdateInstallerToolStripMenuItem.Enabled = btnOpenUpdate.Enabled = false;
        var downloading = true;
        var progress = new Progress<DesktopDownloadProgress>(report =>
        {
            // Reports are posted to the UI thread and can arrive after the download has ended.
            if (downloading)
            {
                // Example: 1,572,864 bytes received shows as 1536 KB. The percentage is formatted
                // to a whole number.
                txtResponse.Text = $"Downloading update: {report.PercentComplete:0}% ({report.BytesReceived / 1024} KB), {report.EstimatedTimeRemainingText} remaining.";
            }
        });
        try
        {
            ProcessStartInfo start;
            // A patch is applied against Application.StartupPath, the folder the app runs from. A
            // full installer is started from its downloaded file.
            if (_lastPatch is not null)
            {
                var staged = await _updateInstaller.DownloadAndStagePatchAsync(_lastPatch, CancellationToken.None, progress);
                start = DesktopUpdateInstaller.CreatePatchApplyStartInfo(staged, Application.StartupPath);
            }
            else
            {
                var downloaded = await _updateInstaller.DownloadInstallerAsync(update, CancellationToken.None, progress);
                start = DesktopUpdateInstaller.CreateInstallerStartInfo(downloaded.FilePath);
            }

            // The flag is cleared before the process starts, so a late progress report cannot
            // overwrite the closing message.
            downloading = false;
            Process.Start(start);
            txtResponse.Text = "Update started. PRIVETIX Fleet Desktop is closing so it can be updated.";
            Close();
        }
        catch (Exception ex)
        {
            downloading = false;
            openUpdateInstallerToolStripMenuItem.Enabled = btnOpenUpdate.Enabled = true;
            if (openBrowserAfter)
            {
                OpenExternalUrl(update.InstallerUrl);
            }

            txtResponse.Text = "Update install failed: " + ex.Message;
        }
    }

    /// <summary>
    /// Uploads each pending scan in order with the installed token and records each result in the
    /// upload queue. The first failure marks that item failed, reloads the queues and stops the
    /// run, so the items after it stay pending.
    /// </summary>
    private async Task UploadDqfScansAsync()
    {
        var tokenFile = LoadInstalledToken();
        if (tokenFile is null || string.IsNullOrWhiteSpace(tokenFile.Token))
        {
            txtResponse.Text = "Import and validate privetix_token.privetix before uploading scans.";
            return;
        }

        if (_pendingDqfScans.Count == 0)
        {
            txtResponse.Text = "No scanned DQF documents are waiting to upload.";
            return;
        }

        ToggleDqfButtons(false);
        var uploaded = 0;
        var uploadMessages = new List<string>();

        try
        {
            var client = new DesktopApiClient(_settings);
            // ToList iterates a copy, so removing items inside the loop does not disturb the
            // enumeration.
            foreach (var pending in _pendingDqfScans.ToList())
            {
                try
                {
                    // The whole file is read into memory and sent in one request.
                    var bytes = await File.ReadAllBytesAsync(pending.FilePath);
                    var response = await client.UploadDqfDocumentAsync(tokenFile.Token, new DesktopDqfDocumentUploadRequest(
                        pending.FileName,
                        pending.ContentType,
                        bytes,
                        pending.ScannerName,
                        pending.ScanMode,
                        pending.ScanBatchId,
                        pending.PageNumber,
                        pending.TotalPages,
                        pending.DriverId,
                        pending.ComplianceItemId,
                        pending.DocumentLabel), CancellationToken.None);

                    // The server's intake document id is the record id kept with the queued item.
                    var uploadMessage = EnsureDqfUploadConfirmed(response);
                    // An item counts as uploaded only after EnsureDqfUploadConfirmed returns. The
                    // queue record and the in-memory list change item by item, so a later failure
                    // leaves earlier items marked uploaded.
                    uploaded++;
                    uploadMessages.Add(uploadMessage);
                    await _uploadQueue.MarkUploadedAsync(pending.Id, uploadMessage, response.DocumentId, CancellationToken.None);
                    _pendingDqfScans.Remove(pending);
                    RefreshPendingDqfList();
                }
                catch (Exception ex)
                {
                    await _uploadQueue.MarkFailedAsync(pending.Id, ex.Message, CancellationToken.None);
                    await ReloadUploadQueuesAsync();
                    // Rethrowing ends the loop, and the outer catch reports how many uploads
                    // succeeded first.
                    throw;
                }
            }

            // Example: 1 gives "1 DQF document scan was uploaded…", and 3 gives "3 DQF document
            // scans were uploaded…", followed by one server message per line.
            txtResponse.Text = $"{uploaded} DQF document scan{(uploaded == 1 ? " was" : "s were")} uploaded and confirmed by the server." +
                               Environment.NewLine +
                               string.Join(Environment.NewLine, uploadMessages);
        }
        catch (Exception ex)
        {
            txtResponse.Text = $"Uploaded {uploaded} before an error. DQF document upload failed: {ex.Message}";
        }
        finally
        {
            ToggleDqfButtons(true);
            // Runs on every path past the two early checks, so the buttons are always re-enabled.
            await RefreshUploadQueueStatusAsync();
        }
    }

    private void exitToolStripMenuItem_Click(object? sender, EventArgs e)
    {
        Close();
    }

    private void btnDqfBackToLogin_Click(object sender, EventArgs e)
    {
        ShowLoginOverlay();
    }

    private async void btnClearDqfScans_Click(object sender, EventArgs e)
    {
        // deleteFiles: true asks for the scanned files to be removed as well as the list entries.
        await ClearPendingDqfScansAsync(deleteFiles: true);
        txtResponse.Text = "Pending DQF document scans cleared.";
    }
}
