/*
 * Runs the main desktop window: it builds the controls, hosts a ChromiumWebBrowser, and keeps a
 * DesktopServiceSettings record in step with the settings and scanner controls. The constructor
 * lays out the form, loads settings into the controls, then wires the save-on-change handlers, so
 * filling the form does not write settings back. The Shown handler then runs the rest of start-up
 * one awaited step after another: upload queues, token check, first chat check, poll timer, quiet
 * update check, saved screen layout. Login goes from a modal dialog through LoginToWebsiteAsync,
 * which saves settings, signs in, installs the returned token package and opens the returned
 * handoff URL in the browser.
 */
using System.Text.Json;
using CefSharp;
using CefSharp.WinForms;

namespace TelteZo.Desktop;

public partial class Form1 : Form
{
    /// <summary>
    /// The current settings record. It is replaced as a whole (for example by a `with` copy in
    /// LoginToWebsiteAsync), and SettingsFromForm reads it to carry over the values that have no
    /// control on this form.
    /// </summary>
    private DesktopServiceSettings _settings;
    private DesktopUpdateInfo? _lastUpdate;
    private DesktopUpdatePatchInfo? _lastPatch;
    private bool _lastUpdateMandatory;
    private readonly DesktopUpdateInstaller _updateInstaller = new();
    private string _installedTokenPath = string.Empty;
    private string _installedTokenError = string.Empty;
    private DesktopTokenFile? _installedToken;
    private bool _tokenConnected;
    private ChromiumWebBrowser? _browser;
    private readonly WiaScannerService _scannerService = new();
    private readonly DesktopUploadQueue _uploadQueue = new();
    private readonly List<DesktopScannerDevice> _scannerDevices = [];
    /// <summary>
    /// Per-workflow lists of scans waiting for upload. The constructor fills each one's list box
    /// before the queues are reloaded in Shown.
    /// </summary>
    private readonly List<DesktopUploadQueueItem> _pendingFuelReceiptScans = [];
    private readonly List<DesktopUploadQueueItem> _pendingInvoiceScans = [];
    private readonly List<DesktopUploadQueueItem> _pendingDqfScans = [];
    private readonly List<DesktopUploadQueueItem> _scannerDiagnosticQueueItems = [];
    private readonly List<DesktopDqfDocumentOption> _dqfDocumentOptions = [];
    private DesktopMultiScreenManager? _multiScreenManager;
    private DesktopChatForm? _chatForm;
    private int _lastChatUnreadCount;
    private int _lastChatLatestMessageId;
    private int _lastChatNotificationThreadId;
    private bool _chatAwarenessPrimed;
    private bool _chatAwarenessBusy;
    /// <summary>
    /// True only while LoadSettingsToForm pushes values into the controls.
    /// SaveScannerProfileSettings checks it, because the change events raised by a reload would
    /// otherwise save while the controls are only half filled.
    /// </summary>
    private bool _loadingSettings;

