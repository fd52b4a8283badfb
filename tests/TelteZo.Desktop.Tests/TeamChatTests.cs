/*
 * Drives the Team Chat window and the main window's tray alerts against a TestServer, using
 * reflection helpers from Ui to reach private controls and methods. One identity uses the window
 * through the installed token. A second DesktopApiClient acts as the other user with DanaToken, so
 * changes made on the server side must show up in the window. Polling tests first stop the
 * window's poll timer and then call the awareness update by hand. This makes each unread count and
 * balloon text the result of a known number of polls.
 */
using System.Text.Json.Nodes;

namespace TelteZo.Desktop.Tests;

public class TeamChatTests
{
    /// <summary>
    /// Sam names the account whose token the window uses, while DanaToken is passed on every direct
    /// client call for the second user.
    /// </summary>
    private const string Sam = "sysop@example.test";
    private const string DanaToken = "dev-token-dispatch-0002";
    private static readonly CancellationToken None = CancellationToken.None;

    [Fact]
    public void TeamChatFromTheMenuSendsCreatesAndLeavesOrDeletes()
    {
        Ui.Run(async () =>
        {
            using var server = new TestServer();
            server.InstallToken(Sam);
            // This client shares the server settings but sends its token on every call, so it
            // works apart from the window's installed token.
            var dana = new DesktopApiClient(server.Settings);
            using var form = await Ui.OpenMainWindow(server.Settings);
            Ui.Click(form, "teamChatToolStripMenuItem");
            using var chat = Ui.Get<DesktopChatForm>(form, "_chatForm");
            var threads = Ui.Get<ListBox>(chat, "_threadList");
            var messages = Ui.Get<TextBox>(chat, "_messagesBox");
            var status = Ui.Get<Label>(chat, "_statusLabel");
            var leave = Ui.Get<Button>(chat, "_leaveButton");
            var delete = Ui.Get<Button>(chat, "_deleteButton");
            // The window loads threads asynchronously, and this empty-list prompt is the first
            // state after opening with a token and no chats.
            await Ui.Until(() => status.Text == "No chats yet. Use New Chat to start one.");

            // The creator's new group is listed and opened; its creator may delete it, not leave it.
            await Ui.CallAsync(chat, "CreateChatAsync", "group", "Dock crew", new List<int> { 2 });
            var own = Assert.IsType<DesktopChatThread>(threads.SelectedItem);
            Assert.Equal("Dock crew", own.DisplayName);
            Assert.True(delete.Enabled);
            Assert.False(leave.Enabled);
            // The second user's own view of the server confirms the group was really created, not
            // only shown locally.
            Assert.Equal(["Dock crew"], (await dana.GetChatThreadsAsync(DanaToken, None)).Threads.Select(thread => thread.DisplayName));

            Ui.Get<TextBox>(chat, "_messageInput").Text = "Truck 12 is loaded";
            Ui.Click(chat, "_sendButton");
            await Ui.Until(() => messages.Text.Contains("] Sam Sysop: Truck 12 is loaded"));
            // The other member's answer comes in with the window's refresh, and each message shows once.
            await dana.SendChatMessageAsync(DanaToken, own.Id, "On my way", None);
            await Ui.Until(() => messages.Text.Contains("] Dana Dispatch: On my way"));
            // Counting non-empty lines catches a refresh that appends messages already shown
            // instead of redrawing them.
            Assert.Equal(2, messages.Lines.Count(line => line.Length > 0));

            // A member of someone else's group may leave it, not delete it.
            var yard = (await dana.CreateChatThreadAsync(DanaToken, "group", "Yard", [1], None)).ThreadId;
            // The thread was created outside the window, so activation and selection settle
            // asynchronously and the test waits for them.
            chat.ActivateThread(yard);
            await Ui.Until(() => (threads.SelectedItem as DesktopChatThread)?.Id == yard);
            Assert.True(leave.Enabled);
            Assert.False(delete.Enabled);
            Ui.Click(chat, "_leaveButton");
            await Ui.Until(() => status.Text == "Left Yard.");
            // Leaving removes the group only from this user's list, which leaves just the own
            // group.
            Assert.Equal(["Dock crew"], threads.Items.Cast<DesktopChatThread>().Select(thread => thread.DisplayName));

            // Index 0 is the only remaining item, the own group, which this user created and may
            // delete.
            threads.SelectedIndex = 0;
            Ui.Click(chat, "_deleteButton");
            // With the last chat gone the status line points to New Chat again.
            await Ui.Until(() => threads.Items.Count == 0 && status.Text == "No chats yet. Use New Chat to start one.");
            Assert.Equal(string.Empty, messages.Text);
            // The deleted group vanishes for the other user too, while Yard remains because this
            // user only left it.
            Assert.Equal(["Yard"], (await dana.GetChatThreadsAsync(DanaToken, None)).Threads.Select(thread => thread.DisplayName));
            chat.Close();
        });
    }

