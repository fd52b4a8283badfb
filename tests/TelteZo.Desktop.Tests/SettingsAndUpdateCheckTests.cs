/*
 * Checks that settings saved from the main window come back on the next start, and that a missing
 * or damaged settings file loads as the defaults. It then checks the API client's update check
 * against a canned feed served through a fake HTTP handler, the choice of patch for the running
 * build, and how the service, login and manifest addresses come from the local-dev switch, API
 * path and channel. Only the first test opens a window; the rest work on settings objects and the
 * client directly.
 */
using System.Net;
using System.Text.Json;

namespace TelteZo.Desktop.Tests;

public class SettingsAndUpdateCheckTests
{
    [Fact]
    public void ServerSettingsAndLayoutSavedFromTheFormAreWhatTheNextStartShows()
    {
        Ui.Run(async () =>
        {
            // The profile key and slot title carry spaces and mixed case, so the check after the
            // reload shows the saved layout was normalized.
            var layout = new DesktopScreenLayout
            {
                Enabled = true,
                ProfileKey = " Dispatch ",
                Slots =
                [
                    new DesktopScreenSlot { Enabled = true, Title = " Map ", MonitorDeviceName = "DISPLAY2", RefreshIntervalSeconds = 30, Bounds = new DesktopWindowBounds(10, 20, 800, 600) }
                ]
            };
            // Both addresses point at local ports that the test never serves.
            using (var form = await Ui.OpenMainWindow(new DesktopServiceSettings { ServerUrl = "http://localhost:9", UpdateBaseUrl = "http://localhost:7" }))
            {
                // The layout is stored first, so the settings button must carry it over.
                Ui.Call(form, "SaveMultiScreenLayout", layout);
                Ui.Click(form, "serverSettingsToolStripMenuItem");
                Assert.True(Ui.Get<Panel>(form, "pnlServerSettings").Visible);
                // The surrounding spaces are trimmed when the value is saved, as the reloaded form
                // shows.
                Ui.Get<TextBox>(form, "txtServerUrl").Text = " http://fleet.example ";
                Ui.Get<TextBox>(form, "txtApiPath").Text = "fleet/api/";
                Ui.Get<CheckBox>(form, "chkUseLocalDev").Checked = true;
                Ui.Get<TextBox>(form, "txtLocalDevUrl").Text = "http://localhost:8";
                Ui.Get<TextBox>(form, "txtWorkstation").Text = "DOCK-7";
                Ui.Get<ComboBox>(form, "cboUpdateChannel").SelectedItem = "dev";
                Ui.Click(form, "btnSaveSettings");
                // With local dev on, the API base is the local-dev URL plus the API path, not the
                // server URL.
                Assert.Equal("API base: http://localhost:8/fleet/api/", Ui.Get<TextBox>(form, "txtResponse").Text);
            }

            // A new form reads the saved settings file, standing in for the next start.
            using var reloaded = new Form1();
            Assert.Equal("http://fleet.example", Ui.Get<TextBox>(reloaded, "txtServerUrl").Text);
            Assert.Equal("fleet/api/", Ui.Get<TextBox>(reloaded, "txtApiPath").Text);
            Assert.True(Ui.Get<CheckBox>(reloaded, "chkUseLocalDev").Checked);
            Assert.Equal("http://localhost:8", Ui.Get<TextBox>(reloaded, "txtLocalDevUrl").Text);
            Assert.Equal("DOCK-7", Ui.Get<TextBox>(reloaded, "txtWorkstation").Text);
            Assert.Equal("dev", Ui.Get<ComboBox>(reloaded, "cboUpdateChannel").SelectedItem);
            var settings = Ui.Get<DesktopServiceSettings>(reloaded, "_settings");
            // Comparing the serialized forms checks every field of the normalized layout at once.
            Assert.Equal(JsonSerializer.Serialize(layout.Normalized()), JsonSerializer.Serialize(settings.MultiScreenLayout));
            Assert.Equal("dispatch", settings.MultiScreenLayout.ProfileKey);
            // The update feed has no control; a feed set in the file survives a save from the form.
            Assert.Equal("http://localhost:7", settings.UpdateBaseUrl);
        });
    }

    [Theory]
    [InlineData(null)]
    [InlineData("{ \"serverUrl\": ")]
    [InlineData("null")]
    public void AMissingOrDamagedSettingsFileGivesTheDefaults(string? content)
    {
        var path = DesktopSettingsStore.SettingsPath();
        // Non-default values are saved first, so getting the defaults back proves the load ignored
        // the file and did not just find a default one.
        Ui.SaveSettings(new DesktopServiceSettings { ServerUrl = "http://other.example", UpdateChannel = "dev" });
        if (content is null)
        {
            File.Delete(path);
        }
        else
        {
            File.WriteAllText(path, content);
        }

        // Covers a deleted file, truncated JSON and a literal `null`, each expected to give
        // exactly `CreateDefault()`.
        Assert.Equal(JsonSerializer.Serialize(DesktopServiceSettings.CreateDefault()), JsonSerializer.Serialize(DesktopSettingsStore.Load()));
    }

