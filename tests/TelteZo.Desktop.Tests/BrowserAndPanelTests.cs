using System.Reflection;
using CefSharp;
using CefSharp.WinForms;

namespace TelteZo.Desktop.Tests;

public class BrowserAndPanelTests
{
    /// <summary>
    /// An address outside the portal hosts, used as the outside case throughout.
    /// </summary>
    private const string Outside = "https://example.org/page";

    [Fact]
    public void PortalMenusLandOnTheirPagesAndBackReturns()
    {
        Ui.Run(async () =>
        {
            using var form = await Ui.OpenMainWindow();
            var browser = await Browser(form);
            Ui.Click(form, "userProfileToolStripMenuItem");
            Assert.Equal(DesktopBrowserPolicy.UserProfileUrl, browser.Address);
            Ui.Click(form, "browserBackToolStripMenuItem");
            Assert.Equal(DesktopBrowserPolicy.HomeUrl, browser.Address);

            // Calls the private role update with a sysop user, so the system operations item can
            // be clicked.
            Ui.Call(form, "UpdateSysopMenuVisibility", new DesktopLoginUser { Role = "sysop" });
            Ui.Click(form, "systemOperationsToolStripMenuItem");
            Assert.Equal(DesktopBrowserPolicy.SystemOperationsUrl, browser.Address);
            Ui.Click(form, "homeToolStripMenuItem");
            Assert.Equal(DesktopBrowserPolicy.HomeUrl, browser.Address);
            Ui.Click(form, "logoutToolStripMenuItem");
            Assert.Equal(DesktopBrowserPolicy.LogoutUrl, browser.Address);
            // Logout is expected to hide the sysop menu again, even though the role was sysop
            // before.
            Assert.False(Ui.Get<ToolStripMenuItem>(form, "sysopToolStripMenuItem").Available);
        });
    }

    [Fact]
    public void OutsideLinksAndPopUpsGoToTheDefaultBrowser()
    {
        Ui.Run(async () =>
        {
            using var form = await Ui.OpenMainWindow();
            var browser = await Browser(form);
            var response = Ui.Get<TextBox>(form, "txtResponse");

            // An outside iframe in a portal page loads in place and opens nothing.
            Assert.False(((IRequestHandler)browser.RequestHandler!).OnBeforeBrowse(browser, browser.GetBrowser(), new Frame(false), new Request(Outside + "/frame"), false, false));
            // Nothing about that frame may reach the response box.
            Assert.DoesNotContain(Outside, response.Text);

            browser.Load(Outside);
            Assert.Equal(DesktopBrowserPolicy.HomeUrl, browser.Address);
            Assert.Contains(Outside, response.Text);

            var noJavascript = false;
            var popUps = (ILifeSpanHandler)browser.LifeSpanHandler!;
            // The null arguments are pop-up features and window settings the handler must not
            // touch. Its return value is not checked, only where the address ends up.
            popUps.OnBeforePopup(browser, browser.GetBrowser(), new Frame(true), Outside + "/pop", "", default, true, null!, null!, null!, ref noJavascript, out _);
            Assert.Contains(Outside + "/pop", response.Text);
            Assert.Equal(DesktopBrowserPolicy.HomeUrl, browser.Address);
            // A relative pop-up target is expected to resolve against the portal and open in the
            // main browser as the profile page.
            popUps.OnBeforePopup(browser, browser.GetBrowser(), new Frame(true), "/admin/profile.php", "", default, true, null!, null!, null!, ref noJavascript, out _);
            Assert.Equal(DesktopBrowserPolicy.UserProfileUrl, browser.Address);
        });
    }

