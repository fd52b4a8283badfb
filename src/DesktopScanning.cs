/*
 * Three immutable records describe a scanner (shown by its Name in lists), the options for one
 * scan run, and each scanned page saved to a file.
 */
namespace TelteZo.Desktop;

public sealed record DesktopScannerDevice(string DeviceId, string Name)
{
    public override string ToString() => Name;
}

public sealed record DesktopScanOptions(bool UseDocumentFeeder, int MaxPages = 25, string FilePrefix = "receipt");

public sealed record DesktopScannedImage(string FilePath, string FileName, string ContentType, int PageNumber);
