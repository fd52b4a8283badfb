/*
 * Drives the multi-screen layout dialog and the screen windows it opens, all through the real main
 * window on the UI loop that Ui.Run provides. Each test starts the main window with optional
 * preset settings through WithMainWindow and opens the modal dialog from the menu through
 * InDialog. It sets dialog controls by name and presses a button. It then checks the layout held
 * in the form's settings, the same layout reloaded from disk, and the manager's map of windows
 * keyed by slot. Slot keys start at 1 while the layout's Slots list starts at 0, so window 1
 * matches Slots[0].
 */
using System.Drawing;
using CefSharp;
using CefSharp.WinForms;

namespace TelteZo.Desktop.Tests;

public class MultiScreenLayoutTests
{
    /// <summary>
    /// Every expected slot address is this prefix plus a workspace page, and the checks compare
    /// whole strings.
    /// </summary>
    private const string Portal = "https://cloud.vehicle-portal.example/admin/";

    [Fact]
    public void SaveStoresTheChosenProfileSlotsWorkspacesAndRefreshWithoutOpening()
    {
        // Passing null leaves the starting settings to Ui.OpenMainWindow, so no layout is supplied
        // up front.
        WithMainWindow(null, async form =>
        {
            await InDialog(form, dialog =>
            {
                // The slot values this test never touches, such as the workspaces of slots 1 and
                // 3, come from this profile, so the profile is picked before the per-slot edits.
                Pick(Ui.Get<ComboBox>(dialog, "_profileComboBox"), "Maintenance Mode");
                // Index 2 is the third slot; once disabled, it still keeps its workspace in the
                // saved layout, as the checks below show.
                Ui.Get<CheckBox[]>(dialog, "_slotEnabledCheckBoxes")[2].Checked = false;
                Pick(Ui.Get<ComboBox[]>(dialog, "_slotWorkspaceComboBoxes")[1], "Fuel Management");
                Pick(Ui.Get<ComboBox[]>(dialog, "_slotRefreshComboBoxes")[0], "Every 30 seconds");
                Ui.Get<CheckBox>(dialog, "_restoreOnStartupCheckBox").Checked = true;
                Ui.Click(dialog, "_saveButton");
            });

            // Checks both the layout the main window holds and a fresh load from disk, so a save
            // that only updates memory, or only writes the file, fails.
            foreach (var layout in new[] { Settings(form).MultiScreenLayout, DesktopSettingsStore.Load().MultiScreenLayout })
            {
                // Enabled is expected to be true after Save even though nothing here sets it, and
                // the display name "Maintenance Mode" is stored as the key "maintenance".
                Assert.Equal(("maintenance", true, true), (layout.ProfileKey, layout.Enabled, layout.RestoreOnStartup));
                Assert.Equal([true, true, false], layout.Slots.Select(slot => slot.Enabled));
                Assert.Equal(["maintenance", "fuel", "dqf-documents"], layout.Slots.Select(slot => slot.WorkspaceKey));
                Assert.Equal(Portal + "fuel_management.php", layout.Slots[1].Url);
                // Only the first slot got a refresh pick, so "Every 30 seconds" is stored as 30
                // and the others keep 0.
                Assert.Equal([30, 0, 0], layout.Slots.Select(slot => slot.RefreshIntervalSeconds));
            }

            // Save alone opens no screen window.
            Assert.Empty(Manager(form).Windows);
        });
    }

