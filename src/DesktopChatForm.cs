namespace TelteZo.Desktop;

/// <summary>
/// Team chat window: the user's threads with unread counts, the messages of the open thread, a
/// send box, and new / leave / delete. It talks to the server with the installed token and
/// refreshes on a timer while it is open.
/// </summary>
public sealed class DesktopChatForm : Form
{
    private const string LoadingText = "Loading team chat...";
    private readonly DesktopApiClient _api;
    private readonly ListBox _threadList = new();
    private readonly TextBox _messagesBox = new();
    private readonly TextBox _messageInput = new();
    private readonly Button _sendButton = new();
    private readonly Button _newChatButton = new();
    private readonly Button _leaveButton = new();
    private readonly Button _deleteButton = new();
    private readonly Label _statusLabel = new();
    private readonly System.Windows.Forms.Timer _refreshTimer = new();
    private int _openThreadId;
    private int _lastMessageId;
    private int _pendingThreadId;
    private bool _loadingThreads;
    private bool _threadsStale;
    private bool _threadsFailed;
    private bool _showingThreads;

    public DesktopChatForm(DesktopServiceSettings settings)
    {
        _api = new DesktopApiClient(settings);
        Text = "PRIVETIX Fleet Team Chat";
        Size = new Size(820, 560);
        MinimumSize = new Size(640, 420);

        _threadList.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
        _threadList.IntegralHeight = false;
        _threadList.Location = new Point(12, 12);
        _threadList.Size = new Size(240, 420);
        _threadList.SelectedIndexChanged += (_, _) => ThreadSelectionChanged();

        _newChatButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        _newChatButton.Location = new Point(12, 444);
        _newChatButton.Size = new Size(80, 28);
        _newChatButton.Text = "New Chat";
        _newChatButton.UseVisualStyleBackColor = true;
        _newChatButton.Click += async (_, _) => await NewChatAsync();

        _leaveButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        _leaveButton.Location = new Point(96, 444);
        _leaveButton.Size = new Size(76, 28);
        _leaveButton.Text = "Leave";
        _leaveButton.UseVisualStyleBackColor = true;
        _leaveButton.Click += async (_, _) => await ThreadActionAsync(delete: false);

        _deleteButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        _deleteButton.Location = new Point(176, 444);
        _deleteButton.Size = new Size(76, 28);
        _deleteButton.Text = "Delete";
        _deleteButton.UseVisualStyleBackColor = true;
        _deleteButton.Click += async (_, _) => await ThreadActionAsync(delete: true);

        _messagesBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        _messagesBox.BackColor = SystemColors.Window;
        _messagesBox.Location = new Point(264, 12);
        _messagesBox.Multiline = true;
        _messagesBox.ReadOnly = true;
        _messagesBox.ScrollBars = ScrollBars.Vertical;
        _messagesBox.Size = new Size(528, 420);

        _messageInput.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        _messageInput.Location = new Point(264, 446);
        _messageInput.Size = new Size(436, 23);

        _sendButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        _sendButton.Location = new Point(708, 444);
        _sendButton.Size = new Size(84, 28);
        _sendButton.Text = "Send";
        _sendButton.UseVisualStyleBackColor = true;
        _sendButton.Click += async (_, _) => await SendMessageAsync();

        _statusLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        _statusLabel.AutoSize = false;
        _statusLabel.ForeColor = Color.DimGray;
        _statusLabel.Location = new Point(12, 482);
        _statusLabel.Size = new Size(780, 22);
        _statusLabel.Text = LoadingText;

        _refreshTimer.Interval = 5000;
        _refreshTimer.Tick += async (_, _) => await RefreshTickAsync();

        Controls.Add(_threadList);
        Controls.Add(_newChatButton);
        Controls.Add(_leaveButton);
        Controls.Add(_deleteButton);
        Controls.Add(_messagesBox);
        Controls.Add(_messageInput);
        Controls.Add(_sendButton);
        Controls.Add(_statusLabel);
        AcceptButton = _sendButton;
        UpdateThreadButtons();
        Load += async (_, _) =>
        {
            _refreshTimer.Start();
            await RefreshThreadsAsync();
        };
        FormClosed += (_, _) =>
        {
            _refreshTimer.Stop();
            _refreshTimer.Dispose();
        };
    }

