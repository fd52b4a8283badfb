/*
 * A dialog shows the latest desktop release and its notes, using the same update check the main
 * form makes. It loads when opened and again on Refresh. LoadReleaseNotesAsync disables Refresh
 * during the request, then shows either an error or the text FormatReleaseNotes builds from the
 * response. Controls are placed at fixed coordinates, and anchors let the notes box grow with the
 * window while the buttons stay in the bottom-right corner.
 */
using System.Text;

namespace TelteZo.Desktop;

public sealed class WhatsNewForm : Form
{
    /// <summary>
    /// Used both to build the API client and to show the manifest address after a successful load.
    /// </summary>
    private readonly DesktopServiceSettings _settings;
    private readonly RichTextBox _releaseNotes = new();
    private readonly Label _statusLabel = new();
    private readonly Button _refreshButton = new();
    private readonly Button _closeButton = new();

    public WhatsNewForm(DesktopServiceSettings settings)
    {
        _settings = settings;
        Text = "What's New in DTL Fleet Desktop";
        StartPosition = FormStartPosition.CenterParent;
        Size = new Size(760, 560);
        MinimumSize = new Size(640, 420);

        var title = new Label
        {
            AutoSize = false,
            Text = "What's New",
            Font = new Font("Segoe UI", 16f, FontStyle.Bold),
            Location = new Point(18, 16),
            Size = new Size(520, 34)
        };

        _statusLabel.AutoSize = false;
        _statusLabel.ForeColor = Color.DimGray;
        _statusLabel.Location = new Point(20, 54);
        _statusLabel.Size = new Size(700, 22);
        _statusLabel.Text = "Loading latest desktop release notes...";

        _releaseNotes.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        _releaseNotes.BackColor = SystemColors.Window;
        _releaseNotes.BorderStyle = BorderStyle.FixedSingle;
        _releaseNotes.Font = new Font("Consolas", 10f);
        _releaseNotes.Location = new Point(20, 86);
        _releaseNotes.ReadOnly = true;
        _releaseNotes.Size = new Size(706, 382);
        _releaseNotes.Text = "Loading latest desktop release notes...";

        _refreshButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        _refreshButton.Location = new Point(536, 482);
        _refreshButton.Size = new Size(92, 30);
        _refreshButton.Text = "Refresh";
        _refreshButton.UseVisualStyleBackColor = true;
        // Errors are caught inside LoadReleaseNotesAsync, so this async handler does not let
        // exceptions escape.
        _refreshButton.Click += async (_, _) => await LoadReleaseNotesAsync();

        _closeButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        // When the form is shown as a modal dialog, this DialogResult closes it without a Click
        // handler.
        _closeButton.DialogResult = DialogResult.OK;
        _closeButton.Location = new Point(640, 482);
        _closeButton.Size = new Size(86, 30);
        _closeButton.Text = "Close";
        _closeButton.UseVisualStyleBackColor = true;

        Controls.Add(title);
        Controls.Add(_statusLabel);
        Controls.Add(_releaseNotes);
        Controls.Add(_refreshButton);
        Controls.Add(_closeButton);
        // Pressing Enter also closes the dialog.
        AcceptButton = _closeButton;
        // The first load runs once the form is about to appear, not in the constructor.
        Load += async (_, _) => await LoadReleaseNotesAsync();
    }

    private async Task LoadReleaseNotesAsync()
    {
        // Refresh stays disabled until the finally block, so overlapping requests cannot write
        // into the same controls.
        _refreshButton.Enabled = false;
        _statusLabel.Text = "Checking latest desktop release notes...";
        _releaseNotes.Text = "Loading latest desktop release notes...";
        try
        {
            var api = new DesktopApiClient(_settings, null);
            var response = await api.CheckForUpdateAsync(
                DesktopAppVersion.CurrentVersion(),
                DesktopAppVersion.CurrentBuild(),
                CancellationToken.None);
            if (!response.Ok)
            {
                _statusLabel.Text = "Release notes could not be loaded.";
                _releaseNotes.Text = string.IsNullOrWhiteSpace(response.Error)
                    ? "The desktop release feed did not return readable update information."
                    : response.Error;
                return;
            }

            // On success the status line shows the manifest address the settings point to.
            _statusLabel.Text = _settings.UpdateManifestUri().ToString();
            _releaseNotes.Text = FormatReleaseNotes(response);
        }
        catch (Exception ex)
        {
            _statusLabel.Text = "Release notes could not be loaded.";
            _releaseNotes.Text = "Unable to load the desktop release feed: " + ex.Message;
        }
        finally
        {
            _refreshButton.Enabled = true;
        }
    }

    /// <summary>
    /// Builds plain text in this order: title, running and latest versions, channel, an optional
    /// publish date, status, the preferred package, then the notes.
    /// </summary>
    private static string FormatReleaseNotes(DesktopUpdateResponse response)
    {
        var latest = response.Latest;
        if (latest is null)
        {
            // A response can be Ok and still carry no release.
            return "No desktop release has been published yet.";
        }

        var builder = new StringBuilder();
        builder.AppendLine(latest.Title);
        builder.AppendLine($"Current app: {DesktopAppVersion.CurrentVersion()} build {DesktopAppVersion.CurrentBuild()}");
        builder.AppendLine($"Latest release: {latest.Version} build {latest.BuildNumber}");
        builder.AppendLine($"Channel: {latest.Channel}");
        if (!string.IsNullOrWhiteSpace(latest.PublishedAt))
        {
            builder.AppendLine($"Published: {latest.PublishedAt}");
        }

        // The status uses the server's UpdateAvailable flag, not a local version comparison.
        builder.AppendLine(response.UpdateAvailable ? "Status: Update available" : "Status: You are up to date");
        // Uses the same BestPatchFor choice as the main form's update check. A matching patch is
        // listed first, and the full installer line appears only when an installer URL exists.
        var patch = latest.BestPatchFor(DesktopAppVersion.CurrentVersion(), DesktopAppVersion.CurrentBuild());
        if (patch is not null)
        {
            builder.AppendLine($"Preferred package: Patch from {patch.FromVersion} build {patch.FromBuildNumber} to {patch.ToVersion} build {patch.ToBuildNumber}");
        }
        else if (!string.IsNullOrWhiteSpace(latest.InstallerUrl))
        {
            builder.AppendLine($"Preferred package: Full installer for {latest.Version} build {latest.BuildNumber}");
        }

        builder.AppendLine();
        builder.AppendLine("Release notes:");
        // Patch notes win when they are not blank. For example, a patch with empty Notes falls
        // back to latest.ReleaseNotes.
        var notes = patch is not null && !string.IsNullOrWhiteSpace(patch.Notes) ? patch.Notes : latest.ReleaseNotes;
        builder.AppendLine(string.IsNullOrWhiteSpace(notes)
            ? "No release notes were published for this desktop release."
            : notes.Trim());
        // TrimEnd removes the newline the last AppendLine added.
        return builder.ToString().TrimEnd();
    }
}
