// Stand-in for the embedded Chromium browser (CefSharp). Chromium is a native renderer that
// cannot run under Mono, so this assembly keeps only the types and members the app uses. It
// fetches and renders nothing: the browser control shows its current address as plain text.
using CefSharp.WinForms;

namespace CefSharp;

public enum CefReturnValue
{
    Continue = 1,
}

/// <summary>
/// This stub's enum has no named members, unlike CefSharp's, so code can only pass the default
/// value 0.
/// </summary>
public enum UrlRequestStatus
{
}

public enum KeyType
{
    RawKeyDown = 0,
}

[Flags]
public enum CefEventFlags
{
    ShiftDown = 1 << 1,
    ControlDown = 1 << 2,
    AltDown = 1 << 3,
}

public enum WindowOpenDisposition
{
}

public enum CefErrorCode
{
    Aborted = -3,
}

public interface IWebBrowser
{
    void Load(string url);

    IBrowser GetBrowser();
}

public interface IBrowser
{
    void GoBack();

    void GoForward();

    void Reload(bool ignoreCache = false);
}

public interface IFrame
{
    bool IsMain { get; }
}

public interface IRequest
{
    string Url { get; }

    bool IsDisposed { get; }

    bool IsReadOnly { get; }

    void SetHeaderByName(string name, string value, bool overwrite);
}

public interface IResponse
{
    int StatusCode { get; }

    string StatusText { get; }
}

public interface IBeforeDownloadCallback : IDisposable
{
    void Continue(string downloadPath, bool showDialog);
}

public interface IRequestCallback
{
}

public interface IDownloadItemCallback
{
}

public interface IPopupFeatures
{
}

public interface IWindowInfo
{
}

public interface IBrowserSettings
{
}

public interface IRequestContext
{
}

public sealed class DownloadItem
{
    public bool IsValid { get; set; }

    public bool IsComplete { get; set; }

    public bool IsCancelled { get; set; }

    public int PercentComplete { get; set; }

    public string FullPath { get; set; } = string.Empty;

    public int Id { get; set; }

    public string Url { get; set; } = string.Empty;

    public string SuggestedFileName { get; set; } = string.Empty;
}

public sealed class LoadingStateChangedEventArgs : EventArgs
{
    public LoadingStateChangedEventArgs(bool isLoading)
    {
        IsLoading = isLoading;
    }

    public bool IsLoading { get; }
}

public sealed class LoadErrorEventArgs : EventArgs
{
    public LoadErrorEventArgs(IFrame frame, CefErrorCode errorCode, string errorText, string failedUrl)
    {
        Frame = frame;
        ErrorCode = errorCode;
        ErrorText = errorText;
        FailedUrl = failedUrl;
    }

    public IFrame Frame { get; }

    public CefErrorCode ErrorCode { get; }

    public string ErrorText { get; }

    public string FailedUrl { get; }
}

public interface IRequestHandler
{
    bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect);

    IResourceRequestHandler? GetResourceRequestHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling);
}

public interface IResourceRequestHandler
{
    CefReturnValue OnBeforeResourceLoad(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IRequestCallback callback);

    void OnResourceLoadComplete(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response, UrlRequestStatus status, long receivedContentLength);
}

public interface ILifeSpanHandler
{
    bool OnBeforePopup(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo, IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser? newBrowser);
}

public interface IKeyboardHandler
{
    bool OnPreKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut);

    bool OnKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey);
}

public interface IDownloadHandler
{
    bool CanDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, string url, string requestMethod);

    bool OnBeforeDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback);

    void OnDownloadUpdated(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IDownloadItemCallback callback);
}

/// <summary>
/// LoadHtml here casts to this stub's ChromiumWebBrowser, so any other IWebBrowser fails with
/// InvalidCastException, while CefSharp's LoadHtml works through the IWebBrowser interface.
/// </summary>
public static class WebBrowserExtensions
{
    /// <summary>
    /// Navigates to url; the html is kept with that history entry but never rendered.
    /// </summary>
    public static void LoadHtml(this IWebBrowser browser, string html, string url)
        => ((ChromiumWebBrowser)browser).LoadHtml(html, url);

    public static void Reload(this IWebBrowser browser)
        => browser.GetBrowser().Reload();
}

public static class Cef
{
    /// <summary>
    /// There is no engine to start: the settings are accepted as they are.
    /// </summary>
    public static bool Initialize(CefSettings settings) => true;

    /// <summary>
    /// Empty here, unlike CefSharp's Shutdown, which shuts CEF down and closes its browser
    /// processes.
    /// </summary>
    public static void Shutdown()
    {
    }
}
