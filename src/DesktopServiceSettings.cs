/*
 * Holds the desktop client's settings, each with a default, and builds the service addresses from
 * them. EffectiveBaseUri joins the chosen server with the API path, and the login, token-status,
 * chat and upload addresses resolve a file name against it. The update manifest instead comes from
 * the separate update base and path plus the normalized channel. Blank values fall back to the
 * built-in defaults and stray slashes are trimmed before joining, so a cleared or padded field
 * still gives a usable address.
 */
using System;

namespace TelteZo.Desktop;

public sealed record DesktopServiceSettings
{
    public string ServerUrl { get; init; } = "https://cloud.teltezo.example";
    public string ApiPath { get; init; } = "/api/desktop";
    public string UpdateBaseUrl { get; init; } = "https://app.teltezo.example";
    public string UpdatePath { get; init; } = "/downloads/desktop";
    public bool UseLocalDevService { get; init; }
    public string LocalDevUrl { get; init; } = "http://localhost:38080";
    public string WorkstationName { get; init; } = Environment.MachineName;
    public string UpdateChannel { get; init; } = "release";
    public bool RememberLastUsername { get; init; }
    public string LastUsername { get; init; } = "";
    public string FuelReceiptScannerName { get; init; } = "";
    public string FuelReceiptScanMode { get; init; } = "Single page";
    public bool FuelReceiptAutoUpload { get; init; }
    public string InvoiceReceivingScannerName { get; init; } = "";
    public string InvoiceReceivingScanMode { get; init; } = "Single page";
    public bool InvoiceReceivingAutoUpload { get; init; }
    public string DqfDocumentScannerName { get; init; } = "";
    public string DqfDocumentScanMode { get; init; } = "Single page";
    public bool DqfDocumentAutoUpload { get; init; }
    public DesktopScreenLayout MultiScreenLayout { get; init; } = DesktopScreenLayout.CreateDefault();

    public static DesktopServiceSettings CreateDefault() => new();

    /// <summary>
    /// Only "dev", in any case and with surrounding spaces, gives "dev"; null, blank or anything
    /// else, such as "beta", gives "release".
    /// </summary>
    public string NormalizedUpdateChannel() =>
        string.Equals((UpdateChannel ?? string.Empty).Trim(), "dev", StringComparison.OrdinalIgnoreCase)
            ? "dev"
            : "release";

    public Uri EffectiveBaseUri()
    {
        // A blank URL falls back to the cloud address even while the local dev service is chosen.
        var source = UseLocalDevService ? LocalDevUrl : ServerUrl;
        source = string.IsNullOrWhiteSpace(source) ? "https://cloud.teltezo.example" : source.Trim();
        source = source.TrimEnd('/');
        var api = string.IsNullOrWhiteSpace(ApiPath) ? "/api/desktop" : ApiPath.Trim();
        api = "/" + api.Trim('/');
        return new Uri(source + api + "/", UriKind.Absolute);
    }

    public Uri EffectiveUpdateBaseUri()
    {
        var source = (string.IsNullOrWhiteSpace(UpdateBaseUrl) ? "https://app.teltezo.example" : UpdateBaseUrl.Trim()).TrimEnd('/');
        var path = string.IsNullOrWhiteSpace(UpdatePath) ? "/downloads/desktop" : UpdatePath.Trim();
        path = "/" + path.Trim('/');
        return new Uri(source + path + "/", UriKind.Absolute);
    }

    public Uri LoginUri() => new(EffectiveBaseUri(), "login.php");
    public Uri TokenStatusUri() => new(EffectiveBaseUri(), "token_status.php");
    public Uri ChatUri(string action)
    {
        // A blank action asks for "threads"; any other action is escaped so it cannot add query
        // parameters.
        action = string.IsNullOrWhiteSpace(action) ? "threads" : action.Trim();
        return new Uri(EffectiveBaseUri(), "chat.php?action=" + Uri.EscapeDataString(action));
    }
    public Uri FuelReceiptUploadUri() => new(EffectiveBaseUri(), "fuel_receipts.php");
    public Uri InvoiceReceivingUploadUri() => new(EffectiveBaseUri(), "invoice_receiving.php");
    public Uri DqfDocumentUploadUri() => new(EffectiveBaseUri(), "dqf_documents.php");
    public Uri InventoryReceiptUploadUri() => InvoiceReceivingUploadUri();
    public Uri UpdateManifestUri() => new(EffectiveUpdateBaseUri(), NormalizedUpdateChannel() + ".json");
    public Uri VersionUri(string currentVersion, int currentBuild) => UpdateManifestUri();
}

public sealed record DesktopLoginRequest(string Email, string Password, string WorkstationName);

public sealed record DesktopFuelReceiptUploadRequest(
    string FileName,
    string ContentType,
    byte[] ImageBytes,
    string ScannerName,
    string ScanMode,
    string ScanBatchId,
    int PageNumber,
    int TotalPages
);
