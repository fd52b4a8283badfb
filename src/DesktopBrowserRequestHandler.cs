using CefSharp;
using CefSharp.Handler;

namespace TelteZo.Desktop;

public sealed class DesktopBrowserRequestHandler : CefSharp.Handler.RequestHandler
{
    private readonly Action<string> _openExternalUrl;
    private readonly Action<string, int, string> _showHttpError;

    public DesktopBrowserRequestHandler(Action<string> openExternalUrl, Action<string, int, string>? showHttpError = null)
    {
        _openExternalUrl = openExternalUrl;
        _showHttpError = showHttpError ?? NoopHttpError;
    }

    protected override bool OnBeforeBrowse(
        IWebBrowser chromiumWebBrowser,
        IBrowser browser,
        IFrame frame,
        IRequest request,
        bool userGesture,
        bool isRedirect)
    {
        var url = request.Url;
        // Returning false lets CEF load the URL in place. Sub-frames (an embedded iframe, or a blank
        // or data document) always load in place; an outside page in the main frame is cancelled
        // here and handed to the external opener.
        if (!frame.IsMain || DesktopBrowserPolicy.IsInternalUrl(url))
        {
            return false;
        }

        _openExternalUrl(url);
        return true;
    }

    protected override IResourceRequestHandler? GetResourceRequestHandler(
        IWebBrowser chromiumWebBrowser,
        IBrowser browser,
        IFrame frame,
        IRequest request,
        bool isNavigation,
        bool isDownload,
        string requestInitiator,
        ref bool disableDefaultHandling)
    {
        // Returning null keeps default handling for outside resources, so they get no desktop
        // header and no error reporting.
        if (!DesktopBrowserPolicy.IsInternalUrl(request.Url))
        {
            return null;
        }

        return new DesktopAppResourceRequestHandler(isNavigation, _showHttpError);
    }

    /// <summary>
    /// Shared no-op used when no error callback is given, so callers never need a null check.
    /// </summary>
    private static readonly Action<string, int, string> NoopHttpError = static (_, _, _) => { };
}
