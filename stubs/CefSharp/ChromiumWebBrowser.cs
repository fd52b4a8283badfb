// Stand-in for the embedded Chromium browser (CefSharp), which is a renderer that cannot run
// under Mono. This control fetches and renders nothing: each navigation goes through the
// request handlers as Chromium's would, then the control shows the address as plain text.
using System.Drawing;
using System.Windows.Forms;

namespace CefSharp.WinForms;

public sealed class CefSettings
{
    public string CachePath { get; set; } = string.Empty;

    public bool PersistSessionCookies { get; set; }

    public string UserAgentProduct { get; set; } = string.Empty;
}

public class ChromiumWebBrowser : Control, IWebBrowser
{
    private static readonly IFrame MainFrame = new Frame();
    private readonly Label _addressLabel = new() { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };
    private readonly List<(string Url, string? Html)> _history = [];
    private readonly IBrowser _browser;
    private (string Url, string? Html)? _pending;
    private int _index = -1;

    public ChromiumWebBrowser(string address, IRequestContext? requestContext = null)
    {
        _browser = new BrowserHost(this);
        _pending = (address, null);
        // Like Chromium, a click gives the page the keyboard.
        SetStyle(ControlStyles.Selectable, true);
        _addressLabel.MouseDown += (_, _) => Focus();
        Controls.Add(_addressLabel);
    }

    public event EventHandler<LoadingStateChangedEventArgs>? LoadingStateChanged;

    // Nothing is fetched, so no load can fail here; the event is kept for the app's handler.
#pragma warning disable CS0067
    public event EventHandler<LoadErrorEventArgs>? LoadError;
#pragma warning restore CS0067

    public string Address { get; private set; } = string.Empty;

    public bool CanGoBack => _index > 0;

    public bool CanGoForward => _index < _history.Count - 1;

    public IRequestHandler? RequestHandler { get; set; }

    public ILifeSpanHandler? LifeSpanHandler { get; set; }

    public IKeyboardHandler? KeyboardHandler { get; set; }

    public IDownloadHandler? DownloadHandler { get; set; }

    public void Load(string url) => Navigate((url, null), null);

    public IBrowser GetBrowser() => _browser;

    internal void LoadHtml(string html, string url) => Navigate((url, html), null);

    protected override void OnHandleCreated(EventArgs e)
    {
        base.OnHandleCreated(e);
        // Like Chromium, the first page loads once the control has its window, and only once.
        if (_pending is { } pending)
        {
            _pending = null;
            Navigate(pending, null);
        }
    }

    /// <summary>
    /// A key pressed in the page goes to the keyboard handler first, as Chromium hands it over;
    /// true from the handler takes the key.
    /// </summary>
    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
        var modifiers = ((keyData & Keys.Shift) != 0 ? CefEventFlags.ShiftDown : 0)
            | ((keyData & Keys.Control) != 0 ? CefEventFlags.ControlDown : 0)
            | ((keyData & Keys.Alt) != 0 ? CefEventFlags.AltDown : 0);
        var isKeyboardShortcut = false;
        return KeyboardHandler?.OnPreKeyEvent(this, _browser, KeyType.RawKeyDown, (int)(keyData & Keys.KeyCode), 0, modifiers, false, ref isKeyboardShortcut) == true
            || base.ProcessCmdKey(ref msg, keyData);
    }

    /// <summary>
    /// historyIndex is the back/forward entry being revisited, or null for a new entry, which
    /// drops the forward history.
    /// </summary>
    private void Navigate((string Url, string? Html) entry, int? historyIndex)
    {
        // Before the window exists a new address just replaces the one waiting to load.
        if (!IsHandleCreated)
        {
            _pending = entry;
            return;
        }

        var request = new Request(entry.Url) { IsReadOnly = true };
        if (RequestHandler != null)
        {
            // True from OnBeforeBrowse cancels the navigation and leaves the current page.
            if (RequestHandler.OnBeforeBrowse(this, _browser, MainFrame, request, false, false))
            {
                return;
            }

            request.IsReadOnly = false;
            var disableDefaultHandling = false;
            RequestHandler.GetResourceRequestHandler(this, _browser, MainFrame, request, true, false, string.Empty, ref disableDefaultHandling)
                ?.OnBeforeResourceLoad(this, _browser, MainFrame, request, new RequestCallback());
        }

        request.IsDisposed = true;
        if (historyIndex is int index)
        {
            _index = index;
        }
        else
        {
            _history.RemoveRange(_index + 1, _history.Count - _index - 1);
            _history.Add(entry);
            _index++;
        }

        Address = entry.Url;
        _addressLabel.Text = entry.Url;
        LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(true));
        LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(false));
    }

    private sealed class BrowserHost(ChromiumWebBrowser owner) : IBrowser
    {
        public void GoBack()
        {
            if (owner.CanGoBack)
            {
                owner.Navigate(owner._history[owner._index - 1], owner._index - 1);
            }
        }

        public void GoForward()
        {
            if (owner.CanGoForward)
            {
                owner.Navigate(owner._history[owner._index + 1], owner._index + 1);
            }
        }

        public void Reload(bool ignoreCache = false)
        {
            if (owner._index >= 0)
            {
                owner.Navigate(owner._history[owner._index], owner._index);
            }
        }
    }

    private sealed class Request(string url) : IRequest
    {
        private readonly Dictionary<string, string> _headers = new(StringComparer.OrdinalIgnoreCase);

        public string Url { get; } = url;

        public bool IsDisposed { get; set; }

        public bool IsReadOnly { get; set; }

        public void SetHeaderByName(string name, string value, bool overwrite)
        {
            if (overwrite || !_headers.ContainsKey(name))
            {
                _headers[name] = value;
            }
        }
    }

    private sealed class Frame : IFrame
    {
        public bool IsMain => true;
    }

    private sealed class RequestCallback : IRequestCallback
    {
    }
}