    private System.ComponentModel.IContainer? components = null;
    private MenuStrip mainMenu;
    private ToolStripMenuItem fileToolStripMenuItem;
    private ToolStripMenuItem homeToolStripMenuItem;
    private ToolStripMenuItem exitToolStripMenuItem;
    private ToolStripMenuItem loginToolStripMenuItem;
    private ToolStripMenuItem openLoginToolStripMenuItem;
    private ToolStripMenuItem logoutToolStripMenuItem;
    private ToolStripMenuItem importTokenToolStripMenuItem;
    private ToolStripMenuItem validateTokenToolStripMenuItem;
    private ToolStripMenuItem settingsToolStripMenuItem;
    private ToolStripMenuItem userProfileToolStripMenuItem;
    private ToolStripMenuItem serverSettingsToolStripMenuItem;
    private ToolStripMenuItem multiScreenLayoutToolStripMenuItem;
    private ToolStripMenuItem toolsToolStripMenuItem;
    private ToolStripMenuItem checkUpdatesToolStripMenuItem;
    private ToolStripMenuItem fuelReceiptsToolStripMenuItem;
    private ToolStripMenuItem invoiceReceivingToolStripMenuItem;
    private ToolStripMenuItem dqfDocumentsToolStripMenuItem;
    private ToolStripMenuItem scannerDiagnosticsToolStripMenuItem;
    private ToolStripMenuItem messagingToolStripMenuItem;
    private ToolStripMenuItem teamChatToolStripMenuItem;
    private ToolStripMenuItem openUpdateInstallerToolStripMenuItem;
    private ToolStripMenuItem browserToolStripMenuItem;
    private ToolStripMenuItem browserBackToolStripMenuItem;
    private ToolStripMenuItem browserForwardToolStripMenuItem;
    private ToolStripMenuItem browserRefreshToolStripMenuItem;
    private ToolStripMenuItem openCurrentPageExternallyToolStripMenuItem;
    private ToolStripMenuItem sysopToolStripMenuItem;
    private ToolStripMenuItem systemOperationsToolStripMenuItem;
    private ToolStripMenuItem helpToolStripMenuItem;
    private ToolStripMenuItem helpCenterToolStripMenuItem;
    private ToolStripMenuItem whatsNewToolStripMenuItem;
    private ToolStripMenuItem aboutToolStripMenuItem;
    private ToolStripLabel uploadQueueStatusToolStripLabel;
    private ToolStripLabel loadingDataToolStripLabel;
    private Label lblTitle;
    private Panel browserHostPanel;
    private Panel pnlLogin;
    private Label lblLoginHint;
    private Label lblLoginLight;
    private Label lblStatus;
    private Label lblWelcome;
    private TextBox txtTokenPath;
    private Label lblTokenPath;
    private Button btnCloseLoginPanel;
    private Panel pnlFuelReceipts;
    private Button btnCloseFuelReceiptsPanel;
    private Button btnFuelReceiptsBackToLogin;
    private Button btnClearFuelReceiptScans;
    private Button btnUploadFuelReceiptScans;
    private Button btnScanFuelReceipts;
    private Button btnRefreshScanners;
    private CheckBox chkAutoUploadFuelReceiptScans;
    private ListBox lstFuelReceiptScans;
    private ComboBox cboFuelReceiptScanMode;
    private Label lblFuelReceiptScanMode;
    private ComboBox cboScannerDevices;
    private Label lblScannerDevice;
    private Label lblFuelReceiptsHint;
    private Label lblFuelReceiptsTitle;
    private Panel pnlInvoiceReceiving;
    private Button btnCloseInvoiceReceivingPanel;
    private Button btnInvoiceReceivingBackToLogin;
    private Button btnClearInvoiceScans;
    private Button btnUploadInvoiceScans;
    private Button btnScanInvoiceReceiving;
    private Button btnRefreshInvoiceScanners;
    private CheckBox chkAutoUploadInvoiceScans;
    private ListBox lstInvoiceScans;
    private ComboBox cboInvoiceScanMode;
    private Label lblInvoiceScanMode;
    private ComboBox cboInvoiceScannerDevices;
    private Label lblInvoiceScannerDevice;
    private Label lblInvoiceReceivingHint;
    private Label lblInvoiceReceivingTitle;
    private Panel pnlDqfDocuments;
    private Button btnCloseDqfDocumentsPanel;
    private Button btnDqfBackToLogin;
    private Button btnClearDqfScans;
    private Button btnUploadDqfScans;
    private Button btnScanDqfDocuments;
    private Button btnRefreshDqfScanners;
    private CheckBox chkAutoUploadDqfScans;
    private ListBox lstDqfScans;
    private ComboBox cboDqfDocumentTypes;
    private Label lblDqfDocumentType;
    private ComboBox cboDqfDrivers;
    private Label lblDqfDriver;
    private ComboBox cboDqfScanMode;
    private Label lblDqfScanMode;
    private ComboBox cboDqfScannerDevices;
    private Label lblDqfScannerDevice;
    private Label lblDqfHint;
    private Label lblDqfTitle;
    private Panel pnlScannerDiagnostics;
    private Button btnCloseScannerDiagnosticsPanel;
    private Button btnDeleteScannerDiagnosticItem;
    private Button btnClearScannerDiagnosticUploaded;
    private Button btnOpenScannerDiagnosticImage;
    private Button btnRetryScannerDiagnosticFailed;
    private Button btnRefreshScannerDiagnostics;
    private ListView lstScannerDiagnosticsQueue;
    private ComboBox cboScannerDiagnosticsStatus;
    private Label lblScannerDiagnosticsStatus;
    private ComboBox cboScannerDiagnosticsWorkflow;
    private Label lblScannerDiagnosticsWorkflow;
    private TextBox txtScannerDiagnostics;
    private Label lblScannerDiagnosticsHint;
    private Label lblScannerDiagnosticsTitle;
    private Panel pnlServerSettings;
    private Button btnCloseServerSettingsPanel;
    private Button btnBackToLogin;
    private Label lblSettingsHint;
    private Button btnOpenUpdate;
    private Button btnCheckUpdates;
    private Button btnSaveSettings;
    private ComboBox cboUpdateChannel;
    private Label lblUpdateChannel;
    private TextBox txtWorkstation;
    private Label lblWorkstation;
    private TextBox txtLocalDevUrl;
    private Label lblLocalDevUrl;
    private CheckBox chkUseLocalDev;
    private TextBox txtApiPath;
    private Label lblApiPath;
    private TextBox txtServerUrl;
    private Label lblServerUrl;
    private Label lblSettingsTitle;
    private Panel pnlServerUpdate;
    private Button btnCloseServerUpdatePanel;
    private Label lblServerUpdateTitle;
    private TextBox txtResponse;
    private NotifyIcon chatNotifyIcon;
    private System.Windows.Forms.Timer chatPollTimer;

