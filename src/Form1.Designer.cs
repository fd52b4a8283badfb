namespace TelteZo.Desktop;

public partial class Form1 : Form
{
    /// <summary>
    /// Designer-generated layout; panels share one location, so code-side visibility decides which
    /// one shows.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        mainMenu = new System.Windows.Forms.MenuStrip();
        fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        homeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        loginToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        openLoginToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        logoutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        importTokenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        validateTokenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        settingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        userProfileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        serverSettingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        multiScreenLayoutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        toolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        checkUpdatesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        fuelReceiptsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        invoiceReceivingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        dqfDocumentsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        scannerDiagnosticsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        messagingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        teamChatToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        openUpdateInstallerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        browserToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        browserBackToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        browserForwardToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        browserRefreshToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        openCurrentPageExternallyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        sysopToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        systemOperationsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        helpCenterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        whatsNewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        uploadQueueStatusToolStripLabel = new System.Windows.Forms.ToolStripLabel();
        loadingDataToolStripLabel = new System.Windows.Forms.ToolStripLabel();
        lblTitle = new System.Windows.Forms.Label();
        browserHostPanel = new System.Windows.Forms.Panel();
        pnlLogin = new System.Windows.Forms.Panel();
        lblLoginHint = new System.Windows.Forms.Label();
        lblLoginLight = new System.Windows.Forms.Label();
        lblStatus = new System.Windows.Forms.Label();
        lblWelcome = new System.Windows.Forms.Label();
        txtTokenPath = new System.Windows.Forms.TextBox();
        lblTokenPath = new System.Windows.Forms.Label();
        btnCloseLoginPanel = new System.Windows.Forms.Button();
        pnlFuelReceipts = new System.Windows.Forms.Panel();
        btnCloseFuelReceiptsPanel = new System.Windows.Forms.Button();
        btnFuelReceiptsBackToLogin = new System.Windows.Forms.Button();
        btnClearFuelReceiptScans = new System.Windows.Forms.Button();
        btnUploadFuelReceiptScans = new System.Windows.Forms.Button();
        btnScanFuelReceipts = new System.Windows.Forms.Button();
        btnRefreshScanners = new System.Windows.Forms.Button();
        chkAutoUploadFuelReceiptScans = new System.Windows.Forms.CheckBox();
        lstFuelReceiptScans = new System.Windows.Forms.ListBox();
        cboFuelReceiptScanMode = new System.Windows.Forms.ComboBox();
        lblFuelReceiptScanMode = new System.Windows.Forms.Label();
        cboScannerDevices = new System.Windows.Forms.ComboBox();
        lblScannerDevice = new System.Windows.Forms.Label();
        lblFuelReceiptsHint = new System.Windows.Forms.Label();
        lblFuelReceiptsTitle = new System.Windows.Forms.Label();
        pnlInvoiceReceiving = new System.Windows.Forms.Panel();
        btnCloseInvoiceReceivingPanel = new System.Windows.Forms.Button();
        btnInvoiceReceivingBackToLogin = new System.Windows.Forms.Button();
        btnClearInvoiceScans = new System.Windows.Forms.Button();
        btnUploadInvoiceScans = new System.Windows.Forms.Button();
        btnScanInvoiceReceiving = new System.Windows.Forms.Button();
        btnRefreshInvoiceScanners = new System.Windows.Forms.Button();
        chkAutoUploadInvoiceScans = new System.Windows.Forms.CheckBox();
        lstInvoiceScans = new System.Windows.Forms.ListBox();
        cboInvoiceScanMode = new System.Windows.Forms.ComboBox();
        lblInvoiceScanMode = new System.Windows.Forms.Label();
        cboInvoiceScannerDevices = new System.Windows.Forms.ComboBox();
        lblInvoiceScannerDevice = new System.Windows.Forms.Label();
        lblInvoiceReceivingHint = new System.Windows.Forms.Label();
        lblInvoiceReceivingTitle = new System.Windows.Forms.Label();
        pnlDqfDocuments = new System.Windows.Forms.Panel();
        btnCloseDqfDocumentsPanel = new System.Windows.Forms.Button();
        btnDqfBackToLogin = new System.Windows.Forms.Button();
        btnClearDqfScans = new System.Windows.Forms.Button();
        btnUploadDqfScans = new System.Windows.Forms.Button();
        btnScanDqfDocuments = new System.Windows.Forms.Button();
        btnRefreshDqfScanners = new System.Windows.Forms.Button();
        chkAutoUploadDqfScans = new System.Windows.Forms.CheckBox();
        lstDqfScans = new System.Windows.Forms.ListBox();
        cboDqfDocumentTypes = new System.Windows.Forms.ComboBox();
        lblDqfDocumentType = new System.Windows.Forms.Label();
        cboDqfDrivers = new System.Windows.Forms.ComboBox();
        lblDqfDriver = new System.Windows.Forms.Label();
        cboDqfScanMode = new System.Windows.Forms.ComboBox();
        lblDqfScanMode = new System.Windows.Forms.Label();
        cboDqfScannerDevices = new System.Windows.Forms.ComboBox();
        lblDqfScannerDevice = new System.Windows.Forms.Label();
        lblDqfHint = new System.Windows.Forms.Label();
        lblDqfTitle = new System.Windows.Forms.Label();
        pnlScannerDiagnostics = new System.Windows.Forms.Panel();
        btnCloseScannerDiagnosticsPanel = new System.Windows.Forms.Button();
        btnDeleteScannerDiagnosticItem = new System.Windows.Forms.Button();
        btnClearScannerDiagnosticUploaded = new System.Windows.Forms.Button();
        btnOpenScannerDiagnosticImage = new System.Windows.Forms.Button();
        btnRetryScannerDiagnosticFailed = new System.Windows.Forms.Button();
        btnRefreshScannerDiagnostics = new System.Windows.Forms.Button();
        lstScannerDiagnosticsQueue = new System.Windows.Forms.ListView();
        cboScannerDiagnosticsStatus = new System.Windows.Forms.ComboBox();
        lblScannerDiagnosticsStatus = new System.Windows.Forms.Label();
        cboScannerDiagnosticsWorkflow = new System.Windows.Forms.ComboBox();
        lblScannerDiagnosticsWorkflow = new System.Windows.Forms.Label();
        txtScannerDiagnostics = new System.Windows.Forms.TextBox();
        lblScannerDiagnosticsHint = new System.Windows.Forms.Label();
        lblScannerDiagnosticsTitle = new System.Windows.Forms.Label();
        pnlServerSettings = new System.Windows.Forms.Panel();
        btnCloseServerSettingsPanel = new System.Windows.Forms.Button();
        btnBackToLogin = new System.Windows.Forms.Button();
        lblSettingsHint = new System.Windows.Forms.Label();
        btnOpenUpdate = new System.Windows.Forms.Button();
        btnCheckUpdates = new System.Windows.Forms.Button();
        btnSaveSettings = new System.Windows.Forms.Button();
        cboUpdateChannel = new System.Windows.Forms.ComboBox();
        lblUpdateChannel = new System.Windows.Forms.Label();
        txtWorkstation = new System.Windows.Forms.TextBox();
        lblWorkstation = new System.Windows.Forms.Label();
        txtLocalDevUrl = new System.Windows.Forms.TextBox();
        lblLocalDevUrl = new System.Windows.Forms.Label();
        chkUseLocalDev = new System.Windows.Forms.CheckBox();
        txtApiPath = new System.Windows.Forms.TextBox();
        lblApiPath = new System.Windows.Forms.Label();
        txtServerUrl = new System.Windows.Forms.TextBox();
        lblServerUrl = new System.Windows.Forms.Label();
        lblSettingsTitle = new System.Windows.Forms.Label();
        pnlServerUpdate = new System.Windows.Forms.Panel();
        btnCloseServerUpdatePanel = new System.Windows.Forms.Button();
        lblServerUpdateTitle = new System.Windows.Forms.Label();
        txtResponse = new System.Windows.Forms.TextBox();
        chatNotifyIcon = new System.Windows.Forms.NotifyIcon(components);
        chatPollTimer = new System.Windows.Forms.Timer(components);
        mainMenu.SuspendLayout();
        pnlLogin.SuspendLayout();
        pnlFuelReceipts.SuspendLayout();
        pnlInvoiceReceiving.SuspendLayout();
        pnlDqfDocuments.SuspendLayout();
        pnlScannerDiagnostics.SuspendLayout();
        pnlServerSettings.SuspendLayout();
        pnlServerUpdate.SuspendLayout();
        SuspendLayout();
        // 
        // mainMenu
        // 
        mainMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { fileToolStripMenuItem, loginToolStripMenuItem, toolsToolStripMenuItem, messagingToolStripMenuItem, browserToolStripMenuItem, settingsToolStripMenuItem, sysopToolStripMenuItem, helpToolStripMenuItem, loadingDataToolStripLabel, uploadQueueStatusToolStripLabel });
        mainMenu.Location = new System.Drawing.Point(0, 0);
        mainMenu.Name = "mainMenu";
        mainMenu.Size = new System.Drawing.Size(664, 24);
        mainMenu.TabIndex = 0;
        mainMenu.Text = "mainMenu";
        // 
        // fileToolStripMenuItem
        // 
        fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { homeToolStripMenuItem, exitToolStripMenuItem });
        fileToolStripMenuItem.Name = "fileToolStripMenuItem";
        fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
        fileToolStripMenuItem.Text = "File";
        // 
        // homeToolStripMenuItem
        // 
        homeToolStripMenuItem.Name = "homeToolStripMenuItem";
        homeToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.H;
        homeToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
        homeToolStripMenuItem.Text = "Home";
        homeToolStripMenuItem.Click += homeToolStripMenuItem_Click;
        // 
        // exitToolStripMenuItem
        // 
        exitToolStripMenuItem.Name = "exitToolStripMenuItem";
        exitToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
        exitToolStripMenuItem.Text = "Exit";
        exitToolStripMenuItem.Click += exitToolStripMenuItem_Click;
        // 
        // loginToolStripMenuItem
        // 
        loginToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { openLoginToolStripMenuItem, logoutToolStripMenuItem });
        loginToolStripMenuItem.Name = "loginToolStripMenuItem";
        loginToolStripMenuItem.Size = new System.Drawing.Size(49, 20);
        loginToolStripMenuItem.Text = "Login";
        // 
        // openLoginToolStripMenuItem
        // 
        openLoginToolStripMenuItem.Name = "openLoginToolStripMenuItem";
        openLoginToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.L;
        openLoginToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
        openLoginToolStripMenuItem.Text = "Login to Website";
        openLoginToolStripMenuItem.Click += openLoginToolStripMenuItem_Click;
        // 
        // logoutToolStripMenuItem
        // 
        logoutToolStripMenuItem.Name = "logoutToolStripMenuItem";
        logoutToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift | System.Windows.Forms.Keys.L;
        logoutToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
        logoutToolStripMenuItem.Text = "Logout / Clear Session";
        logoutToolStripMenuItem.Click += logoutToolStripMenuItem_Click;
        // 
        // importTokenToolStripMenuItem
        // 
        importTokenToolStripMenuItem.Name = "importTokenToolStripMenuItem";
        importTokenToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.I;
        importTokenToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
        importTokenToolStripMenuItem.Text = "Import Token";
        importTokenToolStripMenuItem.Click += importTokenToolStripMenuItem_Click;
        // 
        // validateTokenToolStripMenuItem
        // 
        validateTokenToolStripMenuItem.Name = "validateTokenToolStripMenuItem";
        validateTokenToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift | System.Windows.Forms.Keys.V;
        validateTokenToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
        validateTokenToolStripMenuItem.Text = "Validate Token";
        validateTokenToolStripMenuItem.Click += validateTokenToolStripMenuItem_Click;
        // 
        // settingsToolStripMenuItem
        // 
        settingsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { userProfileToolStripMenuItem, serverSettingsToolStripMenuItem, multiScreenLayoutToolStripMenuItem, scannerDiagnosticsToolStripMenuItem, importTokenToolStripMenuItem, validateTokenToolStripMenuItem });
        settingsToolStripMenuItem.Name = "settingsToolStripMenuItem";
        settingsToolStripMenuItem.Size = new System.Drawing.Size(61, 20);
        settingsToolStripMenuItem.Text = "Settings";
        // 
        // userProfileToolStripMenuItem
        // 
        userProfileToolStripMenuItem.Name = "userProfileToolStripMenuItem";
        userProfileToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
        userProfileToolStripMenuItem.Text = "User Profile";
        userProfileToolStripMenuItem.Click += userProfileToolStripMenuItem_Click;
        // 
        // serverSettingsToolStripMenuItem
        // 
        serverSettingsToolStripMenuItem.Name = "serverSettingsToolStripMenuItem";
        serverSettingsToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Oemcomma;
        serverSettingsToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
        serverSettingsToolStripMenuItem.Text = "Server Settings";
        serverSettingsToolStripMenuItem.Click += serverSettingsToolStripMenuItem_Click;
        // 
        // multiScreenLayoutToolStripMenuItem
        // 
        multiScreenLayoutToolStripMenuItem.Name = "multiScreenLayoutToolStripMenuItem";
        multiScreenLayoutToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift | System.Windows.Forms.Keys.M;
        multiScreenLayoutToolStripMenuItem.Size = new System.Drawing.Size(218, 22);
        multiScreenLayoutToolStripMenuItem.Text = "Multi-Screen Layout";
        multiScreenLayoutToolStripMenuItem.Click += multiScreenLayoutToolStripMenuItem_Click;
        // 
        // toolsToolStripMenuItem
        // 
        toolsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { fuelReceiptsToolStripMenuItem, invoiceReceivingToolStripMenuItem, dqfDocumentsToolStripMenuItem });
        toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
        toolsToolStripMenuItem.Size = new System.Drawing.Size(68, 20);
        toolsToolStripMenuItem.Text = "Scanning";
        // 
        // checkUpdatesToolStripMenuItem
        // 
        checkUpdatesToolStripMenuItem.Name = "checkUpdatesToolStripMenuItem";
        checkUpdatesToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.U;
        checkUpdatesToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
        checkUpdatesToolStripMenuItem.Text = "Check Updates";
        checkUpdatesToolStripMenuItem.Click += checkUpdatesToolStripMenuItem_Click;
        // 
        // fuelReceiptsToolStripMenuItem
        // 
        fuelReceiptsToolStripMenuItem.Name = "fuelReceiptsToolStripMenuItem";
        fuelReceiptsToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D1;
        fuelReceiptsToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
        fuelReceiptsToolStripMenuItem.Text = "Fuel Receipts";
        fuelReceiptsToolStripMenuItem.Click += fuelReceiptsToolStripMenuItem_Click;
        // 
        // invoiceReceivingToolStripMenuItem
        // 
        invoiceReceivingToolStripMenuItem.Name = "invoiceReceivingToolStripMenuItem";
        invoiceReceivingToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D2;
        invoiceReceivingToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
        invoiceReceivingToolStripMenuItem.Text = "Invoice Receiving";
        invoiceReceivingToolStripMenuItem.Click += invoiceReceivingToolStripMenuItem_Click;
        // 
        // dqfDocumentsToolStripMenuItem
        // 
        dqfDocumentsToolStripMenuItem.Name = "dqfDocumentsToolStripMenuItem";
        dqfDocumentsToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D3;
        dqfDocumentsToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
        dqfDocumentsToolStripMenuItem.Text = "DQF Documents";
        dqfDocumentsToolStripMenuItem.Click += dqfDocumentsToolStripMenuItem_Click;
        // 
        // scannerDiagnosticsToolStripMenuItem
        // 
        scannerDiagnosticsToolStripMenuItem.Name = "scannerDiagnosticsToolStripMenuItem";
        scannerDiagnosticsToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift | System.Windows.Forms.Keys.D;
        scannerDiagnosticsToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
        scannerDiagnosticsToolStripMenuItem.Text = "Scanner Diagnostics";
        scannerDiagnosticsToolStripMenuItem.Click += scannerDiagnosticsToolStripMenuItem_Click;
        // 
        // messagingToolStripMenuItem
        // 
        messagingToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { teamChatToolStripMenuItem });
        messagingToolStripMenuItem.Name = "messagingToolStripMenuItem";
        messagingToolStripMenuItem.Size = new System.Drawing.Size(76, 20);
        messagingToolStripMenuItem.Text = "Messaging";
        // 
        // teamChatToolStripMenuItem
        // 
        teamChatToolStripMenuItem.Name = "teamChatToolStripMenuItem";
        teamChatToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.M;
        teamChatToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
        teamChatToolStripMenuItem.Text = "Team Chat";
        teamChatToolStripMenuItem.Click += teamChatToolStripMenuItem_Click;
        // 
        // openUpdateInstallerToolStripMenuItem
        // 
        openUpdateInstallerToolStripMenuItem.Enabled = false;
        openUpdateInstallerToolStripMenuItem.Name = "openUpdateInstallerToolStripMenuItem";
        openUpdateInstallerToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
        openUpdateInstallerToolStripMenuItem.Text = "Download && Install Update";
        openUpdateInstallerToolStripMenuItem.Click += openUpdateInstallerToolStripMenuItem_Click;
        // 
        // browserToolStripMenuItem
        // 
        browserToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { browserBackToolStripMenuItem, browserForwardToolStripMenuItem, browserRefreshToolStripMenuItem, openCurrentPageExternallyToolStripMenuItem });
        browserToolStripMenuItem.Name = "browserToolStripMenuItem";
        browserToolStripMenuItem.Size = new System.Drawing.Size(61, 20);
        browserToolStripMenuItem.Text = "Browser";
        // 
        // browserBackToolStripMenuItem
        // 
        browserBackToolStripMenuItem.Name = "browserBackToolStripMenuItem";
        browserBackToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Alt | System.Windows.Forms.Keys.Left;
        browserBackToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
        browserBackToolStripMenuItem.Text = "Back";
        browserBackToolStripMenuItem.Click += browserBackToolStripMenuItem_Click;
        // 
        // browserForwardToolStripMenuItem
        // 
        browserForwardToolStripMenuItem.Name = "browserForwardToolStripMenuItem";
        browserForwardToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Alt | System.Windows.Forms.Keys.Right;
        browserForwardToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
        browserForwardToolStripMenuItem.Text = "Forward";
        browserForwardToolStripMenuItem.Click += browserForwardToolStripMenuItem_Click;
        // 
        // browserRefreshToolStripMenuItem
        // 
        browserRefreshToolStripMenuItem.Name = "browserRefreshToolStripMenuItem";
        browserRefreshToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F5;
        browserRefreshToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
        browserRefreshToolStripMenuItem.Text = "Refresh";
        browserRefreshToolStripMenuItem.Click += browserRefreshToolStripMenuItem_Click;
        // 
        // openCurrentPageExternallyToolStripMenuItem
        // 
        openCurrentPageExternallyToolStripMenuItem.Name = "openCurrentPageExternallyToolStripMenuItem";
        openCurrentPageExternallyToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift | System.Windows.Forms.Keys.O;
        openCurrentPageExternallyToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
        openCurrentPageExternallyToolStripMenuItem.Text = "Open Current Page in Default Browser";
        openCurrentPageExternallyToolStripMenuItem.Click += openCurrentPageExternallyToolStripMenuItem_Click;
        // 
        // sysopToolStripMenuItem
        // 
        sysopToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { systemOperationsToolStripMenuItem });
        sysopToolStripMenuItem.Name = "sysopToolStripMenuItem";
        sysopToolStripMenuItem.Size = new System.Drawing.Size(50, 20);
        sysopToolStripMenuItem.Text = "Sysop";
        sysopToolStripMenuItem.Visible = false;
        // 
        // systemOperationsToolStripMenuItem
        // 
        systemOperationsToolStripMenuItem.Name = "systemOperationsToolStripMenuItem";
        systemOperationsToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift | System.Windows.Forms.Keys.S;
        systemOperationsToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
        systemOperationsToolStripMenuItem.Text = "System Operations";
        systemOperationsToolStripMenuItem.Click += systemOperationsToolStripMenuItem_Click;
        // 
        // helpToolStripMenuItem
        // 
        helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { helpCenterToolStripMenuItem, whatsNewToolStripMenuItem, checkUpdatesToolStripMenuItem, openUpdateInstallerToolStripMenuItem, aboutToolStripMenuItem });
        helpToolStripMenuItem.Name = "helpToolStripMenuItem";
        helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
        helpToolStripMenuItem.Text = "Help";
        // 
        // helpCenterToolStripMenuItem
        // 
        helpCenterToolStripMenuItem.Name = "helpCenterToolStripMenuItem";
        helpCenterToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F1;
        helpCenterToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
        helpCenterToolStripMenuItem.Text = "Help Center";
        helpCenterToolStripMenuItem.Click += helpCenterToolStripMenuItem_Click;
        // 
        // whatsNewToolStripMenuItem
        // 
        whatsNewToolStripMenuItem.Name = "whatsNewToolStripMenuItem";
        whatsNewToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
        whatsNewToolStripMenuItem.Text = "What's New";
        whatsNewToolStripMenuItem.Click += whatsNewToolStripMenuItem_Click;
        // 
        // aboutToolStripMenuItem
        // 
        aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
        aboutToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
        aboutToolStripMenuItem.Text = "About PRIVETIX Fleet";
        aboutToolStripMenuItem.Click += aboutToolStripMenuItem_Click;
        // 
        // uploadQueueStatusToolStripLabel
        // 
        uploadQueueStatusToolStripLabel.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
        uploadQueueStatusToolStripLabel.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
        uploadQueueStatusToolStripLabel.ForeColor = System.Drawing.Color.FromArgb(15, 118, 110);
        uploadQueueStatusToolStripLabel.Name = "uploadQueueStatusToolStripLabel";
        uploadQueueStatusToolStripLabel.Size = new System.Drawing.Size(77, 20);
        uploadQueueStatusToolStripLabel.Text = "Queue: Ready";
        // 
        // loadingDataToolStripLabel
        // 
        loadingDataToolStripLabel.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
        loadingDataToolStripLabel.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
        loadingDataToolStripLabel.ForeColor = System.Drawing.Color.FromArgb(14, 165, 233);
        loadingDataToolStripLabel.Name = "loadingDataToolStripLabel";
        loadingDataToolStripLabel.Size = new System.Drawing.Size(79, 20);
        loadingDataToolStripLabel.Text = "Loading Data";
        loadingDataToolStripLabel.Visible = false;
        // 
        // lblTitle
        // 
        lblTitle.AutoSize = true;
        lblTitle.Font = new System.Drawing.Font("Segoe UI", 18F, System.Drawing.FontStyle.Bold);
        lblTitle.Location = new System.Drawing.Point(24, 48);
        lblTitle.Name = "lblTitle";
        lblTitle.Size = new System.Drawing.Size(213, 32);
        lblTitle.TabIndex = 1;
        lblTitle.Text = "PRIVETIX Fleet Desktop";
        lblTitle.Visible = false;
        // 
        // browserHostPanel
        // 
        browserHostPanel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        browserHostPanel.BorderStyle = System.Windows.Forms.BorderStyle.None;
        browserHostPanel.Dock = System.Windows.Forms.DockStyle.None;
        browserHostPanel.Location = new System.Drawing.Point(0, 24);
        browserHostPanel.Name = "browserHostPanel";
        browserHostPanel.Size = new System.Drawing.Size(1280, 776);
        browserHostPanel.TabIndex = 2;
        // 
        // pnlLogin
        // 
        pnlLogin.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        pnlLogin.Controls.Add(btnCloseLoginPanel);
        pnlLogin.Controls.Add(lblWelcome);
        pnlLogin.Controls.Add(txtTokenPath);
        pnlLogin.Controls.Add(lblTokenPath);
        pnlLogin.Controls.Add(lblLoginHint);
        pnlLogin.Controls.Add(lblLoginLight);
        pnlLogin.Controls.Add(lblStatus);
        pnlLogin.Location = new System.Drawing.Point(28, 104);
        pnlLogin.Name = "pnlLogin";
        pnlLogin.Size = new System.Drawing.Size(608, 184);
        pnlLogin.TabIndex = 2;
        // 
        // lblLoginHint
        // 
        lblLoginHint.AutoSize = true;
        lblLoginHint.ForeColor = System.Drawing.Color.DimGray;
        lblLoginHint.Location = new System.Drawing.Point(22, 20);
        lblLoginHint.Name = "lblLoginHint";
        lblLoginHint.Size = new System.Drawing.Size(434, 15);
        lblLoginHint.TabIndex = 0;
        lblLoginHint.Text = "Import privetix_token.privetix from your PRIVETIX Fleet profile to connect this workstation.";
        // 
        // lblLoginLight
        // 
        lblLoginLight.BackColor = System.Drawing.Color.Firebrick;
        lblLoginLight.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        lblLoginLight.Location = new System.Drawing.Point(22, 145);
        lblLoginLight.Name = "lblLoginLight";
        lblLoginLight.Size = new System.Drawing.Size(18, 18);
        lblLoginLight.TabIndex = 9;
        // 
        // lblStatus
        // 
        lblStatus.AutoSize = true;
        lblStatus.Location = new System.Drawing.Point(49, 147);
        lblStatus.Name = "lblStatus";
        lblStatus.Size = new System.Drawing.Size(79, 15);
        lblStatus.TabIndex = 8;
        lblStatus.Text = "Not logged in";
        // 
        // lblWelcome
        // 
        lblWelcome.AutoSize = true;
        lblWelcome.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
        lblWelcome.Location = new System.Drawing.Point(22, 112);
        lblWelcome.Name = "lblWelcome";
        lblWelcome.Size = new System.Drawing.Size(0, 21);
        lblWelcome.TabIndex = 5;
        // 
        // txtTokenPath
        // 
        txtTokenPath.Location = new System.Drawing.Point(22, 82);
        txtTokenPath.Name = "txtTokenPath";
        txtTokenPath.ReadOnly = true;
        txtTokenPath.Size = new System.Drawing.Size(550, 23);
        txtTokenPath.TabIndex = 2;
        // 
        // lblTokenPath
        // 
        lblTokenPath.AutoSize = true;
        lblTokenPath.Location = new System.Drawing.Point(22, 60);
        lblTokenPath.Name = "lblTokenPath";
        lblTokenPath.Size = new System.Drawing.Size(91, 15);
        lblTokenPath.TabIndex = 1;
        lblTokenPath.Text = "Token File Path";
        // 
        // btnCloseLoginPanel
        // 
        btnCloseLoginPanel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        btnCloseLoginPanel.Location = new System.Drawing.Point(560, 12);
        btnCloseLoginPanel.Name = "btnCloseLoginPanel";
        btnCloseLoginPanel.Size = new System.Drawing.Size(34, 26);
        btnCloseLoginPanel.TabIndex = 10;
        btnCloseLoginPanel.Text = "X";
        btnCloseLoginPanel.UseVisualStyleBackColor = true;
        btnCloseLoginPanel.Click += btnCloseLoginPanel_Click;
        // 
        // pnlFuelReceipts
        // 
        pnlFuelReceipts.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        pnlFuelReceipts.Controls.Add(btnCloseFuelReceiptsPanel);
        pnlFuelReceipts.Controls.Add(btnFuelReceiptsBackToLogin);
        pnlFuelReceipts.Controls.Add(btnClearFuelReceiptScans);
        pnlFuelReceipts.Controls.Add(btnUploadFuelReceiptScans);
        pnlFuelReceipts.Controls.Add(btnScanFuelReceipts);
        pnlFuelReceipts.Controls.Add(btnRefreshScanners);
        pnlFuelReceipts.Controls.Add(chkAutoUploadFuelReceiptScans);
        pnlFuelReceipts.Controls.Add(lstFuelReceiptScans);
        pnlFuelReceipts.Controls.Add(cboFuelReceiptScanMode);
        pnlFuelReceipts.Controls.Add(lblFuelReceiptScanMode);
        pnlFuelReceipts.Controls.Add(cboScannerDevices);
        pnlFuelReceipts.Controls.Add(lblScannerDevice);
        pnlFuelReceipts.Controls.Add(lblFuelReceiptsHint);
        pnlFuelReceipts.Controls.Add(lblFuelReceiptsTitle);
        pnlFuelReceipts.Location = new System.Drawing.Point(28, 104);
        pnlFuelReceipts.Name = "pnlFuelReceipts";
        pnlFuelReceipts.Size = new System.Drawing.Size(608, 262);
        pnlFuelReceipts.TabIndex = 5;
        pnlFuelReceipts.Visible = false;
        // 
        // btnCloseFuelReceiptsPanel
        // 
        btnCloseFuelReceiptsPanel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        btnCloseFuelReceiptsPanel.Location = new System.Drawing.Point(548, 14);
        btnCloseFuelReceiptsPanel.Name = "btnCloseFuelReceiptsPanel";
        btnCloseFuelReceiptsPanel.Size = new System.Drawing.Size(34, 26);
        btnCloseFuelReceiptsPanel.TabIndex = 12;
        btnCloseFuelReceiptsPanel.Text = "X";
        btnCloseFuelReceiptsPanel.UseVisualStyleBackColor = true;
        btnCloseFuelReceiptsPanel.Click += btnCloseFuelReceiptsPanel_Click;
        // 
        // btnFuelReceiptsBackToLogin
        // 
        btnFuelReceiptsBackToLogin.Location = new System.Drawing.Point(453, 211);
        btnFuelReceiptsBackToLogin.Name = "btnFuelReceiptsBackToLogin";
        btnFuelReceiptsBackToLogin.Size = new System.Drawing.Size(119, 30);
        btnFuelReceiptsBackToLogin.TabIndex = 11;
        btnFuelReceiptsBackToLogin.Text = "Back to Status";
        btnFuelReceiptsBackToLogin.UseVisualStyleBackColor = true;
        btnFuelReceiptsBackToLogin.Click += btnFuelReceiptsBackToLogin_Click;
        // 
        // btnClearFuelReceiptScans
        // 
        btnClearFuelReceiptScans.Location = new System.Drawing.Point(329, 211);
        btnClearFuelReceiptScans.Name = "btnClearFuelReceiptScans";
        btnClearFuelReceiptScans.Size = new System.Drawing.Size(108, 30);
        btnClearFuelReceiptScans.TabIndex = 10;
        btnClearFuelReceiptScans.Text = "Clear";
        btnClearFuelReceiptScans.UseVisualStyleBackColor = true;
        btnClearFuelReceiptScans.Click += btnClearFuelReceiptScans_Click;
        // 
        // btnUploadFuelReceiptScans
        // 
        btnUploadFuelReceiptScans.Location = new System.Drawing.Point(177, 211);
        btnUploadFuelReceiptScans.Name = "btnUploadFuelReceiptScans";
        btnUploadFuelReceiptScans.Size = new System.Drawing.Size(136, 30);
        btnUploadFuelReceiptScans.TabIndex = 9;
        btnUploadFuelReceiptScans.Text = "Upload Scans";
        btnUploadFuelReceiptScans.UseVisualStyleBackColor = true;
        btnUploadFuelReceiptScans.Click += btnUploadFuelReceiptScans_Click;
        // 
        // btnScanFuelReceipts
        // 
        btnScanFuelReceipts.Location = new System.Drawing.Point(22, 211);
        btnScanFuelReceipts.Name = "btnScanFuelReceipts";
        btnScanFuelReceipts.Size = new System.Drawing.Size(137, 30);
        btnScanFuelReceipts.TabIndex = 8;
        btnScanFuelReceipts.Text = "Scan Receipts";
        btnScanFuelReceipts.UseVisualStyleBackColor = true;
        btnScanFuelReceipts.Click += btnScanFuelReceipts_Click;
        // 
        // btnRefreshScanners
        // 
        btnRefreshScanners.Location = new System.Drawing.Point(464, 73);
        btnRefreshScanners.Name = "btnRefreshScanners";
        btnRefreshScanners.Size = new System.Drawing.Size(108, 25);
        btnRefreshScanners.TabIndex = 5;
        btnRefreshScanners.Text = "Refresh";
        btnRefreshScanners.UseVisualStyleBackColor = true;
        btnRefreshScanners.Click += btnRefreshScanners_Click;
        // 
        // chkAutoUploadFuelReceiptScans
        // 
        chkAutoUploadFuelReceiptScans.AutoSize = true;
        chkAutoUploadFuelReceiptScans.Location = new System.Drawing.Point(22, 104);
        chkAutoUploadFuelReceiptScans.Name = "chkAutoUploadFuelReceiptScans";
        chkAutoUploadFuelReceiptScans.Size = new System.Drawing.Size(146, 19);
        chkAutoUploadFuelReceiptScans.TabIndex = 6;
        chkAutoUploadFuelReceiptScans.Text = "Auto upload after scan";
        chkAutoUploadFuelReceiptScans.UseVisualStyleBackColor = true;
        // 
        // lstFuelReceiptScans
        // 
        lstFuelReceiptScans.FormattingEnabled = true;
        lstFuelReceiptScans.ItemHeight = 15;
        lstFuelReceiptScans.Location = new System.Drawing.Point(22, 148);
        lstFuelReceiptScans.Name = "lstFuelReceiptScans";
        lstFuelReceiptScans.Size = new System.Drawing.Size(550, 49);
        lstFuelReceiptScans.TabIndex = 7;
        // 
        // cboFuelReceiptScanMode
        // 
        cboFuelReceiptScanMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        cboFuelReceiptScanMode.FormattingEnabled = true;
        cboFuelReceiptScanMode.Items.AddRange(new object[] { "Single page", "ADF stack" });
        cboFuelReceiptScanMode.Location = new System.Drawing.Point(350, 74);
        cboFuelReceiptScanMode.Name = "cboFuelReceiptScanMode";
        cboFuelReceiptScanMode.Size = new System.Drawing.Size(98, 23);
        cboFuelReceiptScanMode.TabIndex = 4;
        // 
        // lblFuelReceiptScanMode
        // 
        lblFuelReceiptScanMode.AutoSize = true;
        lblFuelReceiptScanMode.Location = new System.Drawing.Point(350, 53);
        lblFuelReceiptScanMode.Name = "lblFuelReceiptScanMode";
        lblFuelReceiptScanMode.Size = new System.Drawing.Size(66, 15);
        lblFuelReceiptScanMode.TabIndex = 3;
        lblFuelReceiptScanMode.Text = "Scan Mode";
        // 
        // cboScannerDevices
        // 
        cboScannerDevices.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        cboScannerDevices.FormattingEnabled = true;
        cboScannerDevices.Location = new System.Drawing.Point(22, 74);
        cboScannerDevices.Name = "cboScannerDevices";
        cboScannerDevices.Size = new System.Drawing.Size(309, 23);
        cboScannerDevices.TabIndex = 2;
        // 
        // lblScannerDevice
        // 
        lblScannerDevice.AutoSize = true;
        lblScannerDevice.Location = new System.Drawing.Point(22, 53);
        lblScannerDevice.Name = "lblScannerDevice";
        lblScannerDevice.Size = new System.Drawing.Size(49, 15);
        lblScannerDevice.TabIndex = 1;
        lblScannerDevice.Text = "Scanner";
        // 
        // lblFuelReceiptsHint
        // 
        lblFuelReceiptsHint.AutoSize = true;
        lblFuelReceiptsHint.ForeColor = System.Drawing.Color.DimGray;
        lblFuelReceiptsHint.Location = new System.Drawing.Point(22, 126);
        lblFuelReceiptsHint.Name = "lblFuelReceiptsHint";
        lblFuelReceiptsHint.Size = new System.Drawing.Size(484, 15);
        lblFuelReceiptsHint.TabIndex = 6;
        lblFuelReceiptsHint.Text = "ADF stack scans multiple receipt images when the selected scanner driver supports feeder mode.";
        // 
        // lblFuelReceiptsTitle
        // 
        lblFuelReceiptsTitle.AutoSize = true;
        lblFuelReceiptsTitle.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
        lblFuelReceiptsTitle.Location = new System.Drawing.Point(18, 18);
        lblFuelReceiptsTitle.Name = "lblFuelReceiptsTitle";
        lblFuelReceiptsTitle.Size = new System.Drawing.Size(181, 21);
        lblFuelReceiptsTitle.TabIndex = 0;
        lblFuelReceiptsTitle.Text = "Fuel Receipt Scanning";
        // 
        // pnlInvoiceReceiving
        // 
        pnlInvoiceReceiving.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        pnlInvoiceReceiving.Controls.Add(btnCloseInvoiceReceivingPanel);
        pnlInvoiceReceiving.Controls.Add(btnInvoiceReceivingBackToLogin);
        pnlInvoiceReceiving.Controls.Add(btnClearInvoiceScans);
        pnlInvoiceReceiving.Controls.Add(btnUploadInvoiceScans);
        pnlInvoiceReceiving.Controls.Add(btnScanInvoiceReceiving);
        pnlInvoiceReceiving.Controls.Add(btnRefreshInvoiceScanners);
        pnlInvoiceReceiving.Controls.Add(chkAutoUploadInvoiceScans);
        pnlInvoiceReceiving.Controls.Add(lstInvoiceScans);
        pnlInvoiceReceiving.Controls.Add(cboInvoiceScanMode);
        pnlInvoiceReceiving.Controls.Add(lblInvoiceScanMode);
        pnlInvoiceReceiving.Controls.Add(cboInvoiceScannerDevices);
        pnlInvoiceReceiving.Controls.Add(lblInvoiceScannerDevice);
        pnlInvoiceReceiving.Controls.Add(lblInvoiceReceivingHint);
        pnlInvoiceReceiving.Controls.Add(lblInvoiceReceivingTitle);
        pnlInvoiceReceiving.Location = new System.Drawing.Point(28, 104);
        pnlInvoiceReceiving.Name = "pnlInvoiceReceiving";
        pnlInvoiceReceiving.Size = new System.Drawing.Size(608, 262);
        pnlInvoiceReceiving.TabIndex = 6;
        pnlInvoiceReceiving.Visible = false;
        // 
        // btnCloseInvoiceReceivingPanel
        // 
        btnCloseInvoiceReceivingPanel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        btnCloseInvoiceReceivingPanel.Location = new System.Drawing.Point(548, 14);
        btnCloseInvoiceReceivingPanel.Name = "btnCloseInvoiceReceivingPanel";
        btnCloseInvoiceReceivingPanel.Size = new System.Drawing.Size(34, 26);
        btnCloseInvoiceReceivingPanel.TabIndex = 12;
        btnCloseInvoiceReceivingPanel.Text = "X";
        btnCloseInvoiceReceivingPanel.UseVisualStyleBackColor = true;
        btnCloseInvoiceReceivingPanel.Click += btnCloseInvoiceReceivingPanel_Click;
        // 
        // btnInvoiceReceivingBackToLogin
        // 
        btnInvoiceReceivingBackToLogin.Location = new System.Drawing.Point(453, 211);
        btnInvoiceReceivingBackToLogin.Name = "btnInvoiceReceivingBackToLogin";
        btnInvoiceReceivingBackToLogin.Size = new System.Drawing.Size(119, 30);
        btnInvoiceReceivingBackToLogin.TabIndex = 11;
        btnInvoiceReceivingBackToLogin.Text = "Back to Status";
        btnInvoiceReceivingBackToLogin.UseVisualStyleBackColor = true;
        btnInvoiceReceivingBackToLogin.Click += btnInvoiceReceivingBackToLogin_Click;
        // 
        // btnClearInvoiceScans
        // 
        btnClearInvoiceScans.Location = new System.Drawing.Point(329, 211);
        btnClearInvoiceScans.Name = "btnClearInvoiceScans";
        btnClearInvoiceScans.Size = new System.Drawing.Size(108, 30);
        btnClearInvoiceScans.TabIndex = 10;
        btnClearInvoiceScans.Text = "Clear";
        btnClearInvoiceScans.UseVisualStyleBackColor = true;
        btnClearInvoiceScans.Click += btnClearInvoiceScans_Click;
        // 
        // btnUploadInvoiceScans
        // 
        btnUploadInvoiceScans.Location = new System.Drawing.Point(177, 211);
        btnUploadInvoiceScans.Name = "btnUploadInvoiceScans";
        btnUploadInvoiceScans.Size = new System.Drawing.Size(136, 30);
        btnUploadInvoiceScans.TabIndex = 9;
        btnUploadInvoiceScans.Text = "Upload Scans";
        btnUploadInvoiceScans.UseVisualStyleBackColor = true;
        btnUploadInvoiceScans.Click += btnUploadInvoiceScans_Click;
        // 
        // btnScanInvoiceReceiving
        // 
        btnScanInvoiceReceiving.Location = new System.Drawing.Point(22, 211);
        btnScanInvoiceReceiving.Name = "btnScanInvoiceReceiving";
        btnScanInvoiceReceiving.Size = new System.Drawing.Size(137, 30);
        btnScanInvoiceReceiving.TabIndex = 8;
        btnScanInvoiceReceiving.Text = "Scan Invoices";
        btnScanInvoiceReceiving.UseVisualStyleBackColor = true;
        btnScanInvoiceReceiving.Click += btnScanInvoiceReceiving_Click;
        // 
        // btnRefreshInvoiceScanners
        // 
        btnRefreshInvoiceScanners.Location = new System.Drawing.Point(464, 73);
        btnRefreshInvoiceScanners.Name = "btnRefreshInvoiceScanners";
        btnRefreshInvoiceScanners.Size = new System.Drawing.Size(108, 25);
        btnRefreshInvoiceScanners.TabIndex = 5;
        btnRefreshInvoiceScanners.Text = "Refresh";
        btnRefreshInvoiceScanners.UseVisualStyleBackColor = true;
        btnRefreshInvoiceScanners.Click += btnRefreshInvoiceScanners_Click;
        // 
        // chkAutoUploadInvoiceScans
        // 
        chkAutoUploadInvoiceScans.AutoSize = true;
        chkAutoUploadInvoiceScans.Location = new System.Drawing.Point(22, 104);
        chkAutoUploadInvoiceScans.Name = "chkAutoUploadInvoiceScans";
        chkAutoUploadInvoiceScans.Size = new System.Drawing.Size(146, 19);
        chkAutoUploadInvoiceScans.TabIndex = 6;
        chkAutoUploadInvoiceScans.Text = "Auto upload after scan";
        chkAutoUploadInvoiceScans.UseVisualStyleBackColor = true;
        // 
        // lstInvoiceScans
        // 
        lstInvoiceScans.FormattingEnabled = true;
        lstInvoiceScans.ItemHeight = 15;
        lstInvoiceScans.Location = new System.Drawing.Point(22, 148);
        lstInvoiceScans.Name = "lstInvoiceScans";
        lstInvoiceScans.Size = new System.Drawing.Size(550, 49);
        lstInvoiceScans.TabIndex = 7;
        // 
        // cboInvoiceScanMode
        // 
        cboInvoiceScanMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        cboInvoiceScanMode.FormattingEnabled = true;
        cboInvoiceScanMode.Items.AddRange(new object[] { "Single page", "ADF stack" });
        cboInvoiceScanMode.Location = new System.Drawing.Point(350, 74);
        cboInvoiceScanMode.Name = "cboInvoiceScanMode";
        cboInvoiceScanMode.Size = new System.Drawing.Size(98, 23);
        cboInvoiceScanMode.TabIndex = 4;
        // 
        // lblInvoiceScanMode
        // 
        lblInvoiceScanMode.AutoSize = true;
        lblInvoiceScanMode.Location = new System.Drawing.Point(350, 53);
        lblInvoiceScanMode.Name = "lblInvoiceScanMode";
        lblInvoiceScanMode.Size = new System.Drawing.Size(66, 15);
        lblInvoiceScanMode.TabIndex = 3;
        lblInvoiceScanMode.Text = "Scan Mode";
        // 
        // cboInvoiceScannerDevices
        // 
        cboInvoiceScannerDevices.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        cboInvoiceScannerDevices.FormattingEnabled = true;
        cboInvoiceScannerDevices.Location = new System.Drawing.Point(22, 74);
        cboInvoiceScannerDevices.Name = "cboInvoiceScannerDevices";
        cboInvoiceScannerDevices.Size = new System.Drawing.Size(309, 23);
        cboInvoiceScannerDevices.TabIndex = 2;
        // 
        // lblInvoiceScannerDevice
        // 
        lblInvoiceScannerDevice.AutoSize = true;
        lblInvoiceScannerDevice.Location = new System.Drawing.Point(22, 53);
        lblInvoiceScannerDevice.Name = "lblInvoiceScannerDevice";
        lblInvoiceScannerDevice.Size = new System.Drawing.Size(49, 15);
        lblInvoiceScannerDevice.TabIndex = 1;
        lblInvoiceScannerDevice.Text = "Scanner";
        // 
        // lblInvoiceReceivingHint
        // 
        lblInvoiceReceivingHint.AutoSize = true;
        lblInvoiceReceivingHint.ForeColor = System.Drawing.Color.DimGray;
        lblInvoiceReceivingHint.Location = new System.Drawing.Point(22, 126);
        lblInvoiceReceivingHint.Name = "lblInvoiceReceivingHint";
        lblInvoiceReceivingHint.Size = new System.Drawing.Size(512, 15);
        lblInvoiceReceivingHint.TabIndex = 6;
        lblInvoiceReceivingHint.Text = "Scan vendor invoices for server OCR and review before processing.";
        // 
        // lblInvoiceReceivingTitle
        // 
        lblInvoiceReceivingTitle.AutoSize = true;
        lblInvoiceReceivingTitle.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
        lblInvoiceReceivingTitle.Location = new System.Drawing.Point(18, 18);
        lblInvoiceReceivingTitle.Name = "lblInvoiceReceivingTitle";
        lblInvoiceReceivingTitle.Size = new System.Drawing.Size(209, 21);
        lblInvoiceReceivingTitle.TabIndex = 0;
        lblInvoiceReceivingTitle.Text = "Invoice Receiving Scanning";
        // 
        // pnlDqfDocuments
        // 
        pnlDqfDocuments.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        pnlDqfDocuments.Controls.Add(btnCloseDqfDocumentsPanel);
        pnlDqfDocuments.Controls.Add(btnDqfBackToLogin);
        pnlDqfDocuments.Controls.Add(btnClearDqfScans);
        pnlDqfDocuments.Controls.Add(btnUploadDqfScans);
        pnlDqfDocuments.Controls.Add(btnScanDqfDocuments);
        pnlDqfDocuments.Controls.Add(btnRefreshDqfScanners);
        pnlDqfDocuments.Controls.Add(chkAutoUploadDqfScans);
        pnlDqfDocuments.Controls.Add(lstDqfScans);
        pnlDqfDocuments.Controls.Add(cboDqfDocumentTypes);
        pnlDqfDocuments.Controls.Add(lblDqfDocumentType);
        pnlDqfDocuments.Controls.Add(cboDqfDrivers);
        pnlDqfDocuments.Controls.Add(lblDqfDriver);
        pnlDqfDocuments.Controls.Add(cboDqfScanMode);
        pnlDqfDocuments.Controls.Add(lblDqfScanMode);
        pnlDqfDocuments.Controls.Add(cboDqfScannerDevices);
        pnlDqfDocuments.Controls.Add(lblDqfScannerDevice);
        pnlDqfDocuments.Controls.Add(lblDqfHint);
        pnlDqfDocuments.Controls.Add(lblDqfTitle);
        pnlDqfDocuments.Location = new System.Drawing.Point(28, 104);
        pnlDqfDocuments.Name = "pnlDqfDocuments";
        pnlDqfDocuments.Size = new System.Drawing.Size(608, 328);
        pnlDqfDocuments.TabIndex = 8;
        pnlDqfDocuments.Visible = false;
        // 
        // btnCloseDqfDocumentsPanel
        // 
        btnCloseDqfDocumentsPanel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        btnCloseDqfDocumentsPanel.Location = new System.Drawing.Point(548, 14);
        btnCloseDqfDocumentsPanel.Name = "btnCloseDqfDocumentsPanel";
        btnCloseDqfDocumentsPanel.Size = new System.Drawing.Size(34, 26);
        btnCloseDqfDocumentsPanel.TabIndex = 12;
        btnCloseDqfDocumentsPanel.Text = "X";
        btnCloseDqfDocumentsPanel.UseVisualStyleBackColor = true;
        btnCloseDqfDocumentsPanel.Click += btnCloseDqfDocumentsPanel_Click;
        // 
        // btnDqfBackToLogin
        // 
        btnDqfBackToLogin.Location = new System.Drawing.Point(453, 277);
        btnDqfBackToLogin.Name = "btnDqfBackToLogin";
        btnDqfBackToLogin.Size = new System.Drawing.Size(119, 30);
        btnDqfBackToLogin.TabIndex = 11;
        btnDqfBackToLogin.Text = "Back to Status";
        btnDqfBackToLogin.UseVisualStyleBackColor = true;
        btnDqfBackToLogin.Click += btnDqfBackToLogin_Click;
        // 
        // btnClearDqfScans
        // 
        btnClearDqfScans.Location = new System.Drawing.Point(329, 277);
        btnClearDqfScans.Name = "btnClearDqfScans";
        btnClearDqfScans.Size = new System.Drawing.Size(108, 30);
        btnClearDqfScans.TabIndex = 10;
        btnClearDqfScans.Text = "Clear";
        btnClearDqfScans.UseVisualStyleBackColor = true;
        btnClearDqfScans.Click += btnClearDqfScans_Click;
        // 
        // btnUploadDqfScans
        // 
        btnUploadDqfScans.Location = new System.Drawing.Point(177, 277);
        btnUploadDqfScans.Name = "btnUploadDqfScans";
        btnUploadDqfScans.Size = new System.Drawing.Size(136, 30);
        btnUploadDqfScans.TabIndex = 9;
        btnUploadDqfScans.Text = "Upload Scans";
        btnUploadDqfScans.UseVisualStyleBackColor = true;
        btnUploadDqfScans.Click += btnUploadDqfScans_Click;
        // 
        // btnScanDqfDocuments
        // 
        btnScanDqfDocuments.Location = new System.Drawing.Point(22, 277);
        btnScanDqfDocuments.Name = "btnScanDqfDocuments";
        btnScanDqfDocuments.Size = new System.Drawing.Size(137, 30);
        btnScanDqfDocuments.TabIndex = 8;
        btnScanDqfDocuments.Text = "Scan DQF Docs";
        btnScanDqfDocuments.UseVisualStyleBackColor = true;
        btnScanDqfDocuments.Click += btnScanDqfDocuments_Click;
        // 
        // btnRefreshDqfScanners
        // 
        btnRefreshDqfScanners.Location = new System.Drawing.Point(464, 73);
        btnRefreshDqfScanners.Name = "btnRefreshDqfScanners";
        btnRefreshDqfScanners.Size = new System.Drawing.Size(108, 25);
        btnRefreshDqfScanners.TabIndex = 5;
        btnRefreshDqfScanners.Text = "Refresh";
        btnRefreshDqfScanners.UseVisualStyleBackColor = true;
        btnRefreshDqfScanners.Click += btnRefreshDqfScanners_Click;
        // 
        // chkAutoUploadDqfScans
        // 
        chkAutoUploadDqfScans.AutoSize = true;
        chkAutoUploadDqfScans.Location = new System.Drawing.Point(22, 170);
        chkAutoUploadDqfScans.Name = "chkAutoUploadDqfScans";
        chkAutoUploadDqfScans.Size = new System.Drawing.Size(146, 19);
        chkAutoUploadDqfScans.TabIndex = 6;
        chkAutoUploadDqfScans.Text = "Auto upload after scan";
        chkAutoUploadDqfScans.UseVisualStyleBackColor = true;
        // 
        // lstDqfScans
        // 
        lstDqfScans.FormattingEnabled = true;
        lstDqfScans.ItemHeight = 15;
        lstDqfScans.Location = new System.Drawing.Point(22, 214);
        lstDqfScans.Name = "lstDqfScans";
        lstDqfScans.Size = new System.Drawing.Size(550, 49);
        lstDqfScans.TabIndex = 7;
        // 
        // cboDqfDocumentTypes
        // 
        cboDqfDocumentTypes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        cboDqfDocumentTypes.FormattingEnabled = true;
        cboDqfDocumentTypes.Location = new System.Drawing.Point(250, 139);
        cboDqfDocumentTypes.Name = "cboDqfDocumentTypes";
        cboDqfDocumentTypes.Size = new System.Drawing.Size(322, 23);
        cboDqfDocumentTypes.TabIndex = 15;
        // 
        // lblDqfDocumentType
        // 
        lblDqfDocumentType.AutoSize = true;
        lblDqfDocumentType.Location = new System.Drawing.Point(250, 118);
        lblDqfDocumentType.Name = "lblDqfDocumentType";
        lblDqfDocumentType.Size = new System.Drawing.Size(91, 15);
        lblDqfDocumentType.TabIndex = 14;
        lblDqfDocumentType.Text = "Document Type";
        // 
        // cboDqfDrivers
        // 
        cboDqfDrivers.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        cboDqfDrivers.FormattingEnabled = true;
        cboDqfDrivers.Location = new System.Drawing.Point(22, 139);
        cboDqfDrivers.Name = "cboDqfDrivers";
        cboDqfDrivers.Size = new System.Drawing.Size(212, 23);
        cboDqfDrivers.TabIndex = 13;
        cboDqfDrivers.SelectedIndexChanged += cboDqfDrivers_SelectedIndexChanged;
        // 
        // lblDqfDriver
        // 
        lblDqfDriver.AutoSize = true;
        lblDqfDriver.Location = new System.Drawing.Point(22, 118);
        lblDqfDriver.Name = "lblDqfDriver";
        lblDqfDriver.Size = new System.Drawing.Size(38, 15);
        lblDqfDriver.TabIndex = 12;
        lblDqfDriver.Text = "Driver";
        // 
        // cboDqfScanMode
        // 
        cboDqfScanMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        cboDqfScanMode.FormattingEnabled = true;
        cboDqfScanMode.Items.AddRange(new object[] { "Single page", "ADF stack" });
        cboDqfScanMode.Location = new System.Drawing.Point(350, 74);
        cboDqfScanMode.Name = "cboDqfScanMode";
        cboDqfScanMode.Size = new System.Drawing.Size(98, 23);
        cboDqfScanMode.TabIndex = 4;
        // 
        // lblDqfScanMode
        // 
        lblDqfScanMode.AutoSize = true;
        lblDqfScanMode.Location = new System.Drawing.Point(350, 53);
        lblDqfScanMode.Name = "lblDqfScanMode";
        lblDqfScanMode.Size = new System.Drawing.Size(66, 15);
        lblDqfScanMode.TabIndex = 3;
        lblDqfScanMode.Text = "Scan Mode";
        // 
        // cboDqfScannerDevices
        // 
        cboDqfScannerDevices.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        cboDqfScannerDevices.FormattingEnabled = true;
        cboDqfScannerDevices.Location = new System.Drawing.Point(22, 74);
        cboDqfScannerDevices.Name = "cboDqfScannerDevices";
        cboDqfScannerDevices.Size = new System.Drawing.Size(309, 23);
        cboDqfScannerDevices.TabIndex = 2;
        // 
        // lblDqfScannerDevice
        // 
        lblDqfScannerDevice.AutoSize = true;
        lblDqfScannerDevice.Location = new System.Drawing.Point(22, 53);
        lblDqfScannerDevice.Name = "lblDqfScannerDevice";
        lblDqfScannerDevice.Size = new System.Drawing.Size(49, 15);
        lblDqfScannerDevice.TabIndex = 1;
        lblDqfScannerDevice.Text = "Scanner";
        // 
        // lblDqfHint
        // 
        lblDqfHint.AutoSize = true;
        lblDqfHint.ForeColor = System.Drawing.Color.DimGray;
        lblDqfHint.Location = new System.Drawing.Point(22, 192);
        lblDqfHint.Name = "lblDqfHint";
        lblDqfHint.Size = new System.Drawing.Size(513, 15);
        lblDqfHint.TabIndex = 6;
        lblDqfHint.Text = "Select the driver and DQF document type before scanning or uploading.";
        // 
        // lblDqfTitle
        // 
        lblDqfTitle.AutoSize = true;
        lblDqfTitle.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
        lblDqfTitle.Location = new System.Drawing.Point(18, 18);
        lblDqfTitle.Name = "lblDqfTitle";
        lblDqfTitle.Size = new System.Drawing.Size(209, 21);
        lblDqfTitle.TabIndex = 0;
        lblDqfTitle.Text = "DQF Document Scanning";
        // 
        // pnlScannerDiagnostics
        // 
        pnlScannerDiagnostics.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        pnlScannerDiagnostics.Controls.Add(btnCloseScannerDiagnosticsPanel);
        pnlScannerDiagnostics.Controls.Add(btnDeleteScannerDiagnosticItem);
        pnlScannerDiagnostics.Controls.Add(btnClearScannerDiagnosticUploaded);
        pnlScannerDiagnostics.Controls.Add(btnOpenScannerDiagnosticImage);
        pnlScannerDiagnostics.Controls.Add(btnRetryScannerDiagnosticFailed);
        pnlScannerDiagnostics.Controls.Add(btnRefreshScannerDiagnostics);
        pnlScannerDiagnostics.Controls.Add(lstScannerDiagnosticsQueue);
        pnlScannerDiagnostics.Controls.Add(cboScannerDiagnosticsStatus);
        pnlScannerDiagnostics.Controls.Add(lblScannerDiagnosticsStatus);
        pnlScannerDiagnostics.Controls.Add(cboScannerDiagnosticsWorkflow);
        pnlScannerDiagnostics.Controls.Add(lblScannerDiagnosticsWorkflow);
        pnlScannerDiagnostics.Controls.Add(txtScannerDiagnostics);
        pnlScannerDiagnostics.Controls.Add(lblScannerDiagnosticsHint);
        pnlScannerDiagnostics.Controls.Add(lblScannerDiagnosticsTitle);
        pnlScannerDiagnostics.Location = new System.Drawing.Point(28, 104);
        pnlScannerDiagnostics.Name = "pnlScannerDiagnostics";
        pnlScannerDiagnostics.Size = new System.Drawing.Size(860, 560);
        pnlScannerDiagnostics.TabIndex = 9;
        pnlScannerDiagnostics.Visible = false;
        // 
        // btnCloseScannerDiagnosticsPanel
        // 
        btnCloseScannerDiagnosticsPanel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        btnCloseScannerDiagnosticsPanel.Location = new System.Drawing.Point(800, 14);
        btnCloseScannerDiagnosticsPanel.Name = "btnCloseScannerDiagnosticsPanel";
        btnCloseScannerDiagnosticsPanel.Size = new System.Drawing.Size(34, 26);
        btnCloseScannerDiagnosticsPanel.TabIndex = 10;
        btnCloseScannerDiagnosticsPanel.Text = "X";
        btnCloseScannerDiagnosticsPanel.UseVisualStyleBackColor = true;
        btnCloseScannerDiagnosticsPanel.Click += btnCloseScannerDiagnosticsPanel_Click;
        // 
        // btnDeleteScannerDiagnosticItem
        // 
        btnDeleteScannerDiagnosticItem.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
        btnDeleteScannerDiagnosticItem.Enabled = false;
        btnDeleteScannerDiagnosticItem.Location = new System.Drawing.Point(481, 512);
        btnDeleteScannerDiagnosticItem.Name = "btnDeleteScannerDiagnosticItem";
        btnDeleteScannerDiagnosticItem.Size = new System.Drawing.Size(126, 30);
        btnDeleteScannerDiagnosticItem.TabIndex = 9;
        btnDeleteScannerDiagnosticItem.Text = "Delete Selected";
        btnDeleteScannerDiagnosticItem.UseVisualStyleBackColor = true;
        btnDeleteScannerDiagnosticItem.Click += btnDeleteScannerDiagnosticItem_Click;
        // 
        // btnClearScannerDiagnosticUploaded
        // 
        btnClearScannerDiagnosticUploaded.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
        btnClearScannerDiagnosticUploaded.Enabled = false;
        btnClearScannerDiagnosticUploaded.Location = new System.Drawing.Point(623, 512);
        btnClearScannerDiagnosticUploaded.Name = "btnClearScannerDiagnosticUploaded";
        btnClearScannerDiagnosticUploaded.Size = new System.Drawing.Size(136, 30);
        btnClearScannerDiagnosticUploaded.TabIndex = 13;
        btnClearScannerDiagnosticUploaded.Text = "Clear Uploaded";
        btnClearScannerDiagnosticUploaded.UseVisualStyleBackColor = true;
        btnClearScannerDiagnosticUploaded.Click += btnClearScannerDiagnosticUploaded_Click;
        // 
        // btnOpenScannerDiagnosticImage
        // 
        btnOpenScannerDiagnosticImage.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
        btnOpenScannerDiagnosticImage.Enabled = false;
        btnOpenScannerDiagnosticImage.Location = new System.Drawing.Point(342, 512);
        btnOpenScannerDiagnosticImage.Name = "btnOpenScannerDiagnosticImage";
        btnOpenScannerDiagnosticImage.Size = new System.Drawing.Size(123, 30);
        btnOpenScannerDiagnosticImage.TabIndex = 8;
        btnOpenScannerDiagnosticImage.Text = "Open Image";
        btnOpenScannerDiagnosticImage.UseVisualStyleBackColor = true;
        btnOpenScannerDiagnosticImage.Click += btnOpenScannerDiagnosticImage_Click;
        // 
        // btnRetryScannerDiagnosticFailed
        // 
        btnRetryScannerDiagnosticFailed.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
        btnRetryScannerDiagnosticFailed.Enabled = false;
        btnRetryScannerDiagnosticFailed.Location = new System.Drawing.Point(180, 512);
        btnRetryScannerDiagnosticFailed.Name = "btnRetryScannerDiagnosticFailed";
        btnRetryScannerDiagnosticFailed.Size = new System.Drawing.Size(146, 30);
        btnRetryScannerDiagnosticFailed.TabIndex = 7;
        btnRetryScannerDiagnosticFailed.Text = "Retry Failed";
        btnRetryScannerDiagnosticFailed.UseVisualStyleBackColor = true;
        btnRetryScannerDiagnosticFailed.Click += btnRetryScannerDiagnosticFailed_Click;
        // 
        // btnRefreshScannerDiagnostics
        // 
        btnRefreshScannerDiagnostics.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
        btnRefreshScannerDiagnostics.Location = new System.Drawing.Point(22, 512);
        btnRefreshScannerDiagnostics.Name = "btnRefreshScannerDiagnostics";
        btnRefreshScannerDiagnostics.Size = new System.Drawing.Size(136, 30);
        btnRefreshScannerDiagnostics.TabIndex = 6;
        btnRefreshScannerDiagnostics.Text = "Refresh Diagnostics";
        btnRefreshScannerDiagnostics.UseVisualStyleBackColor = true;
        btnRefreshScannerDiagnostics.Click += btnRefreshScannerDiagnostics_Click;
        // 
        // lstScannerDiagnosticsQueue
        // 
        lstScannerDiagnosticsQueue.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        lstScannerDiagnosticsQueue.FullRowSelect = true;
        lstScannerDiagnosticsQueue.GridLines = true;
        lstScannerDiagnosticsQueue.HideSelection = false;
        lstScannerDiagnosticsQueue.Location = new System.Drawing.Point(22, 250);
        lstScannerDiagnosticsQueue.MultiSelect = false;
        lstScannerDiagnosticsQueue.Name = "lstScannerDiagnosticsQueue";
        lstScannerDiagnosticsQueue.Size = new System.Drawing.Size(812, 248);
        lstScannerDiagnosticsQueue.TabIndex = 5;
        lstScannerDiagnosticsQueue.UseCompatibleStateImageBehavior = false;
        lstScannerDiagnosticsQueue.View = System.Windows.Forms.View.Details;
        lstScannerDiagnosticsQueue.SelectedIndexChanged += lstScannerDiagnosticsQueue_SelectedIndexChanged;
        // 
        // cboScannerDiagnosticsStatus
        // 
        cboScannerDiagnosticsStatus.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        cboScannerDiagnosticsStatus.FormattingEnabled = true;
        cboScannerDiagnosticsStatus.Items.AddRange(new object[] { "Active", "Pending", "Failed", "Uploaded", "All" });
        cboScannerDiagnosticsStatus.Location = new System.Drawing.Point(206, 96);
        cboScannerDiagnosticsStatus.Name = "cboScannerDiagnosticsStatus";
        cboScannerDiagnosticsStatus.Size = new System.Drawing.Size(150, 23);
        cboScannerDiagnosticsStatus.TabIndex = 4;
        cboScannerDiagnosticsStatus.SelectedIndexChanged += scannerDiagnosticsFilter_SelectedIndexChanged;
        // 
        // lblScannerDiagnosticsStatus
        // 
        lblScannerDiagnosticsStatus.AutoSize = true;
        lblScannerDiagnosticsStatus.Location = new System.Drawing.Point(206, 76);
        lblScannerDiagnosticsStatus.Name = "lblScannerDiagnosticsStatus";
        lblScannerDiagnosticsStatus.Size = new System.Drawing.Size(39, 15);
        lblScannerDiagnosticsStatus.TabIndex = 3;
        lblScannerDiagnosticsStatus.Text = "Status";
        // 
        // cboScannerDiagnosticsWorkflow
        // 
        cboScannerDiagnosticsWorkflow.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        cboScannerDiagnosticsWorkflow.FormattingEnabled = true;
        cboScannerDiagnosticsWorkflow.Items.AddRange(new object[] { "All Workflows", "Fuel Receipts", "Invoice Receiving", "DQF Documents" });
        cboScannerDiagnosticsWorkflow.Location = new System.Drawing.Point(22, 96);
        cboScannerDiagnosticsWorkflow.Name = "cboScannerDiagnosticsWorkflow";
        cboScannerDiagnosticsWorkflow.Size = new System.Drawing.Size(166, 23);
        cboScannerDiagnosticsWorkflow.TabIndex = 2;
        cboScannerDiagnosticsWorkflow.SelectedIndexChanged += scannerDiagnosticsFilter_SelectedIndexChanged;
        // 
        // lblScannerDiagnosticsWorkflow
        // 
        lblScannerDiagnosticsWorkflow.AutoSize = true;
        lblScannerDiagnosticsWorkflow.Location = new System.Drawing.Point(22, 76);
        lblScannerDiagnosticsWorkflow.Name = "lblScannerDiagnosticsWorkflow";
        lblScannerDiagnosticsWorkflow.Size = new System.Drawing.Size(57, 15);
        lblScannerDiagnosticsWorkflow.TabIndex = 1;
        lblScannerDiagnosticsWorkflow.Text = "Workflow";
        // 
        // txtScannerDiagnostics
        // 
        txtScannerDiagnostics.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        txtScannerDiagnostics.Font = new System.Drawing.Font("Consolas", 9F);
        txtScannerDiagnostics.Location = new System.Drawing.Point(22, 130);
        txtScannerDiagnostics.Multiline = true;
        txtScannerDiagnostics.Name = "txtScannerDiagnostics";
        txtScannerDiagnostics.ReadOnly = true;
        txtScannerDiagnostics.ScrollBars = System.Windows.Forms.ScrollBars.Both;
        txtScannerDiagnostics.Size = new System.Drawing.Size(812, 106);
        txtScannerDiagnostics.TabIndex = 11;
        txtScannerDiagnostics.WordWrap = false;
        // 
        // lblScannerDiagnosticsHint
        // 
        lblScannerDiagnosticsHint.AutoSize = true;
        lblScannerDiagnosticsHint.ForeColor = System.Drawing.Color.DimGray;
        lblScannerDiagnosticsHint.Location = new System.Drawing.Point(22, 48);
        lblScannerDiagnosticsHint.Name = "lblScannerDiagnosticsHint";
        lblScannerDiagnosticsHint.Size = new System.Drawing.Size(542, 15);
        lblScannerDiagnosticsHint.TabIndex = 12;
        lblScannerDiagnosticsHint.Text = "View detected scanners, saved scanner profiles, and pending or failed upload queue items.";
        // 
        // lblScannerDiagnosticsTitle
        // 
        lblScannerDiagnosticsTitle.AutoSize = true;
        lblScannerDiagnosticsTitle.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
        lblScannerDiagnosticsTitle.Location = new System.Drawing.Point(18, 18);
        lblScannerDiagnosticsTitle.Name = "lblScannerDiagnosticsTitle";
        lblScannerDiagnosticsTitle.Size = new System.Drawing.Size(165, 21);
        lblScannerDiagnosticsTitle.TabIndex = 0;
        lblScannerDiagnosticsTitle.Text = "Scanner Diagnostics";
        // 
        // pnlServerSettings
        // 
        pnlServerSettings.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        pnlServerSettings.Controls.Add(btnCloseServerSettingsPanel);
        pnlServerSettings.Controls.Add(btnBackToLogin);
        pnlServerSettings.Controls.Add(lblSettingsHint);
        pnlServerSettings.Controls.Add(btnOpenUpdate);
        pnlServerSettings.Controls.Add(btnCheckUpdates);
        pnlServerSettings.Controls.Add(btnSaveSettings);
        pnlServerSettings.Controls.Add(cboUpdateChannel);
        pnlServerSettings.Controls.Add(lblUpdateChannel);
        pnlServerSettings.Controls.Add(txtWorkstation);
        pnlServerSettings.Controls.Add(lblWorkstation);
        pnlServerSettings.Controls.Add(txtLocalDevUrl);
        pnlServerSettings.Controls.Add(lblLocalDevUrl);
        pnlServerSettings.Controls.Add(chkUseLocalDev);
        pnlServerSettings.Controls.Add(txtApiPath);
        pnlServerSettings.Controls.Add(lblApiPath);
        pnlServerSettings.Controls.Add(txtServerUrl);
        pnlServerSettings.Controls.Add(lblServerUrl);
        pnlServerSettings.Controls.Add(lblSettingsTitle);
        pnlServerSettings.Location = new System.Drawing.Point(28, 104);
        pnlServerSettings.Name = "pnlServerSettings";
        pnlServerSettings.Size = new System.Drawing.Size(608, 262);
        pnlServerSettings.TabIndex = 3;
        pnlServerSettings.Visible = false;
        // 
        // btnCloseServerSettingsPanel
        // 
        btnCloseServerSettingsPanel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        btnCloseServerSettingsPanel.Location = new System.Drawing.Point(548, 14);
        btnCloseServerSettingsPanel.Name = "btnCloseServerSettingsPanel";
        btnCloseServerSettingsPanel.Size = new System.Drawing.Size(34, 26);
        btnCloseServerSettingsPanel.TabIndex = 17;
        btnCloseServerSettingsPanel.Text = "X";
        btnCloseServerSettingsPanel.UseVisualStyleBackColor = true;
        btnCloseServerSettingsPanel.Click += btnCloseServerSettingsPanel_Click;
        // 
        // btnBackToLogin
        // 
        btnBackToLogin.Location = new System.Drawing.Point(453, 211);
        btnBackToLogin.Name = "btnBackToLogin";
        btnBackToLogin.Size = new System.Drawing.Size(119, 30);
        btnBackToLogin.TabIndex = 16;
        btnBackToLogin.Text = "Back to Status";
        btnBackToLogin.UseVisualStyleBackColor = true;
        btnBackToLogin.Click += btnBackToLogin_Click;
        // 
        // lblSettingsHint
        // 
        lblSettingsHint.AutoSize = true;
        lblSettingsHint.ForeColor = System.Drawing.Color.DimGray;
        lblSettingsHint.Location = new System.Drawing.Point(22, 41);
        lblSettingsHint.Name = "lblSettingsHint";
        lblSettingsHint.Size = new System.Drawing.Size(381, 15);
        lblSettingsHint.TabIndex = 1;
        lblSettingsHint.Text = "Production uses cPanel HTTPS on port 443. Local dev uses port 38080.";
        // 
        // btnOpenUpdate
        // 
        btnOpenUpdate.Enabled = false;
        btnOpenUpdate.Location = new System.Drawing.Point(177, 211);
        btnOpenUpdate.Name = "btnOpenUpdate";
        btnOpenUpdate.Size = new System.Drawing.Size(163, 30);
        btnOpenUpdate.TabIndex = 14;
        btnOpenUpdate.Text = "Download && Install Update";
        btnOpenUpdate.UseVisualStyleBackColor = true;
        btnOpenUpdate.Click += btnOpenUpdate_Click;
        // 
        // btnCheckUpdates
        // 
        btnCheckUpdates.Location = new System.Drawing.Point(22, 211);
        btnCheckUpdates.Name = "btnCheckUpdates";
        btnCheckUpdates.Size = new System.Drawing.Size(137, 30);
        btnCheckUpdates.TabIndex = 13;
        btnCheckUpdates.Text = "Check Updates";
        btnCheckUpdates.UseVisualStyleBackColor = true;
        btnCheckUpdates.Click += btnCheckUpdates_Click;
        // 
        // btnSaveSettings
        // 
        btnSaveSettings.Location = new System.Drawing.Point(340, 211);
        btnSaveSettings.Name = "btnSaveSettings";
        btnSaveSettings.Size = new System.Drawing.Size(97, 30);
        btnSaveSettings.TabIndex = 15;
        btnSaveSettings.Text = "Save Settings";
        btnSaveSettings.UseVisualStyleBackColor = true;
        btnSaveSettings.Click += btnSaveSettings_Click;
        // 
        // cboUpdateChannel
        // 
        cboUpdateChannel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        cboUpdateChannel.FormattingEnabled = true;
        cboUpdateChannel.Items.AddRange(new object[] { "release", "dev" });
        cboUpdateChannel.Location = new System.Drawing.Point(439, 157);
        cboUpdateChannel.Name = "cboUpdateChannel";
        cboUpdateChannel.Size = new System.Drawing.Size(133, 23);
        cboUpdateChannel.TabIndex = 12;
        // 
        // lblUpdateChannel
        // 
        lblUpdateChannel.AutoSize = true;
        lblUpdateChannel.Location = new System.Drawing.Point(439, 136);
        lblUpdateChannel.Name = "lblUpdateChannel";
        lblUpdateChannel.Size = new System.Drawing.Size(91, 15);
        lblUpdateChannel.TabIndex = 11;
        lblUpdateChannel.Text = "Update Channel";
        // 
        // txtWorkstation
        // 
        txtWorkstation.Location = new System.Drawing.Point(22, 157);
        txtWorkstation.Name = "txtWorkstation";
        txtWorkstation.Size = new System.Drawing.Size(399, 23);
        txtWorkstation.TabIndex = 10;
        // 
        // lblWorkstation
        // 
        lblWorkstation.AutoSize = true;
        lblWorkstation.Location = new System.Drawing.Point(22, 136);
        lblWorkstation.Name = "lblWorkstation";
        lblWorkstation.Size = new System.Drawing.Size(101, 15);
        lblWorkstation.TabIndex = 9;
        lblWorkstation.Text = "Workstation Name";
        // 
        // txtLocalDevUrl
        // 
        txtLocalDevUrl.Location = new System.Drawing.Point(282, 99);
        txtLocalDevUrl.Name = "txtLocalDevUrl";
        txtLocalDevUrl.Size = new System.Drawing.Size(290, 23);
        txtLocalDevUrl.TabIndex = 8;
        // 
        // lblLocalDevUrl
        // 
        lblLocalDevUrl.AutoSize = true;
        lblLocalDevUrl.Location = new System.Drawing.Point(282, 78);
        lblLocalDevUrl.Name = "lblLocalDevUrl";
        lblLocalDevUrl.Size = new System.Drawing.Size(81, 15);
        lblLocalDevUrl.TabIndex = 7;
        lblLocalDevUrl.Text = "Local Dev URL";
        // 
        // chkUseLocalDev
        // 
        chkUseLocalDev.AutoSize = true;
        chkUseLocalDev.Location = new System.Drawing.Point(22, 101);
        chkUseLocalDev.Name = "chkUseLocalDev";
        chkUseLocalDev.Size = new System.Drawing.Size(145, 19);
        chkUseLocalDev.TabIndex = 6;
        chkUseLocalDev.Text = "Use local dev service";
        chkUseLocalDev.UseVisualStyleBackColor = true;
        // 
        // txtApiPath
        // 
        txtApiPath.Location = new System.Drawing.Point(388, 73);
        txtApiPath.Name = "txtApiPath";
        txtApiPath.Size = new System.Drawing.Size(184, 23);
        txtApiPath.TabIndex = 5;
        // 
        // lblApiPath
        // 
        lblApiPath.AutoSize = true;
        lblApiPath.Location = new System.Drawing.Point(388, 52);
        lblApiPath.Name = "lblApiPath";
        lblApiPath.Size = new System.Drawing.Size(49, 15);
        lblApiPath.TabIndex = 4;
        lblApiPath.Text = "API Path";
        // 
        // txtServerUrl
        // 
        txtServerUrl.Location = new System.Drawing.Point(22, 73);
        txtServerUrl.Name = "txtServerUrl";
        txtServerUrl.Size = new System.Drawing.Size(344, 23);
        txtServerUrl.TabIndex = 3;
        // 
        // lblServerUrl
        // 
        lblServerUrl.AutoSize = true;
        lblServerUrl.Location = new System.Drawing.Point(22, 52);
        lblServerUrl.Name = "lblServerUrl";
        lblServerUrl.Size = new System.Drawing.Size(62, 15);
        lblServerUrl.TabIndex = 2;
        lblServerUrl.Text = "Server URL";
        // 
        // lblSettingsTitle
        // 
        lblSettingsTitle.AutoSize = true;
        lblSettingsTitle.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
        lblSettingsTitle.Location = new System.Drawing.Point(18, 18);
        lblSettingsTitle.Name = "lblSettingsTitle";
        lblSettingsTitle.Size = new System.Drawing.Size(124, 21);
        lblSettingsTitle.TabIndex = 0;
        lblSettingsTitle.Text = "Server Settings";
        // 
        // pnlServerUpdate
        // 
        pnlServerUpdate.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        pnlServerUpdate.Controls.Add(btnCloseServerUpdatePanel);
        pnlServerUpdate.Controls.Add(txtResponse);
        pnlServerUpdate.Controls.Add(lblServerUpdateTitle);
        pnlServerUpdate.Location = new System.Drawing.Point(336, 626);
        pnlServerUpdate.Name = "pnlServerUpdate";
        pnlServerUpdate.Size = new System.Drawing.Size(608, 142);
        pnlServerUpdate.TabIndex = 7;
        pnlServerUpdate.Visible = false;
        // 
        // btnCloseServerUpdatePanel
        // 
        btnCloseServerUpdatePanel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        btnCloseServerUpdatePanel.Location = new System.Drawing.Point(554, 12);
        btnCloseServerUpdatePanel.Name = "btnCloseServerUpdatePanel";
        btnCloseServerUpdatePanel.Size = new System.Drawing.Size(34, 26);
        btnCloseServerUpdatePanel.TabIndex = 2;
        btnCloseServerUpdatePanel.Text = "X";
        btnCloseServerUpdatePanel.UseVisualStyleBackColor = true;
        btnCloseServerUpdatePanel.Click += btnCloseServerUpdatePanel_Click;
        // 
        // lblServerUpdateTitle
        // 
        lblServerUpdateTitle.AutoSize = true;
        lblServerUpdateTitle.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
        lblServerUpdateTitle.Location = new System.Drawing.Point(18, 16);
        lblServerUpdateTitle.Name = "lblServerUpdateTitle";
        lblServerUpdateTitle.Size = new System.Drawing.Size(118, 21);
        lblServerUpdateTitle.TabIndex = 0;
        lblServerUpdateTitle.Text = "Server Update";
        // 
        // txtResponse
        // 
        txtResponse.Location = new System.Drawing.Point(18, 46);
        txtResponse.Multiline = true;
        txtResponse.Name = "txtResponse";
        txtResponse.ReadOnly = true;
        txtResponse.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
        txtResponse.Size = new System.Drawing.Size(570, 76);
        txtResponse.TabIndex = 1;
        // 
        // chatNotifyIcon
        // 
        chatNotifyIcon.Text = "PRIVETIX Fleet Team Chat";
        chatNotifyIcon.Visible = true;
        chatNotifyIcon.BalloonTipClicked += chatNotifyIcon_BalloonTipClicked;
        chatNotifyIcon.DoubleClick += chatNotifyIcon_DoubleClick;
        // 
        // chatPollTimer
        // 
        chatPollTimer.Interval = 15000;
        chatPollTimer.Tick += chatPollTimer_Tick;
        // 
        // Form1
        // 
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        ClientSize = new System.Drawing.Size(1280, 800);
        Controls.Add(pnlServerUpdate);
        Controls.Add(pnlServerSettings);
        Controls.Add(pnlScannerDiagnostics);
        Controls.Add(pnlDqfDocuments);
        Controls.Add(pnlInvoiceReceiving);
        Controls.Add(pnlFuelReceipts);
        Controls.Add(pnlLogin);
        Controls.Add(browserHostPanel);
        Controls.Add(lblTitle);
        Controls.Add(mainMenu);
        MainMenuStrip = mainMenu;
        MinimumSize = new System.Drawing.Size(1024, 768);
        Name = "Form1";
        StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        Text = "PRIVETIX Fleet Desktop";
        WindowState = System.Windows.Forms.FormWindowState.Maximized;
        mainMenu.ResumeLayout(false);
        mainMenu.PerformLayout();
        pnlLogin.ResumeLayout(false);
        pnlLogin.PerformLayout();
        pnlFuelReceipts.ResumeLayout(false);
        pnlFuelReceipts.PerformLayout();
        pnlInvoiceReceiving.ResumeLayout(false);
        pnlInvoiceReceiving.PerformLayout();
        pnlDqfDocuments.ResumeLayout(false);
        pnlDqfDocuments.PerformLayout();
        pnlScannerDiagnostics.ResumeLayout(false);
        pnlScannerDiagnostics.PerformLayout();
        pnlServerSettings.ResumeLayout(false);
        pnlServerSettings.PerformLayout();
        pnlServerUpdate.ResumeLayout(false);
        pnlServerUpdate.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }
}
