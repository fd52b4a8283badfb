// Stand-in for the desktop API server and update feed, which are not to be had here: see
// DesktopApiStandIn.cs.
//   mono ApiServer.exe [--prefix http://localhost:38080/] [--data DIR]
// The data folder defaults to the example-data copied next to the exe. The server runs until
// killed; it reads nothing from standard input, so it can run in the background.
namespace TelteZo.Desktop;

public static class ApiServerProgram
{
    public static void Main(string[] args)
    {
        var prefix = "http://localhost:38080/";
        var dataDirectory = Path.Combine(AppContext.BaseDirectory, "example-data");
        for (var i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--prefix")
            {
                prefix = args[++i];
            }
            else if (args[i] == "--data")
            {
                dataDirectory = args[++i];
            }
        }

        using var server = new DesktopApiStandIn(prefix, dataDirectory);
        server.Start();
        Console.WriteLine("listening on " + server.Prefix);
        new ManualResetEvent(false).WaitOne();
    }
}