    public Form1()
    {
        InitializeComponent();
        // ExtractAssociatedIcon may return null, so the designer icons stay unless an icon is
        // found. The same icon is reused for the tray icon.
        var applicationIcon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
        if (applicationIcon is not null)
        {
            Icon = applicationIcon;
            chatNotifyIcon.Icon = applicationIcon;
        }

        LayoutBrowserHostPanel();
        InitializeBrowser();
        ConfigureScannerDiagnosticsQueueList();
        InitializeScannerDiagnosticsFilters();
        // On each resize the browser host is laid out again, any visible overlay panels are
        // re-centred and the response box is repositioned.
        Resize += (_, _) =>
        {
            LayoutBrowserHostPanel();
            CenterVisibleOverlayPanels();
            LayoutServerUpdateBox();
        };
        _settings = DesktopSettingsStore.Load();
        // The manager gets the saved layout plus callbacks for saving a changed layout, opening
        // external URLs and handling browser hot keys, so it needs _settings loaded first.
        _multiScreenManager = new DesktopMultiScreenManager(_settings.MultiScreenLayout, SaveMultiScreenLayout, OpenExternalUrl, ProcessBrowserHotKey);
        LoadSettingsToForm();
        // Wired only after the first LoadSettingsToForm, so the initial fill cannot trigger saves.
        // Later reloads are held back by _loadingSettings instead.
        WireScannerProfilePersistence();
        // Every outcome the app reports in the response box is shown there. Wired after the form is
        // filled, so the start-up text shows nothing by itself; the box empties when it is hidden, so
        // a report repeated after that shows again.
        txtResponse.TextChanged += (_, _) =>
        {
            if (txtResponse.TextLength > 0)
            {
                ShowServerUpdateBox();
            }
        };
        UpdateSysopMenuVisibility();
        // The indicator starts as not connected; the real token check waits for the Shown handler.
        SetTokenIndicator(false, "No token installed");
        ShowBrowserPanel();
        RefreshPendingFuelReceiptList();
        RefreshPendingInvoiceList();
        RefreshPendingDqfList();

        // Each step is awaited on the UI thread, so each one starts only after the one before it
        // finishes. The first chat check passes allowNotify: false, so messages already waiting at
        // start-up are counted without a notification. The timer starts after that check, and the
        // update check runs without reporting an available update.
        Shown += async (_, _) =>
        {
            await ReloadUploadQueuesAsync();
            await ValidateInstalledTokenAsync(userInitiated: false);
            await UpdateChatAwarenessAsync(allowNotify: false);
            chatPollTimer.Start();
            await CheckForUpdatesAsync(reportAvailableUpdate: false, manual: false);
            OpenSavedMultiScreenLayout(true);
        };
        // Stops polling, hides the tray icon so it does not linger in the notification area, and
        // disposes the multi-screen manager with the form.
        FormClosed += (_, _) =>
        {
            chatPollTimer.Stop();
            chatNotifyIcon.Visible = false;
            _multiScreenManager?.Dispose();
        };
    }

