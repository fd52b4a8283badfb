/*
 * Carries one scanned receipt page image with its scanner, scan mode, batch id, and its page
 * number out of the total pages.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Windows.Forms;

namespace TelteZo.Desktop;

public sealed record DesktopInventoryReceiptUploadRequest(
    string FileName,
    string ContentType,
    byte[] ImageBytes,
    string ScannerName,
    string ScanMode,
    string ScanBatchId,
    int PageNumber,
    int TotalPages);
