/*
 * Saves downloads from internal URLs straight into the user's Downloads folder without a dialog,
 * and reports progress through a status callback. OnBeforeDownload picks a cleaned, non-clashing
 * file name. OnDownloadUpdated then runs for each progress change and opens the file when it
 * finishes. A lock-guarded set of download ids makes sure each finished file is opened at most
 * once.
 */
using CefSharp;
using CefSharp.Handler;

namespace TelteZo.Desktop;

public sealed class DesktopBrowserDownloadHandler : CefSharp.Handler.DownloadHandler
{
    private readonly Action<string> _updateStatus;
    private readonly Action<string> _openDownloadedFile;
    private readonly Lock _completedLock = new();
    /// <summary>
    /// Ids of downloads already reported as complete; MarkComplete adds to it under _completedLock.
    /// </summary>
    private readonly HashSet<int> _completedDownloads = [];

    public DesktopBrowserDownloadHandler(Action<string> updateStatus, Action<string> openDownloadedFile)
    {
        _updateStatus = updateStatus;
        _openDownloadedFile = openDownloadedFile;
    }

    /// <summary>
    /// Downloads from outside URLs are refused outright.
    /// </summary>
    protected override bool CanDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, string url, string requestMethod)
        => DesktopBrowserPolicy.IsInternalUrl(url);

    protected override bool OnBeforeDownload(
        IWebBrowser chromiumWebBrowser,
        IBrowser browser,
        DownloadItem downloadItem,
        IBeforeDownloadCallback callback)
    {
        var fileName = SafeDownloadFileName(downloadItem.SuggestedFileName, downloadItem.Url);
        var targetPath = UniqueDownloadPath(fileName);
        _updateStatus("Downloading " + fileName + "...");

        // The callback is disposed once the target path has been handed over.
        using (callback)
        {
            callback.Continue(targetPath, showDialog: false);
        }

        return true;
    }

    protected override void OnDownloadUpdated(
        IWebBrowser chromiumWebBrowser,
        IBrowser browser,
        DownloadItem downloadItem,
        IDownloadItemCallback callback)
    {
        if (!downloadItem.IsValid)
        {
            return;
        }

        var fileName = System.IO.Path.GetFileName(downloadItem.FullPath);
        if (downloadItem.IsCancelled)
        {
            _updateStatus("Download cancelled: " + fileName);
            return;
        }

        if (downloadItem.IsComplete)
        {
            // MarkComplete returns false for an id already seen, so a repeated complete update
            // neither repeats the message nor reopens the file.
            if (MarkComplete(downloadItem.Id))
            {
                _updateStatus("Download complete: " + fileName);
                _openDownloadedFile(downloadItem.FullPath);
            }

            return;
        }

        // A negative percentage means the size is unknown, so the plain word "downloading" is
        // shown instead of a number.
        var progress = downloadItem.PercentComplete >= 0 ? downloadItem.PercentComplete.ToString() + "%" : "downloading";
        _updateStatus("Downloading " + fileName + " - " + progress);
    }

    private bool MarkComplete(int downloadId)
    {
        using (_completedLock.EnterScope())
        {
            return _completedDownloads.Add(downloadId);
        }
    }

    /// <summary>
    /// Prefers the server's suggested name and falls back to the URL's last path segment, then to a
    /// fixed default name. Characters invalid in file names are replaced with '-', so "a:b.pdf"
    /// becomes "a-b.pdf" on Windows.
    /// </summary>
    private static string SafeDownloadFileName(string? suggestedFileName, string url)
    {
        var value = string.IsNullOrWhiteSpace(suggestedFileName) ? FileNameFromUrl(url) : suggestedFileName;
        if (string.IsNullOrWhiteSpace(value))
        {
            value = "privetix-fleet-download.pdf";
        }

        foreach (var invalid in System.IO.Path.GetInvalidFileNameChars())
        {
            value = value.Replace(invalid, '-');
        }

        return value;
    }

    private static string FileNameFromUrl(string url)
    {
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
        {
            return string.Empty;
        }

        var value = System.IO.Path.GetFileName(uri.LocalPath);
        return string.IsNullOrWhiteSpace(value) ? string.Empty : value;
    }

    private static string UniqueDownloadPath(string fileName)
    {
        var downloadsPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
        // Creates the Downloads folder if it does not exist yet.
        System.IO.Directory.CreateDirectory(downloadsPath);

        var path = System.IO.Path.Combine(downloadsPath, fileName);
        if (!System.IO.File.Exists(path))
        {
            return path;
        }

        var stem = System.IO.Path.GetFileNameWithoutExtension(fileName);
        var extension = System.IO.Path.GetExtension(fileName);
        // When "report.pdf" exists, the loop tries "report (1).pdf" through "report (999).pdf".
        // Once all of those are taken, it falls back to a name stamped with the local time.
        for (var suffix = 1; suffix < 1000; suffix++)
        {
            var candidate = System.IO.Path.Combine(downloadsPath, $"{stem} ({suffix}){extension}");
            if (!System.IO.File.Exists(candidate))
            {
                return candidate;
            }
        }

        return System.IO.Path.Combine(downloadsPath, $"{stem}-{DateTime.Now:yyyyMMddHHmmss}{extension}");
    }
}