    [Fact]
    public void WithoutATokenTheChatWindowAsksForOne()
    {
        Ui.Run(async () =>
        {
            File.Delete(DesktopTokenFile.InstalledPath());
            using var form = await Ui.OpenMainWindow();
            Ui.Click(form, "teamChatToolStripMenuItem");
            using var chat = Ui.Get<DesktopChatForm>(form, "_chatForm");
            var status = Ui.Get<Label>(chat, "_statusLabel");
            const string ask = "No desktop token is installed. Import your token file (Settings > Import Token) to use team chat.";
            await Ui.Until(() => status.Text == ask);
            // Clearing the label makes the next wait prove that the New Chat click sets the prompt
            // again.
            status.Text = string.Empty;
            Ui.Click(chat, "_newChatButton");
            await Ui.Until(() => status.Text == ask);
            Assert.True(Ui.Get<Button>(chat, "_newChatButton").Enabled);
            Assert.False(Ui.Get<Button>(chat, "_sendButton").Enabled);
            // Without a token the menu item carries no unread count suffix.
            Assert.Equal("Team Chat", Ui.Get<ToolStripMenuItem>(form, "teamChatToolStripMenuItem").Text);
            chat.Close();
        });
    }

    [Fact]
    public void TrayAlertComesForANewMessageAfterTheFirstPollAndItsClickOpensThatThread()
    {
        Ui.Run(async () =>
        {
            using var server = new TestServer();
            File.Delete(DesktopTokenFile.InstalledPath());
            var dana = new DesktopApiClient(server.Settings);
            var direct = (await dana.CreateChatThreadAsync(DanaToken, "private", string.Empty, [1], None)).ThreadId;
            var yard = (await dana.CreateChatThreadAsync(DanaToken, "group", "Yard", [1], None)).ThreadId;
            await dana.SendChatMessageAsync(DanaToken, direct, "Gate code?", None);
            // The window opens with no token, so its start-up poll finds nothing, and its timer is
            // stopped before the test polls.
            using var form = await OpenPolledMainWindow(server);
            var tray = Ui.Get<NotifyIcon>(form, "chatNotifyIcon");
            var menu = Ui.Get<ToolStripMenuItem>(form, "teamChatToolStripMenuItem");

            // The first poll after the token is installed only counts; it does not alert.
            server.InstallToken(Sam);
            // This is the first poll with a token, so it sets the baseline: one unread message
            // counted and no balloon raised.
            await Poll(form);
            Assert.Equal(string.Empty, tray.BalloonTipText);
            Assert.Equal("Team Chat (1)", menu.Text);
            Assert.Equal("PRIVETIX Fleet Team Chat (1)", tray.Text);

            await dana.SendChatMessageAsync(DanaToken, yard, "Yard is full", None);
            await Poll(form);
            // A message arriving after the baseline raises a balloon named after its thread and
            // raises the count to 2.
            Assert.Equal("New message: Yard", tray.BalloonTipText);
            Assert.Equal("Team Chat (2)", menu.Text);
            Assert.Equal("PRIVETIX Fleet Team Chat (2)", tray.Text);

            // A later message moves the private chat to the top; the alert still opens the group.
            await dana.SendChatMessageAsync(DanaToken, direct, "Never mind", None);
            // The balloon handler is invoked directly after the private chat has gained a newer
            // message and moved to the top.
            Ui.Call(form, "chatNotifyIcon_BalloonTipClicked", null, EventArgs.Empty);
            using var chat = Ui.Get<DesktopChatForm>(form, "_chatForm");
            var threads = Ui.Get<ListBox>(chat, "_threadList");
            await Ui.Until(() => (threads.SelectedItem as DesktopChatThread)?.Id == yard);
            // Yard sits at index 1 because the private chat now sorts above it, yet the balloon
            // still opened Yard.
            Assert.Equal(1, threads.SelectedIndex);
            await Ui.Until(() => Ui.Get<TextBox>(chat, "_messagesBox").Text.Contains("] Dana Dispatch: Yard is full"));
            Assert.Equal(string.Empty, Ui.Get<Label>(chat, "_statusLabel").Text);
            chat.Close();
        });
    }

