/*
 * Lists and drives Windows Image Acquisition scanners through late-bound dynamic COM calls, and
 * saves each scanned page as a JPEG under the user's application-data folder. GetDevicesAsync and
 * ScanAsync each do their blocking work on a thread-pool task and create a fresh device manager.
 * ScanAsync reconnects by device ID, sets the document-handling and intent properties, transfers
 * each page to a PNG file, then re-encodes it as JPEG and deletes the PNG. In feeder mode it loops
 * up to a page cap and stops without error once a later page fails with a message that looks like
 * an empty feeder.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace TelteZo.Desktop;

public sealed class WiaScannerService
{
    private const int ScannerDeviceType = 1;
    private const int DocumentHandlingSelectProperty = 3088;
    private const int Feeder = 1;
    private const int Flatbed = 2;
    private const string PngFormat = "{B96B3CAF-0728-11D3-9D7B-0000F81EF32E}";

    public Task<IReadOnlyList<DesktopScannerDevice>> GetDevicesAsync(CancellationToken cancellationToken)
    {
        return Task.Run<IReadOnlyList<DesktopScannerDevice>>(() =>
        {
            cancellationToken.ThrowIfCancellationRequested();
            dynamic deviceManager = CreateDeviceManager();
            var devices = new List<DesktopScannerDevice>();
            foreach (dynamic info in deviceManager.DeviceInfos)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Devices whose type is not the scanner type are skipped.
                if ((int)Convert.ToInt32(info.Type) != ScannerDeviceType) continue;
                var deviceId = (string?)Convert.ToString(info.DeviceID) ?? string.Empty;
                // When the device has no Name property, the device ID is used as the display name.
                var displayName = (string?)WiaPropertyValue(info.Properties, "Name") ?? deviceId;
                devices.Add(new DesktopScannerDevice(deviceId, displayName));
            }

            return devices;
        }, cancellationToken);
    }

    public Task<IReadOnlyList<DesktopScannedImage>> ScanAsync(DesktopScannerDevice scanner, DesktopScanOptions options, CancellationToken cancellationToken)
    {
        return Task.Run<IReadOnlyList<DesktopScannedImage>>(() =>
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (string.IsNullOrWhiteSpace(scanner.DeviceId))
                throw new InvalidOperationException("Select a scanner before scanning.");

            // Connect enumerates the devices again, so a scanner removed since listing fails here
            // rather than at transfer.
            var device = Connect(scanner.DeviceId);
            if (device.Items.Count < 1)
                throw new InvalidOperationException("The selected scanner did not expose a scan item.");

            var images = new List<DesktopScannedImage>();
            // Flatbed scans always take one page; feeder scans clamp MaxPages to 1..100, so 0
            // becomes 1 and 250 becomes 100.
            var maxPages = options.UseDocumentFeeder ? Math.Max(1, Math.Min(options.MaxPages, 100)) : 1;
            for (var page = 1; page <= maxPages; page++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                try
                {
                    // WIA item collections are 1-based, so index 1 is the first item.
                    var item = device.Items[1];
                    // SetWiaProperty ignores failures, so a device without this property keeps its
                    // own setting and the scan still proceeds.
                    SetWiaProperty(device.Properties, DocumentHandlingSelectProperty, options.UseDocumentFeeder ? Feeder : Flatbed);
                    SetWiaProperty(item.Properties, DesktopScannerDefaults.WiaCurrentIntentProperty, DesktopScannerDefaults.DefaultColorIntent);

                    // Keeps only letters, digits and hyphens, so "fuel_01 a" becomes "fuel01a"; a
                    // prefix made only of other characters yields an empty prefix.
                    var safePrefix = string.IsNullOrWhiteSpace(options.FilePrefix)
                        ? "receipt"
                        : new string(options.FilePrefix.Where(ch => char.IsLetterOrDigit(ch) || ch == '-').ToArray());
                    // The GUID and the two-digit page number keep names unique even when several
                    // pages are saved within the same second.
                    var fileName = $"{safePrefix}-{DateTime.UtcNow:yyyyMMdd-HHmmss}-{Guid.NewGuid():N}-{page:00}.png";
                    // The folder is chosen from the raw prefix, not the filtered one.
                    var output = Path.Combine(ScanOutputDirectory(options.FilePrefix), fileName);
                    // The format ID constant is passed unchanged to the item's Transfer call.
                    var image = item.Transfer(PngFormat);
                    image.SaveFile(output);
                    var normalized = NormalizeScanFileToJpeg(output);
                    images.Add(new DesktopScannedImage(normalized, Path.GetFileName(normalized), "image/jpeg", page));
                }
                catch (Exception ex) when (options.UseDocumentFeeder && images.Count > 0)
                {
                    if (IsLikelyFeederEmpty(ex)) break;
                    throw;
                }
            }

            if (images.Count == 0)
                throw new InvalidOperationException("No receipt images were scanned.");

            return images;
        }, cancellationToken);
    }

    private static dynamic Connect(string deviceId)
    {
        dynamic deviceManager = CreateDeviceManager();
        foreach (dynamic info in deviceManager.DeviceInfos)
        {
            if (string.Equals((string?)Convert.ToString(info.DeviceID), deviceId, StringComparison.OrdinalIgnoreCase))
                return info.Connect();
        }

        throw new InvalidOperationException("Selected scanner is no longer available.");
    }

    private static object CreateDeviceManager()
    {
        try
        {
            // A missing ProgID and a null instance raise separate messages.
            return Activator.CreateInstance(Type.GetTypeFromProgID("WIA.DeviceManager") ?? throw new InvalidOperationException("Windows Image Acquisition is not available on this workstation."))
                   ?? throw new InvalidOperationException("Windows Image Acquisition could not be started.");
        }
        catch (NotImplementedException)
        {
            // Mono cannot activate COM, so the WIA stand-in built beside the app takes its place.
            return Activator.CreateInstance(Type.GetType("WIA.DeviceManager, WIA", true));
        }
    }

    /// <summary>
    /// Returns the first property whose name matches case-insensitively, or null when none does.
    /// </summary>
    private static string? WiaPropertyValue(dynamic properties, string name)
    {
        foreach (dynamic property in properties)
        {
            if (string.Equals((string?)Convert.ToString(property.Name), name, StringComparison.OrdinalIgnoreCase))
                return Convert.ToString(property.Value);
        }
        return null;
    }

    /// <summary>
    /// Matches by numeric property ID and sets only the first match; any exception from enumeration
    /// or assignment is swallowed.
    /// </summary>
    private static void SetWiaProperty(dynamic properties, int propertyId, object? value)
    {
        try
        {
            foreach (dynamic property in properties)
            {
                if (Convert.ToInt32(property.PropertyID) == propertyId)
                {
                    property.Value = value;
                    return;
                }
            }
        }
        catch
        {
        }
    }

    private static bool IsLikelyFeederEmpty(Exception ex)
    {
        // The check is on lowercased message text, so any error mentioning paper, feeder, empty,
        // no documents or that code counts as end of input.
        var message = ex.Message.ToLowerInvariant();
        return message.Contains("paper", StringComparison.Ordinal)
               || message.Contains("feeder", StringComparison.Ordinal)
               || message.Contains("empty", StringComparison.Ordinal)
               || message.Contains("no documents", StringComparison.Ordinal)
               || message.Contains("0x80210003", StringComparison.Ordinal);
    }

    private static string NormalizeScanFileToJpeg(string filePath)
    {
        using var memory = new MemoryStream(File.ReadAllBytes(filePath));
        // Decoding with validation enabled surfaces a corrupt scan file as an exception here.
        using var source = Image.FromStream(memory, false, true);
        using var output = new Bitmap(source.Width, source.Height, PixelFormat.Format24bppRgb);
        // Redrawing onto a white 24-bit bitmap turns any transparency white before JPEG encoding.
        using (var graphics = Graphics.FromImage(output))
        {
            graphics.Clear(Color.White);
            graphics.DrawImage(source, 0, 0, source.Width, source.Height);
        }

        var jpegPath = Path.ChangeExtension(filePath, ".jpg");
        // Encoding goes to a side file, and the copy with overwrite then replaces any existing
        // JPEG at the final path.
        var temporaryJpegPath = jpegPath + ".compressed";
        var encoder = ImageCodecInfo.GetImageEncoders().FirstOrDefault(codec => string.Equals(codec.MimeType, "image/jpeg", StringComparison.OrdinalIgnoreCase));
        if (encoder is null)
        {
            output.Save(temporaryJpegPath, ImageFormat.Jpeg);
        }
        else
        {
            using var parameters = new EncoderParameters(1);
            // Quality 82 applies only when a JPEG encoder is found; otherwise the default encoder
            // settings are used.
            parameters.Param[0] = new EncoderParameter(Encoder.Quality, 82L);
            output.Save(temporaryJpegPath, encoder, parameters);
        }

        File.Copy(temporaryJpegPath, jpegPath, overwrite: true);
        File.Delete(temporaryJpegPath);
        // The source file is deleted unless it already had the .jpg path.
        if (!string.Equals(filePath, jpegPath, StringComparison.OrdinalIgnoreCase))
            File.Delete(filePath);
        return jpegPath;
    }

    public static string ScanOutputDirectory(string? filePrefix)
    {
        var root = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        var path = Path.Combine(root, "PRIVETIX Fleet", "Desktop", "Scans", ScanOutputWorkflow(filePrefix));
        // CreateDirectory does nothing when the folder already exists, so every call is safe to
        // repeat.
        Directory.CreateDirectory(path);
        return path;
    }

    public static string ScanOutputWorkflow(string? filePrefix)
    {
        // For example, " Invoice-01" becomes "invoice-01" and maps to "Invoice Receiving"; null or
        // an unmatched prefix maps to "General".
        var normalized = (filePrefix ?? string.Empty).Trim().ToLowerInvariant();
        if (normalized.StartsWith("invoice", StringComparison.Ordinal)) return "Invoice Receiving";
        if (normalized.StartsWith("dqf", StringComparison.Ordinal)) return "DQF Documents";
        if (normalized.StartsWith("fuel", StringComparison.Ordinal)) return "Fuel Receipts";
        return "General";
    }
}
