/*
 * A separate window shows the Help Center in its own Chromium browser under the same browser
 * policy as the main form. Outside links go to the openExternalUrl callback, and pop-ups for
 * internal addresses load in this same browser. The status strip shows either a loading message or
 * the Help Center address.
 */
using CefSharp;
using CefSharp.WinForms;

namespace TelteZo.Desktop;

public sealed class HelpCenterForm : Form
{
    private readonly ChromiumWebBrowser _browser;
    private readonly ToolStripStatusLabel _statusLabel = new("Loading Help Center");

    public HelpCenterForm(Action<string> openExternalUrl)
    {
        Text = "DTL Fleet Help Center";
        StartPosition = FormStartPosition.CenterParent;
        Size = new Size(1120, 760);
        MinimumSize = new Size(760, 520);

        var status = new StatusStrip();
        status.Items.Add(_statusLabel);

        _browser = new ChromiumWebBrowser(DesktopBrowserPolicy.HelpCenterUrl)
        {
            Dock = DockStyle.Fill,
            RequestHandler = new DesktopBrowserRequestHandler(openExternalUrl),
            LifeSpanHandler = new DesktopBrowserLifeSpanHandler(OpenHelpUrl, openExternalUrl)
        };
        _browser.LoadingStateChanged += (_, args) =>
        {
            if (IsDisposed) return;
            BeginInvoke(new Action(() =>
            {
                // After loading finishes, the label shows the Help Center home address, not the
                // page currently open.
                _statusLabel.Text = args.IsLoading ? "Loading Help Center" : DesktopBrowserPolicy.HelpCenterUrl;
            }));
        };

        Controls.Add(_browser);
        Controls.Add(status);
    }

    /// <summary>
    /// Pop-up requests can arrive off the UI thread. An address that NormalizeInternalUrl throws on
    /// sends the browser back to the Help Center home, so the browser is not left blank.
    /// </summary>
    private void OpenHelpUrl(string url)
    {
        if (InvokeRequired)
        {
            BeginInvoke(new Action(() => OpenHelpUrl(url)));
            return;
        }

        try
        {
            _browser.Load(DesktopBrowserPolicy.NormalizeInternalUrl(url).ToString());
        }
        catch
        {
            _browser.Load(DesktopBrowserPolicy.HelpCenterUrl);
        }
    }
}