    /// <summary>
    /// Rows cover quiet hours in force, desktop alerts switched off, and quiet hours configured but
    /// inactive with sound off, where the balloon is still shown.
    /// </summary>
    [Theory]
    [InlineData("""{"chat_quiet_hours_enabled": true, "chat_quiet_hours_active": true}""", "")]
    [InlineData("""{"desktop_chat_alerts_enabled": false}""", "")]
    [InlineData("""{"chat_quiet_hours_enabled": true, "chat_quiet_hours_active": false, "chat_sound_enabled": false}""", "New message: Dana Dispatch")]
    public void TrayAlertKeepsToTheUsersPreferences(string preferences, string alert)
    {
        Ui.Run(async () =>
        {
            // The stand-in reads the preferences from users.json at start, so it starts again over edited data.
            var server = new TestServer();
            // Disposing the server frees its data folder for editing, and a DesktopApiStandIn
            // started below on the same URL and folder reads the edited users.json.
            server.Dispose();
            var usersFile = Path.Combine(server.DataDirectory, "users.json");
            var users = JsonNode.Parse(File.ReadAllText(usersFile))!.AsArray();
            // Only the entry whose email equals Sam gets the row's preferences object.
            users.First(user => (string?)user!["email"] == Sam)!["notification_preferences"] = JsonNode.Parse(preferences);
            File.WriteAllText(usersFile, users.ToJsonString());
            using var standIn = new DesktopApiStandIn(server.Url, server.DataDirectory);
            standIn.Start();
            server.InstallToken(Sam);
            using var form = await OpenPolledMainWindow(server);

            var dana = new DesktopApiClient(server.Settings);
            var direct = (await dana.CreateChatThreadAsync(DanaToken, "private", string.Empty, [1], None)).ThreadId;
            await dana.SendChatMessageAsync(DanaToken, direct, "Gate code?", None);
            await Poll(form);
            Assert.Equal(alert, Ui.Get<NotifyIcon>(form, "chatNotifyIcon").BalloonTipText);
            // The count reads 1 in every row, so preferences suppress only the balloon, never the
            // unread count.
            Assert.Equal("Team Chat (1)", Ui.Get<ToolStripMenuItem>(form, "teamChatToolStripMenuItem").Text);
        });
    }

    /// <summary>
    /// The main window past its start-up chat poll, with the poll timer stopped so only the test polls.
    /// </summary>
    private static async Task<Form1> OpenPolledMainWindow(TestServer server)
    {
        var form = await Ui.OpenMainWindow(server.Settings);
        var timer = Ui.Get<System.Windows.Forms.Timer>(form, "chatPollTimer");
        // The timer is enabled only once the start-up poll has run, so waiting for it before
        // stopping keeps a late start-up poll from disturbing the test.
        await Ui.Until(() => timer.Enabled);
        timer.Stop();
        return form;
    }

    private static async Task Poll(Form1 form)
    {
        // Clearing the balloon text first means the assertion after each poll sees only what that
        // poll set.
        Ui.Get<NotifyIcon>(form, "chatNotifyIcon").BalloonTipText = string.Empty;
        // The awareness update runs once by reflection and is awaited, so the assertions read a
        // finished poll.
        await Ui.CallAsync(form, "UpdateChatAwarenessAsync", true);
    }
}