    private void LoadSettingsToForm()
    {
        // Raised before any control is set, because each assignment below can fire a handler wired
        // by WireScannerProfilePersistence.
        _loadingSettings = true;
        txtServerUrl.Text = _settings.ServerUrl;
        txtApiPath.Text = _settings.ApiPath;
        chkUseLocalDev.Checked = _settings.UseLocalDevService;
        txtLocalDevUrl.Text = _settings.LocalDevUrl;
        txtWorkstation.Text = _settings.WorkstationName;
        cboUpdateChannel.SelectedItem = _settings.NormalizedUpdateChannel();
        // A blank or unknown stored mode is mapped by SelectScanMode to "Single page" or to the
        // first item.
        SelectScanMode(cboFuelReceiptScanMode, _settings.FuelReceiptScanMode);
        SelectScanMode(cboInvoiceScanMode, _settings.InvoiceReceivingScanMode);
        SelectScanMode(cboDqfScanMode, _settings.DqfDocumentScanMode);
        chkAutoUploadFuelReceiptScans.Checked = _settings.FuelReceiptAutoUpload;
        chkAutoUploadInvoiceScans.Checked = _settings.InvoiceReceivingAutoUpload;
        chkAutoUploadDqfScans.Checked = _settings.DqfDocumentAutoUpload;
        // Resets the response box to the import hint on every load. When this runs from
        // LoginToWebsiteAsync, the next status line there replaces it.
        txtResponse.Text = "Import privetix_token.privetix from your profile to connect this workstation.";
        LoadInstalledToken();
        uploadQueueStatusToolStripLabel.Text = "Queue: Ready";
        _loadingSettings = false;
    }

    /// <summary>
    /// This builds a fresh settings record from the controls. The username memory, the update feed
    /// and the multi-screen layout have no controls on this form, so they are carried over from the
    /// current _settings instead of being reset.
    /// </summary>
    private DesktopServiceSettings SettingsFromForm()
    {
        return new DesktopServiceSettings
        {
            ServerUrl = txtServerUrl.Text.Trim(),
            ApiPath = txtApiPath.Text.Trim(),
            UseLocalDevService = chkUseLocalDev.Checked,
            LocalDevUrl = txtLocalDevUrl.Text.Trim(),
            WorkstationName = string.IsNullOrWhiteSpace(txtWorkstation.Text) ? Environment.MachineName : txtWorkstation.Text.Trim(),
            UpdateChannel = (cboUpdateChannel.SelectedItem?.ToString() ?? "release").Trim(),
            UpdateBaseUrl = _settings.UpdateBaseUrl,
            UpdatePath = _settings.UpdatePath,
            RememberLastUsername = _settings.RememberLastUsername,
            LastUsername = _settings.LastUsername,
            FuelReceiptScannerName = SelectedScannerName(cboScannerDevices, _settings.FuelReceiptScannerName),
            FuelReceiptScanMode = SelectedScanMode(cboFuelReceiptScanMode),
            FuelReceiptAutoUpload = chkAutoUploadFuelReceiptScans.Checked,
            InvoiceReceivingScannerName = SelectedScannerName(cboInvoiceScannerDevices, _settings.InvoiceReceivingScannerName),
            InvoiceReceivingScanMode = SelectedScanMode(cboInvoiceScanMode),
            InvoiceReceivingAutoUpload = chkAutoUploadInvoiceScans.Checked,
            DqfDocumentScannerName = SelectedScannerName(cboDqfScannerDevices, _settings.DqfDocumentScannerName),
            DqfDocumentScanMode = SelectedScanMode(cboDqfScanMode),
            DqfDocumentAutoUpload = chkAutoUploadDqfScans.Checked,
            MultiScreenLayout = _settings.MultiScreenLayout
        };
    }

    /// <summary>
    /// Nine handlers cover the device, scan mode and auto-upload controls of all three scan
    /// workflows. Any one change saves the full settings at once.
    /// </summary>
    private void WireScannerProfilePersistence()
    {
        cboScannerDevices.SelectedIndexChanged += (_, _) => SaveScannerProfileSettings();
        cboFuelReceiptScanMode.SelectedIndexChanged += (_, _) => SaveScannerProfileSettings();
        chkAutoUploadFuelReceiptScans.CheckedChanged += (_, _) => SaveScannerProfileSettings();
        cboInvoiceScannerDevices.SelectedIndexChanged += (_, _) => SaveScannerProfileSettings();
        cboInvoiceScanMode.SelectedIndexChanged += (_, _) => SaveScannerProfileSettings();
        chkAutoUploadInvoiceScans.CheckedChanged += (_, _) => SaveScannerProfileSettings();
        cboDqfScannerDevices.SelectedIndexChanged += (_, _) => SaveScannerProfileSettings();
        cboDqfScanMode.SelectedIndexChanged += (_, _) => SaveScannerProfileSettings();
        chkAutoUploadDqfScans.CheckedChanged += (_, _) => SaveScannerProfileSettings();
    }

