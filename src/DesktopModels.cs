/*
 * Records that System.Text.Json fills from the chat API's JSON, with each snake_case field mapped
 * to a property by JsonPropertyName. Initializers give lists, strings and nested preference
 * objects a non-null default when a field is absent from the JSON. The thread and user records
 * override ToString to produce display text.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace TelteZo.Desktop
{
    // ---------------- Chat API responses ----------------

    public sealed record DesktopChatThreadsResponse
    {
        /// <summary>
        /// Ok and Error are read together. Error defaults to an empty string, so a response without
        /// an error field leaves it empty rather than null.
        /// </summary>
        [JsonPropertyName("ok")]
        public bool Ok { get; init; }

        [JsonPropertyName("threads")]
        public List<DesktopChatThread> Threads { get; init; } = new();

        /// <summary>
        /// When the field is absent, the defaults of DesktopNotificationPreferences apply.
        /// </summary>
        [JsonPropertyName("notification_preferences")]
        public DesktopNotificationPreferences NotificationPreferences { get; init; } = new();

        [JsonPropertyName("error")]
        public string Error { get; init; } = string.Empty;
    }

    public sealed record DesktopChatMessagesResponse
    {
        [JsonPropertyName("ok")]
        public bool Ok { get; init; }

        [JsonPropertyName("messages")]
        public List<DesktopChatMessage> Messages { get; init; } = new();

        [JsonPropertyName("notification_preferences")]
        public DesktopNotificationPreferences NotificationPreferences { get; init; } = new();

        [JsonPropertyName("error")]
        public string Error { get; init; } = string.Empty;
    }

    /// <summary>
    /// Sound and both alert flags default to true, while the quiet-hours and not-viewing flags
    /// default to false. A partial or missing preferences object therefore leaves alerts on.
    /// </summary>
    public sealed record DesktopNotificationPreferences
    {
        [JsonPropertyName("chat_sound_enabled")]
        public bool ChatSoundEnabled { get; init; } = true;

        [JsonPropertyName("desktop_chat_alerts_enabled")]
        public bool DesktopChatAlertsEnabled { get; init; } = true;

        [JsonPropertyName("mobile_chat_alerts_enabled")]
        public bool MobileChatAlertsEnabled { get; init; } = true;

        /// <summary>
        /// Quiet hours being enabled and being active are separate flags that the server sends
        /// independently.
        /// </summary>
        [JsonPropertyName("chat_quiet_hours_enabled")]
        public bool ChatQuietHoursEnabled { get; init; }

        [JsonPropertyName("chat_quiet_hours_active")]
        public bool ChatQuietHoursActive { get; init; }

        [JsonPropertyName("chat_notify_when_not_viewing_chat")]
        public bool ChatNotifyWhenNotViewing { get; init; }
    }

    public sealed record DesktopChatActionResponse
    {
        [JsonPropertyName("ok")]
        public bool Ok { get; init; }

        /// <summary>
        /// Both ids stay 0 when the response omits them.
        /// </summary>
        [JsonPropertyName("message_id")]
        public int MessageId { get; init; }

        [JsonPropertyName("thread_id")]
        public int ThreadId { get; init; }

        [JsonPropertyName("error")]
        public string Error { get; init; } = string.Empty;
    }

    public sealed record DesktopChatUser
    {
        [JsonPropertyName("id")]
        public int Id { get; init; }

        [JsonPropertyName("name")]
        public string Name { get; init; } = string.Empty;

        [JsonPropertyName("email")]
        public string Email { get; init; } = string.Empty;

        [JsonPropertyName("role")]
        public string Role { get; init; } = string.Empty;

        public override string ToString()
        {
            // Falls back to Email when Name is null, empty or whitespace. If both are blank, the
            // result is an empty string.
            return string.IsNullOrWhiteSpace(Name) ? Email : Name;
        }
    }

    public sealed record DesktopChatThread
    {
        [JsonPropertyName("id")]
        public int Id { get; init; }

        [JsonPropertyName("thread_type")]
        public string ThreadType { get; init; } = string.Empty;

        [JsonPropertyName("display_name")]
        public string DisplayName { get; init; } = string.Empty;

        [JsonPropertyName("unread_count")]
        public int UnreadCount { get; init; }

        [JsonPropertyName("latest_message_id")]
        public int LatestMessageId { get; init; }

        [JsonPropertyName("can_leave")]
        public bool CanLeave { get; init; }

        [JsonPropertyName("can_delete")]
        public bool CanDelete { get; init; }

        public override string ToString()
        {
            // The count is appended only when positive. For example, "Sales" with 3 unread gives
            // "Sales (3)", and a blank name with 0 unread gives "Chat".
            string suffix = UnreadCount > 0 ? $" ({UnreadCount})" : string.Empty;
            return (string.IsNullOrWhiteSpace(DisplayName) ? "Chat" : DisplayName) + suffix;
        }
    }
}
