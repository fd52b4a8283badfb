/*
 * Starts the app: with --apply-patch it only applies an update and returns that result; otherwise
 * it starts Chromium with a persistent per-user cache, runs the main form, then shuts Chromium
 * down.
 */
using CefSharp;
using CefSharp.WinForms;

namespace TelteZo.Desktop;

internal static class Program
{
    [STAThread]
    static int Main(string[] args)
    {
        ApplicationConfiguration.Initialize();
        // Checked before Cef.Initialize, so patching never starts the browser runtime.
        if (args.Any(static arg => string.Equals(arg, "--apply-patch", StringComparison.OrdinalIgnoreCase)))
        {
            return DesktopUpdateInstaller.ApplyPatchFromCommandLine(args);
        }

        var cachePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "DTL Fleet",
            "Desktop",
            "CefCache");
        var cefSettings = new CefSettings
        {
            CachePath = cachePath,
            PersistSessionCookies = true,
            UserAgentProduct = DesktopBrowserPolicy.DesktopUserAgentSuffix(),
        };
        Cef.Initialize(cefSettings);
        try
        {
            Application.Run(new Form1());
        }
        finally
        {
            // Runs in finally so Chromium shuts down even if the form throws.
            Cef.Shutdown();
        }

        return 0;
    }
}