    public void ActivateThread(int threadId)
    {
        // The window may have just opened from a tray alert with its list still loading, so the
        // id is kept and selected as soon as a loaded list holds it.
        _pendingThreadId = threadId;
        if (IndexOfThread(threadId) >= 0)
        {
            SelectPendingThread();
        }
        else
        {
            _ = RefreshThreadsAsync();
        }
    }

    private async Task RefreshTickAsync()
    {
        // The timer pauses while a refresh runs, so a slow server never stacks up requests.
        _refreshTimer.Stop();
        await RefreshThreadsAsync();
        await LoadMessagesAsync();
        if (!IsDisposed)
        {
            _refreshTimer.Start();
        }
    }

    private async Task RefreshThreadsAsync()
    {
        // A refresh asked for while one runs makes the running one load again, so a thread created
        // or left meanwhile is never missed.
        if (_loadingThreads)
        {
            _threadsStale = true;
            return;
        }

        _loadingThreads = true;
        try
        {
            do
            {
                _threadsStale = false;
                var token = LoadSessionToken();
                if (token is null)
                {
                    return;
                }

                var response = await _api.GetChatThreadsAsync(token, CancellationToken.None);
                if (!response.Ok)
                {
                    ShowThreadsError(ErrorText(response.Error, "Chats could not be loaded."));
                    return;
                }

                ShowThreads(response.Threads);
            }
            while (_threadsStale);

            // A loaded list clears the loading text and an earlier load error.
            if (_threadsFailed || _statusLabel.Text == LoadingText)
            {
                _threadsFailed = false;
                _statusLabel.Text = string.Empty;
            }

            if (_threadList.Items.Count == 0)
            {
                _statusLabel.Text = "No chats yet. Use New Chat to start one.";
            }

            SelectPendingThread();
        }
        catch (Exception ex)
        {
            ShowThreadsError("Chats could not be loaded: " + ex.Message);
        }
        finally
        {
            _loadingThreads = false;
        }
    }

    private void ShowThreadsError(string text)
    {
        _threadsFailed = true;
        _statusLabel.Text = text;
    }

    private void ShowThreads(List<DesktopChatThread> threads)
    {
        _showingThreads = true;
        _threadList.BeginUpdate();
        try
        {
            _threadList.Items.Clear();
            foreach (var thread in threads)
            {
                _threadList.Items.Add(thread);
            }

            // The open thread stays selected across refreshes; one that is gone (left or deleted
            // elsewhere) is closed.
            _threadList.SelectedIndex = IndexOfThread(_openThreadId);
            if (_threadList.SelectedIndex < 0)
            {
                CloseOpenThread();
            }
        }
        finally
        {
            _threadList.EndUpdate();
            _showingThreads = false;
        }

        UpdateThreadButtons();
    }

    private void SelectPendingThread()
    {
        if (_pendingThreadId <= 0)
        {
            return;
        }

        var index = IndexOfThread(_pendingThreadId);
        _pendingThreadId = 0;
        if (index < 0)
        {
            _statusLabel.Text = "That chat is no longer available.";
            return;
        }

        _threadList.SelectedIndex = index;
    }

    private int IndexOfThread(int threadId)
    {
        for (var i = 0; i < _threadList.Items.Count; i++)
        {
            if (((DesktopChatThread)_threadList.Items[i]).Id == threadId)
            {
                return i;
            }
        }

        return -1;
    }

    private void ThreadSelectionChanged()
    {
        if (_showingThreads)
        {
            return;
        }

        UpdateThreadButtons();
        if (_threadList.SelectedItem is DesktopChatThread thread && thread.Id != _openThreadId)
        {
            CloseOpenThread();
            _openThreadId = thread.Id;
            _ = LoadMessagesAsync();
        }
    }

    private void CloseOpenThread()
    {
        _openThreadId = 0;
        _lastMessageId = 0;
        _messagesBox.Clear();
    }

    private void UpdateThreadButtons()
    {
        var thread = _threadList.SelectedItem as DesktopChatThread;
        _sendButton.Enabled = thread is not null;
        _leaveButton.Enabled = thread?.CanLeave == true;
        _deleteButton.Enabled = thread?.CanDelete == true;
    }

