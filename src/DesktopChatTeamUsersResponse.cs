/*
 * Holds a JSON reply about chat team users: an ok flag, the list of users, and an error message.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;

namespace TelteZo.Desktop;

public sealed record DesktopChatTeamUsersResponse
{
    [JsonPropertyName("ok")]
    public bool Ok { get; init; }

    [JsonPropertyName("users")]
    public List<DesktopChatUser> Users { get; init; } = new List<DesktopChatUser>();

    [JsonPropertyName("error")]
    public string Error { get; init; } = string.Empty;
}
