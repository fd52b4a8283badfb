// Stand-in for the Windows Image Acquisition (WIA) scanner device manager. A scanner is a device
// reached over COM, which Mono lacks, so this assembly keeps only the WIA members the app calls,
// fed from folders of page images. Each subfolder of the scanner root is one scanner, named after
// the folder; the image files in it, in name order, are the pages in its feeder, and each
// transfer moves the first one out. The root is the TELTEZO_WIA_SCANNER_ROOT environment
// variable, else "PRIVETIX Fleet/Desktop/Scanners" under the user's application data folder.
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace WIA;

public sealed class DeviceManager
{
    public IReadOnlyList<DeviceInfo> DeviceInfos
    {
        get
        {
            var root = Environment.GetEnvironmentVariable("TELTEZO_WIA_SCANNER_ROOT");
            if (string.IsNullOrWhiteSpace(root))
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PRIVETIX Fleet", "Desktop", "Scanners");
            // No root folder means no scanners are connected.
            if (!Directory.Exists(root))
                return [];
            return Directory.GetDirectories(root).OrderBy(path => path, StringComparer.OrdinalIgnoreCase).Select(path => new DeviceInfo(path)).ToList();
        }
    }
}

public sealed class DeviceInfo
{
    private readonly string _folder;

    internal DeviceInfo(string folder)
    {
        _folder = folder;
        DeviceID = Path.GetFileName(folder);
        Properties = [new Property(7, "Name", DeviceID)];
    }

    // WiaDeviceType.ScannerDeviceType: every folder is a scanner.
    public int Type => 1;

    public string DeviceID { get; }

    public IReadOnlyList<Property> Properties { get; }

    public Device Connect() => new(_folder);
}

public sealed class Device
{
    internal Device(string folder)
    {
        Items = new Items(new Item(folder));
    }

    // Document Handling Select starts at FEEDER (1); FLATBED (2) draws from the same folder.
    public IReadOnlyList<Property> Properties { get; } = [new Property(3088, "Document Handling Select", 1)];

    public Items Items { get; }
}

public sealed class Items
{
    private readonly Item[] _items;

    internal Items(params Item[] items)
    {
        _items = items;
    }

    public int Count => _items.Length;

    // WIA collections are 1-based.
    public Item this[int index] => _items[index - 1];
}

public sealed class Item
{
    // WIA_ERROR_PAPER_EMPTY, with the message .NET gives a COM error that carries no text.
    private const int PaperEmpty = unchecked((int)0x80210003);
    private static readonly string[] PageExtensions = [".bmp", ".gif", ".jpeg", ".jpg", ".png", ".tif", ".tiff"];
    private readonly string _feeder;

    internal Item(string feeder)
    {
        _feeder = feeder;
    }

    // Current Intent: the app asks for colour (1); pages keep the colours of their files.
    public IReadOnlyList<Property> Properties { get; } = [new Property(6146, "Current Intent", 0)];

    /// <summary>
    /// Takes the first page in name order out of the feeder and returns it encoded in the asked
    /// format. WIA format IDs are the GDI+ image format GUIDs, so the ID names the encoder. A page
    /// that cannot be read stays in the feeder, like a jam, until it is taken out by hand.
    /// </summary>
    public ImageFile Transfer(string formatId)
    {
        var page = Directory.EnumerateFiles(_feeder)
                       .Where(path => PageExtensions.Contains(Path.GetExtension(path).ToLowerInvariant()))
                       .OrderBy(path => path, StringComparer.OrdinalIgnoreCase)
                       .FirstOrDefault()
                   ?? throw new COMException("Exception from HRESULT: 0x80210003", PaperEmpty);
        using var input = new MemoryStream(File.ReadAllBytes(page));
        using var image = Image.FromStream(input);
        using var output = new MemoryStream();
        image.Save(output, new ImageFormat(new Guid(formatId)));
        File.Delete(page);
        return new ImageFile(output.ToArray());
    }
}

public sealed class ImageFile
{
    private readonly byte[] _data;

    internal ImageFile(byte[] data)
    {
        _data = data;
    }

    public void SaveFile(string path) => File.WriteAllBytes(path, _data);
}

public sealed class Property(int propertyId, string name, object value)
{
    public int PropertyID { get; } = propertyId;

    public string Name { get; } = name;

    public object Value { get; set; } = value;
}
