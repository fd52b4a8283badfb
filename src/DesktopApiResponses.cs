using System.Text.Json.Serialization;

namespace TelteZo.Desktop;

public sealed record DesktopLoginUser
{
    [JsonPropertyName("id")]
    public int Id { get; init; }

    [JsonPropertyName("name")]
    public string Name { get; init; } = string.Empty;

    [JsonPropertyName("email")]
    public string Email { get; init; } = string.Empty;

    [JsonPropertyName("role")]
    public string Role { get; init; } = string.Empty;
}

public sealed record DesktopLoginResponse
{
    [JsonPropertyName("ok")]
    public bool Ok { get; init; }

    [JsonPropertyName("error")]
    public string Error { get; init; } = string.Empty;

    [JsonPropertyName("web_login_url")]
    public string WebLoginUrl { get; init; } = string.Empty;

    /// <summary>
    /// The token file content, installed as is by DesktopTokenFile.InstallPackageContent.
    /// </summary>
    [JsonPropertyName("desktop_token_package")]
    public string DesktopTokenPackage { get; init; } = string.Empty;

    [JsonPropertyName("user")]
    public DesktopLoginUser? User { get; init; }
}

public sealed record DesktopTokenStatusResponse
{
    [JsonPropertyName("ok")]
    public bool Ok { get; init; }

    [JsonPropertyName("error")]
    public string Error { get; init; } = string.Empty;

    [JsonPropertyName("message")]
    public string Message { get; init; } = string.Empty;

    [JsonPropertyName("user")]
    public DesktopLoginUser? User { get; init; }
}

public sealed record DesktopUpdateResponse
{
    [JsonPropertyName("ok")]
    public bool Ok { get; init; }

    [JsonPropertyName("error")]
    public string Error { get; init; } = string.Empty;

    [JsonPropertyName("message")]
    public string Message { get; init; } = string.Empty;

    [JsonPropertyName("update_available")]
    public bool UpdateAvailable { get; init; }

    [JsonPropertyName("mandatory")]
    public bool Mandatory { get; init; }

    [JsonPropertyName("latest")]
    public DesktopUpdateInfo? Latest { get; init; }
}

public sealed record DesktopUpdateInfo
{
    [JsonPropertyName("version")]
    public string Version { get; init; } = string.Empty;

    [JsonPropertyName("build_number")]
    public int BuildNumber { get; init; }

    [JsonPropertyName("channel")]
    public string Channel { get; init; } = string.Empty;

    [JsonPropertyName("title")]
    public string Title { get; init; } = string.Empty;

    [JsonPropertyName("published_at")]
    public string PublishedAt { get; init; } = string.Empty;

    [JsonPropertyName("release_notes")]
    public string ReleaseNotes { get; init; } = string.Empty;

    [JsonPropertyName("installer_url")]
    public string InstallerUrl { get; init; } = string.Empty;

    [JsonPropertyName("sha256")]
    public string Sha256 { get; init; } = string.Empty;

    [JsonPropertyName("file_size")]
    public long FileSize { get; init; }

    [JsonPropertyName("patches")]
    public List<DesktopUpdatePatchInfo> Patches { get; init; } = [];

    /// <summary>
    /// A patch only applies when it starts at the running version and build and ends at this
    /// release; versions compare ignoring case and surrounding spaces, as the patch manifest check
    /// does. Null means the full installer is needed.
    /// </summary>
    public DesktopUpdatePatchInfo? BestPatchFor(string currentVersion, int currentBuild)
    {
        return Patches.FirstOrDefault(patch =>
            SameVersion(patch.FromVersion, currentVersion)
            && patch.FromBuildNumber == currentBuild
            && SameVersion(patch.ToVersion, Version)
            && patch.ToBuildNumber == BuildNumber);
    }

    private static bool SameVersion(string? left, string? right)
    {
        return string.Equals((left ?? string.Empty).Trim(), (right ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase);
    }
}

public sealed record DesktopUpdatePatchInfo
{
    [JsonPropertyName("patch_url")]
    public string PatchUrl { get; init; } = string.Empty;

    [JsonPropertyName("sha256")]
    public string Sha256 { get; init; } = string.Empty;

    [JsonPropertyName("file_size")]
    public long FileSize { get; init; }

    [JsonPropertyName("channel")]
    public string Channel { get; init; } = string.Empty;

    [JsonPropertyName("from_version")]
    public string FromVersion { get; init; } = string.Empty;

    [JsonPropertyName("from_build_number")]
    public int FromBuildNumber { get; init; }

    [JsonPropertyName("to_version")]
    public string ToVersion { get; init; } = string.Empty;

    [JsonPropertyName("to_build_number")]
    public int ToBuildNumber { get; init; }