    private async Task LoadMessagesAsync()
    {
        var threadId = _openThreadId;
        if (threadId <= 0)
        {
            return;
        }

        try
        {
            var token = LoadSessionToken();
            if (token is null)
            {
                return;
            }

            var response = await _api.GetChatMessagesAsync(token, threadId, _lastMessageId, CancellationToken.None);
            // A reply for a thread that was closed or switched while it loaded is dropped.
            if (threadId != _openThreadId)
            {
                return;
            }

            if (!response.Ok)
            {
                _statusLabel.Text = ErrorText(response.Error, "Messages could not be loaded.");
                return;
            }

            // Only messages newer than the last one shown are added, so overlapping loads (the
            // timer and a send) never show a message twice.
            foreach (var message in response.Messages.Where(message => message.Id > _lastMessageId).OrderBy(message => message.Id))
            {
                _messagesBox.AppendText($"[{message.CreatedAt}] {message.SenderName}: {message.Body}{Environment.NewLine}");
                _lastMessageId = message.Id;
            }
        }
        catch (Exception ex)
        {
            _statusLabel.Text = "Messages could not be loaded: " + ex.Message;
        }
    }

    private async Task SendMessageAsync()
    {
        var threadId = _openThreadId;
        var body = _messageInput.Text;
        // A blank message is never sent.
        if (threadId <= 0 || string.IsNullOrWhiteSpace(body))
        {
            return;
        }

        _sendButton.Enabled = false;
        try
        {
            var token = LoadSessionToken();
            if (token is null)
            {
                return;
            }

            var response = await _api.SendChatMessageAsync(token, threadId, body, CancellationToken.None);
            if (!response.Ok)
            {
                _statusLabel.Text = ErrorText(response.Error, "The message was not sent.");
                return;
            }

            _messageInput.Clear();
            _statusLabel.Text = "Message sent.";
            await LoadMessagesAsync();
        }
        catch (Exception ex)
        {
            _statusLabel.Text = "The message was not sent: " + ex.Message;
        }
        finally
        {
            UpdateThreadButtons();
        }
    }