    [Fact]
    public void UtilityPanelOpensAndEscapeClosesIt()
    {
        Ui.Run(async () =>
        {
            using var form = await Ui.OpenMainWindow();
            var panel = Ui.Get<Panel>(form, "pnlServerSettings");
            Ui.Click(form, "serverSettingsToolStripMenuItem");
            Assert.True(panel.Visible);

            // While the settings panel is open, Escape is taken, returning true, and it hides the
            // panel.
            Assert.True((bool)Ui.Call(form, "TryProcessDesktopHotKey", Keys.Escape)!);
            Assert.False(panel.Visible);
            // With nothing open, Escape is left to the rest of the window.
            Assert.False((bool)Ui.Call(form, "TryProcessDesktopHotKey", Keys.Escape)!);
        });
    }

    [Fact]
    public void LoginPanelClosesOnlyWithAConnectedToken()
    {
        Ui.Run(async () =>
        {
            using var form = await Ui.OpenMainWindow();
            var login = Ui.Get<Panel>(form, "pnlLogin");
            // The login panel shows on its own at start, so the test waits for it rather than
            // opening it.
            await Ui.Until(() => login.Visible);
            // With no connected token the close button is refused, and the response box explains
            // what to do.
            Ui.Click(form, "btnCloseLoginPanel");
            Assert.True(login.Visible);
            Assert.Contains("Import and validate", Ui.Get<TextBox>(form, "txtResponse").Text);

            // Marks the token as connected through the private indicator method; after that the
            // same close button hides the panel.
            Ui.Call(form, "SetTokenIndicator", true, "Connected");
            Ui.Click(form, "btnCloseLoginPanel");
            Assert.False(login.Visible);
        });
    }

    [Fact]
    public void FailedPortalLoadAndHttp500ShowTheOfflinePage()
    {
        Ui.Run(async () =>
        {
            using var form = await Ui.OpenMainWindow();
            var browser = await Browser(form);
            // A main-frame failure of the home page with an ordinary error code. The switch to the
            // offline page is waited for rather than checked at once.
            RaiseLoadError(browser, DesktopBrowserPolicy.HomeUrl, (CefErrorCode)(-105), true);
            await Ui.Until(() => browser.Address == DesktopOfflinePage.OfflinePageUrl);

            // Returns to home before the second case, so the later wait can only pass by switching
            // again.
            Ui.Click(form, "homeToolStripMenuItem");
            var disable = false;
            var request = new Request(DesktopBrowserPolicy.HomeUrl);
            var handler = ((IRequestHandler)browser.RequestHandler!).GetResourceRequestHandler(browser, browser.GetBrowser(), new Frame(true), request, true, false, "", ref disable)!;
            handler.OnResourceLoadComplete(browser, browser.GetBrowser(), new Frame(true), request, new Response(500), default, 0);
            await Ui.Until(() => browser.Address == DesktopOfflinePage.OfflinePageUrl);
        });
    }

    /// <summary>
    /// Each case must keep the home page: a failure of an outside address, the Aborted code, a
    /// failure in a subframe, and a failure of the offline page itself.
    /// </summary>
    [Theory]
    [InlineData(Outside, -105, true)]
    [InlineData(DesktopBrowserPolicy.UserProfileUrl, (int)CefErrorCode.Aborted, true)]
    [InlineData(DesktopBrowserPolicy.UserProfileUrl, -105, false)]
    [InlineData(DesktopOfflinePage.OfflinePageUrl, -105, true)]
    public void OutsideAbortedSubframeOrOfflineFailuresKeepThePage(string failedUrl, int errorCode, bool isMain)
    {
        Ui.Run(async () =>
        {
            using var form = await Ui.OpenMainWindow();
            var browser = await Browser(form);
            RaiseLoadError(browser, failedUrl, (CefErrorCode)errorCode, isMain);
            // The check follows Ui.Pump rather than Ui.Until because the expected outcome is that
            // nothing changes.
            await Ui.Pump(200);
            Assert.Equal(DesktopBrowserPolicy.HomeUrl, browser.Address);
        });
    }

