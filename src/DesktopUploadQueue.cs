/*
 * Keeps a disk-backed upload queue in which each enqueued scan file is copied into a files folder
 * under a root directory and described by a row in a JSON manifest, queue.json, beside it. Each
 * read or change of the manifest takes a single-slot semaphore, loads the whole list, changes it
 * in memory and writes it back through a temporary file, so calls on one instance run one at a
 * time. Rows move from Pending to Failed or Uploaded through the mark methods, and Pending and
 * Failed together count as active. Clearing and deleting remove rows and can also remove their
 * copied files.
 */
using System.Text.Json;

namespace TelteZo.Desktop;

/// <summary>
/// One queued file with its routing data and upload outcome; properties are init-only, so every
/// status change produces a new copy through a with expression.
/// </summary>
public sealed record DesktopUploadQueueItem
{
    public string Id { get; init; } = string.Empty;
    public DesktopUploadWorkflow Workflow { get; init; }
    public DesktopUploadQueueStatus Status { get; init; } = DesktopUploadQueueStatus.Pending;
    public string FilePath { get; init; } = string.Empty;
    public string FileName { get; init; } = string.Empty;
    public string ContentType { get; init; } = "image/png";
    public string ScannerName { get; init; } = string.Empty;
    public string ScanMode { get; init; } = string.Empty;
    public string ScanBatchId { get; init; } = string.Empty;
    /// <summary>
    /// Page numbers count from 1; EnqueueAsync raises 0 or negative values to 1, and does the same
    /// for TotalPages.
    /// </summary>
    public int PageNumber { get; init; } = 1;
    public int TotalPages { get; init; } = 1;
    public int DriverId { get; init; }
    public int ComplianceItemId { get; init; }
    public string DocumentLabel { get; init; } = string.Empty;
    public string DriverName { get; init; } = string.Empty;
    /// <summary>
    /// Raised by one on every mark call, whether the attempt failed or succeeded.
    /// </summary>
    public int AttemptCount { get; init; }
    public string LastError { get; init; } = string.Empty;
    public string ServerMessage { get; init; } = string.Empty;
    public int? ServerRecordId { get; init; }
    /// <summary>
    /// The default is taken when the record is built; this value also orders the saved manifest and
    /// decides which uploaded rows are pruned first.
    /// </summary>
    public DateTimeOffset CreatedAt { get; init; } = DateTimeOffset.UtcNow;
    public DateTimeOffset? LastAttemptAt { get; init; }
    public DateTimeOffset? UploadedAt { get; init; }

    /// <summary>
    /// Derived from Status and not stored in the manifest; it drives pruning and ClearActiveAsync.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public bool IsActive => Status is DesktopUploadQueueStatus.Pending or DesktopUploadQueueStatus.Failed;
}

