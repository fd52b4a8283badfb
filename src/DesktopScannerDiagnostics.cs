/*
 * Builds a plain-text report listing the detected scanners and, for three upload workflows, the
 * chosen scanner, scan mode, output folder, auto-upload flag and queue status counts.
 * RenderScannerDiagnosticReport sorts the devices and materializes the queue once. It then calls
 * AppendWorkflow for each workflow with that workflow's settings and the shared list, putting a
 * blank line between sections. AppendWorkflow filters the queue by workflow, and Blank puts
 * fallback text in place of empty settings.
 */
using System.Text;

namespace TelteZo.Desktop;

public static class DesktopScannerDiagnostics
{
    public static string RenderScannerDiagnosticReport(
        IEnumerable<DesktopScannerDevice> devices,
        DesktopServiceSettings settings,
        IEnumerable<DesktopUploadQueueItem> queueItems,
        DateTimeOffset generatedAt)
    {
        // Sorting by name without regard to case makes the scanner list order independent of the
        // order in which devices are enumerated.
        var scanners = devices.OrderBy(device => device.Name, StringComparer.OrdinalIgnoreCase).ToList();
        // The queue is materialized once so the three AppendWorkflow calls reuse one list rather
        // than enumerating the source three times.
        var allQueueItems = queueItems.ToList();
        var builder = new StringBuilder();
        builder.AppendLine("Scanner Diagnostics");
        builder.AppendLine("Generated: " + generatedAt.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"));
        builder.AppendLine("Detected scanners: " + scanners.Count);
        if (scanners.Count == 0)
        {
            builder.AppendLine("- No scanners reported by Windows Image Acquisition.");
        }
        else
        {
            foreach (var scanner in scanners)
            {
                builder.AppendLine("- " + scanner.Name);
            }
        }

        builder.AppendLine();
        AppendWorkflow(builder, "Fuel Receipts", DesktopUploadWorkflow.FuelReceipt, "fuel-receipt", settings.FuelReceiptScannerName, settings.FuelReceiptScanMode, settings.FuelReceiptAutoUpload, allQueueItems);
        builder.AppendLine();
        AppendWorkflow(builder, "Invoice Receiving", DesktopUploadWorkflow.InvoiceReceiving, "invoice", settings.InvoiceReceivingScannerName, settings.InvoiceReceivingScanMode, settings.InvoiceReceivingAutoUpload, allQueueItems);
        builder.AppendLine();
        AppendWorkflow(builder, "DQF Documents", DesktopUploadWorkflow.DqfDocument, "dqf-document", settings.DqfDocumentScannerName, settings.DqfDocumentScanMode, settings.DqfDocumentAutoUpload, allQueueItems);

        // TrimEnd removes the trailing newline left by the last AppendLine, so the report does not
        // end in an empty line.
        return builder.ToString().TrimEnd();
    }

    private static void AppendWorkflow(
        StringBuilder builder,
        string label,
        DesktopUploadWorkflow workflow,
        string filePrefix,
        string scannerName,
        string scanMode,
        bool autoUpload,
        IReadOnlyCollection<DesktopUploadQueueItem> queueItems)
    {
        // Each count looks only at this workflow's items, and items with any status other than
        // Pending, Failed or Uploaded fall into none of the three counts.
        var workflowItems = queueItems.Where(item => item.Workflow == workflow).ToList();
        var pending = workflowItems.Count(item => item.Status == DesktopUploadQueueStatus.Pending);
        var failed = workflowItems.Count(item => item.Status == DesktopUploadQueueStatus.Failed);
        var uploaded = workflowItems.Count(item => item.Status == DesktopUploadQueueStatus.Uploaded);
        // The newest failed item with non-blank error text is chosen; an item with no
        // LastAttemptAt is ranked by its CreatedAt instead.
        var lastFailure = workflowItems
            .Where(item => item.Status == DesktopUploadQueueStatus.Failed && !string.IsNullOrWhiteSpace(item.LastError))
            .OrderByDescending(item => item.LastAttemptAt ?? item.CreatedAt)
            .FirstOrDefault();
        // Ordering uses the first non-null of UploadedAt, LastAttemptAt and CreatedAt, so an
        // uploaded item without an upload time still gets ranked.
        var lastServerMessage = workflowItems
            .Where(item => item.Status == DesktopUploadQueueStatus.Uploaded && !string.IsNullOrWhiteSpace(item.ServerMessage))
            .OrderByDescending(item => item.UploadedAt ?? item.LastAttemptAt ?? item.CreatedAt)
            .FirstOrDefault();
        builder.AppendLine(label);
        builder.AppendLine("- Scanner: " + Blank(scannerName, "Not selected"));
        builder.AppendLine("- Scan mode: " + Blank(scanMode, "Single page"));
        builder.AppendLine("- Scan folder: " + WiaScannerService.ScanOutputDirectory(filePrefix));
        builder.AppendLine("- Auto upload: " + (autoUpload ? "On" : "Off"));
        builder.AppendLine($"- Pending: {pending}  Failed: {failed}  Uploaded: {uploaded}");
        // When no item matches, the error line is left out entirely, and the server confirmation
        // line below works the same way.
        if (lastFailure is not null)
        {
            builder.AppendLine("- Last error: " + lastFailure.LastError.Trim());
        }

        if (lastServerMessage is not null)
        {
            builder.AppendLine("- Last server confirmation: " + lastServerMessage.ServerMessage.Trim());
        }
    }

    private static string Blank(string value, string fallback)
    {
        // Returns the trimmed value, or the fallback when the value is null, empty or whitespace;
        // for example, a scanner name of "  " is reported as "Not selected".
        return string.IsNullOrWhiteSpace(value) ? fallback : value.Trim();
    }
}