    [Fact]
    public void HotKeyInsideTheBrowserRunsTheAppCommand()
    {
        Ui.Run(async () =>
        {
            using var form = await Ui.OpenMainWindow();
            var browser = await Browser(form);
            Ui.Click(form, "userProfileToolStripMenuItem");
            var keys = (IKeyboardHandler)browser.KeyboardHandler!;
            var shortcut = false;

            // Only the exact key and modifiers count: Ctrl+Alt+H is the page's own.
            Assert.False(keys.OnPreKeyEvent(browser, browser.GetBrowser(), KeyType.RawKeyDown, (int)Keys.H, 0, CefEventFlags.ControlDown | CefEventFlags.AltDown, false, ref shortcut));
            // Ctrl+H alone is taken and flagged as a shortcut, and the app returns home from the
            // profile page.
            Assert.True(keys.OnPreKeyEvent(browser, browser.GetBrowser(), KeyType.RawKeyDown, (int)Keys.H, 0, CefEventFlags.ControlDown, false, ref shortcut));
            Assert.True(shortcut);
            await Ui.Until(() => browser.Address == DesktopBrowserPolicy.HomeUrl);

            // The multi-screen keys are app keys too: Ctrl+Shift+1 asks for slot 1.
            Assert.True(keys.OnPreKeyEvent(browser, browser.GetBrowser(), KeyType.RawKeyDown, (int)Keys.D1, 0, CefEventFlags.ControlDown | CefEventFlags.ShiftDown, false, ref shortcut));
            await Ui.Until(() => Ui.Get<TextBox>(form, "txtResponse").Text == "Multi-screen slot 1 is not open.");
            // The report is shown, and shown again when it is repeated after the box was closed.
            var box = Ui.Get<Panel>(form, "pnlServerUpdate");
            Assert.True(box.Visible);
            Ui.Click(form, "btnCloseServerUpdatePanel");
            Assert.False(box.Visible);
            // shortcut is not reset between calls; only the return values and the panel are
            // checked.
            Assert.True(keys.OnPreKeyEvent(browser, browser.GetBrowser(), KeyType.RawKeyDown, (int)Keys.D1, 0, CefEventFlags.ControlDown | CefEventFlags.ShiftDown, false, ref shortcut));
            await Ui.Until(() => box.Visible);
        });
    }

    [Fact]
    public void PortalRequestsCarryTheDesktopHeaderAndOutsideOnesDoNot()
    {
        Ui.Run(async () =>
        {
            using var form = await Ui.OpenMainWindow();
            var browser = await Browser(form);
            var requests = (IRequestHandler)browser.RequestHandler!;
            var disable = false;
            // The portal request gets the desktop header in OnBeforeResourceLoad. The null
            // callback means the handler must finish without using it.
            var portal = new Request(DesktopBrowserPolicy.UserProfileUrl);
            requests.GetResourceRequestHandler(browser, browser.GetBrowser(), new Frame(true), portal, false, false, "", ref disable)!
                .OnBeforeResourceLoad(browser, browser.GetBrowser(), new Frame(true), portal, null!);
            // The test Request keeps headers in a case-sensitive dictionary, so the app must set
            // the header under exactly this name.
            Assert.Equal(DesktopBrowserPolicy.DesktopRequestHeaderValue, portal.Headers[DesktopBrowserPolicy.DesktopRequestHeaderName]);

            // An outside request gets no resource handler at all, so no header can be added. The
            // download handler also refuses outside downloads.
            Assert.Null(requests.GetResourceRequestHandler(browser, browser.GetBrowser(), new Frame(true), new Request(Outside), false, false, "", ref disable));
            Assert.False(((IDownloadHandler)browser.DownloadHandler!).CanDownload(browser, browser.GetBrowser(), Outside, "GET"));
        });
    }