public sealed class DesktopUploadQueue
{
    /// <summary>
    /// Web defaults give camelCase property names and case-insensitive reading of the manifest.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true
    };

    private readonly string _rootPath;
    private readonly string _fileRootPath;
    private readonly string _manifestPath;
    /// <summary>
    /// Guards the manifest for this instance; the Unlocked helpers assume the caller already holds
    /// it.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    public DesktopUploadQueue(string? rootPath = null)
    {
        // A null, empty or whitespace root falls back to the per-user default location.
        _rootPath = string.IsNullOrWhiteSpace(rootPath) ? DefaultRootPath() : rootPath;
        _fileRootPath = Path.Combine(_rootPath, "files");
        _manifestPath = Path.Combine(_rootPath, "queue.json");
    }

    public static string DefaultRootPath()
    {
        var roaming = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        // Falls back to the application's own folder when no roaming application-data path is
        // available.
        if (string.IsNullOrWhiteSpace(roaming))
            roaming = AppContext.BaseDirectory;

        return Path.Combine(roaming, "PRIVETIX Fleet", "Desktop", "UploadQueue");
    }

    public async Task<DesktopUploadQueueItem> EnqueueAsync(DesktopUploadQueueItem item, CancellationToken cancellationToken)
    {
        // Checked before taking the gate, so a missing source fails fast without touching the
        // manifest.
        if (string.IsNullOrWhiteSpace(item.FilePath) || !File.Exists(item.FilePath))
            throw new FileNotFoundException("Upload queue source file was not found.", item.FilePath);

        await _gate.WaitAsync(cancellationToken);
        try
        {
            Directory.CreateDirectory(_rootPath);
            Directory.CreateDirectory(_fileRootPath);

            var items = await LoadItemsUnlockedAsync(cancellationToken);
            // A caller-supplied Id is kept after trimming; otherwise a new time-based one is made.
            var queueId = string.IsNullOrWhiteSpace(item.Id) ? NewQueueId() : item.Id.Trim();
            // For a file named Scan 1.JPG and id X, the copy is stored as X.jpg while FileName
            // keeps Scan 1.JPG; a name without an extension gets .png.
            var fileName = SafeFileName(string.IsNullOrWhiteSpace(item.FileName) ? Path.GetFileName(item.FilePath) : item.FileName);
            var extension = Path.GetExtension(fileName);
            if (string.IsNullOrWhiteSpace(extension))
                extension = ".png";

            var queueFileName = queueId + extension.ToLowerInvariant();
            var queueFilePath = Path.Combine(_fileRootPath, queueFileName);
            File.Copy(item.FilePath, queueFilePath, overwrite: true);

            // Earlier results are cleared, but AttemptCount and LastAttemptAt are carried over
            // from the item as passed in.
            var queued = item with
            {
                Id = queueId,
                Status = DesktopUploadQueueStatus.Pending,
                FilePath = queueFilePath,
                FileName = fileName,
                ContentType = string.IsNullOrWhiteSpace(item.ContentType) ? "image/png" : item.ContentType.Trim(),
                PageNumber = Math.Max(1, item.PageNumber),
                TotalPages = Math.Max(1, item.TotalPages),
                CreatedAt = item.CreatedAt == default ? DateTimeOffset.UtcNow : item.CreatedAt,
                LastError = string.Empty,
                ServerMessage = string.Empty,
                ServerRecordId = null,
                UploadedAt = null
            };
            items.Add(queued);
            await SaveItemsUnlockedAsync(items, cancellationToken);
            return queued;
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Each of these filters reads one full snapshot through HistoryAsync and keeps its manifest
    /// order.
    /// </summary>
    public async Task<IReadOnlyList<DesktopUploadQueueItem>> PendingAsync()
    {
        return (await HistoryAsync())
            .Where(item => item.Status == DesktopUploadQueueStatus.Pending)
            .ToList();
    }

    /// <summary>
    /// Returns exactly the rows whose IsActive is true.
    /// </summary>
    public async Task<IReadOnlyList<DesktopUploadQueueItem>> RetryableAsync()
    {
        return (await HistoryAsync())
            .Where(item => item.Status is DesktopUploadQueueStatus.Pending or DesktopUploadQueueStatus.Failed)
            .ToList();
    }

    public async Task<IReadOnlyList<DesktopUploadQueueItem>> UploadedAsync()
    {
        return (await HistoryAsync())
            .Where(item => item.Status == DesktopUploadQueueStatus.Uploaded)
            .ToList();
    }

    /// <summary>
    /// Takes no cancellation token; rows come back in saved order, active first and newest first
    /// within each group.
    /// </summary>
    public async Task<IReadOnlyList<DesktopUploadQueueItem>> HistoryAsync()
    {
        await _gate.WaitAsync();
        try
        {
            return await LoadItemsUnlockedAsync(CancellationToken.None);
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task MarkFailedAsync(string id, string error, CancellationToken cancellationToken)
    {
        // Throws if the id is not found; a blank error message is stored as Upload failed.
        await UpdateItemAsync(id, item => item with
        {
            Status = DesktopUploadQueueStatus.Failed,
            AttemptCount = item.AttemptCount + 1,
            LastAttemptAt = DateTimeOffset.UtcNow,
            LastError = string.IsNullOrWhiteSpace(error) ? "Upload failed." : error.Trim()
        }, cancellationToken);
    }

    public async Task MarkUploadedAsync(string id, string message, int? serverRecordId, CancellationToken cancellationToken)
    {
        var filePath = string.Empty;
        // The queued file path is captured inside the update so it can be deleted after the gate
        // is released.
        await UpdateItemAsync(id, item =>
        {
            // The queued copy is deleted only once the manifest is saved, so a failed save leaves
            // the item active with its file still there to retry.
            filePath = item.FilePath;
            return item with
            {
                Status = DesktopUploadQueueStatus.Uploaded,
                AttemptCount = item.AttemptCount + 1,
                LastAttemptAt = DateTimeOffset.UtcNow,
                UploadedAt = DateTimeOffset.UtcNow,
                LastError = string.Empty,
                ServerMessage = message.Trim(),
                ServerRecordId = serverRecordId
            };
        }, cancellationToken);
        // Not reached when the update throws; TryDelete ignores an empty path and any delete
        // error.
        TryDelete(filePath);
    }

    public async Task ClearActiveAsync(DesktopUploadWorkflow workflow, bool deleteFiles, CancellationToken cancellationToken)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            var items = await LoadItemsUnlockedAsync(cancellationToken);
            // Files are deleted before the manifest is saved, and only when deleteFiles is set;
            // rows of other workflows are left untouched.
            foreach (var item in items.Where(item => item.Workflow == workflow && item.IsActive))
            {
                if (deleteFiles)
                    TryDelete(item.FilePath);
            }

            items.RemoveAll(item => item.Workflow == workflow && item.IsActive);
            await SaveItemsUnlockedAsync(items, cancellationToken);
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task ClearUploadedAsync(CancellationToken cancellationToken)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            var items = await LoadItemsUnlockedAsync(cancellationToken);
            // Most of these files were already removed by MarkUploadedAsync; TryDelete skips any
            // that are gone.
            foreach (var item in items.Where(item => item.Status == DesktopUploadQueueStatus.Uploaded))
                TryDelete(item.FilePath);

            items.RemoveAll(item => item.Status == DesktopUploadQueueStatus.Uploaded);
            await SaveItemsUnlockedAsync(items, cancellationToken);
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task DeleteAsync(string id, bool deleteFile, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(id))
            throw new InvalidOperationException("Upload queue item was not selected.");

        await _gate.WaitAsync(cancellationToken);
        try
        {
            var items = await LoadItemsUnlockedAsync(cancellationToken);
            // The id is trimmed and compared ordinally, so matching is case-sensitive.
            var index = items.FindIndex(item => string.Equals(item.Id, id.Trim(), StringComparison.Ordinal));
            if (index < 0)
                throw new InvalidOperationException("Upload queue item was not found.");

            // Deleting the file is optional, so a row can be dropped while its copy stays on disk.
            if (deleteFile)
                TryDelete(items[index].FilePath);

            items.RemoveAt(index);
            await SaveItemsUnlockedAsync(items, cancellationToken);
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Read-modify-write under the gate; if update throws, nothing is saved and the manifest stays
    /// as it was.
    /// </summary>
    private async Task UpdateItemAsync(string id, Func<DesktopUploadQueueItem, DesktopUploadQueueItem> update, CancellationToken cancellationToken)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            var items = await LoadItemsUnlockedAsync(cancellationToken);
            var index = items.FindIndex(item => string.Equals(item.Id, id, StringComparison.Ordinal));
            if (index < 0)
                throw new InvalidOperationException("Upload queue item was not found.");

            items[index] = update(items[index]);
            await SaveItemsUnlockedAsync(items, cancellationToken);
        }
        finally
        {
            _gate.Release();
        }
    }

    private async Task<List<DesktopUploadQueueItem>> LoadItemsUnlockedAsync(CancellationToken cancellationToken)
    {
        // No manifest yet means an empty queue rather than an error.
        if (!File.Exists(_manifestPath))
            return [];

        using var stream = File.OpenRead(_manifestPath);
        var items = await JsonSerializer.DeserializeAsync<List<DesktopUploadQueueItem>>(stream, JsonOptions, cancellationToken);
        // A manifest holding JSON null also reads as an empty list; malformed JSON throws to the
        // caller.
        return items ?? [];
    }

    private async Task SaveItemsUnlockedAsync(List<DesktopUploadQueueItem> items, CancellationToken cancellationToken)
    {
        Directory.CreateDirectory(_rootPath);
        // Before writing, rows are ordered so that active (pending or failed) items come first,
        // newest first within each group. Every active row is kept, and uploaded rows only while
        // there are fewer than 500 rows. With 480 active and 40 uploaded items, the 20 oldest
        // uploaded rows are dropped; their files were already deleted when they were uploaded.
        var pruned = items
            .OrderByDescending(item => item.IsActive)
            .ThenByDescending(item => item.CreatedAt)
            .Take(Math.Max(500, items.Count(item => item.IsActive)))
            .ToList();

        // Writing to a temporary file and then moving it over the manifest keeps the previous
        // manifest whole if the write fails partway.
        var tempPath = _manifestPath + ".tmp";
        using (var stream = File.Create(tempPath))
        {
            await JsonSerializer.SerializeAsync(stream, pruned, JsonOptions, cancellationToken);
        }

        File.Move(tempPath, _manifestPath, overwrite: true);
    }

    private static string NewQueueId()
    {
        // Seventeen UTC timestamp digits down to milliseconds, a dash, then the first twelve hex
        // digits of a new GUID; ids made this way sort by creation time as plain strings.
        return DateTimeOffset.UtcNow.ToString("yyyyMMddHHmmssfff") + "-" + Guid.NewGuid().ToString("N")[..12];
    }

    private static string SafeFileName(string fileName)
    {
        // GetFileName strips any directory part, so C:\scans\a.png becomes a.png, and each
        // character that is invalid in a file name becomes an underscore.
        fileName = string.IsNullOrWhiteSpace(fileName) ? "scan.png" : Path.GetFileName(fileName.Trim());
        foreach (var invalid in Path.GetInvalidFileNameChars())
            fileName = fileName.Replace(invalid, '_');
        // Guards against a name that ends up blank after trimming and stripping.
        return string.IsNullOrWhiteSpace(fileName) ? "scan.png" : fileName;
    }

    /// <summary>
    /// Every exception is swallowed, so a locked or missing file never fails the queue operation
    /// that called it.
    /// </summary>
    private static void TryDelete(string filePath)
    {
        try
        {
            if (!string.IsNullOrWhiteSpace(filePath) && File.Exists(filePath))
                File.Delete(filePath);
        }
        catch
        {
        }
    }
}