    private void SaveScannerProfileSettings()
    {
        if (_loadingSettings)
        {
            return;
        }

        SaveCurrentSettings();
    }

    /// <summary>
    /// A blank mode becomes "Single page". Otherwise the trimmed text is matched case-insensitively
    /// against each item's text, so " single PAGE " selects the "Single page" item. With no match
    /// the first item is selected, and an empty list is left untouched.
    /// </summary>
    private static void SelectScanMode(ComboBox comboBox, string mode)
    {
        var normalized = string.IsNullOrWhiteSpace(mode) ? "Single page" : mode.Trim();
        for (var index = 0; index < comboBox.Items.Count; index++)
        {
            if (string.Equals(comboBox.Items[index]?.ToString(), normalized, StringComparison.OrdinalIgnoreCase))
            {
                comboBox.SelectedIndex = index;
                return;
            }
        }

        if (comboBox.Items.Count > 0)
        {
            comboBox.SelectedIndex = 0;
        }
    }

    /// <summary>
    /// The partner of SelectScanMode: it returns the trimmed selected text, or "Single page" when
    /// nothing usable is selected, so a load-then-save round trip keeps the same mode.
    /// </summary>
    private static string SelectedScanMode(ComboBox comboBox)
    {
        if (!string.IsNullOrWhiteSpace(comboBox.SelectedItem?.ToString()))
        {
            return comboBox.SelectedItem!.ToString()!.Trim();
        }

        return "Single page";
    }

    /// <summary>
    /// Only a DesktopScannerDevice item counts as a selection. Any other item, or no selection, is
    /// stored as an empty scanner name. A list with no scanners in it (its panel not opened yet, or
    /// none found) keeps the saved name, so a save at start or from the settings panel does not
    /// forget the chosen scanner.
    /// </summary>
    private static string SelectedScannerName(ComboBox comboBox, string savedName)
    {
        if (comboBox.Items.Count == 0)
        {
            return savedName;
        }

        return comboBox.SelectedItem is DesktopScannerDevice scanner ? scanner.Name : string.Empty;
    }

    private void btnSaveSettings_Click(object? sender, EventArgs e)
    {
        SaveCurrentSettings();
        txtResponse.Text = "API base: " + _settings.EffectiveBaseUri();
    }

    /// <summary>
    /// Cancelling the file dialog returns with no change to the token state or the response box.
    /// </summary>
    private async Task ImportTokenAsync()
    {
        using var dialog = new OpenFileDialog
        {
            Filter = "PRIVETIX token files (*.privetix)|*.privetix|All files (*.*)|*.*",
            Title = "Import PRIVETIX desktop token"
        };

        if (dialog.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }

        try
        {
            // InstallFrom returns the path of the installed copy, and that path is shown in
            // txtTokenPath. The check that follows counts as user-initiated.
            var installedPath = DesktopTokenFile.InstallFrom(dialog.FileName);
            txtTokenPath.Text = installedPath;
            txtResponse.Text = "Token file installed. Validating...";
            await ValidateInstalledTokenAsync(userInitiated: true);
        }
        catch (Exception ex)
        {
            // Any throw from installing or from validation lands here. The sysop menu is updated
            // without a user, the indicator is set to not connected, the welcome text is cleared
            // and the exception message is reported.
            UpdateSysopMenuVisibility();
            SetTokenIndicator(false, "Token import failed");
            lblWelcome.Text = string.Empty;
            txtResponse.Text = ex.Message;
        }
    }

    /// <summary>
    /// Unlike the quiet start-up check, the button and the menu item both run a manual check that
    /// reports an available update.
    /// </summary>
    private async void btnCheckUpdates_Click(object? sender, EventArgs e)
    {
        await CheckForUpdatesAsync(reportAvailableUpdate: true, manual: true);
    }

    private async void checkUpdatesToolStripMenuItem_Click(object? sender, EventArgs e)
    {
        await CheckForUpdatesAsync(reportAvailableUpdate: true, manual: true);
    }

