using System.Net;
using System.Net.Sockets;

namespace TelteZo.Desktop.Tests;

/// <summary>
/// Starts the API stand-in on a free loopback port over a fresh copy of its example data, and the
/// app settings that point at it.
/// </summary>
public sealed class TestServer : IDisposable
{
    private readonly DesktopApiStandIn _server;

    public TestServer()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Url = "http://localhost:" + port;
        DataDirectory = Path.Combine(Ui.Root, "server-" + port);
        var example = Path.Combine(AppContext.BaseDirectory, "example-data");
        foreach (var file in Directory.GetFiles(example, "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(DataDirectory, file.Substring(example.Length + 1));
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(file, target);
        }

        _server = new DesktopApiStandIn(Url + "/", DataDirectory);
        _server.Start();
    }

    public string Url { get; }

    public string DataDirectory { get; }

    public DesktopServiceSettings Settings => new()
    {
        UseLocalDevService = true,
        LocalDevUrl = Url,
        ServerUrl = Url,
        UpdateBaseUrl = Url
    };

    public string TokenFile(string email) => Path.Combine(DataDirectory, "tokens", email, "privetix_token.privetix");

    /// <summary>
    /// Installs a user's token as the import-token job does.
    /// </summary>
    public void InstallToken(string email) => DesktopTokenFile.InstallFrom(TokenFile(email));

    public void Dispose() => _server.Dispose();
}
