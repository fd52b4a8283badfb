/*
 * Tags the app's own requests with the desktop marker header and reports HTTP errors on main-frame
 * page loads of internal URLs. Outside URLs are left untouched in both steps. Errors from images,
 * scripts and other sub-resources are ignored.
 */
using CefSharp;
using CefSharp.Handler;

namespace TelteZo.Desktop;

public sealed class DesktopAppResourceRequestHandler : CefSharp.Handler.ResourceRequestHandler
{
    private readonly Action<string, int, string> _showHttpError;
    /// <summary>
    /// True when the request is a navigation rather than a sub-resource load; only navigations are
    /// reported as errors.
    /// </summary>
    private readonly bool _isNavigation;

    public DesktopAppResourceRequestHandler(bool isNavigation, Action<string, int, string> showHttpError)
    {
        _showHttpError = showHttpError;
        _isNavigation = isNavigation;
    }

    protected override CefReturnValue OnBeforeResourceLoad(
        IWebBrowser chromiumWebBrowser,
        IBrowser browser,
        IFrame frame,
        IRequest request,
        IRequestCallback callback)
    {
        // The header can only be set on a live, writable request, so other requests continue
        // without it.
        if (!request.IsDisposed && !request.IsReadOnly && DesktopBrowserPolicy.IsInternalUrl(request.Url))
        {
            request.SetHeaderByName(DesktopBrowserPolicy.DesktopRequestHeaderName, DesktopBrowserPolicy.DesktopRequestHeaderValue, overwrite: true);
        }

        return CefReturnValue.Continue;
    }

    protected override void OnResourceLoadComplete(
        IWebBrowser chromiumWebBrowser,
        IBrowser browser,
        IFrame frame,
        IRequest request,
        IResponse response,
        UrlRequestStatus status,
        long receivedContentLength)
    {
        // Only main-frame navigations are reported, so a failing iframe or sub-resource never
        // replaces the page with an error.
        if (!_isNavigation || frame == null || !frame.IsMain || request.IsDisposed)
        {
            return;
        }

        if (!DesktopBrowserPolicy.IsInternalUrl(request.Url))
        {
            return;
        }

        // Any 4xx or 5xx status counts; for example a 404 passes the URL, 404 and the status text
        // to the callback.
        if (response.StatusCode >= 400)
        {
            _showHttpError(request.Url, response.StatusCode, response.StatusText);
        }
    }
}