    [JsonPropertyName("notes")]
    public string Notes { get; init; } = string.Empty;
}

public sealed record DesktopFuelReceiptUploadResponse
{
    [JsonPropertyName("ok")]
    public bool Ok { get; init; }

    [JsonPropertyName("error")]
    public string Error { get; init; } = string.Empty;

    [JsonPropertyName("message")]
    public string Message { get; init; } = string.Empty;

    [JsonPropertyName("linked_record_type")]
    public string LinkedRecordType { get; init; } = string.Empty;

    [JsonPropertyName("linked_record_id")]
    public int? LinkedRecordId { get; init; }

    [JsonPropertyName("receipt_id")]
    public int? ReceiptId { get; init; }
}

public sealed record DesktopInvoiceReceivingUploadResponse
{
    [JsonPropertyName("ok")]
    public bool Ok { get; init; }

    [JsonPropertyName("error")]
    public string Error { get; init; } = string.Empty;

    [JsonPropertyName("message")]
    public string Message { get; init; } = string.Empty;

    [JsonPropertyName("linked_record_type")]
    public string LinkedRecordType { get; init; } = string.Empty;

    [JsonPropertyName("linked_record_id")]
    public int? LinkedRecordId { get; init; }

    [JsonPropertyName("receipt_id")]
    public int? ReceiptId { get; init; }
}

public sealed record DesktopInventoryReceiptUploadResponse
{
    [JsonPropertyName("ok")]
    public bool Ok { get; init; }

    [JsonPropertyName("error")]
    public string Error { get; init; } = string.Empty;

    [JsonPropertyName("message")]
    public string Message { get; init; } = string.Empty;

    [JsonPropertyName("linked_record_type")]
    public string LinkedRecordType { get; init; } = string.Empty;

    [JsonPropertyName("linked_record_id")]
    public int? LinkedRecordId { get; init; }

    [JsonPropertyName("receipt_id")]
    public int? ReceiptId { get; init; }
}

public sealed record DesktopDqfDocumentUploadResponse
{
    [JsonPropertyName("ok")]
    public bool Ok { get; init; }

    [JsonPropertyName("error")]
    public string Error { get; init; } = string.Empty;

    [JsonPropertyName("message")]
    public string Message { get; init; } = string.Empty;

    [JsonPropertyName("linked_record_type")]
    public string LinkedRecordType { get; init; } = string.Empty;

    [JsonPropertyName("document_id")]
    public int? DocumentId { get; init; }
}

public sealed record DesktopDqfDocumentOptionsResponse
{
    [JsonPropertyName("ok")]
    public bool Ok { get; init; }

    [JsonPropertyName("error")]
    public string Error { get; init; } = string.Empty;

    [JsonPropertyName("drivers")]
    public List<DesktopDqfDriverOption> Drivers { get; init; } = [];

    [JsonPropertyName("documents")]
    public List<DesktopDqfDocumentOption> Documents { get; init; } = [];
}

public sealed record DesktopDqfDriverOption
{
    [JsonPropertyName("id")]
    public int Id { get; init; }

    [JsonPropertyName("name")]
    public string Name { get; init; } = string.Empty;

    public override string ToString()
    {
        // A driver without a name still gets a readable row.
        return string.IsNullOrWhiteSpace(Name) ? $"Driver #{Id}" : Name;
    }
}

public sealed record DesktopDqfDocumentOption
{
    /// <summary>
    /// The compliance item id the scan is filed against.
    /// </summary>
    [JsonPropertyName("id")]
    public int Id { get; init; }

    [JsonPropertyName("driver_id")]
    public int DriverId { get; init; }

    [JsonPropertyName("driver_name")]
    public string DriverName { get; init; } = string.Empty;

    [JsonPropertyName("category")]
    public string Category { get; init; } = string.Empty;

    [JsonPropertyName("label")]
    public string Label { get; init; } = string.Empty;

    [JsonPropertyName("item_label")]
    public string ItemLabel { get; init; } = string.Empty;

    public override string ToString()
    {
        // The server's display label is shown; without one the item label stands in.
        return string.IsNullOrWhiteSpace(Label) ? ItemLabel : Label;
    }
}

public sealed record DesktopChatMessage
{
    [JsonPropertyName("id")]
    public int Id { get; init; }

    [JsonPropertyName("thread_id")]
    public int ThreadId { get; init; }

    [JsonPropertyName("sender_name")]
    public string SenderName { get; init; } = string.Empty;

    [JsonPropertyName("body")]
    public string Body { get; init; } = string.Empty;

    /// <summary>
    /// Kept as the server's text, so any date format displays as sent.
    /// </summary>
    [JsonPropertyName("created_at")]
    public string CreatedAt { get; init; } = string.Empty;
}
