/*
 * Runs the scanner diagnostics view of the local upload queue and the recovery actions on it. The
 * view lists items from the cached `_scannerDiagnosticQueueItems`, narrowed by the workflow and
 * status combo boxes, and each list row carries its queue item in `Tag` so that selection-based
 * actions can find it again. Delete, clear and retry call `_uploadQueue` or the per-workflow
 * upload methods, then reload both queue views. Retry refills the shared
 * `_pendingFuelReceiptScans`, `_pendingInvoiceScans` and `_pendingDqfScans` lists before
 * uploading. Static helpers check upload acknowledgements, format labels, pick a default scanner
 * and remove temp scan files.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace TelteZo.Desktop;

public partial class Form1
{
    /// <summary>
    /// Adds the columns only once, because any existing column makes a later call return early. The
    /// column order must match the order in which `RenderScannerDiagnosticsQueue` adds sub-items.
    /// </summary>
    private void ConfigureScannerDiagnosticsQueueList()
    {
        if (lstScannerDiagnosticsQueue.Columns.Count > 0)
        {
            return;
        }

        lstScannerDiagnosticsQueue.Columns.Add("Status", 74);
        lstScannerDiagnosticsQueue.Columns.Add("Workflow", 128);
        lstScannerDiagnosticsQueue.Columns.Add("File", 170);
        lstScannerDiagnosticsQueue.Columns.Add("Scanner", 122);
        lstScannerDiagnosticsQueue.Columns.Add("Tries", 48);
        lstScannerDiagnosticsQueue.Columns.Add("Created", 132);
        lstScannerDiagnosticsQueue.Columns.Add("Message", 260);
    }

    /// <summary>
    /// Selects the first entry of each filter combo that has items but no selection. If the status
    /// combo stays unselected, `SelectedScannerDiagnosticStatus` falls back to "Active".
    /// </summary>
    private void InitializeScannerDiagnosticsFilters()
    {
        if (cboScannerDiagnosticsWorkflow.Items.Count > 0 && cboScannerDiagnosticsWorkflow.SelectedIndex < 0)
        {
            cboScannerDiagnosticsWorkflow.SelectedIndex = 0;
        }

        if (cboScannerDiagnosticsStatus.Items.Count > 0 && cboScannerDiagnosticsStatus.SelectedIndex < 0)
        {
            cboScannerDiagnosticsStatus.SelectedIndex = 0;
        }

        UpdateScannerDiagnosticsActionButtons();
    }

    /// <summary>
    /// Rebuilds the whole list from the cache, showing at most the first 200 items after filtering
    /// and sorting. Clearing the list drops any selection, which is why the buttons are refreshed
    /// at the end.
    /// </summary>
    private void RenderScannerDiagnosticsQueue()
    {
        lstScannerDiagnosticsQueue.Items.Clear();

        foreach (var item in FilterScannerDiagnosticQueueItems().Take(200))
        {
            var lvi = new ListViewItem(item.Status.ToString());
            lvi.SubItems.Add(FormatUploadWorkflow(item.Workflow));
            lvi.SubItems.Add(item.FileName);
            lvi.SubItems.Add(string.IsNullOrWhiteSpace(item.ScannerName) ? "-" : item.ScannerName);
            lvi.SubItems.Add(item.AttemptCount.ToString());
            // `CreatedAt` is shown in local time to the minute, for example "2024-03-05 14:07".
            lvi.SubItems.Add(item.CreatedAt.ToLocalTime().ToString("yyyy-MM-dd HH:mm"));
            lvi.SubItems.Add(ScannerDiagnosticQueueMessage(item));
            lvi.Tag = item;
            lstScannerDiagnosticsQueue.Items.Add(lvi);
        }

        UpdateScannerDiagnosticsActionButtons();
    }

    /// <summary>
    /// Applies the workflow filter first, then the status filter, lazily over the cached list. For
    /// example, "Invoice Receiving" with "Failed" keeps only failed invoice items.
    /// </summary>
    private IEnumerable<DesktopUploadQueueItem> FilterScannerDiagnosticQueueItems()
    {
        IEnumerable<DesktopUploadQueueItem> items = _scannerDiagnosticQueueItems;

        var workflow = SelectedScannerDiagnosticWorkflow();
        if (workflow is not null)
        {
            // A workflow value outside the three listed cases leaves the items unfiltered.
            items = workflow.Value switch
            {
                DesktopUploadWorkflow.FuelReceipt => items.Where(item => item.Workflow == DesktopUploadWorkflow.FuelReceipt),
                DesktopUploadWorkflow.InvoiceReceiving => items.Where(item => item.Workflow == DesktopUploadWorkflow.InvoiceReceiving),
                DesktopUploadWorkflow.DqfDocument => items.Where(item => item.Workflow == DesktopUploadWorkflow.DqfDocument),
                _ => items
            };
        }

        // Any text not listed, including "Active" and the null-selection default, keeps only items
        // whose `IsActive` is true. "All" keeps everything.
        items = SelectedScannerDiagnosticStatus() switch
        {
            "Pending" => items.Where(item => item.Status == DesktopUploadQueueStatus.Pending),
            "Failed" => items.Where(item => item.Status == DesktopUploadQueueStatus.Failed),
            "Uploaded" => items.Where(item => item.Status == DesktopUploadQueueStatus.Uploaded),
            "All" => items,
            _ => items.Where(item => item.IsActive)
        };

        // Active items come first. Within each group, the newest item is first by last attempt
        // time, or by creation time when there has been no attempt yet.
        return items
            .OrderByDescending(item => item.IsActive)
            .ThenByDescending(item => item.LastAttemptAt ?? item.CreatedAt);
    }

    private DesktopUploadWorkflow? SelectedScannerDiagnosticWorkflow()
    {
        // These display strings must match those produced by `FormatUploadWorkflow`. Any other
        // text, or no selection, yields null, meaning no workflow filter.
        return cboScannerDiagnosticsWorkflow.SelectedItem?.ToString() switch
        {
            "Fuel Receipts" => DesktopUploadWorkflow.FuelReceipt,
            "Invoice Receiving" => DesktopUploadWorkflow.InvoiceReceiving,
            "DQF Documents" => DesktopUploadWorkflow.DqfDocument,
            _ => null
        };
    }

    private string SelectedScannerDiagnosticStatus()
    {
        // No selection is treated as the "Active" status filter.
        return cboScannerDiagnosticsStatus.SelectedItem?.ToString() ?? "Active";
    }

    private DesktopUploadQueueItem? SelectedScannerDiagnosticQueueItem()
    {
        // Only the first selected row counts. The `as` cast gives null if that row's `Tag` is not
        // a queue item.
        return lstScannerDiagnosticsQueue.SelectedItems.Count == 0
            ? null
            : lstScannerDiagnosticsQueue.SelectedItems[0].Tag as DesktopUploadQueueItem;
    }

    private void UpdateScannerDiagnosticsActionButtons()
    {
        var selected = SelectedScannerDiagnosticQueueItem();
        // The file check runs only when the buttons are refreshed, so the file can vanish later.
        // For this reason `OpenScannerDiagnosticImage` checks again.
        btnOpenScannerDiagnosticImage.Enabled = selected is not null && File.Exists(selected.FilePath);
        btnDeleteScannerDiagnosticItem.Enabled = selected is not null;
        // Retry is enabled only when the current filter shows failed items, since retry acts on
        // the filtered set. Clear looks at the whole cache, whatever the filter.
        btnRetryScannerDiagnosticFailed.Enabled = FilterScannerDiagnosticQueueItems().Any(item => item.Status == DesktopUploadQueueStatus.Failed);
        btnClearScannerDiagnosticUploaded.Enabled = _scannerDiagnosticQueueItems.Any(item => item.Status == DesktopUploadQueueStatus.Uploaded);
    }

    private void OpenScannerDiagnosticImage()
    {
        var selected = SelectedScannerDiagnosticQueueItem();
        if (selected is null)
        {
            txtResponse.Text = "Select a queue item before opening an image.";
            return;
        }

        // The file may have been removed since the buttons were last updated. The buttons are
        // refreshed here so Open greys out.
        if (!File.Exists(selected.FilePath))
        {
            txtResponse.Text = "Queued image file was not found: " + selected.FilePath;
            UpdateScannerDiagnosticsActionButtons();
            return;
        }

        try
        {
            // `UseShellExecute` hands the image path to Windows, which opens it with the
            // associated application. Failures are reported in `txtResponse` instead of being
            // thrown.
            Process.Start(new ProcessStartInfo(selected.FilePath)
            {
                UseShellExecute = true
            });
            txtResponse.Text = "Opened queued scan image: " + selected.FilePath;
        }
        catch (Exception ex)
        {
            txtResponse.Text = "Windows could not open the queued scan image: " + ex.Message;
        }
    }

    private async Task DeleteScannerDiagnosticItemAsync()
    {
        var selected = SelectedScannerDiagnosticQueueItem();
        if (selected is null)
        {
            txtResponse.Text = "Select a queue item before deleting it.";
            return;
        }

        try
        {
            // `deleteFile: true` also asks the queue to remove the image on disk. An exception
            // from the delete or from either reload ends up in the catch below.
            await _uploadQueue.DeleteAsync(selected.Id, deleteFile: true, CancellationToken.None);
            txtResponse.Text = "Deleted queue item: " + selected.FileName;
            // Both queue views reload afterwards so the tabs and the diagnostics list agree.
            await ReloadUploadQueuesAsync();
            await RefreshScannerDiagnosticsAsync();
        }
        catch (Exception ex)
        {
            txtResponse.Text = "Queue item delete failed: " + ex.Message;
        }
    }

    private async Task ClearScannerDiagnosticUploadedAsync()
    {
        // The count comes from the cached list before clearing, so the message reports the cached
        // number, not a count returned by the queue.
        var uploadedCount = _scannerDiagnosticQueueItems.Count(item => item.Status == DesktopUploadQueueStatus.Uploaded);
        if (uploadedCount == 0)
        {
            txtResponse.Text = "No uploaded scanner queue history is ready to clear.";
            UpdateScannerDiagnosticsActionButtons();
            return;
        }

        try
        {
            await _uploadQueue.ClearUploadedAsync(CancellationToken.None);
            // With 1 item the message reads "1 uploaded scanner queue item was cleared."; with 3
            // it reads "3 uploaded scanner queue items were cleared."
            txtResponse.Text = uploadedCount + " uploaded scanner queue item" + (uploadedCount == 1 ? " was" : "s were") + " cleared.";
            await ReloadUploadQueuesAsync();
            await RefreshScannerDiagnosticsAsync();
        }
        catch (Exception ex)
        {
            txtResponse.Text = "Uploaded queue cleanup failed: " + ex.Message;
        }
    }

    private async Task RetryScannerDiagnosticFailedAsync()
    {
        // The list is built once, so the three pending lists below are filled from one fixed set.
        // Like the Retry button, it follows the current filter.
        var failedItems = FilterScannerDiagnosticQueueItems()
            .Where(item => item.Status == DesktopUploadQueueStatus.Failed)
            .ToList();

        if (failedItems.Count == 0)
        {
            txtResponse.Text = "No failed scanner uploads match the current filter.";
            return;
        }

        // Each pending list is replaced, not appended to, so scans already pending on that tab are
        // dropped from the list. Failed items of any other workflow are not retried.
        _pendingFuelReceiptScans.Clear();
        _pendingFuelReceiptScans.AddRange(failedItems.Where(item => item.Workflow == DesktopUploadWorkflow.FuelReceipt));

        _pendingInvoiceScans.Clear();
        _pendingInvoiceScans.AddRange(failedItems.Where(item => item.Workflow == DesktopUploadWorkflow.InvoiceReceiving));

        _pendingDqfScans.Clear();
        _pendingDqfScans.AddRange(failedItems.Where(item => item.Workflow == DesktopUploadWorkflow.DqfDocument));

        // The pending lists are redrawn before uploading so each tab shows the items being
        // retried.
        RefreshPendingFuelReceiptList();
        RefreshPendingInvoiceList();
        RefreshPendingDqfList();

        // Workflows upload one after another, and only those with items. This method does not
        // catch exceptions from these calls.
        if (_pendingFuelReceiptScans.Count > 0)
        {
            await UploadFuelReceiptScansAsync();
        }

        if (_pendingInvoiceScans.Count > 0)
        {
            await UploadInvoiceScansAsync();
        }

        if (_pendingDqfScans.Count > 0)
        {
            await UploadDqfScansAsync();
        }

        await ReloadUploadQueuesAsync();
        await RefreshScannerDiagnosticsAsync();
    }

    /// <summary>
    /// These labels are parsed back by `SelectedScannerDiagnosticWorkflow`, so both must change
    /// together. Unknown workflows fall back to the enum name.
    /// </summary>
    private static string FormatUploadWorkflow(DesktopUploadWorkflow workflow)
    {
        return workflow switch
        {
            DesktopUploadWorkflow.FuelReceipt => "Fuel Receipts",
            DesktopUploadWorkflow.InvoiceReceiving => "Invoice Receiving",
            DesktopUploadWorkflow.DqfDocument => "DQF Documents",
            _ => workflow.ToString()
        };
    }

    /// <summary>
    /// The last error is shown only for failed items. Otherwise the server message is used, and the
    /// scan batch id is the last fallback. For example, a failed item with a blank `LastError` but
    /// a server message shows that message.
    /// </summary>
    private static string ScannerDiagnosticQueueMessage(DesktopUploadQueueItem item)
    {
        if (item.Status == DesktopUploadQueueStatus.Failed && !string.IsNullOrWhiteSpace(item.LastError))
        {
            return item.LastError.Trim();
        }

        if (!string.IsNullOrWhiteSpace(item.ServerMessage))
        {
            return item.ServerMessage.Trim();
        }

        return item.ScanBatchId;
    }

    /// <summary>
    /// Failed items are labelled "[Retry]", and any status not listed is labelled "[Queue]".
    /// </summary>
    private static string FormatUploadQueueStatus(DesktopUploadQueueItem item)
    {
        return item.Status switch
        {
            DesktopUploadQueueStatus.Failed => "[Retry]",
            DesktopUploadQueueStatus.Pending => "[Pending]",
            DesktopUploadQueueStatus.Uploaded => "[Uploaded]",
            _ => "[Queue]"
        };
    }

    /// <summary>
    /// Throws unless the response is ok, is linked to "fuel_receipt" (case-insensitive) and has a
    /// positive `ReceiptId`. For example, `Ok` with `ReceiptId` 0 throws the
    /// incomplete-acknowledgement error. On success it returns the server message, or a default
    /// that names the receipt number.
    /// </summary>
    private static string EnsureFuelReceiptUploadConfirmed(DesktopFuelReceiptUploadResponse result)
    {
        if (!result.Ok)
        {
            throw new InvalidOperationException(string.IsNullOrWhiteSpace(result.Error) ? "Fuel receipt upload failed." : result.Error);
        }

        if (!string.Equals(result.LinkedRecordType, "fuel_receipt", StringComparison.OrdinalIgnoreCase) ||
            result.ReceiptId is null ||
            result.ReceiptId.GetValueOrDefault() <= 0)
        {
            throw new InvalidOperationException("Fuel receipt upload acknowledgement was incomplete. Try again before scanning another receipt.");
        }

        return string.IsNullOrWhiteSpace(result.Message)
            ? $"Fuel receipt image uploaded successfully. Receipt #{result.ReceiptId} is queued for server OCR."
            : result.Message;
    }

    /// <summary>
    /// Uses the same checks as the fuel receipt version, but the record type must be
    /// "invoice_receiving". The invoice number is also read from `ReceiptId`.
    /// </summary>
    private static string EnsureInvoiceUploadConfirmed(DesktopInvoiceReceivingUploadResponse result)
    {
        if (!result.Ok)
        {
            throw new InvalidOperationException(string.IsNullOrWhiteSpace(result.Error) ? "Invoice upload failed." : result.Error);
        }

        if (!string.Equals(result.LinkedRecordType, "invoice_receiving", StringComparison.OrdinalIgnoreCase) ||
            result.ReceiptId is null ||
            result.ReceiptId.GetValueOrDefault() <= 0)
        {
            throw new InvalidOperationException("Invoice upload acknowledgement was incomplete. Try again before scanning another invoice.");
        }

        return string.IsNullOrWhiteSpace(result.Message)
            ? $"Invoice image uploaded successfully. Invoice #{result.ReceiptId} is queued for server OCR."
            : result.Message;
    }

    /// <summary>
    /// Uses the same checks again, but the record type must be "dqf_document_intake" and the id is
    /// read from `DocumentId`.
    /// </summary>
    private static string EnsureDqfUploadConfirmed(DesktopDqfDocumentUploadResponse result)
    {
        if (!result.Ok)
        {
            throw new InvalidOperationException(string.IsNullOrWhiteSpace(result.Error) ? "DQF document upload failed." : result.Error);
        }

        if (!string.Equals(result.LinkedRecordType, "dqf_document_intake", StringComparison.OrdinalIgnoreCase) ||
            result.DocumentId is null ||
            result.DocumentId.GetValueOrDefault() <= 0)
        {
            throw new InvalidOperationException("DQF document upload acknowledgement was incomplete. Try again before scanning another document.");
        }

        return string.IsNullOrWhiteSpace(result.Message)
            ? $"DQF document image uploaded successfully. Intake #{result.DocumentId} is ready for review."
            : result.Message;
    }

    /// <summary>
    /// If `SelectPreferredDevice` returns nothing, the combo box is left as it was.
    /// </summary>
    private static void SelectDefaultScanner(ComboBox comboBox, IEnumerable<DesktopScannerDevice> devices, string preferredName = "")
    {
        var selected = DesktopScannerDefaults.SelectPreferredDevice(devices, preferredName);
        if (selected is null)
        {
            return;
        }

        comboBox.SelectedItem = selected;

        // If assigning the device still leaves no selection, the first item is selected, provided
        // the combo box has any items.
        if (comboBox.SelectedItem is null && comboBox.Items.Count > 0)
        {
            comboBox.SelectedIndex = 0;
        }
    }

    /// <summary>
    /// Every exception is swallowed, so callers never see a failed delete.
    /// </summary>
    private static void DeletePendingScanFile(string filePath)
    {
        try
        {
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }
        catch
        {
            // Temp-file cleanup is best-effort. Leave the file if Windows still has it locked.
        }
    }

    /// <summary>
    /// Refresh and scan follow `enabled` alone. Upload and clear also need at least one pending
    /// fuel receipt scan.
    /// </summary>
    private void ToggleFuelReceiptButtons(bool enabled)
    {
        btnRefreshScanners.Enabled = enabled;
        btnScanFuelReceipts.Enabled = enabled;
        btnUploadFuelReceiptScans.Enabled = enabled && _pendingFuelReceiptScans.Count > 0;
        btnClearFuelReceiptScans.Enabled = enabled && _pendingFuelReceiptScans.Count > 0;
    }

    /// <summary>
    /// Uses the same rule for the invoice tab, based on `_pendingInvoiceScans`.
    /// </summary>
    private void ToggleInvoiceButtons(bool enabled)
    {
        btnRefreshInvoiceScanners.Enabled = enabled;
        btnScanInvoiceReceiving.Enabled = enabled;
        btnUploadInvoiceScans.Enabled = enabled && _pendingInvoiceScans.Count > 0;
        btnClearInvoiceScans.Enabled = enabled && _pendingInvoiceScans.Count > 0;
    }

    /// <summary>
    /// Uses the same rule for the DQF tab, based on `_pendingDqfScans`.
    /// </summary>
    private void ToggleDqfButtons(bool enabled)
    {
        btnRefreshDqfScanners.Enabled = enabled;
        btnScanDqfDocuments.Enabled = enabled;
        btnUploadDqfScans.Enabled = enabled && _pendingDqfScans.Count > 0;
        btnClearDqfScans.Enabled = enabled && _pendingDqfScans.Count > 0;
    }

    /// <summary>
    ///  Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
        // `components` is disposed only on an explicit dispose, not during finalization, and the
        // base form is disposed in both cases.
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }
}
