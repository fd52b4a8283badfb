/*
 * Holds the portal URLs, the desktop header and user-agent values, and the rule for deciding which
 * URLs count as the app's own. IsInternalUrl is the single check used by the request, download and
 * popup handlers. NormalizeInternalUrl turns an accepted URL into an absolute Uri.
 */
namespace TelteZo.Desktop;

public static class DesktopBrowserPolicy
{
    public const string BaseUrl = "https://cloud.vehicle-portal.example";
    public const string HomeUrl = "https://cloud.vehicle-portal.example/admin/dashboard.php";
    public const string LoginUrl = "https://cloud.vehicle-portal.example/admin/login.php";
    public const string LogoutUrl = "https://cloud.vehicle-portal.example/admin/logout.php";
    public const string UserProfileUrl = "https://cloud.vehicle-portal.example/admin/profile.php";
    public const string SystemOperationsUrl = "https://cloud.vehicle-portal.example/system/index.php";
    public const string HelpCenterUrl = "https://help.vehicle-portal.example/";
    public const string DesktopRequestHeaderName = "X-PRIVETIX-Desktop-App";
    public const string DesktopRequestHeaderValue = "1";
    public const string DesktopUserAgentProduct = "TelteZoDesktop";

    public static string DesktopUserAgentSuffix()
    {
        return DesktopUserAgentProduct + "/" + DesktopAppVersion.CurrentVersion();
    }

    /// <summary>
    /// An agent that already carries the product token is only trimmed, so calling this repeatedly
    /// never adds the suffix twice. Null or blank input yields the suffix alone.
    /// </summary>
    public static string BuildDesktopUserAgent(string? baseUserAgent)
    {
        var suffix = DesktopUserAgentSuffix();
        if (string.IsNullOrWhiteSpace(baseUserAgent))
        {
            return suffix;
        }

        return baseUserAgent.Contains(DesktopUserAgentProduct + "/", StringComparison.OrdinalIgnoreCase)
            ? baseUserAgent.Trim()
            : baseUserAgent.Trim() + " " + suffix;
    }

    public static bool IsInternalUrl(string? url)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return false;
        }

        // Relative URLs are internal because they resolve against the portal. A scheme-relative
        // "//other.host/x" is excluded because it names its own host.
        if (Uri.TryCreate(url, UriKind.Relative, out _))
        {
            return !url.TrimStart().StartsWith("//", StringComparison.Ordinal);
        }

        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
        {
            return false;
        }

        // Only http and https URLs pass; other schemes such as file or mailto are outside.
        if (!string.Equals(uri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase)
            && !string.Equals(uri.Scheme, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // A trailing dot is removed and case ignored, so "App.vehicle-portal.example." passes.
        // "othervehicle-portal.example" fails because the suffix must start with a dot.
        var host = uri.Host.TrimEnd('.').ToLowerInvariant();
        return host == "vehicle-portal.example" || host.EndsWith(".vehicle-portal.example", StringComparison.Ordinal);
    }

    public static Uri NormalizeInternalUrl(string? url)
    {
        if (!IsInternalUrl(url))
        {
            // Calls with a URL that IsInternalUrl rejects throw instead of returning.
            throw new InvalidOperationException("Only PRIVETIX Fleet URLs can open inside this app.");
        }

        // Relative input is resolved against BaseUrl, so "/admin/profile.php" becomes the full
        // portal URL. It is checked first, as in IsInternalUrl, since Mono reads a leading "/" as
        // an absolute file path.
        return Uri.TryCreate(url, UriKind.Relative, out _)
            ? new Uri(new Uri(BaseUrl), url)
            : new Uri(url);
    }
}