    [Fact]
    public void SaveAndOpenPlacesEachSlotThenAllToPrimaryAndCloseAllActOnThem()
    {
        WithMainWindow(null, async form =>
        {
            await InDialog(form, dialog =>
            {
                Pick(Ui.Get<ComboBox>(dialog, "_profileComboBox"), "Dispatch Mode");
                Ui.Get<CheckBox[]>(dialog, "_slotEnabledCheckBoxes")[1].Checked = false;
                Pick(Ui.Get<ComboBox[]>(dialog, "_slotRefreshComboBoxes")[2], "Every 15 seconds");
                // Slot 2 is disabled, so Save & Open is expected to open windows for slots 1 and 3
                // only.
                Ui.Click(dialog, "_saveAndOpenButton");
            });

            var manager = Manager(form);
            // Single() makes the test assume exactly one monitor and throws otherwise.
            var monitor = DesktopMultiScreenManager.DetectMonitors().Single();
            // Copies the working area into a Rectangle so that Contains and Equals can be used
            // against window Bounds.
            var area = new Rectangle(monitor.WorkingArea.X, monitor.WorkingArea.Y, monitor.WorkingArea.Width, monitor.WorkingArea.Height);
            // The keys are slot numbers, and the disabled slot 2 has no window.
            Assert.Equal([1, 3], manager.Windows.Keys.OrderBy(slot => slot));
            Assert.True(Settings(form).MultiScreenLayout.Enabled);
            // These are the expected address and refresh seconds for each open slot: the Dispatch
            // preset plus the 15-second pick on slot 3.
            foreach (var (slot, url, seconds) in new[] { (1, Portal + "dashboard.php", 0), (3, Portal + "chat.php", 15) })
            {
                var window = manager.Windows[slot];
                Assert.True(window.Visible);
                Assert.Equal(url, Browser(window).Address);
                Assert.True(area.Contains(window.Bounds));
                var timer = Ui.Get<System.Windows.Forms.Timer>(window, "_refreshTimer");
                // The timer runs only when an interval is set; for 15 seconds the Interval must be
                // 15 * 1000 = 15000 milliseconds.
                Assert.Equal(seconds > 0, timer.Enabled);
                Assert.True(seconds == 0 || timer.Interval == seconds * 1000);
            }

            // A moved window is saved; All to Primary puts it back on the primary working area.
            var first = manager.Windows[1];
            first.Bounds = new Rectangle(area.X + 40, area.Y + 30, 800, 600);
            // Gives the window's move handling a turn of the UI loop so the new bounds reach the
            // settings file before it is read.
            await Ui.Pump();
            // Window 1's bounds land in Slots[0], one index below the slot key.
            Assert.Equal(new DesktopWindowBounds(area.X + 40, area.Y + 30, 800, 600), DesktopSettingsStore.Load().MultiScreenLayout.Slots[0].Bounds);
            await InDialog(form, dialog => Ui.Click(dialog, "_bringAllToPrimaryButton"));
            // All to Primary moves the existing window rather than replacing it.
            Assert.Same(first, manager.Windows[1]);
            Assert.Equal(area, first.Bounds);
            // Every slot, the disabled one included, has its stored bounds reset to the whole
            // working area.
            Assert.All(DesktopSettingsStore.Load().MultiScreenLayout.Slots, slot => Assert.Equal(monitor.WorkingArea, slot.Bounds));

            // Save & Open with a new workspace for slot 1 loads it in the window already open.
            await InDialog(form, dialog =>
            {
                // Index 0 is slot 1, whose window is already open.
                Pick(Ui.Get<ComboBox[]>(dialog, "_slotWorkspaceComboBoxes")[0], "Fuel Management");
                Ui.Click(dialog, "_saveAndOpenButton");
            });
            Assert.Same(first, manager.Windows[1]);
            Assert.Equal(Portal + "fuel_management.php", Browser(first).Address);

            // Takes a snapshot of the windows before Close All empties the map, because afterwards
            // they can no longer be reached through it.
            var windows = manager.Windows.Values.ToList();
            await InDialog(form, dialog => Ui.Click(dialog, "_closeAllButton"));
            Assert.Empty(manager.Windows);
            Assert.All(windows, window => Assert.False(window.Visible));
        });
    }

    /// <summary>
    /// Runs once with the sysop menu item hidden and once with it shown; the dialog follows that
    /// item's visibility.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void SysopProfileAndWorkspaceAreOfferedOnlyWithSysop(bool sysop)
    {
        WithMainWindow(null, async form =>
        {
            Ui.Get<ToolStripMenuItem>(form, "sysopToolStripMenuItem").Visible = sysop;
            await InDialog(form, dialog =>
            {
                var profiles = Ui.Get<ComboBox>(dialog, "_profileComboBox").Items.Cast<DesktopScreenLayoutProfile>();
                // The combo must list the presets in their own order, dropping only the sysop
                // entry when the item is hidden.
                Assert.Equal(DesktopScreenLayoutProfile.Presets.Where(profile => sysop || profile.Key != "sysop"), profiles);
                Assert.All(Ui.Get<ComboBox[]>(dialog, "_slotWorkspaceComboBoxes"), workspaces => Assert.Equal(
                    DesktopScreenWorkspace.Presets.Where(workspace => sysop || workspace.Key != "system-operations"),
                    workspaces.Items.Cast<DesktopScreenWorkspace>()));
                // Pressing Cancel here ends the modal loop itself, so InDialog's finally has
                // nothing left to do.
                Ui.Click(dialog, "_cancelButton");
            });
        });
    }