    private void homeToolStripMenuItem_Click(object? sender, EventArgs e)
    {
        OpenInternalUrl(DesktopBrowserPolicy.HomeUrl);
    }

    /// <summary>
    /// The async void handler awaits the whole dialog-and-login flow, so any errors are handled
    /// inside LoginToWebsiteAsync.
    /// </summary>
    private async void openLoginToolStripMenuItem_Click(object? sender, EventArgs e)
    {
        await ShowWebsiteLoginDialog();
    }

    private void logoutToolStripMenuItem_Click(object? sender, EventArgs e)
    {
        // The sysop menu is updated without a user, as on the failed login paths, before the
        // browser goes to the logout URL.
        UpdateSysopMenuVisibility();
        OpenInternalUrl(DesktopBrowserPolicy.LogoutUrl);
    }

    /// <summary>
    /// Builds a modal sign-in dialog in code with fixed pixel positions. The `using` disposes the
    /// form and its child controls only when the method ends, after the entered values have been
    /// read.
    /// </summary>
    private async Task ShowWebsiteLoginDialog()
    {
        using var login = new Form
        {
            Text = "Login to PRIVETIX Fleet",
            StartPosition = FormStartPosition.CenterParent,
            FormBorderStyle = FormBorderStyle.FixedDialog,
            MaximizeBox = false,
            MinimizeBox = false,
            ClientSize = new Size(420, 258),
            ShowIcon = true,
            Icon = this.Icon
        };

        var title = new Label { AutoSize = false, Text = "Login to Website", Font = new Font("Segoe UI", 14F, FontStyle.Bold), Location = new Point(22, 18), Size = new Size(360, 30) };
        var emailLabel = new Label { AutoSize = false, Text = "Email", Location = new Point(24, 62), Size = new Size(360, 20) };
        // The email box is pre-filled only when username memory is on; otherwise it starts empty.
        var emailBox = new TextBox { Location = new Point(24, 84), Size = new Size(370, 23), Text = _settings.RememberLastUsername ? _settings.LastUsername : string.Empty };
        var passwordLabel = new Label { AutoSize = false, Text = "Password", Location = new Point(24, 114), Size = new Size(360, 20) };
        var passwordBox = new TextBox { Location = new Point(24, 136), Size = new Size(370, 23), UseSystemPasswordChar = true };
        var workstationLabel = new Label { AutoSize = false, Text = "Workstation", Location = new Point(24, 166), Size = new Size(170, 20) };
        var workstationBox = new TextBox { Location = new Point(24, 188), Size = new Size(220, 23), Text = string.IsNullOrWhiteSpace(_settings.WorkstationName) ? Environment.MachineName : _settings.WorkstationName };
        var rememberCheck = new CheckBox { AutoSize = true, Text = "Remember username", Location = new Point(258, 190), Checked = _settings.RememberLastUsername };
        var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(222, 222), Size = new Size(82, 28) };
        var ok = new Button { Text = "Login", DialogResult = DialogResult.OK, Location = new Point(312, 222), Size = new Size(82, 28) };

        login.Controls.Add(title);
        login.Controls.Add(emailLabel);
        login.Controls.Add(emailBox);
        login.Controls.Add(passwordLabel);
        login.Controls.Add(passwordBox);
        login.Controls.Add(workstationLabel);
        login.Controls.Add(workstationBox);
        login.Controls.Add(rememberCheck);
        login.Controls.Add(cancel);
        login.Controls.Add(ok);
        // Enter submits through the Login button and Esc cancels, and both set DialogResult for
        // ShowDialog.
        login.AcceptButton = ok;
        login.CancelButton = cancel;

        if (login.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }

