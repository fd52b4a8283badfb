/*
 * Carries one scanned invoice-receiving page image with the same scanner, batch and page fields as
 * the inventory receipt request.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Windows.Forms;

namespace TelteZo.Desktop;

public sealed record DesktopInvoiceReceivingUploadRequest(
    string FileName,
    string ContentType,
    byte[] ImageBytes,
    string ScannerName,
    string ScanMode,
    string ScanBatchId,
    int PageNumber,
    int TotalPages);
