/*
 * Describes a patch manifest as System.Text.Json reads it, with each attribute mapping a
 * snake_case JSON key to its property. A manifest carries channel, source and target version and
 * build numbers, per-file entries and paths to delete. Absent strings stay empty, absent lists
 * stay empty, and absent numbers stay zero.
 */
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.IO.Compression;

namespace TelteZo.Desktop;

public sealed record DesktopPatchManifest
{
    [JsonPropertyName("patch_schema")]
    public int PatchSchema { get; init; }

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

    [JsonPropertyName("files")]
    public List<DesktopPatchFile> Files { get; init; } = [];

    [JsonPropertyName("delete")]
    public List<string> Delete { get; init; } = [];
}

public sealed record DesktopPatchFile
{
    [JsonPropertyName("path")]
    public string Path { get; init; } = string.Empty;

    [JsonPropertyName("sha256")]
    public string Sha256 { get; init; } = string.Empty;

    /// <summary>
    /// Each entry carries two SHA-256 strings, this one beside Sha256.
    /// </summary>
    [JsonPropertyName("previous_sha256")]
    public string PreviousSha256 { get; init; } = string.Empty;

    [JsonPropertyName("size")]
    public long Size { get; init; }
}
