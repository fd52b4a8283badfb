/*
 * Holds one snapshot of download progress and turns the optional remaining-time estimate into
 * display text.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.IO.Compression;

namespace TelteZo.Desktop;

public sealed record DesktopDownloadProgress(
    long BytesReceived,
    long? TotalBytes,
    double PercentComplete,
    double BytesPerSecond,
    TimeSpan? EstimatedTimeRemaining)
{
    /// <summary>
    /// A null estimate reads "calculating"; otherwise 3725 seconds exceeds an hour and prints as
    /// "1:02:05", while 45 seconds uses the m:ss form "0:45".
    /// </summary>
    public string EstimatedTimeRemainingText =>
        EstimatedTimeRemaining is null
            ? "calculating"
            : EstimatedTimeRemaining.Value <= TimeSpan.FromSeconds(1)
                ? "less than 1 second"
                : EstimatedTimeRemaining.Value.TotalHours >= 1
                    ? $@"{(int)EstimatedTimeRemaining.Value.TotalHours}:{EstimatedTimeRemaining.Value:mm\:ss}"
                    : EstimatedTimeRemaining.Value.ToString(@"m\:ss");
}