    /// <summary>
    /// Answers every request with 200 and the given JSON, and records the last URI asked for.
    /// </summary>
    private sealed class Feed(string json) : HttpMessageHandler
    {
        public Uri? Asked { get; private set; }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Asked = request.RequestUri;
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(json) });
        }
    }

    [Theory]
    // Parts compare as numbers, and the build does not count while the versions differ.
    [InlineData("1.10.0", 1, "1.9.5", 99, true, "", true, true, "A desktop app update is available.")]
    // A shorter version is padded with zeros; a mandatory flag for the running release is dropped.
    [InlineData("1.2", 5, "1.2.0", 5, true, "", false, false, "Desktop app is current.")]
    [InlineData("1.2", 6, "1.2.0", 5, false, "Please update.", true, false, "Please update.")]
    [InlineData("1.2.0", 9, "1.3", 1, true, "Server note.", false, false, "Server note.")]
    public void UpdateCheckComparesTheFeedWithTheRunningRelease(
        string latest, int latestBuild, string current, int currentBuild, bool serverMandatory, string serverMessage,
        bool available, bool mandatory, string message)
    {
        var json = $$"""
            {"ok":true,"message":"{{serverMessage}}","update_available":true,"mandatory":{{(serverMandatory ? "true" : "false")}},
             "latest":{"version":"{{latest}}","build_number":{{latestBuild}} } }
            """;
        var feed = new Feed(json);
        var settings = new DesktopServiceSettings { UpdateBaseUrl = "http://updates.example/", UpdatePath = "desktop" };
        var client = new DesktopApiClient(settings, new HttpClient(feed));

        var result = client.CheckForUpdateAsync(current, currentBuild, CancellationToken.None).GetAwaiter().GetResult();

        // The manifest address is the update base, then the update path, then `release.json`.
        Assert.Equal(new Uri("http://updates.example/desktop/release.json"), feed.Asked);
        Assert.True(result.Ok);
        Assert.Equal(available, result.UpdateAvailable);
        Assert.Equal(mandatory, result.Mandatory);
        Assert.Equal(message, result.Message);
    }

    [Fact]
    public void OnlyThePatchFromTheRunningBuildToThisReleaseIsChosen()
    {
        // The from-version has spaces, so matching must trim it. Each variant below changes one of
        // the four fields, which leaves only the last entry matching.
        var fits = new DesktopUpdatePatchInfo { PatchUrl = "fits", FromVersion = " 1.0.0 ", FromBuildNumber = 10, ToVersion = "2.0.0", ToBuildNumber = 20 };
        var release = new DesktopUpdateInfo
        {
            Version = "2.0.0",
            BuildNumber = 20,
            Patches =
            [
                fits with { PatchUrl = "other build", FromBuildNumber = 9 },
                fits with { PatchUrl = "other release", ToVersion = "2.0.1" },
                fits with { PatchUrl = "other release build", ToBuildNumber = 21 },
                fits
            ]
        };

        Assert.Equal("fits", release.BestPatchFor("1.0.0", 10)?.PatchUrl);
        // A different running build or a different running version gives no patch.
        Assert.Null(release.BestPatchFor("1.0.0", 11));
        Assert.Null(release.BestPatchFor("1.0.1", 10));
    }

    [Theory]
    [InlineData(false, "https://fleet.example/", "api/desktop/", "dev", "https://fleet.example/api/desktop/", "dev.json")]
    [InlineData(true, "https://fleet.example", "/fleet//", " DEV ", "http://localhost:38080/fleet/", "dev.json")]
    [InlineData(false, "https://fleet.example", " ", "beta", "https://fleet.example/api/desktop/", "release.json")]
    public void ServiceAddressesFollowTheLocalDevSwitchApiPathAndChannel(
        bool useLocalDev, string serverUrl, string apiPath, string channel, string expectedBase, string expectedManifest)
    {
        var settings = new DesktopServiceSettings { UseLocalDevService = useLocalDev, ServerUrl = serverUrl, ApiPath = apiPath, UpdateChannel = channel };

        // The login address is always `login.php` under the effective base.
        Assert.Equal(new Uri(expectedBase), settings.EffectiveBaseUri());
        Assert.Equal(new Uri(expectedBase + "login.php"), settings.LoginUri());
        Assert.Equal(new Uri("https://app.teltezo.example/downloads/desktop/" + expectedManifest), settings.UpdateManifestUri());
    }
}
