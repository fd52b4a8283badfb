/*
 * Blocks every popup window CEF would create. Internal targets are sent to the app's internal
 * opener and all other targets to the external opener.
 */
using CefSharp;
using CefSharp.Handler;

namespace TelteZo.Desktop;

public sealed class DesktopBrowserLifeSpanHandler : CefSharp.Handler.LifeSpanHandler
{
    private readonly Action<string> _openInternalUrl;
    private readonly Action<string> _openExternalUrl;

    public DesktopBrowserLifeSpanHandler(Action<string> openInternalUrl, Action<string> openExternalUrl)
    {
        _openInternalUrl = openInternalUrl;
        _openExternalUrl = openExternalUrl;
    }

    protected override bool OnBeforePopup(
        IWebBrowser chromiumWebBrowser,
        IBrowser browser,
        IFrame frame,
        string targetUrl,
        string targetFrameName,
        WindowOpenDisposition targetDisposition,
        bool userGesture,
        IPopupFeatures popupFeatures,
        IWindowInfo windowInfo,
        IBrowserSettings browserSettings,
        ref bool noJavascriptAccess,
        out IWebBrowser? newBrowser)
    {
        // No new browser is ever supplied, and every path returns true to cancel CEF's own popup.
        newBrowser = null;

        if (string.IsNullOrWhiteSpace(targetUrl))
        {
            // A popup with an empty or blank target is dropped without opening anything.
            return true;
        }

        if (DesktopBrowserPolicy.IsInternalUrl(targetUrl))
        {
            _openInternalUrl(targetUrl);
            return true;
        }

        _openExternalUrl(targetUrl);
        return true;
    }
}