    private async Task NewChatAsync()
    {
        _newChatButton.Enabled = false;
        try
        {
            var token = LoadSessionToken();
            if (token is null)
            {
                return;
            }

            _statusLabel.Text = "Loading team members...";
            var response = await _api.GetChatTeamUsersAsync(token, CancellationToken.None);
            if (!response.Ok)
            {
                _statusLabel.Text = ErrorText(response.Error, "Team members could not be loaded.");
                return;
            }

            _statusLabel.Text = string.Empty;
            using var dialog = new NewChatDialog(response.Users);
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                await CreateChatAsync(dialog.ThreadType, dialog.ChatName, dialog.ParticipantIds);
            }
        }
        catch (Exception ex)
        {
            _statusLabel.Text = "Team members could not be loaded: " + ex.Message;
        }
        finally
        {
            _newChatButton.Enabled = true;
        }
    }

    private async Task CreateChatAsync(string threadType, string name, List<int> participantIds)
    {
        try
        {
            var token = LoadSessionToken();
            if (token is null)
            {
                return;
            }

            var response = await _api.CreateChatThreadAsync(token, threadType, name, participantIds, CancellationToken.None);
            if (!response.Ok)
            {
                _statusLabel.Text = ErrorText(response.Error, "The chat was not created.");
                return;
            }

            _statusLabel.Text = "Chat created.";
            // The new thread opens once the reloaded list holds it.
            _pendingThreadId = response.ThreadId;
            await RefreshThreadsAsync();
        }
        catch (Exception ex)
        {
            _statusLabel.Text = "The chat was not created: " + ex.Message;
        }
    }

    private async Task ThreadActionAsync(bool delete)
    {
        if (_threadList.SelectedItem is not DesktopChatThread thread)
        {
            return;
        }

        _leaveButton.Enabled = false;
        _deleteButton.Enabled = false;
        try
        {
            var token = LoadSessionToken();
            if (token is null)
            {
                return;
            }

            var response = delete
                ? await _api.DeleteChatThreadAsync(token, thread.Id, CancellationToken.None)
                : await _api.LeaveChatThreadAsync(token, thread.Id, CancellationToken.None);
            if (!response.Ok)
            {
                _statusLabel.Text = ErrorText(response.Error, delete ? "The chat was not deleted." : "The chat was not left.");
                return;
            }

            _statusLabel.Text = (delete ? "Deleted " : "Left ") + thread.DisplayName + ".";
            await RefreshThreadsAsync();
        }
        catch (Exception ex)
        {
            _statusLabel.Text = (delete ? "The chat was not deleted: " : "The chat was not left: ") + ex.Message;
        }
        finally
        {
            UpdateThreadButtons();
        }
    }

    /// <summary>
    /// Reads the installed token on every call, so a token imported while the window is open is
    /// picked up. A loader error (for example a token that must be re-imported) is thrown to the
    /// caller, which shows it in the status line.
    /// </summary>
    private string? LoadSessionToken()
    {
        var path = DesktopTokenFile.InstalledPath();
        var token = File.Exists(path) ? DesktopTokenFile.Load(path).Token : null;
        if (string.IsNullOrWhiteSpace(token))
        {
            _statusLabel.Text = "No desktop token is installed. Import your token file (Settings > Import Token) to use team chat.";
            return null;
        }

        return token;
    }

    private static string ErrorText(string error, string fallback)
    {
        return string.IsNullOrWhiteSpace(error) ? fallback : error;
    }

    /// <summary>
    /// Picks the members of a new chat: a private chat has exactly one other member, a group has
    /// at least one and a name.
    /// </summary>
    private sealed class NewChatDialog : Form
    {
        private readonly CheckedListBox _userList = new();
        private readonly RadioButton _privateOption = new();
        private readonly RadioButton _groupOption = new();
        private readonly TextBox _nameBox = new();
        private readonly Label _hintLabel = new();

        public NewChatDialog(List<DesktopChatUser> users)
        {
            Text = "New Team Chat";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(360, 410);

            _userList.CheckOnClick = true;
            _userList.IntegralHeight = false;
            _userList.Location = new Point(12, 12);
            _userList.Size = new Size(336, 240);
            _userList.Items.AddRange(users.ToArray());

            _privateOption.AutoSize = true;
            _privateOption.Checked = true;
            _privateOption.Location = new Point(12, 262);
            _privateOption.Text = "Private chat (one member)";

            _groupOption.AutoSize = true;
            _groupOption.Location = new Point(12, 288);
            _groupOption.Text = "Group chat";
            _groupOption.CheckedChanged += (_, _) => _nameBox.Enabled = _groupOption.Checked;

            var nameLabel = new Label { AutoSize = true, Text = "Group name:", Location = new Point(12, 321) };
            _nameBox.Enabled = false;
            _nameBox.Location = new Point(100, 318);
            _nameBox.Size = new Size(248, 23);

            _hintLabel.AutoSize = false;
            _hintLabel.ForeColor = Color.Firebrick;
            _hintLabel.Location = new Point(12, 348);
            _hintLabel.Size = new Size(336, 20);

            var createButton = new Button { Text = "Create", Location = new Point(180, 372), Size = new Size(80, 28), UseVisualStyleBackColor = true };
            createButton.Click += (_, _) => Accept();
            var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(268, 372), Size = new Size(80, 28), UseVisualStyleBackColor = true };

            Controls.Add(_userList);
            Controls.Add(_privateOption);
            Controls.Add(_groupOption);
            Controls.Add(nameLabel);
            Controls.Add(_nameBox);
            Controls.Add(_hintLabel);
            Controls.Add(createButton);
            Controls.Add(cancelButton);
            AcceptButton = createButton;
            CancelButton = cancelButton;
        }

        public string ThreadType => _groupOption.Checked ? "group" : "private";

        public string ChatName => _groupOption.Checked ? _nameBox.Text.Trim() : string.Empty;

        public List<int> ParticipantIds => _userList.CheckedItems.Cast<DesktopChatUser>().Select(user => user.Id).ToList();

        private void Accept()
        {
            var count = _userList.CheckedItems.Count;
            _hintLabel.Text = _groupOption.Checked
                ? count == 0 ? "Pick at least one member." : ChatName.Length == 0 ? "Enter a name for the group." : string.Empty
                : count != 1 ? "A private chat has exactly one other member." : string.Empty;
            if (_hintLabel.Text.Length == 0)
            {
                DialogResult = DialogResult.OK;
            }
        }
    }
}
