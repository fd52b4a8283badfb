/*
 * Carries one scanned page image with its scanner, scan mode, batch id and page position, linked
 * to a driver, a compliance item and a document label.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Windows.Forms;

namespace TelteZo.Desktop;

public sealed record DesktopDqfDocumentUploadRequest(
    string FileName,
    string ContentType,
    byte[] ImageBytes,
    string ScannerName,
    string ScanMode,
    string ScanBatchId,
    int PageNumber,
    int TotalPages,
    int DriverId,
    int ComplianceItemId,
    string DocumentLabel);