        // Email and workstation are trimmed, but the password is passed as typed, so its leading
        // or trailing spaces stay part of it.
        var email = emailBox.Text.Trim();
        var password = passwordBox.Text;
        var workstationName = string.IsNullOrWhiteSpace(workstationBox.Text) ? Environment.MachineName : workstationBox.Text.Trim();
        await LoginToWebsiteAsync(email, password, workstationName, rememberCheck.Checked);
    }

    private async Task LoginToWebsiteAsync(string email, string password, string workstationName, bool rememberUsername)
    {
        // Blank credentials stop the flow before anything is saved or sent.
        if (string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(password))
        {
            MessageBox.Show(this, "Email and password are required.", "PRIVETIX Fleet Login", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }

        // Saves what is in the controls first, then overlays the dialog's workstation and username
        // choices. When remember is off, LastUsername is cleared rather than kept. The record is
        // saved and reloaded into the form so the workstation box shows the name just used.
        SaveCurrentSettings();
        _settings = _settings with
        {
            WorkstationName = workstationName,
            RememberLastUsername = rememberUsername,
            LastUsername = rememberUsername ? email : string.Empty
        };
        DesktopSettingsStore.Save(_settings);
        LoadSettingsToForm();

        // Disabled so a second login cannot start while this one is in flight. The finally block
        // enables it again on every exit, including the early returns and the catch.
        openLoginToolStripMenuItem.Enabled = false;
        txtResponse.Text = "Signing in to PRIVETIX Fleet...";

        try
        {
            var client = new DesktopApiClient(_settings);
            // CancellationToken.None means the request is never cancelled from this form.
            var result = await client.LoginAsync(
                new DesktopLoginRequest(email, password, workstationName),
                CancellationToken.None);

            if (!result.Ok)
            {
                UpdateSysopMenuVisibility();
                MessageBox.Show(this, string.IsNullOrWhiteSpace(result.Error) ? "Website login failed." : result.Error, "PRIVETIX Fleet Login", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                txtResponse.Text = string.IsNullOrWhiteSpace(result.Error) ? "Website login failed." : result.Error;
                return;
            }

            // A successful response still needs the handoff URL, because the browser is sent there
            // at the end.
            if (string.IsNullOrWhiteSpace(result.WebLoginUrl))
            {
                UpdateSysopMenuVisibility();
                MessageBox.Show(this, "Website login succeeded, but the server did not return a browser handoff URL.", "PRIVETIX Fleet Login", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                txtResponse.Text = "Website login missing browser handoff URL.";
                return;
            }

            // Installs and validates the returned token before the sysop menu gets the user and
            // before the browser navigates. A missing package throws, and the catch below reports
            // it as a failed login.
            await InstallTokenPackageFromLoginAsync(result);
            UpdateSysopMenuVisibility(result.User);
            txtResponse.Text = "Website login accepted. Opening PRIVETIX Fleet...";
            OpenInternalUrl(result.WebLoginUrl);
        }
        catch (Exception ex)
        {
            UpdateSysopMenuVisibility();
            txtResponse.Text = "Website login failed: " + ex.Message;
            MessageBox.Show(this, ex.Message, "PRIVETIX Fleet Login", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            openLoginToolStripMenuItem.Enabled = true;
        }
    }

    private async Task InstallTokenPackageFromLoginAsync(DesktopLoginResponse result)
    {
        // The throw is meant for LoginToWebsiteAsync, which catches it and reports it. Nothing is
        // written to txtTokenPath in that case.
        if (string.IsNullOrWhiteSpace(result.DesktopTokenPackage))
        {
            throw new InvalidOperationException("Website login succeeded, but the server did not return a desktop token package.");
        }
        var installedPath = DesktopTokenFile.InstallPackageContent(result.DesktopTokenPackage);
        txtTokenPath.Text = installedPath;
        // Validation here passes userInitiated: false, unlike a manual import.
        await ValidateInstalledTokenAsync(userInitiated: false);
    }

    private async void importTokenToolStripMenuItem_Click(object? sender, EventArgs e)
    {
        await ImportTokenAsync();
    }

    private async void validateTokenToolStripMenuItem_Click(object? sender, EventArgs e)
    {
        await ValidateInstalledTokenAsync(userInitiated: true);
    }

    private void browserBackToolStripMenuItem_Click(object? sender, EventArgs e)
    {
        // The browser panel is shown even when there is no history to move through. The loading
        // indicator is set only when a navigation actually starts.
        ShowBrowserPanel();
        if (_browser?.CanGoBack == true)
        {
            SetBrowserLoadingIndicator(true);
            _browser.GetBrowser()?.GoBack();
        }
    }

    private void browserForwardToolStripMenuItem_Click(object? sender, EventArgs e)
    {
        // Mirrors the Back handler: show the browser, then move forward only when history allows,
        // with the loading indicator set first.
        ShowBrowserPanel();
        if (_browser?.CanGoForward == true)
        {
            SetBrowserLoadingIndicator(true);
            _browser.GetBrowser()?.GoForward();
        }
    }
}