    [Fact]
    public void HelpCenterAboutAndExit()
    {
        Ui.Run(async () =>
        {
            using var form = await Ui.OpenMainWindow();
            // F1 is expected to open exactly one help window whose private browser field starts at
            // the help center page.
            Ui.Call(form, "TryProcessDesktopHotKey", Keys.F1);
            var help = Assert.Single(Application.OpenForms.OfType<HelpCenterForm>());
            Assert.Equal(DesktopBrowserPolicy.HelpCenterUrl, Ui.Get<ChromiumWebBrowser>(help, "_browser").Address);
            help.Close();

            // ClickLater yields before clicking. If the About click blocks while that window is
            // open, the test can still find and close the window and then await the click.
            var showing = ClickLater(form, "aboutToolStripMenuItem");
            Form? about = null;
            await Ui.Until(() => (about = Application.OpenForms.Cast<Form>().FirstOrDefault(open => open.Text.StartsWith("About"))) is not null);
            // Some control in the About window must show the current version.
            Assert.Contains(about!.Controls.Cast<Control>(), control => control.Text.Contains(DesktopAppVersion.CurrentVersion()));
            about.Close();
            await showing;

            // Exit is expected to dispose the main window by the time the click returns.
            Ui.Click(form, "exitToolStripMenuItem");
            Assert.True(form.IsDisposed);
        });
    }

    /// <summary>
    /// Hosts match regardless of case or a trailing dot, over http or https, and relative paths
    /// count as internal. Lookalike hosts with a prefix or suffix, protocol-relative addresses,
    /// other schemes and blank input do not.
    /// </summary>
    [Theory]
    [InlineData("https://Cloud.Vehicle-Portal.Example./admin/", true)]
    [InlineData("http://vehicle-portal.example", true)]
    [InlineData("/admin/profile.php", true)]
    [InlineData("profile.php?tab=1", true)]
    [InlineData("https://evilvehicle-portal.example/", false)]
    [InlineData("https://vehicle-portal.example.evil.org/", false)]
    [InlineData("//evil.org/admin", false)]
    [InlineData("javascript:alert(1)", false)]
    [InlineData("file:///etc/passwd", false)]
    [InlineData("ftp://cloud.vehicle-portal.example/", false)]
    [InlineData(" ", false)]
    public void OnlyThePortalHostsAreInternal(string url, bool expected)
    {
        Assert.Equal(expected, DesktopBrowserPolicy.IsInternalUrl(url));
    }

    /// <summary>
    /// Reads the main window's private browser field and waits until the first page, loaded when
    /// the control gets its window, reaches home.
    /// </summary>
    private static async Task<ChromiumWebBrowser> Browser(Form1 form)
    {
        var browser = Ui.Get<ChromiumWebBrowser>(form, "_browser");
        await Ui.Until(() => browser.Address == DesktopBrowserPolicy.HomeUrl);
        return browser;
    }

    /// <summary>
    /// Task.Yield returns first, so the caller gets the task back before the click runs.
    /// </summary>
    private static async Task ClickLater(object target, string name)
    {
        await Task.Yield();
        Ui.Click(target, name);
    }

    private static void RaiseLoadError(ChromiumWebBrowser browser, string url, CefErrorCode code, bool isMain)
    {
        var handlers = (EventHandler<LoadErrorEventArgs>)typeof(ChromiumWebBrowser)
            .GetField("LoadError", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(browser)!;
        handlers(browser, new LoadErrorEventArgs(new Frame(isMain), code, "failed", url));
    }

    private sealed class Frame(bool isMain) : IFrame
    {
        public bool IsMain { get; } = isMain;
    }

    /// <summary>
    /// Stores each header under its name and ignores overwrite. It is never read-only, so the app's
    /// handler may always set headers.
    /// </summary>
    private sealed class Request(string url) : IRequest
    {
        public Dictionary<string, string> Headers { get; } = [];

        public string Url { get; } = url;

        public bool IsDisposed => false;

        public bool IsReadOnly => false;

        public void SetHeaderByName(string name, string value, bool overwrite) => Headers[name] = value;
    }

    /// <summary>
    /// Only the status code varies; the status text is fixed.
    /// </summary>
    private sealed class Response(int statusCode) : IResponse
    {
        public int StatusCode { get; } = statusCode;

        public string StatusText => "Internal Server Error";
    }
}