    [Fact]
    public void CancelChangesNothing()
    {
        // Starts with a saved dispatch layout that is not restored at start, so a settings file
        // exists to compare and no windows are open.
        WithMainWindow(WithLayout("dispatch", restoreOnStartup: false), async form =>
        {
            // Waits for start-up to finish before taking the file snapshot, so any start-up write
            // is already in it.
            await Started(form);
            var before = File.ReadAllText(DesktopSettingsStore.SettingsPath());
            var layout = Settings(form).MultiScreenLayout;
            await InDialog(form, dialog =>
            {
                Pick(Ui.Get<ComboBox>(dialog, "_profileComboBox"), "Compliance Mode");
                Ui.Get<CheckBox[]>(dialog, "_slotEnabledCheckBoxes")[0].Checked = false;
                Ui.Click(dialog, "_cancelButton");
            });

            // The same reference is expected, so Cancel must not even swap in an equal copy.
            Assert.Same(layout, Settings(form).MultiScreenLayout);
            Assert.Equal(before, File.ReadAllText(DesktopSettingsStore.SettingsPath()));
            Assert.Empty(Manager(form).Windows);
        });
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void SavedLayoutOpensAtStartOnlyWhenAskedAndCtrlShift1FocusesSlot1(bool restoreOnStartup)
    {
        WithMainWindow(WithLayout("compliance", restoreOnStartup), async form =>
        {
            var manager = Manager(form);
            await Started(form);
            // Three windows, the compliance preset's expected count, open at start only when
            // restoreOnStartup is set.
            Assert.Equal(restoreOnStartup ? 3 : 0, manager.Windows.Count);

            // Calls the hotkey handler directly. Ctrl+Shift+1 must report the key as handled, and
            // with nothing open it opens the whole layout, not just slot 1.
            Assert.True((bool)Ui.Call(form, "TryProcessDesktopHotKey", Keys.Control | Keys.Shift | Keys.D1)!);

            Assert.Equal(3, manager.Windows.Count);
            Assert.Equal(Portal + "driver_management.php", Browser(manager.Windows[1]).Address);
            // The status text tells the two paths apart: either focusing a window that is already
            // open, or restoring the layout first.
            Assert.Equal((restoreOnStartup ? "Focused" : "Restored and focused") + " multi-screen slot 1.", Ui.Get<TextBox>(form, "txtResponse").Text);
        });
    }

    [Fact]
    public void ScreenWindowShowsTheOfflinePageAndHandsAppHotKeysToTheMainWindow()
    {
        WithMainWindow(WithLayout("dispatch", restoreOnStartup: true), async form =>
        {
            var manager = Manager(form);
            // Waits for the three windows restored at start; slot 2's browser is the one tested.
            await Ui.Until(() => manager.Windows.Count == 3);
            var browser = Browser(manager.Windows[2]);

            // Reads the delegate stored behind the browser's LoadError event so the test can raise
            // the event itself, as though the browser had reported the failure.
            var loadError = (EventHandler<LoadErrorEventArgs>)typeof(ChromiumWebBrowser)
                .GetField("LoadError", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!.GetValue(browser)!;
            // The failure is for the main frame at the current address; the window answers it by
            // loading the offline page.
            loadError(browser, new LoadErrorEventArgs(new MainFrame(), (CefErrorCode)(-105), "Name not resolved", browser.Address));
            await Ui.Until(() => browser.Address == DesktopOfflinePage.OfflinePageUrl);

            var shortcut = false;
            // Ctrl+comma pressed in a screen window must be reported as handled and passed to the
            // main window, which then shows its server settings panel.
            Assert.True(browser.KeyboardHandler!.OnPreKeyEvent(browser, browser.GetBrowser(), KeyType.RawKeyDown, (int)Keys.Oemcomma, 0, CefEventFlags.ControlDown, false, ref shortcut));
            await Ui.Until(() => Ui.Get<Panel>(form, "pnlServerSettings").Visible);
        });
    }

    /// <summary>
    /// Closing the main window closes its screen windows too (disposing it alone does not).
    /// </summary>
    private static void WithMainWindow(DesktopServiceSettings? settings, Func<Form1, Task> test)
    {
        Ui.Run(async () =>
        {
            using var form = await Ui.OpenMainWindow(settings);
            try
            {
                await test(form);
            }
            finally
            {
                // Runs in finally so the screen windows of a failed test do not outlive it.
                form.Close();
            }
        });
    }

    /// <summary>
    /// Points the service and update addresses at a local port and builds the layout from the named
    /// preset for the monitors actually detected.
    /// </summary>
    private static DesktopServiceSettings WithLayout(string profile, bool restoreOnStartup) => new()
    {
        UseLocalDevService = true,
        LocalDevUrl = "http://localhost:9",
        UpdateBaseUrl = "http://localhost:9",
        MultiScreenLayout = DesktopScreenLayoutProfile.Resolve(profile).CreateLayout(DesktopMultiScreenManager.DetectMonitors(), restoreOnStartup)
    };

    /// <summary>
    /// Waits for the start-up steps Shown runs; the saved layout is the last of them.
    /// </summary>
    private static async Task Started(Form1 form)
    {
        // The chat poll timer starting marks start-up as far along; the extra 500 ms of pumping
        // leaves room for the layout restore that comes after it.
        await Ui.Until(() => Ui.Get<System.Windows.Forms.Timer>(form, "chatPollTimer").Enabled);
        await Ui.Pump(500);
    }

    /// <summary>
    /// Opens the dialog from the menu as a user does; it is modal, so it is driven from the UI loop
    /// the dialog runs, and the menu click returns once a button closes it.
    /// </summary>
    private static async Task InDialog(Form1 form, Action<DesktopMultiScreenLayoutForm> drive)
    {
        // Must be started before the menu click, because the click blocks inside the modal loop;
        // Drive resumes from within that loop once the dialog appears.
        async Task Drive()
        {
            DesktopMultiScreenLayoutForm? dialog = null;
            // Polls the open forms until the dialog shows up, keeping the reference in dialog.
            await Ui.Until(() => (dialog = Application.OpenForms.OfType<DesktopMultiScreenLayoutForm>().FirstOrDefault()) is not null);
            try
            {
                drive(dialog!);
            }
            finally
            {
                // A failed check still ends the modal loop, so the menu click returns.
                if (dialog!.DialogResult == DialogResult.None)
                {
                    dialog.DialogResult = DialogResult.Cancel;
                }
            }
        }

        // Runs Drive up to its first await, which yields because the dialog does not exist yet.
        var driving = Drive();
        Ui.Click(form, "multiScreenLayoutToolStripMenuItem");
        await driving;
        // Lets the dialog finish closing so that the check below sees it gone.
        await Ui.Pump();
        Assert.Empty(Application.OpenForms.OfType<DesktopMultiScreenLayoutForm>());
    }

    private static void Pick(ComboBox comboBox, string text)
    {
        // FindStringExact returns -1 when no item matches, which clears the selection; the next
        // check then fails and names the missing text.
        comboBox.SelectedIndex = comboBox.FindStringExact(text);
        Assert.Equal(text, comboBox.Text);
    }

    private static DesktopServiceSettings Settings(Form1 form) => Ui.Get<DesktopServiceSettings>(form, "_settings");

    private static DesktopMultiScreenManager Manager(Form1 form) => Ui.Get<DesktopMultiScreenManager>(form, "_multiScreenManager");

    /// <summary>
    /// Each screen window is expected to host exactly one browser control.
    /// </summary>
    private static ChromiumWebBrowser Browser(Form window) => window.Controls.OfType<ChromiumWebBrowser>().Single();

    /// <summary>
    /// Frame passed with the simulated load error; IsMain true marks the failure as one of the page
    /// itself.
    /// </summary>
    private sealed class MainFrame : IFrame
    {
        public bool IsMain => true;
    }
}
