/*
 * Wraps a desktop client's HTTP calls to its server: login, update checks, session-token
 * validation, chat, and scanned-document uploads. Every call builds a request from the shared
 * settings, sends it through one shared HttpClient, and deserializes the JSON body into a response
 * type. When the body deserializes to null, the method builds a failure object with Ok false, and
 * an error text that reports either an unreadable body or the HTTP status code. Every call except
 * login goes through AddDesktopAuthHeaders, which adds workstation, version and build headers and,
 * when a session token is present, the token. Update checks work out the UpdateAvailable and
 * Mandatory flags locally by comparing version strings and build numbers.
 */
using System.Net.Http.Headers;
using System.Text.Json;

namespace TelteZo.Desktop;

public sealed class DesktopApiClient
{
    /// <summary>
    /// Web defaults give camelCase property names and case-insensitive matching, so server fields
    /// such as "ok" or "error" bind to Ok and Error.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);
    private readonly DesktopServiceSettings _settings;
    private readonly HttpClient _httpClient;

    public DesktopApiClient(DesktopServiceSettings settings, HttpClient? httpClient = null)
    {
        _settings = settings;
        // When no client is passed in, one HttpClient is created here and shared by every call on
        // this instance.
        _httpClient = httpClient ?? new HttpClient();
    }

