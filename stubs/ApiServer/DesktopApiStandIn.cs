// Stand-in for the desktop API server and update feed, which are not to be had here. It answers
// the calls DesktopApiClient makes under <prefix>api/desktop/ and serves the release feed and its
// files under <prefix>downloads/desktop/, from a plain data folder:
//   users.json     [{id, name, email, password, role, token, notification_preferences?}] (chat
//                  replies send a user's notification_preferences, else the defaults)
//   drivers.json   [{id, name, documents: [{id, category, label, item_label}]}]
//   releases.json  [{channel, version, build_number, title, published_at, release_notes, mandatory,
//                    installer_url: "files/...", patches: [{patch_url: "files/...", from_version,
//                    from_build_number, to_version, to_build_number, notes}]}]
//   files/         installers and patch zips named by releases.json, served under the feed
// At start it writes each user's token package to tokens/<email>/privetix_token.privetix, as the
// portal's profile page offers it; uploads are kept under uploads/<kind>/. Chat lives in memory.
// Replies are the app's own records, so the two sides cannot drift.
using System.Collections.Specialized;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using System.Web;

namespace TelteZo.Desktop;

public sealed class DesktopApiStandIn : IDisposable
{
    private const string ApiPath = "/api/desktop";
    private const string UpdatePath = "/downloads/desktop/";
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);
    private readonly HttpListener _listener = new();
    private readonly string _dataDirectory;
    private readonly string _publicBase;
    private readonly string _basePath;
    private readonly List<StandInUser> _users;
    private readonly List<StandInDriver> _drivers;
    private readonly object _lock = new();
    private readonly List<ChatThread> _threads = [];
    private int _nextThreadId = 1;
    private int _nextMessageId = 1;

    public DesktopApiStandIn(string prefix, string dataDirectory)
    {
        Prefix = prefix.TrimEnd('/') + "/";
        _dataDirectory = Path.GetFullPath(dataDirectory);
        // A wildcard listening host is not an address the app can call back, so links name localhost.
        _publicBase = Regex.Replace(Prefix, "://[+*]", "://localhost").TrimEnd('/');
        _basePath = new Uri(_publicBase + "/").AbsolutePath;
        _users = ReadData<List<StandInUser>>("users.json");
        _drivers = ReadData<List<StandInDriver>>("drivers.json");
    }

    public string Prefix { get; }

    public void Start()
    {
        foreach (var user in _users)
        {
            var path = Path.Combine(_dataDirectory, "tokens", user.Email, "privetix_token.privetix");
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllBytes(path, TokenPackage(user));
        }

        _listener.Prefixes.Add(Prefix);
        _listener.Start();
        Task.Run(async () =>
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }

                _ = Task.Run(() => Serve(context));
            }
        });
    }

    public void Dispose()
    {
        _listener.Close();
    }

    private void Serve(HttpListenerContext context)
    {
        var response = context.Response;
        try
        {
            var path = Uri.UnescapeDataString(context.Request.Url!.AbsolutePath);
            var relative = path.StartsWith(_basePath, StringComparison.Ordinal) ? "/" + path.Substring(_basePath.Length) : path;
            var (status, reply) = Route(relative, context.Request);
            var bytes = reply as byte[] ?? JsonSerializer.SerializeToUtf8Bytes(reply, reply.GetType(), JsonOptions);
            response.StatusCode = status;
            response.ContentType = reply is byte[] ? "application/octet-stream" : "application/json; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine(ex);
            response.StatusCode = 500;
        }
        finally
        {
            response.Close();
        }
    }

    private (int Status, object Reply) Route(string path, HttpListenerRequest request)
    {
        switch (path.ToLowerInvariant())
        {
            case ApiPath + "/login.php":
                return Login(ReadForm(request));
            case UpdatePath + "release.json":
                return (200, Feed("release"));
            case UpdatePath + "dev.json":
                return (200, Feed("dev"));
        }

        if (path.StartsWith(UpdatePath + "files/", StringComparison.OrdinalIgnoreCase))
        {
            var file = Path.GetFullPath(Path.Combine(_dataDirectory, path.Substring(UpdatePath.Length)));
            return file.StartsWith(Path.Combine(_dataDirectory, "files") + Path.DirectorySeparatorChar, StringComparison.Ordinal) && File.Exists(file)
                ? (200, File.ReadAllBytes(file))
                : (404, Encoding.UTF8.GetBytes("Not found."));
        }

        // Every other call carries the session token issued with the user's token package.
        var header = request.Headers["Authorization"] ?? string.Empty;
        var token = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header.Substring(7).Trim() : request.Headers["X-Desktop-Session-Token"];
        var user = string.IsNullOrWhiteSpace(token) ? null : _users.FirstOrDefault(candidate => candidate.Token == token);
        (int, object) Authorized(Type replyType, Func<StandInUser, (int, object)> handler) =>
            user == null ? Fail(replyType, 401, "The desktop session token is not recognised. Import a fresh token.") : handler(user);

        switch (path.ToLowerInvariant())
        {
            case ApiPath + "/token_status.php":
                return Authorized(typeof(DesktopTokenStatusResponse), caller => (200, new DesktopTokenStatusResponse
                {
                    Ok = true,
                    Message = $"Token is valid for {caller.Email}.",
                    User = LoginUser(caller)
                }));
            case ApiPath + "/chat.php":
                var action = HttpUtility.ParseQueryString(request.Url!.Query)["action"] ?? string.Empty;
                var replyType = action switch
                {
                    "threads" => typeof(DesktopChatThreadsResponse),
                    "messages" => typeof(DesktopChatMessagesResponse),
                    "team_users" => typeof(DesktopChatTeamUsersResponse),
                    _ => typeof(DesktopChatActionResponse)
                };
                return Authorized(replyType, caller => Chat(caller, action, replyType, request));
            case ApiPath + "/fuel_receipts.php":
                return Authorized(typeof(DesktopFuelReceiptUploadResponse), caller => Upload(caller, request, "fuel_receipts", typeof(DesktopFuelReceiptUploadResponse), _ => null,
                    id => new DesktopFuelReceiptUploadResponse { Ok = true, LinkedRecordType = "fuel_receipt", LinkedRecordId = id, ReceiptId = id }));
            case ApiPath + "/invoice_receiving.php":
                return Authorized(typeof(DesktopInvoiceReceivingUploadResponse), caller => Upload(caller, request, "invoice_receiving", typeof(DesktopInvoiceReceivingUploadResponse), _ => null,
                    id => new DesktopInvoiceReceivingUploadResponse { Ok = true, LinkedRecordType = "invoice_receiving", LinkedRecordId = id, ReceiptId = id }));
            case ApiPath + "/dqf_documents.php" when request.HttpMethod == "GET":
                return Authorized(typeof(DesktopDqfDocumentOptionsResponse), _ => (200, new DesktopDqfDocumentOptionsResponse
                {
                    Ok = true,
                    Drivers = _drivers.Select(driver => new DesktopDqfDriverOption { Id = driver.Id, Name = driver.Name }).ToList(),
                    Documents = _drivers.SelectMany(driver => driver.Documents.Select(document => document with { DriverId = driver.Id, DriverName = driver.Name })).ToList()
                }));
            case ApiPath + "/dqf_documents.php":
                return Authorized(typeof(DesktopDqfDocumentUploadResponse), caller => Upload(caller, request, "dqf_documents", typeof(DesktopDqfDocumentUploadResponse), CheckDqfItem,
                    id => new DesktopDqfDocumentUploadResponse { Ok = true, LinkedRecordType = "dqf_document_intake", DocumentId = id }));
        }

        return (404, Encoding.UTF8.GetBytes("Not found."));
    }

    // Sign-in stand-in: the email and password are checked against users.json, and the reply
    // carries the user's token package and a handoff address on the portal host (not served here).
    private (int, object) Login(NameValueCollection form)
    {
        var user = _users.FirstOrDefault(candidate =>
            string.Equals(candidate.Email, (form["email"] ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase)
            && candidate.Password == form["password"]);
        if (user == null)
        {
            return (401, new DesktopLoginResponse { Error = "The email or password is not correct." });
        }

        return (200, new DesktopLoginResponse
        {
            Ok = true,
            WebLoginUrl = DesktopBrowserPolicy.BaseUrl + "/admin/desktop_handoff.php?code=" + Guid.NewGuid().ToString("N"),
            DesktopTokenPackage = Encoding.ASCII.GetString(TokenPackage(user)),
            User = LoginUser(user)
        });
    }

    private byte[] TokenPackage(StandInUser user)
    {
        return DesktopTokenFile.CreatePortablePackage(JsonSerializer.Serialize(new DesktopTokenFile
        {
            Type = "privetix_desktop_token",
            Version = 2,
            ServerUrl = _publicBase,
            ApiPath = ApiPath,
            UserEmail = user.Email,
            Token = user.Token
        }, JsonOptions));
    }

    private (int, object) Chat(StandInUser user, string action, Type replyType, HttpListenerRequest request)
    {
        var fields = request.HasEntityBody ? ReadForm(request) : HttpUtility.ParseQueryString(request.Url!.Query);
        lock (_lock)
        {
            switch (action)
            {
                case "threads":
                    return (200, new DesktopChatThreadsResponse
                    {
                        Ok = true,
                        NotificationPreferences = user.NotificationPreferences ?? new(),
                        Threads = _threads.Where(thread => thread.Participants.Contains(user.Id))
                            .OrderByDescending(thread => thread.LatestMessageId)
                            .Select(thread => ThreadView(thread, user))
                            .ToList()
                    });
                case "team_users":
                    return (200, new DesktopChatTeamUsersResponse
                    {
                        Ok = true,
                        Users = _users.Where(other => other.Id != user.Id)
                            .Select(other => new DesktopChatUser { Id = other.Id, Name = other.Name, Email = other.Email, Role = other.Role })
                            .ToList()
                    });
                case "create_thread":
                    return CreateThread(user, fields);
                case not ("messages" or "send" or "leave_thread" or "delete_thread"):
                    return Fail(replyType, 400, "Unknown chat action.");
            }

            var thread = _threads.FirstOrDefault(candidate => candidate.Id == ParseInt(fields["thread_id"]));
            if (thread == null)
            {
                return Fail(replyType, 404, "That chat no longer exists.");
            }

            if (!thread.Participants.Contains(user.Id))
            {
                return Fail(replyType, 403, "You are not a member of that chat.");
            }

            switch (action)
            {
                case "messages":
                    // Reading a thread moves the reader's position to its latest message.
                    thread.ReadPositions[user.Id] = thread.LatestMessageId;
                    return (200, new DesktopChatMessagesResponse
                    {
                        Ok = true,
                        NotificationPreferences = user.NotificationPreferences ?? new(),
                        Messages = thread.Messages.Select(message => message.Message).Where(message => message.Id > ParseInt(fields["after_id"])).ToList()
                    });
                case "send":
                    var body = (fields["body"] ?? string.Empty).Trim();
                    if (body.Length == 0)
                    {
                        return Fail(replyType, 400, "The message is empty.");
                    }

                    var sent = new DesktopChatMessage
                    {
                        Id = _nextMessageId++,
                        ThreadId = thread.Id,
                        SenderName = user.Name,
                        Body = body,
                        CreatedAt = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss")
                    };
                    thread.Messages.Add((user.Id, sent));
                    thread.ReadPositions[user.Id] = sent.Id;
                    return (200, new DesktopChatActionResponse { Ok = true, ThreadId = thread.Id, MessageId = sent.Id });
                case "leave_thread":
                    if (thread.CreatorId == user.Id)
                    {
                        return Fail(replyType, 403, "The creator deletes a chat rather than leaving it.");
                    }

                    thread.Participants.Remove(user.Id);
                    thread.ReadPositions.Remove(user.Id);
                    return (200, new DesktopChatActionResponse { Ok = true, ThreadId = thread.Id });
                default:
                    if (thread.CreatorId != user.Id)
                    {
                        return Fail(replyType, 403, "Only the creator may delete a chat.");
                    }

                    _threads.Remove(thread);
                    return (200, new DesktopChatActionResponse { Ok = true, ThreadId = thread.Id });
            }
        }
    }

    private (int, object) CreateThread(StandInUser user, NameValueCollection fields)
    {
        var type = fields["thread_type"] == "private" ? "private" : "group";
        var name = (fields["name"] ?? string.Empty).Trim();
        var others = (fields.GetValues("participant_ids[]") ?? []).Select(ParseInt).Where(id => id != user.Id).Distinct().ToList();
        var error = others.Any(id => _users.All(candidate => candidate.Id != id)) ? "A chosen member is not on the team."
            : type == "private" && others.Count != 1 ? "A private chat has exactly one other member."
            : type == "group" && others.Count == 0 ? "Pick at least one member."
            : type == "group" && name.Length == 0 ? "Enter a name for the group."
            : null;
        if (error != null)
        {
            return Fail(typeof(DesktopChatActionResponse), 400, error);
        }

        // Two people share one private chat; asking again opens the one they have.
        var thread = type == "private"
            ? _threads.FirstOrDefault(candidate => candidate.Type == "private" && candidate.Participants.Count == 2
                && candidate.Participants.Contains(user.Id) && candidate.Participants.Contains(others[0]))
            : null;
        if (thread == null)
        {
            thread = new ChatThread { Id = _nextThreadId++, Type = type, Name = type == "group" ? name : string.Empty, CreatorId = user.Id, Participants = [user.Id, .. others] };
            _threads.Add(thread);
        }

        return (200, new DesktopChatActionResponse { Ok = true, ThreadId = thread.Id });
    }

    private DesktopChatThread ThreadView(ChatThread thread, StandInUser user)
    {
        thread.ReadPositions.TryGetValue(user.Id, out var readUpTo);
        var otherName = thread.Participants.Where(id => id != user.Id).Select(id => _users.First(other => other.Id == id).Name).FirstOrDefault();
        return new DesktopChatThread
        {
            Id = thread.Id,
            ThreadType = thread.Type,
            DisplayName = thread.Type == "private" ? otherName ?? thread.Name : thread.Name,
            UnreadCount = thread.Messages.Count(message => message.Message.Id > readUpTo && message.SenderId != user.Id),
            LatestMessageId = thread.LatestMessageId,
            CanLeave = thread.CreatorId != user.Id,
            CanDelete = thread.CreatorId == user.Id
        };
    }

    private string? CheckDqfItem(NameValueCollection fields)
    {
        var driver = _drivers.FirstOrDefault(candidate => candidate.Id == ParseInt(fields["driver_id"]));
        return driver == null ? "That driver is not in DQF Management."
            : driver.Documents.Any(document => document.Id == ParseInt(fields["compliance_item_id"])) ? null
            : "That compliance item is not on the driver's DQF list.";
    }

    /// <summary>
    /// Keeps the photo as uploads/&lt;kind&gt;/&lt;id&gt;-&lt;file name&gt; and the other fields
    /// (the session token left out) as uploads/&lt;kind&gt;/&lt;id&gt;.json; ids follow the
    /// uploads already there.
    /// </summary>
    private (int, object) Upload(StandInUser user, HttpListenerRequest request, string kind, Type replyType, Func<NameValueCollection, string?> check, Func<int, object> confirm)
    {
        var parts = ReadMultipart(request);
        var fields = new NameValueCollection();
        foreach (var part in parts.Where(part => part.Value.FileName == null))
        {
            fields[part.Key] = Encoding.UTF8.GetString(part.Value.Body);
        }

        if (!parts.TryGetValue("photo", out var photo) || photo.Body.Length == 0)
        {
            return Fail(replyType, 400, "No photo was uploaded.");
        }

        var error = check(fields);
        if (error != null)
        {
            return Fail(replyType, 400, error);
        }

        lock (_lock)
        {
            var directory = Path.Combine(_dataDirectory, "uploads", kind);
            Directory.CreateDirectory(directory);
            var id = Directory.GetFiles(directory, "*.json").Length + 1;
            var fileName = id + "-" + Regex.Replace(Path.GetFileName(photo.FileName ?? string.Empty), @"[^\w.\-]", "_");
            File.WriteAllBytes(Path.Combine(directory, fileName), photo.Body);
            var record = fields.AllKeys.Where(key => key != "desktop_session_token").ToDictionary(key => key!, key => fields[key]);
            record["photo"] = fileName;
            record["uploaded_by"] = user.Email;
            File.WriteAllText(Path.Combine(directory, id + ".json"), JsonSerializer.Serialize(record, new JsonSerializerOptions { WriteIndented = true }));
            return (200, confirm(id));
        }
    }

    /// <summary>
    /// releases.json holds the feed's own "latest" entries plus "mandatory", with installer_url and
    /// each patch_url naming a file under the data folder; the newest release of the channel is
    /// sent with those made absolute and the sha256 and file_size of the files served.
    /// </summary>
    private DesktopUpdateResponse Feed(string channel)
    {
        var release = ReadData<List<JsonElement>>("releases.json")
            .Select(entry => (Info: entry.Deserialize<DesktopUpdateInfo>(JsonOptions)!, Mandatory: entry.TryGetProperty("mandatory", out var mandatory) && mandatory.GetBoolean()))
            .Where(entry => string.Equals(entry.Info.Channel, channel, StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(entry => Version.TryParse(entry.Info.Version, out var version) ? version : new Version(0, 0))
            .ThenByDescending(entry => entry.Info.BuildNumber)
            .FirstOrDefault();
        if (release.Info == null)
        {
            return new DesktopUpdateResponse { Ok = true, Message = $"No {channel} release is published." };
        }

        var installer = ServedFile(release.Info.InstallerUrl);
        return new DesktopUpdateResponse
        {
            Ok = true,
            UpdateAvailable = true,
            Mandatory = release.Mandatory,
            Latest = release.Info with
            {
                InstallerUrl = installer?.Url ?? string.Empty,
                Sha256 = installer?.Sha256 ?? string.Empty,
                FileSize = installer?.Size ?? 0,
                // A patch is offered only while its file is there to hash and serve.
                Patches = release.Info.Patches
                    .Select(patch => (Patch: patch, File: ServedFile(patch.PatchUrl)))
                    .Where(entry => entry.File != null)
                    .Select(entry => entry.Patch with { PatchUrl = entry.File!.Value.Url, Sha256 = entry.File.Value.Sha256, FileSize = entry.File.Value.Size, Channel = channel })
                    .ToList()
            }
        };
    }

    private (string Url, string Sha256, long Size)? ServedFile(string relativePath)
    {
        var path = Path.Combine(_dataDirectory, relativePath);
        if (string.IsNullOrWhiteSpace(relativePath) || !File.Exists(path))
        {
            return null;
        }

        using var sha = SHA256.Create();
        using var stream = File.OpenRead(path);
        var hash = BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", string.Empty).ToLowerInvariant();
        var url = _publicBase + UpdatePath + string.Join("/", relativePath.Replace('\\', '/').Split('/').Select(Uri.EscapeDataString));
        return (url, hash, stream.Length);
    }

    private static DesktopLoginUser LoginUser(StandInUser user)
    {
        return new DesktopLoginUser { Id = user.Id, Name = user.Name, Email = user.Email, Role = user.Role };
    }

    private static (int, object) Fail(Type replyType, int status, string error)
    {
        var reply = Activator.CreateInstance(replyType)!;
        replyType.GetProperty("Error")!.SetValue(reply, error);
        return (status, reply);
    }

    private T ReadData<T>(string fileName)
    {
        return JsonSerializer.Deserialize<T>(File.ReadAllText(Path.Combine(_dataDirectory, fileName)), JsonOptions)
            ?? throw new InvalidOperationException(fileName + " is empty.");
    }

    private static int ParseInt(string? value)
    {
        return int.TryParse(value, out var number) ? number : 0;
    }

    private static byte[] ReadBody(HttpListenerRequest request)
    {
        using var buffer = new MemoryStream();
        request.InputStream.CopyTo(buffer);
        return buffer.ToArray();
    }

    private static NameValueCollection ReadForm(HttpListenerRequest request)
    {
        return HttpUtility.ParseQueryString(Encoding.UTF8.GetString(ReadBody(request)));
    }

    /// <summary>
    /// multipart/form-data: the parts sit between "--boundary" lines; each has headers, a blank
    /// line and its bytes, which end with the CRLF before the next boundary. Latin-1 maps each byte
    /// to one char, so the photo's bytes come back unchanged.
    /// </summary>
    private static Dictionary<string, (string? FileName, byte[] Body)> ReadMultipart(HttpListenerRequest request)
    {
        var parts = new Dictionary<string, (string? FileName, byte[] Body)>();
        var boundary = Regex.Match(request.ContentType ?? string.Empty, "boundary=\"?([^\";]+)\"?").Groups[1].Value;
        var latin1 = Encoding.GetEncoding("ISO-8859-1");
        var body = latin1.GetString(ReadBody(request));
        foreach (var section in boundary.Length == 0 ? [] : body.Split(["--" + boundary], StringSplitOptions.None).Skip(1).ToArray())
        {
            var headerEnd = section.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            if (headerEnd < 0 || section.Length < headerEnd + 6)
            {
                continue;
            }

            var headers = section.Substring(0, headerEnd);
            var fileName = Regex.Match(headers, "[;\\s]filename=\"?([^\";\r\n]*)\"?");
            parts[Regex.Match(headers, "[;\\s]name=\"?([^\";\r\n]*)\"?").Groups[1].Value] = (
                fileName.Success ? fileName.Groups[1].Value : null,
                latin1.GetBytes(section.Substring(headerEnd + 4, section.Length - headerEnd - 6)));
        }

        return parts;
    }

    private sealed class ChatThread
    {
        public int Id { get; init; }
        public string Type { get; init; } = "group";
        public string Name { get; init; } = string.Empty;
        public int CreatorId { get; init; }
        public List<int> Participants { get; init; } = [];
        public List<(int SenderId, DesktopChatMessage Message)> Messages { get; } = [];
        public Dictionary<int, int> ReadPositions { get; } = new();
        public int LatestMessageId => Messages.Count == 0 ? 0 : Messages[Messages.Count - 1].Message.Id;
    }
}

public sealed record StandInUser
{
    [JsonPropertyName("id")]
    public int Id { get; init; }

    [JsonPropertyName("name")]
    public string Name { get; init; } = string.Empty;

    [JsonPropertyName("email")]
    public string Email { get; init; } = string.Empty;

    [JsonPropertyName("password")]
    public string Password { get; init; } = string.Empty;

    [JsonPropertyName("role")]
    public string Role { get; init; } = string.Empty;

    [JsonPropertyName("token")]
    public string Token { get; init; } = string.Empty;

    [JsonPropertyName("notification_preferences")]
    public DesktopNotificationPreferences? NotificationPreferences { get; init; }
}

public sealed record StandInDriver
{
    [JsonPropertyName("id")]
    public int Id { get; init; }

    [JsonPropertyName("name")]
    public string Name { get; init; } = string.Empty;

    [JsonPropertyName("documents")]
    public List<DesktopDqfDocumentOption> Documents { get; init; } = [];
}
