/*
 * Downloads update files over HTTP or HTTPS, checks each against a SHA-256 from the release
 * metadata, and prepares it to run. A full installer is streamed to a ".download" temp file,
 * hashed, then copied to its final name. A patch zip goes through the same download, is extracted
 * into a fresh "-stage" folder, and has its patch.json manifest and per-file hashes checked before
 * a PowerShell apply script is written beside it. CreateInstallerStartInfo and
 * CreatePatchApplyStartInfo build the process launch for those results. ApplyPatchFromCommandLine
 * is a second apply route that re-checks a staged folder and copies its files in-process.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace TelteZo.Desktop;

public sealed class DesktopUpdateInstaller
{
    /// <summary>
    /// Web defaults make property-name matching case-insensitive when patch.json is read, and allow
    /// numbers written as strings.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);
    private readonly HttpClient _httpClient;
    private readonly string _updatesDirectory;

    public DesktopUpdateInstaller(HttpClient? httpClient = null, string? updatesDirectory = null)
    {
        // When no client is passed in, this instance creates its own HttpClient and uses it for
        // every download.
        _httpClient = httpClient ?? new HttpClient();
        // An empty or whitespace-only directory argument counts as none and falls back to the
        // roaming AppData location.
        _updatesDirectory = string.IsNullOrWhiteSpace(updatesDirectory) ? DefaultUpdatesDirectory() : updatesDirectory;
    }

    public async Task<DesktopDownloadedUpdate> DownloadInstallerAsync(
        DesktopUpdateInfo update,
        CancellationToken cancellationToken,
        IProgress<DesktopDownloadProgress>? progress = null)
    {
        // The URL must be absolute and use the http or https scheme. Relative URLs and other
        // schemes such as file or ftp are rejected before any directory or file is touched.
        if (string.IsNullOrWhiteSpace(update.InstallerUrl)
            || !Uri.TryCreate(update.InstallerUrl, UriKind.Absolute, out var installerUri)
            || (installerUri.Scheme != Uri.UriSchemeHttps && installerUri.Scheme != Uri.UriSchemeHttp))
        {
            throw new InvalidOperationException("Update metadata did not include a valid installer URL.");
        }

        // Only the presence of the hash is checked here. A value of the wrong length makes
        // VerifySha256 return false, so it surfaces after the download as a mismatch error.
        if (string.IsNullOrWhiteSpace(update.Sha256))
        {
            throw new InvalidOperationException("Update metadata did not include an installer SHA-256.");
        }

        Directory.CreateDirectory(_updatesDirectory);
        var fileName = SafeInstallerFileName(installerUri, update);
        var finalPath = Path.Combine(_updatesDirectory, fileName);
        // For a URL path ending "/a/setup.exe", the download goes to Updates\setup.exe.download
        // and becomes Updates\setup.exe only after verification.
        var tempPath = finalPath + ".download";

        // ResponseHeadersRead returns once the headers arrive, so the body is streamed to disk in
        // chunks instead of being buffered whole in memory.
        using (var response = await _httpClient.GetAsync(installerUri, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
        {
            response.EnsureSuccessStatusCode();
            using var input = await response.Content.ReadAsStreamAsync(cancellationToken);
            // FileMode.Create truncates any .download file left from an interrupted earlier
            // attempt. FileShare.None keeps other handles off it while it is written.
            using var output = new FileStream(tempPath, FileMode.Create, FileAccess.Write, FileShare.None);
            // The expected size comes from a positive Content-Length first, then from a positive
            // metadata FileSize. Otherwise it is null, and progress then reports 0 percent with no
            // ETA.
            long? totalBytes = response.Content.Headers.ContentLength is > 0 ? response.Content.Headers.ContentLength : (update.FileSize > 0 ? update.FileSize : null);
            await CopyWithProgressAsync(input, output, totalBytes, progress, cancellationToken);
        }

        // The lowercase hex digest is kept for the error message and for the returned record.
        var actualSha = ComputeSha256(tempPath);
        // The metadata hash is trimmed and compared without regard to case, so surrounding spaces
        // or uppercase hex still match.
        if (!VerifySha256(tempPath, update.Sha256))
        {
            TryDelete(tempPath);
            throw new InvalidOperationException(
                $"Downloaded installer SHA-256 did not match the release metadata. Expected {NormalizeSha256(update.Sha256)}, got {actualSha}.");
        }

        // The final path is written only after the hash check passes, and an existing file with
        // the same name is replaced.
        File.Copy(tempPath, finalPath, overwrite: true);
        // TryDelete swallows errors, so a temp file that cannot be removed does not fail a
        // download that already verified.
        TryDelete(tempPath);
        var info = new FileInfo(finalPath);
        return new DesktopDownloadedUpdate(finalPath, fileName, actualSha, info.Length);
    }

    public async Task<DesktopStagedPatch> DownloadAndStagePatchAsync(
        DesktopUpdatePatchInfo patch,
        CancellationToken cancellationToken,
        IProgress<DesktopDownloadProgress>? progress = null)
    {
        if (string.IsNullOrWhiteSpace(patch.PatchUrl)
            || !Uri.TryCreate(patch.PatchUrl, UriKind.Absolute, out var patchUri)
            || (patchUri.Scheme != Uri.UriSchemeHttps && patchUri.Scheme != Uri.UriSchemeHttp))
        {
            throw new InvalidOperationException("Patch metadata did not include a valid patch URL.");
        }

        if (string.IsNullOrWhiteSpace(patch.Sha256))
        {
            throw new InvalidOperationException("Patch metadata did not include a patch SHA-256.");
        }

        Directory.CreateDirectory(_updatesDirectory);
        var fileName = SafePatchFileName(patchUri, patch);
        var finalPath = Path.Combine(_updatesDirectory, fileName);
        var tempPath = finalPath + ".download";
        // GetFileNameWithoutExtension strips only the last extension. For example,
        // "app-5-to-6.patch.zip" gives a stage folder named "app-5-to-6.patch-stage".
        var stageDirectory = Path.Combine(_updatesDirectory, Path.GetFileNameWithoutExtension(fileName) + "-stage");

        using (var response = await _httpClient.GetAsync(patchUri, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
        {
            response.EnsureSuccessStatusCode();
            using var input = await response.Content.ReadAsStreamAsync(cancellationToken);
            using var output = new FileStream(tempPath, FileMode.Create, FileAccess.Write, FileShare.None);
            long? totalBytes = response.Content.Headers.ContentLength is > 0 ? response.Content.Headers.ContentLength : (patch.FileSize > 0 ? patch.FileSize : null);
            await CopyWithProgressAsync(input, output, totalBytes, progress, cancellationToken);
        }

        var actualSha = ComputeSha256(tempPath);
        if (!VerifySha256(tempPath, patch.Sha256))
        {
            TryDelete(tempPath);
            throw new InvalidOperationException(
                $"Downloaded patch SHA-256 did not match the release metadata. Expected {NormalizeSha256(patch.Sha256)}, got {actualSha}.");
        }

        File.Copy(tempPath, finalPath, overwrite: true);
        TryDelete(tempPath);

        // The old stage folder is removed first, because ExtractToDirectory without an overwrite
        // flag throws when a target file already exists. It also keeps files from an earlier
        // extraction out of the new stage.
        if (Directory.Exists(stageDirectory))
        {
            Directory.Delete(stageDirectory, recursive: true);
        }

        Directory.CreateDirectory(stageDirectory);
        // The order matters: extract, match the manifest against the chosen patch metadata, hash
        // every staged file, and only then write the apply script. Any failure throws and leaves
        // no script behind.
        ZipFile.ExtractToDirectory(finalPath, stageDirectory);
        var manifest = ReadAndValidatePatchManifest(stageDirectory, patch);
        ValidateStagedPatchFiles(stageDirectory, manifest);
        var applyScriptPath = WritePatchApplyScript(stageDirectory);
        return new DesktopStagedPatch(finalPath, actualSha, stageDirectory, applyScriptPath, manifest);
    }

    private static async Task CopyWithProgressAsync(
        Stream input,
        Stream output,
        long? totalBytes,
        IProgress<DesktopDownloadProgress>? progress,
        CancellationToken cancellationToken)
    {
        // A single buffer of 80 KB is reused for every read, and each read triggers one progress
        // report.
        var buffer = new byte[81920];
        var stopwatch = Stopwatch.StartNew();
        long received = 0;

        while (true)
        {
            // ReadAsync returns 0 only at the end of the stream, which ends the loop.
            var read = await input.ReadAsync(buffer.AsMemory(0, buffer.Length), cancellationToken);
            if (read <= 0)
            {
                break;
            }

            await output.WriteAsync(buffer.AsMemory(0, read), cancellationToken);
            received += read;
            ReportProgress(progress, received, totalBytes, stopwatch.Elapsed);
        }

        // The closing report also covers an empty body, where the loop never reports.
        ReportProgress(progress, received, totalBytes, stopwatch.Elapsed);
    }

    private static void ReportProgress(
        IProgress<DesktopDownloadProgress>? progress,
        long received,
        long? totalBytes,
        TimeSpan elapsed)
    {
        if (progress is null)
        {
            return;
        }

        // Elapsed time is floored at 1 ms so the first chunk cannot divide by zero. The speed is
        // the average in bytes per second since the download started.
        var seconds = Math.Max(0.001, elapsed.TotalSeconds);
        var speed = received / seconds;
        // For example, 40 MB received of an expected 80 MB gives 50. A body larger than the
        // declared size is capped at 100.
        var percent = totalBytes is > 0
            ? Math.Min(100.0, received * 100.0 / totalBytes.Value)
            : 0.0;
        TimeSpan? eta = null;
        if (totalBytes is > 0 && speed > 0)
        {
            // The ETA is the remaining bytes divided by the average speed, so 60 MB left at 20
            // MB/s gives 3 seconds. It is clamped to zero once more bytes arrive than were
            // expected.
            eta = TimeSpan.FromSeconds(Math.Max(0, (totalBytes.Value - received) / speed));
        }

        progress.Report(new DesktopDownloadProgress(received, totalBytes, percent, speed, eta));
    }

    /// <summary>
    /// Returns false instead of throwing when the trimmed expected hash is not 64 characters or the
    /// file does not exist. Otherwise it rehashes the file and compares without regard to case.
    /// </summary>
    public static bool VerifySha256(string filePath, string expectedSha256)
    {
        var expected = NormalizeSha256(expectedSha256);
        if (expected.Length != 64 || !File.Exists(filePath))
        {
            return false;
        }

        var actual = ComputeSha256(filePath);
        return string.Equals(actual, expected, StringComparison.OrdinalIgnoreCase);
    }

    public static ProcessStartInfo CreateInstallerStartInfo(string installerPath)
    {
        if (string.IsNullOrWhiteSpace(installerPath) || !File.Exists(installerPath))
        {
            throw new InvalidOperationException("Downloaded update installer was not found.");
        }

        // UseShellExecute lets the Windows shell start the installer, so an installer that
        // requests elevation can prompt for it.
        return new ProcessStartInfo
        {
            FileName = installerPath,
            Arguments = "/CLOSEAPPLICATIONS /NORESTART",
            UseShellExecute = true
        };
    }

    /// <summary>
    /// Validates the staged folder, the script and the install directory, then builds a hidden
    /// PowerShell launch. The generated script waits for this process's PID to exit, and
    /// force-stops it after 45 seconds. The caller should therefore start the script and then exit.
    /// </summary>
    public static ProcessStartInfo CreatePatchApplyStartInfo(DesktopStagedPatch stagedPatch, string installDirectory)
    {
        if (string.IsNullOrWhiteSpace(stagedPatch.StageDirectory) || !Directory.Exists(stagedPatch.StageDirectory))
        {
            throw new InvalidOperationException("Staged patch directory was not found.");
        }

        if (string.IsNullOrWhiteSpace(stagedPatch.ApplyScriptPath) || !File.Exists(stagedPatch.ApplyScriptPath))
        {
            throw new InvalidOperationException("Staged patch apply script was not found.");
        }

        if (string.IsNullOrWhiteSpace(installDirectory))
        {
            throw new InvalidOperationException("Install directory was not provided for patch apply.");
        }

        // The install directory is made absolute because the script runs with the stage folder as
        // its working directory, where a relative path would resolve to the wrong place.
        installDirectory = Path.GetFullPath(installDirectory);
        var start = new ProcessStartInfo
        {
            FileName = "powershell.exe",
            UseShellExecute = false,
            CreateNoWindow = true,
            WorkingDirectory = stagedPatch.StageDirectory
        };
        // ArgumentList quotes each entry on its own, so paths with spaces reach the script as
        // single parameters. Bypass lets the generated script run regardless of the machine's
        // execution policy.
        start.ArgumentList.Add("-NoProfile");
        start.ArgumentList.Add("-ExecutionPolicy");
        start.ArgumentList.Add("Bypass");
        start.ArgumentList.Add("-File");
        start.ArgumentList.Add(stagedPatch.ApplyScriptPath);
        start.ArgumentList.Add("-StageDirectory");
        start.ArgumentList.Add(stagedPatch.StageDirectory);
        start.ArgumentList.Add("-InstallDirectory");
        start.ArgumentList.Add(installDirectory);
        start.ArgumentList.Add("-WaitPid");
        start.ArgumentList.Add(Environment.ProcessId.ToString());
        start.ArgumentList.Add("-AppExeName");
        // The script relaunches this file name from the install directory.
        // Application.ExecutablePath is used when the process path is unavailable.
        start.ArgumentList.Add(Path.GetFileName(Environment.ProcessPath ?? Application.ExecutablePath));
        return start;
    }

    /// <summary>
    /// Reads the --stage, --install-dir and --wait-pid values, applies the staged patch in-process,
    /// and relaunches the app. It returns 0 on completion and throws on any validation or copy
    /// failure.
    /// </summary>
    public static int ApplyPatchFromCommandLine(string[] args)
    {
        var stageDirectory = ReadOption(args, "--stage");
        var installDirectory = ReadOption(args, "--install-dir");
        var waitPidText = ReadOption(args, "--wait-pid");
        if (string.IsNullOrWhiteSpace(stageDirectory) || string.IsNullOrWhiteSpace(installDirectory))
        {
            throw new InvalidOperationException("Patch apply requires a stage and install directory.");
        }

        // Waits at most 30 seconds for the given process and never waits on itself. Errors, such
        // as the process having already exited, are swallowed, and the apply continues after the
        // timeout either way.
        if (int.TryParse(waitPidText, out var waitPid) && waitPid > 0 && waitPid != Environment.ProcessId)
        {
            try
            {
                using var parent = Process.GetProcessById(waitPid);
                parent.WaitForExit(30000);
            }
            catch
            {
            }
        }

        // With no expected metadata, only the schema and the path rules are checked. Channel and
        // version matching happens only in DownloadAndStagePatchAsync.
        var manifest = ReadAndValidatePatchManifest(stageDirectory, expectedPatch: null);
        ValidateStagedPatchFiles(stageDirectory, manifest);
        ApplyStagedPatch(stageDirectory, installDirectory, manifest);
        // The relaunch assumes the installed app keeps the same executable file name as the
        // current process.
        var appPath = Path.Combine(installDirectory, Path.GetFileName(Environment.ProcessPath ?? Application.ExecutablePath));
        if (File.Exists(appPath))
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = appPath,
                UseShellExecute = true,
                WorkingDirectory = installDirectory
            });
        }

        return 0;
    }

    public static string DefaultUpdatesDirectory()
    {
        var root = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        return Path.Combine(root, "PRIVETIX Fleet", "Desktop", "Updates");
    }

    private static string SafeInstallerFileName(Uri installerUri, DesktopUpdateInfo update)
    {
        // Uses the last segment of the URL path when it ends in .exe. Otherwise it builds a name
        // from the channel, version and build number, with a negative build clamped to 0.
        var fileName = Path.GetFileName(installerUri.LocalPath);
        if (string.IsNullOrWhiteSpace(fileName) || !fileName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
        {
            fileName = $"privetix-fleet-desktop-{update.Channel}-{update.Version}-b{Math.Max(0, update.BuildNumber)}-setup.exe";
        }

        var invalid = Path.GetInvalidFileNameChars();
        // Each character that Windows forbids in file names, such as ':' coming from metadata, is
        // replaced with '-'.
        fileName = string.Concat(fileName.Select(ch => invalid.Contains(ch) ? '-' : ch));
        return string.IsNullOrWhiteSpace(fileName) ? "privetix-fleet-desktop-update-setup.exe" : fileName;
    }

    private static string SafePatchFileName(Uri patchUri, DesktopUpdatePatchInfo patch)
    {
        // Same naming rule as the installer, but it requires a .zip ending, and the fallback is
        // built from the channel and the from and to build numbers.
        var fileName = Path.GetFileName(patchUri.LocalPath);
        if (string.IsNullOrWhiteSpace(fileName) || !fileName.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
        {
            fileName = $"privetix-fleet-desktop-{patch.Channel}-{patch.FromBuildNumber}-to-{patch.ToBuildNumber}.patch.zip";
        }

        var invalid = Path.GetInvalidFileNameChars();
        fileName = string.Concat(fileName.Select(ch => invalid.Contains(ch) ? '-' : ch));
        return string.IsNullOrWhiteSpace(fileName) ? "privetix-fleet-desktop.patch.zip" : fileName;
    }

    private static DesktopPatchManifest ReadAndValidatePatchManifest(string stageDirectory, DesktopUpdatePatchInfo? expectedPatch)
    {
        var manifestPath = Path.Combine(stageDirectory, "patch.json");
        if (!File.Exists(manifestPath))
        {
            throw new InvalidOperationException("Patch package did not include patch.json.");
        }

        var manifest = JsonSerializer.Deserialize<DesktopPatchManifest>(File.ReadAllText(manifestPath), JsonOptions)
            ?? throw new InvalidOperationException("Patch package included an unreadable patch.json.");
        // Only schema 1 is accepted.
        if (manifest.PatchSchema != 1)
        {
            throw new InvalidOperationException("Patch package schema is not supported.");
        }

        // All five identity fields must match the selected metadata. Channel and version strings
        // are compared without regard to case, and build numbers must be equal.
        if (expectedPatch is not null)
        {
            if (!string.Equals(manifest.Channel, expectedPatch.Channel, StringComparison.OrdinalIgnoreCase)
                || !string.Equals(manifest.FromVersion, expectedPatch.FromVersion, StringComparison.OrdinalIgnoreCase)
                || manifest.FromBuildNumber != expectedPatch.FromBuildNumber
                || !string.Equals(manifest.ToVersion, expectedPatch.ToVersion, StringComparison.OrdinalIgnoreCase)
                || manifest.ToBuildNumber != expectedPatch.ToBuildNumber)
            {
                throw new InvalidOperationException("Patch package did not match the selected update metadata.");
            }
        }

        // Every copy path and delete path is checked before any file is used, so one bad entry
        // rejects the whole package.
        foreach (var file in manifest.Files)
        {
            ValidateRelativePatchPath(file.Path);
        }
        foreach (var deletePath in manifest.Delete)
        {
            ValidateRelativePatchPath(deletePath);
        }

        return manifest;
    }

    private static void ValidateStagedPatchFiles(string stageDirectory, DesktopPatchManifest manifest)
    {
        // Staged payload files live under "files" in the stage folder, at the same relative paths
        // the manifest lists. The check stops at the first missing file or hash mismatch.
        var filesRoot = Path.Combine(stageDirectory, "files");
        foreach (var file in manifest.Files)
        {
            var sourcePath = SafeCombine(filesRoot, file.Path);
            if (!File.Exists(sourcePath))
            {
                throw new InvalidOperationException("Patch package is missing staged file " + file.Path + ".");
            }

            if (!VerifySha256(sourcePath, file.Sha256))
            {
                throw new InvalidOperationException("Patch staged file " + file.Path + " failed SHA-256 validation.");
            }
        }
    }

    /// <summary>
    /// Deletes run before copies, so a path listed in both ends up holding the new file.
    /// </summary>
    private static void ApplyStagedPatch(string stageDirectory, string installDirectory, DesktopPatchManifest manifest)
    {
        var filesRoot = Path.Combine(stageDirectory, "files");
        Directory.CreateDirectory(installDirectory);

        foreach (var deletePath in manifest.Delete)
        {
            // Delete entries only remove files. Missing targets are skipped and failures are
            // ignored, so a locked file does not stop the apply.
            TryDelete(SafeCombine(installDirectory, deletePath));
        }

        foreach (var file in manifest.Files)
        {
            var sourcePath = SafeCombine(filesRoot, file.Path);
            var targetPath = SafeCombine(installDirectory, file.Path);
            // GetDirectoryName returns null only for a root path, so the install directory serves
            // as the fallback.
            var targetDirectory = Path.GetDirectoryName(targetPath) ?? installDirectory;
            Directory.CreateDirectory(targetDirectory);
            File.Copy(sourcePath, targetPath, overwrite: true);
        }
    }

    /// <summary>
    /// Writes the out-of-process apply script into the stage folder and returns its path. The
    /// script waits on the given PID and force-stops it if it has not exited. It then re-reads
    /// patch.json, checks the schema and applies deletes and copies under the same path rules as
    /// SafeCombine. Each copy is retried up to 20 times, 500 ms apart, before the app is
    /// relaunched. Progress is logged to apply-patch.log and the script exits with 0 or 1.
    /// </summary>
    private static string WritePatchApplyScript(string stageDirectory)
    {
        var path = Path.Combine(stageDirectory, "apply-patch.ps1");
        // The raw string literal is not interpolated, so PowerShell's $ variables and quotes are
        // written out unchanged.
        File.WriteAllText(path, """
param(
    [Parameter(Mandatory = $true)][string]$StageDirectory,
    [Parameter(Mandatory = $true)][string]$InstallDirectory,
    [int]$WaitPid = 0,
    [string]$AppExeName = "TelteZo.Desktop.exe"
)

$ErrorActionPreference = 'Stop'
$logPath = Join-Path $StageDirectory 'apply-patch.log'

function Write-PatchLog {
    param([string]$Message)
    $stamp = Get-Date -Format o
    Add-Content -LiteralPath $logPath -Value "$stamp $Message"
}

function Resolve-SafePatchPath {
    param(
        [Parameter(Mandatory = $true)][string]$Root,
        [Parameter(Mandatory = $true)][string]$RelativePath
    )
    if ([string]::IsNullOrWhiteSpace($RelativePath) -or [System.IO.Path]::IsPathRooted($RelativePath) -or $RelativePath.Contains('..') -or $RelativePath.Contains(':')) {
        throw "Unsafe patch path: $RelativePath"
    }
    $fullRoot = [System.IO.Path]::GetFullPath($Root).TrimEnd('\', '/') + [System.IO.Path]::DirectorySeparatorChar
    $fullPath = [System.IO.Path]::GetFullPath((Join-Path $fullRoot $RelativePath))
    if (-not $fullPath.StartsWith($fullRoot, [System.StringComparison]::OrdinalIgnoreCase)) {
        throw "Patch path escaped root: $RelativePath"
    }
    return $fullPath
}

function Copy-PatchFileWithRetry {
    param(
        [Parameter(Mandatory = $true)][string]$SourcePath,
        [Parameter(Mandatory = $true)][string]$TargetPath
    )
    $lastError = $null
    for ($attempt = 1; $attempt -le 20; $attempt++) {
        try {
            Copy-Item -LiteralPath $SourcePath -Destination $TargetPath -Force
            return
        } catch {
            $lastError = $_.Exception.Message
            Write-PatchLog "Copy attempt $attempt failed for $TargetPath`: $lastError"
            Start-Sleep -Milliseconds 500
        }
    }
    throw "Could not copy $SourcePath to $TargetPath after retries. Last error: $lastError"
}

try {
    Write-PatchLog "Patch apply starting."
    if ($WaitPid -gt 0) {
        try {
            Write-PatchLog "Waiting for process $WaitPid."
            Wait-Process -Id $WaitPid -Timeout 45 -ErrorAction SilentlyContinue
            $running = Get-Process -Id $WaitPid -ErrorAction SilentlyContinue
            if ($null -ne $running) {
                Write-PatchLog "Process $WaitPid did not exit; forcing close before patch copy."
                Stop-Process -Id $WaitPid -Force
                Wait-Process -Id $WaitPid -Timeout 10 -ErrorAction SilentlyContinue
            }
        } catch {
            Write-PatchLog "Wait failed or timed out: $($_.Exception.Message)"
        }
    }

    $manifestPath = Join-Path $StageDirectory 'patch.json'
    $filesRoot = Join-Path $StageDirectory 'files'
    $manifest = Get-Content -LiteralPath $manifestPath -Raw | ConvertFrom-Json
    if ($manifest.patch_schema -ne 1) {
        throw 'Unsupported patch schema.'
    }

    foreach ($deletePath in @($manifest.delete)) {
        $targetPath = Resolve-SafePatchPath -Root $InstallDirectory -RelativePath $deletePath
        if (Test-Path -LiteralPath $targetPath) {
            Write-PatchLog "Deleting $targetPath"
            Remove-Item -LiteralPath $targetPath -Force
        }
    }

    foreach ($file in @($manifest.files)) {
        $sourcePath = Resolve-SafePatchPath -Root $filesRoot -RelativePath ([string]$file.path)
        $targetPath = Resolve-SafePatchPath -Root $InstallDirectory -RelativePath ([string]$file.path)
        $targetDirectory = Split-Path -Parent $targetPath
        if (-not (Test-Path -LiteralPath $targetDirectory)) {
            New-Item -ItemType Directory -Path $targetDirectory -Force | Out-Null
        }
        Write-PatchLog "Copying $sourcePath to $targetPath"
        Copy-PatchFileWithRetry -SourcePath $sourcePath -TargetPath $targetPath
    }

    $appPath = Join-Path $InstallDirectory $AppExeName
    if (Test-Path -LiteralPath $appPath) {
        Write-PatchLog "Relaunching $appPath"
        Start-Process -FilePath $appPath -WorkingDirectory $InstallDirectory
    }
    Write-PatchLog "Patch apply complete."
    exit 0
} catch {
    Write-PatchLog "Patch apply failed: $($_.Exception.Message)"
    exit 1
}
""");
        return path;
    }

    /// <summary>
    /// Checks the relative path, resolves it against the absolute root, and requires the result to
    /// start with the root plus a separator or to equal the root. The trailing separator matters:
    /// with root C:\App, "bin\x.dll" resolves to C:\App\bin\x.dll and passes, while a sibling such
    /// as C:\AppOld would not share the prefix.
    /// </summary>
    private static string SafeCombine(string root, string relativePath)
    {
        ValidateRelativePatchPath(relativePath);
        var fullRoot = Path.GetFullPath(root);
        var fullPath = Path.GetFullPath(Path.Combine(fullRoot, relativePath));
        if (!fullPath.StartsWith(fullRoot.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)
            && !string.Equals(fullPath, fullRoot, StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException("Patch package included an unsafe path.");
        }

        return fullPath;
    }

    private static void ValidateRelativePatchPath(string relativePath)
    {
        // Rejects blank paths, rooted paths, any ".." anywhere (even inside a name like "a..b"),
        // and any ':', which rules out drive letters and colon-separated stream names.
        if (string.IsNullOrWhiteSpace(relativePath)
            || Path.IsPathRooted(relativePath)
            || relativePath.Contains("..", StringComparison.Ordinal)
            || relativePath.Contains(':', StringComparison.Ordinal))
        {
            throw new InvalidOperationException("Patch package included an unsafe path.");
        }
    }

    /// <summary>
    /// Returns the value after the first flag that matches without regard to case. A flag in the
    /// last position has no value and is skipped, and an empty string means the option is absent.
    /// </summary>
    private static string ReadOption(string[] args, string name)
    {
        for (var i = 0; i < args.Length - 1; i++)
        {
            if (string.Equals(args[i], name, StringComparison.OrdinalIgnoreCase))
            {
                return args[i + 1];
            }
        }

        return string.Empty;
    }

    private static string ComputeSha256(string filePath)
    {
        using var stream = File.OpenRead(filePath);
        var hash = SHA256.HashData(stream);
        // The result is 64 lowercase hex characters, the same form NormalizeSha256 produces from
        // metadata.
        return Convert.ToHexString(hash).ToLowerInvariant();
    }

    private static string NormalizeSha256(string value)
    {
        // A null value becomes an empty string, which then fails the 64-character check in
        // VerifySha256.
        return (value ?? string.Empty).Trim().ToLowerInvariant();
    }

    /// <summary>
    /// Every exception is swallowed, and a path that is not an existing file is left alone.
    /// </summary>
    private static void TryDelete(string filePath)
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
        }
    }
}