    /// <summary>
    /// Posts the credentials as a form and returns whatever the server's JSON says. A non-success
    /// status with a readable JSON body is returned as parsed, so callers must check Ok or Error
    /// rather than rely on the status code.
    /// </summary>
    public async Task<DesktopLoginResponse> LoginAsync(DesktopLoginRequest request, CancellationToken cancellationToken)
    {
        // A blank workstation name falls back to the machine name, so the server always receives a
        // value in that field.
        using var content = new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["email"] = request.Email,
            ["password"] = request.Password,
            ["workstation_name"] = string.IsNullOrWhiteSpace(request.WorkstationName) ? Environment.MachineName : request.WorkstationName,
            ["app_version"] = DesktopAppVersion.CurrentVersion()
        });

        // Login sends no telemetry or auth headers, because no session token exists yet at this
        // point.
        using var response = await _httpClient.PostAsync(_settings.LoginUri(), content, cancellationToken);
        var body = await response.Content.ReadAsStringAsync(cancellationToken);
        // Deserialize returns null only for a JSON null literal. An empty or malformed body throws
        // JsonException, which propagates to the caller instead of producing the fallback below.
        var parsed = JsonSerializer.Deserialize<DesktopLoginResponse>(body, JsonOptions);
        if (parsed != null)
        {
            return parsed;
        }

        // The fallback reports "Unreadable" when the status was 2xx, and otherwise reports the
        // numeric status, for example "Server returned HTTP 502.".
        return new DesktopLoginResponse
        {
            Ok = false,
            Error = response.IsSuccessStatusCode ? "Unreadable server response." : $"Server returned HTTP {(int)response.StatusCode}."
        };
    }

    /// <summary>
    /// Asks the server for the latest release, then replaces the server's UpdateAvailable flag with
    /// a local comparison against the running version and build.
    /// </summary>
    public async Task<DesktopUpdateResponse> CheckForUpdateAsync(string currentVersion, int currentBuild, CancellationToken cancellationToken)
    {
        using var response = await _httpClient.GetAsync(_settings.VersionUri(currentVersion, currentBuild), cancellationToken);
        var body = await response.Content.ReadAsStringAsync(cancellationToken);
        var parsed = JsonSerializer.Deserialize<DesktopUpdateResponse>(body, JsonOptions);
        if (parsed != null)
        {
            // With no Latest entry there is nothing to compare, so the server's flags and message
            // are returned unchanged.
            if (parsed.Latest == null)
            {
                return parsed;
            }

            // A positive result means the server's release is newer. For example, latest "1.10.2"
            // against current "1.9" compares 10 with 9 at the second position and reports an
            // update.
            var updateAvailable = CompareDesktopVersions(parsed.Latest.Version, parsed.Latest.BuildNumber, currentVersion, currentBuild) > 0;
            var message = string.IsNullOrWhiteSpace(parsed.Message)
                ? updateAvailable ? "A desktop app update is available." : "Desktop app is current."
                : parsed.Message;
            // The Mandatory flag is kept only when an update is actually available, so a mandatory
            // flag on an equal or older release is cleared. A server message takes priority over
            // the default texts.
            return parsed with { UpdateAvailable = updateAvailable, Mandatory = updateAvailable && parsed.Mandatory, Message = message };
        }

        return new DesktopUpdateResponse
        {
            Ok = false,
            Error = response.IsSuccessStatusCode ? "Unreadable update response." : $"Server returned HTTP {(int)response.StatusCode}."
        };
    }

    /// <summary>
    /// Compares the numeric parts position by position, treating missing parts as 0, and compares
    /// builds only when all parts are equal. For example, "2.0" against "2.0.0" gives [2,0] against
    /// [2,0,0], which is equal after padding. Builds 15 and 12 then give a positive result.
    /// </summary>
    private static int CompareDesktopVersions(string latestVersion, int latestBuild, string currentVersion, int currentBuild)
    {
        var latestParts = ParseVersionParts(latestVersion);
        var currentParts = ParseVersionParts(currentVersion);
        var max = Math.Max(latestParts.Length, currentParts.Length);
        for (var index = 0; index < max; index++)
        {
            var latestPart = index < latestParts.Length ? latestParts[index] : 0;
            var currentPart = index < currentParts.Length ? currentParts[index] : 0;
            var compare = latestPart.CompareTo(currentPart);
            if (compare != 0)
            {
                return compare;
            }
        }

        // Negative build numbers are treated as 0, so -1 and 0 count as the same build.
        return Math.Max(0, latestBuild).CompareTo(Math.Max(0, currentBuild));
    }

    private static int[] ParseVersionParts(string version)
    {
        // A blank version counts as 0.0.0, so it is older than any version with a positive part.
        if (string.IsNullOrWhiteSpace(version)) return [0, 0, 0];
        // Splits on dot, dash, plus and underscore, and turns parts that are not numbers into 0.
        // Only the first four parts are kept. For example, "1.2.3-beta+7" becomes [1,2,3,0], and
        // "v1.2" becomes [0,2].
        return version
            .Split(['.', '-', '+', '_'], StringSplitOptions.RemoveEmptyEntries)
            .Select(part => int.TryParse(part, out var value) ? Math.Max(0, value) : 0)
            .Take(4)
            .ToArray();
    }

    /// <summary>
    /// Posts the token with the auth headers and no body. The server's answer decides validity, and
    /// the same null-body fallback as login applies.
    /// </summary>
    public async Task<DesktopTokenStatusResponse> ValidateTokenAsync(string token, CancellationToken cancellationToken)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, _settings.TokenStatusUri());
        AddDesktopAuthHeaders(request, token);

        using var response = await _httpClient.SendAsync(request, cancellationToken);
        var body = await response.Content.ReadAsStringAsync(cancellationToken);
        var parsed = JsonSerializer.Deserialize<DesktopTokenStatusResponse>(body, JsonOptions);
        if (parsed != null)
        {
            return parsed;
        }

        return new DesktopTokenStatusResponse
        {
            Ok = false,
            Error = response.IsSuccessStatusCode ? "Unreadable token status response." : $"Server returned HTTP {(int)response.StatusCode}."
        };
    }

    /// <summary>
    /// Both chat list calls are authenticated GETs that differ only in the action name given to
    /// ChatUri and in the fallback text.
    /// </summary>
    public async Task<DesktopChatTeamUsersResponse> GetChatTeamUsersAsync(string sessionToken, CancellationToken cancellationToken)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, _settings.ChatUri("team_users"));
        AddDesktopAuthHeaders(request, sessionToken);
        return await SendJsonAsync<DesktopChatTeamUsersResponse>(request, "Unreadable chat users response.", cancellationToken);
    }

    public async Task<DesktopChatThreadsResponse> GetChatThreadsAsync(string sessionToken, CancellationToken cancellationToken)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, _settings.ChatUri("threads"));
        AddDesktopAuthHeaders(request, sessionToken);
        return await SendJsonAsync<DesktopChatThreadsResponse>(request, "Unreadable chat threads response.", cancellationToken);
    }

    public async Task<DesktopChatMessagesResponse> GetChatMessagesAsync(string sessionToken, int threadId, int afterId, CancellationToken cancellationToken)
    {
        // The two parameters are appended with a leading ampersand, so the URI is only well formed
        // when ChatUri already returns a query string. Negative ids are sent as 0. An afterId of 0
        // asks for messages from the start of the thread.
        var uri = new Uri(_settings.ChatUri("messages").ToString()
            + "&thread_id=" + Math.Max(0, threadId)
            + "&after_id=" + Math.Max(0, afterId));
        using var request = new HttpRequestMessage(HttpMethod.Get, uri);
        AddDesktopAuthHeaders(request, sessionToken);
        return await SendJsonAsync<DesktopChatMessagesResponse>(request, "Unreadable chat messages response.", cancellationToken);
    }

    public async Task<DesktopChatActionResponse> SendChatMessageAsync(string sessionToken, int threadId, string body, CancellationToken cancellationToken)
    {
        // A null body is sent as an empty string, and a negative thread id is sent as 0. Any
        // further validation is left to the server.
        using var request = new HttpRequestMessage(HttpMethod.Post, _settings.ChatUri("send"))
        {
            Content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["thread_id"] = Math.Max(0, threadId).ToString(),
                ["body"] = body ?? string.Empty
            })
        };
        AddDesktopAuthHeaders(request, sessionToken);
        return await SendJsonAsync<DesktopChatActionResponse>(request, "Unreadable chat send response.", cancellationToken);
    }

    public async Task<DesktopChatActionResponse> CreateChatThreadAsync(string sessionToken, string threadType, string name, IEnumerable<int> participantIds, CancellationToken cancellationToken)
    {
        // Any thread type other than "private", in any letter case, becomes "group". For example,
        // "Private" becomes "private", while "direct" or null becomes "group".
        var pairs = new List<KeyValuePair<string, string>>
        {
            new("thread_type", string.Equals(threadType, "private", StringComparison.OrdinalIgnoreCase) ? "private" : "group"),
            new("name", name ?? string.Empty)
        };
        // Ids that are zero or negative are dropped and duplicates are removed. Each remaining id
        // is sent under the repeated key "participant_ids[]", so [3, 0, 3, 7] sends 3 and 7.
        foreach (var id in participantIds.Where(id => id > 0).Distinct())
        {
            pairs.Add(new KeyValuePair<string, string>("participant_ids[]", id.ToString()));
        }

        using var request = new HttpRequestMessage(HttpMethod.Post, _settings.ChatUri("create_thread"))
        {
            Content = new FormUrlEncodedContent(pairs)
        };
        AddDesktopAuthHeaders(request, sessionToken);
        return await SendJsonAsync<DesktopChatActionResponse>(request, "Unreadable chat create response.", cancellationToken);
    }

    public async Task<DesktopChatActionResponse> LeaveChatThreadAsync(string sessionToken, int threadId, CancellationToken cancellationToken)
    {
        return await PostChatThreadActionAsync(sessionToken, "leave_thread", threadId, cancellationToken);
    }

    public async Task<DesktopChatActionResponse> DeleteChatThreadAsync(string sessionToken, int threadId, CancellationToken cancellationToken)
    {
        return await PostChatThreadActionAsync(sessionToken, "delete_thread", threadId, cancellationToken);
    }

    /// <summary>
    /// Shared by leave and delete. Both post just the thread id, clamped to 0 or more, to the chat
    /// action named by the caller.
    /// </summary>
    private async Task<DesktopChatActionResponse> PostChatThreadActionAsync(string sessionToken, string action, int threadId, CancellationToken cancellationToken)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, _settings.ChatUri(action))
        {
            Content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["thread_id"] = Math.Max(0, threadId).ToString()
            })
        };
        AddDesktopAuthHeaders(request, sessionToken);
        return await SendJsonAsync<DesktopChatActionResponse>(request, "Unreadable chat action response.", cancellationToken);
    }

    /// <summary>
    /// Generic form of the send, read and deserialize steps, used by the chat calls. T needs a
    /// parameterless constructor so that a failure object can be built when the body deserializes
    /// to null.
    /// </summary>
    private async Task<T> SendJsonAsync<T>(HttpRequestMessage request, string unreadableMessage, CancellationToken cancellationToken) where T : class, new()
    {
        using var response = await _httpClient.SendAsync(request, cancellationToken);
        var body = await response.Content.ReadAsStringAsync(cancellationToken);
        var parsed = JsonSerializer.Deserialize<T>(body, JsonOptions);
        if (parsed != null)
        {
            return parsed;
        }

        // The Ok and Error properties are found by name through reflection. A response type that
        // lacks either one simply leaves that property unset on the failure object.
        var errorProperty = typeof(T).GetProperty("Error");
        var okProperty = typeof(T).GetProperty("Ok");
        var failure = new T();
        okProperty?.SetValue(failure, false);
        errorProperty?.SetValue(failure, response.IsSuccessStatusCode ? unreadableMessage : $"Server returned HTTP {(int)response.StatusCode}.");
        return failure;
    }

    /// <summary>
    /// Sends the scanned image as a multipart form. The session token goes both in the form field
    /// and in the auth headers.
    /// </summary>
    public async Task<DesktopFuelReceiptUploadResponse> UploadFuelReceiptAsync(string sessionToken, DesktopFuelReceiptUploadRequest request, CancellationToken cancellationToken)
    {
        using var imageContent = new ByteArrayContent(request.ImageBytes);
        // A blank content type defaults to image/png, whatever the bytes actually contain.
        imageContent.Headers.ContentType = new MediaTypeHeaderValue(string.IsNullOrWhiteSpace(request.ContentType) ? "image/png" : request.ContentType);

        // The default file name applies only to the uploaded part's file name. The
        // "source_document" field carries the original name, which may be empty. Page number and
        // total pages are raised to at least 1.
        using var content = new MultipartFormDataContent
        {
            { imageContent, "photo", string.IsNullOrWhiteSpace(request.FileName) ? "fuel-receipt.png" : request.FileName },
            { new StringContent(sessionToken ?? string.Empty), "desktop_session_token" },
            { new StringContent(request.FileName ?? string.Empty), "source_document" },
            { new StringContent(request.ScannerName ?? string.Empty), "scanner_name" },
            { new StringContent(request.ScanMode ?? string.Empty), "scan_mode" },
            { new StringContent(request.ScanBatchId ?? string.Empty), "scan_batch_id" },
            { new StringContent(Math.Max(1, request.PageNumber).ToString()), "page_number" },
            { new StringContent(Math.Max(1, request.TotalPages).ToString()), "total_pages" }
        };

        using var httpRequest = new HttpRequestMessage(HttpMethod.Post, _settings.FuelReceiptUploadUri())
        {
            Content = content
        };
        // A null token becomes an empty string, so only the telemetry headers are added in that
        // case.
        AddDesktopAuthHeaders(httpRequest, sessionToken ?? string.Empty);

        using var response = await _httpClient.SendAsync(httpRequest, cancellationToken);
        var body = await response.Content.ReadAsStringAsync(cancellationToken);
        var parsed = JsonSerializer.Deserialize<DesktopFuelReceiptUploadResponse>(body, JsonOptions);
        if (parsed != null)
        {
            return parsed;
        }

        return new DesktopFuelReceiptUploadResponse
        {
            Ok = false,
            Error = response.IsSuccessStatusCode ? "Unreadable receipt upload response." : $"Server returned HTTP {(int)response.StatusCode}."
        };
    }

    /// <summary>
    /// Same multipart layout as the fuel receipt upload, plus a fixed "invoice_type" of
    /// "inventory", sent to the invoice-receiving endpoint.
    /// </summary>
    public async Task<DesktopInvoiceReceivingUploadResponse> UploadInvoiceImageAsync(string sessionToken, DesktopInvoiceReceivingUploadRequest request, CancellationToken cancellationToken)
    {
        using var imageContent = new ByteArrayContent(request.ImageBytes);
        imageContent.Headers.ContentType = new MediaTypeHeaderValue(string.IsNullOrWhiteSpace(request.ContentType) ? "image/png" : request.ContentType);

        using var content = new MultipartFormDataContent
        {
            { imageContent, "photo", string.IsNullOrWhiteSpace(request.FileName) ? "invoice.png" : request.FileName },
            { new StringContent(sessionToken ?? string.Empty), "desktop_session_token" },
            { new StringContent(request.FileName ?? string.Empty), "source_document" },
            { new StringContent("inventory"), "invoice_type" },
            { new StringContent(request.ScannerName ?? string.Empty), "scanner_name" },
            { new StringContent(request.ScanMode ?? string.Empty), "scan_mode" },
            { new StringContent(request.ScanBatchId ?? string.Empty), "scan_batch_id" },
            { new StringContent(Math.Max(1, request.PageNumber).ToString()), "page_number" },
            { new StringContent(Math.Max(1, request.TotalPages).ToString()), "total_pages" }
        };

        using var httpRequest = new HttpRequestMessage(HttpMethod.Post, _settings.InvoiceReceivingUploadUri())
        {
            Content = content
        };
        AddDesktopAuthHeaders(httpRequest, sessionToken ?? string.Empty);

        using var response = await _httpClient.SendAsync(httpRequest, cancellationToken);
        var body = await response.Content.ReadAsStringAsync(cancellationToken);
        var parsed = JsonSerializer.Deserialize<DesktopInvoiceReceivingUploadResponse>(body, JsonOptions);
        if (parsed != null)
        {
            return parsed;
        }

        return new DesktopInvoiceReceivingUploadResponse
        {
            Ok = false,
            Error = response.IsSuccessStatusCode ? "Unreadable invoice upload response." : $"Server returned HTTP {(int)response.StatusCode}."
        };
    }

    /// <summary>
    /// Reuses the invoice upload with the same fields, so inventory receipts reach the server as
    /// invoice uploads of type "inventory".
    /// </summary>
    public async Task<DesktopInventoryReceiptUploadResponse> UploadInventoryReceiptAsync(string sessionToken, DesktopInventoryReceiptUploadRequest request, CancellationToken cancellationToken)
    {
        var response = await UploadInvoiceImageAsync(
            sessionToken,
            new DesktopInvoiceReceivingUploadRequest(
                request.FileName,
                request.ContentType,
                request.ImageBytes,
                request.ScannerName,
                request.ScanMode,
                request.ScanBatchId,
                request.PageNumber,
                request.TotalPages),
            cancellationToken);

        // Copies only these six fields from the invoice response. Any other data on that response
        // is not carried over.
        return new DesktopInventoryReceiptUploadResponse
        {
            Ok = response.Ok,
            LinkedRecordType = response.LinkedRecordType,
            LinkedRecordId = response.LinkedRecordId,
            ReceiptId = response.ReceiptId,
            Message = response.Message,
            Error = response.Error
        };
    }

    /// <summary>
    /// Adds the driver, compliance item and label fields to the usual scan fields. Negative ids are
    /// sent as 0, and a blank label is sent as an empty string.
    /// </summary>
    public async Task<DesktopDqfDocumentUploadResponse> UploadDqfDocumentAsync(string sessionToken, DesktopDqfDocumentUploadRequest request, CancellationToken cancellationToken)
    {
        using var imageContent = new ByteArrayContent(request.ImageBytes);
        imageContent.Headers.ContentType = new MediaTypeHeaderValue(string.IsNullOrWhiteSpace(request.ContentType) ? "image/png" : request.ContentType);

        using var content = new MultipartFormDataContent
        {
            { imageContent, "photo", string.IsNullOrWhiteSpace(request.FileName) ? "dqf-document.png" : request.FileName },
            { new StringContent(sessionToken ?? string.Empty), "desktop_session_token" },
            { new StringContent(request.FileName ?? string.Empty), "source_document" },
            { new StringContent(request.ScannerName ?? string.Empty), "scanner_name" },
            { new StringContent(request.ScanMode ?? string.Empty), "scan_mode" },
            { new StringContent(request.ScanBatchId ?? string.Empty), "scan_batch_id" },
            { new StringContent(Math.Max(1, request.PageNumber).ToString()), "page_number" },
            { new StringContent(Math.Max(1, request.TotalPages).ToString()), "total_pages" },
            { new StringContent(Math.Max(0, request.DriverId).ToString()), "driver_id" },
            { new StringContent(Math.Max(0, request.ComplianceItemId).ToString()), "compliance_item_id" },
            { new StringContent(request.DocumentLabel ?? string.Empty), "document_label" }
        };

        using var httpRequest = new HttpRequestMessage(HttpMethod.Post, _settings.DqfDocumentUploadUri())
        {
            Content = content
        };
        AddDesktopAuthHeaders(httpRequest, sessionToken ?? string.Empty);

        using var response = await _httpClient.SendAsync(httpRequest, cancellationToken);
        var body = await response.Content.ReadAsStringAsync(cancellationToken);
        var parsed = JsonSerializer.Deserialize<DesktopDqfDocumentUploadResponse>(body, JsonOptions);
        if (parsed != null)
        {
            return parsed;
        }

        return new DesktopDqfDocumentUploadResponse
        {
            Ok = false,
            Error = response.IsSuccessStatusCode ? "Unreadable DQF document upload response." : $"Server returned HTTP {(int)response.StatusCode}."
        };
    }

    /// <summary>
    /// Uses a GET on the same URI that uploads use for POST. The method alone tells the server this
    /// request asks for options.
    /// </summary>
    public async Task<DesktopDqfDocumentOptionsResponse> GetDqfDocumentOptionsAsync(string sessionToken, CancellationToken cancellationToken)
    {
        using var httpRequest = new HttpRequestMessage(HttpMethod.Get, _settings.DqfDocumentUploadUri());
        AddDesktopAuthHeaders(httpRequest, sessionToken ?? string.Empty);

        using var response = await _httpClient.SendAsync(httpRequest, cancellationToken);
        var body = await response.Content.ReadAsStringAsync(cancellationToken);
        var parsed = JsonSerializer.Deserialize<DesktopDqfDocumentOptionsResponse>(body, JsonOptions);
        if (parsed != null)
        {
            return parsed;
        }

        return new DesktopDqfDocumentOptionsResponse
        {
            Ok = false,
            Error = response.IsSuccessStatusCode ? "Unreadable DQF document options response." : $"Server returned HTTP {(int)response.StatusCode}."
        };
    }

    /// <summary>
    /// TryAddWithoutValidation skips header format checks. A blank workstation setting falls back
    /// to the machine name, while a set name is trimmed before it is sent.
    /// </summary>
    private void AddDesktopTelemetryHeaders(HttpRequestMessage request)
    {
        request.Headers.TryAddWithoutValidation("X-PRIVETIX-Desktop-Workstation", string.IsNullOrWhiteSpace(_settings.WorkstationName) ? Environment.MachineName : _settings.WorkstationName.Trim());
        request.Headers.TryAddWithoutValidation("X-PRIVETIX-Desktop-Version", DesktopAppVersion.CurrentVersion());
        request.Headers.TryAddWithoutValidation("X-PRIVETIX-Desktop-Build", DesktopAppVersion.CurrentBuild().ToString());
    }

    /// <summary>
    /// Adds the telemetry headers on every call, even when no token is given.
    /// </summary>
    private void AddDesktopAuthHeaders(HttpRequestMessage request, string sessionToken)
    {
        AddDesktopTelemetryHeaders(request);
        // A blank token adds no auth headers at all. A present token is sent both as a Bearer
        // Authorization header and in a custom session header.
        if (!string.IsNullOrWhiteSpace(sessionToken))
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", sessionToken);
            request.Headers.TryAddWithoutValidation("X-Desktop-Session-Token", sessionToken);
        }
    }
}
