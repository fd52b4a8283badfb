/*
 * Drives the main window and its client against a local test server that runs over a fresh copy of
 * example data, covering website login, token validation, queued scan uploads, update checks,
 * release notes and update installs. Each test opens the form through `Open`, which can install a
 * user's token first and waits for the start-up update check to enable the install menu. The
 * form's private members are then called, read and clicked by name through `Ui`. Results are
 * checked in the form's controls, the app folder and the files the server writes under its data
 * directory. The constructor and `Dispose` both clear the installed token, upload queue and
 * updates folder, so no state carries between tests.
 */
using System.Drawing;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using CefSharp.WinForms;

namespace TelteZo.Desktop.Tests;

/// <summary>
/// xUnit creates a new instance for every test, so the cleanup below runs both before and after
/// each one.
/// </summary>
public class ServerJobTests : IDisposable
{
    private const string Sysop = "sysop@example.test";
    /// <summary>
    /// Relative to the server's data directory; it locates the served installer, and its file name
    /// is the name the download is checked under in the app's Updates folder.
    /// </summary>
    private const string Installer = "files/privetix-fleet-desktop-9.9.9-setup.exe";

    /// <summary>
    /// Two rows: the sysop login is remembered and shows the sysop menu, while the dispatcher login
    /// is not remembered and hides that menu.
    /// </summary>
    [Theory]
    [InlineData(Sysop, "sysop-pass", true, "Sam Sysop", true)]
    [InlineData("dispatch@example.test", "dispatch-pass", false, "Dana Dispatch", false)]
    public void WebsiteLoginInstallsTheTokenOpensTheHandoffAndFollowsTheRole(string email, string password, bool remember, string name, bool sysop)
    {
        Ui.Run(async () =>
        {
            using var server = new TestServer();
            // No email is passed, so no token is installed before the login and the login itself
            // must install one.
            using var form = await Open(server);

            // The fourth argument is the workstation name, which is checked in the saved settings
            // below.
            await Ui.CallAsync(form, "LoginToWebsiteAsync", email, password, "DOCK-1", remember);

            Assert.Equal("Connected", Ui.Get<Label>(form, "lblStatus").Text);
            Assert.Equal(Color.ForestGreen, Ui.Get<Label>(form, "lblLoginLight").BackColor);
            Assert.Equal("Welcome, " + name, Ui.Get<Label>(form, "lblWelcome").Text);
            Assert.Equal(sysop, Ui.Get<ToolStripMenuItem>(form, "sysopToolStripMenuItem").Available);
            var browser = (ChromiumWebBrowser)Ui.Get<Panel>(form, "browserHostPanel").Controls[0];
            // After login the embedded browser is sent to the handoff page with a one-time code,
            // not to the plain site.
            Assert.StartsWith(DesktopBrowserPolicy.BaseUrl + "/admin/desktop_handoff.php?code=", browser.Address);
            // The installed file keeps the token only in encrypted form.
            var installed = File.ReadAllText(DesktopTokenFile.InstalledPath());
            // The expected token comes from the server's token package for this email, so the
            // check ties the installed file to that user.
            var token = DesktopTokenFile.ParsePortablePackage(File.ReadAllBytes(server.TokenFile(email))).Token!;
            // The plain token must not appear in the installed file, yet `Load` must still return
            // it.
            Assert.DoesNotContain(token, installed);
            Assert.Equal(token, DesktopTokenFile.Load(DesktopTokenFile.InstalledPath()).Token);
            var settings = DesktopSettingsStore.Load();
            // The username is kept only when remember is set and is an empty string otherwise,
            // while the workstation name is stored in both rows.
            Assert.Equal((remember, remember ? email : string.Empty, "DOCK-1"), (settings.RememberLastUsername, settings.LastUsername, settings.WorkstationName));
        });
    }

    [Fact]
    public void AWrongPasswordIsReportedAndInstallsNothing()
    {
        Ui.Run(async () =>
        {
            using var server = new TestServer();
            using var form = await Open(server);

            // The login task is run while the message box it raises is closed, and the box's text
            // is returned.
            var text = await Ui.CloseMessageBox((Task)Ui.Call(form, "LoginToWebsiteAsync", Sysop, "wrong", "DOCK-1", false)!);

            // Mono paints the message box text, so the box is seen by its button; the reply's
            // error also goes to the response box.
            Assert.NotEmpty(text);
            Assert.Equal("The email or password is not correct.", Ui.Get<TextBox>(form, "txtResponse").Text);
            // A failed login leaves no token file behind, so the status and the sysop menu stay as
            // they were before login.
            Assert.False(File.Exists(DesktopTokenFile.InstalledPath()));
            Assert.Equal("No token installed", Ui.Get<Label>(form, "lblStatus").Text);
            Assert.False(Ui.Get<ToolStripMenuItem>(form, "sysopToolStripMenuItem").Available);
        });
    }

    [Theory]
    [InlineData(true, "Connected", "Welcome, Sam Sysop")]
    [InlineData(false, "Token failed", "")]
    public void AnImportedTokenIsValidatedByTheServer(bool known, string status, string welcome)
    {
        Ui.Run(async () =>
        {
            using var server = new TestServer();
            using var form = await Open(server);
            // The known row installs the sysop's real package; the other row installs a
            // well-formed package whose token the server does not know.
            if (known)
            {
                DesktopTokenFile.InstallFrom(server.TokenFile(Sysop));
            }
            else
            {
                InstallUnknownToken(server);
            }

            Ui.Click(form, "validateTokenToolStripMenuItem");
            // Validation runs in the background after the click, so the test waits until the
            // status leaves its interim text.
            await Ui.Until(() => Ui.Get<Label>(form, "lblStatus").Text != "Checking token...");

            Assert.Equal(status, Ui.Get<Label>(form, "lblStatus").Text);
            Assert.Equal(welcome, Ui.Get<Label>(form, "lblWelcome").Text);
            Assert.Equal(known, Ui.Get<ToolStripMenuItem>(form, "sysopToolStripMenuItem").Available);
            // A refused token brings the login panel back, and an accepted one keeps it hidden.
            Assert.Equal(!known, Ui.Get<Panel>(form, "pnlLogin").Visible);
            // A refused token's reason is shown; a token that validates closes the box with the panel.
            Assert.Equal(!known, Ui.Get<Panel>(form, "pnlServerUpdate").Visible);
            // For a known token the check is only that the text contains an empty string, which
            // always passes; the refusal row needs the server's reason.
            Assert.Contains(known ? string.Empty : "not recognised", Ui.Get<TextBox>(form, "txtResponse").Text);
        });
    }

    [Theory]
    [InlineData(DesktopUploadWorkflow.FuelReceipt)]
    [InlineData(DesktopUploadWorkflow.InvoiceReceiving)]
    [InlineData(DesktopUploadWorkflow.DqfDocument)]
    public void QueuedScansUploadAndKeepTheServersRecordId(DesktopUploadWorkflow workflow)
    {
        Ui.Run(async () =>
        {
            using var server = new TestServer();
            // The sysop token is installed before the window opens, so start-up validation already
            // sees it.
            using var form = await Open(server, Sysop);
            // The token validated at start, so the response box stays closed.
            Assert.False(Ui.Get<Panel>(form, "pnlServerUpdate").Visible);
            var item = new DesktopUploadQueueItem { Workflow = workflow };
            var documentId = 0;
            if (workflow == DesktopUploadWorkflow.DqfDocument)
            {
                // The driver and document come from the server's lists, as the scan takes them.
                await Ui.CallAsync(form, "OpenDqfDocumentsPanelAsync");
                Ui.Get<ComboBox>(form, "cboDqfDrivers").SelectedIndex = 1;
                Ui.Get<ComboBox>(form, "cboDqfDocumentTypes").SelectedIndex = 1;
                var option = (DesktopDqfDocumentOption)Ui.Call(form, "SelectedDqfDocumentOption")!;
                Assert.Equal((12, 104, "Blair Chen"), (option.DriverId, option.Id, option.DriverName));
                // `with` copies the template and fills in the DQF fields, so the queued pages
                // carry the same driver and label as the panel selection.
                item = item with { DriverId = option.DriverId, DocumentLabel = option.ItemLabel, DriverName = option.DriverName };
                documentId = option.Id;
            }

            // Two pages are queued; for the non-DQF workflows `documentId` stays 0, so both pages
            // carry compliance item 0.
            await Queue(form, item, documentId, documentId);
            await Ui.CallAsync(form, Names(workflow).Upload);

            var history = await Ui.Get<DesktopUploadQueue>(form, "_uploadQueue").HistoryAsync();
            Assert.All(history, entry => Assert.Equal(DesktopUploadQueueStatus.Uploaded, entry.Status));
            // The server numbers records from 1, so two uploads must come back as ids 1 and 2; `??
            // 0` turns a missing id into a failure instead of a skipped entry.
            Assert.Equal(new[] { 1, 2 }, history.Select(entry => entry.ServerRecordId ?? 0).OrderBy(id => id));
            // A finished upload also empties the form's in-memory pending list for that workflow.
            Assert.Empty(Ui.Get<List<DesktopUploadQueueItem>>(form, Names(workflow).Pending));
            var folder = Path.Combine(server.DataDirectory, "uploads", Names(workflow).Kind);
            foreach (var entry in history)
            {
                var id = entry.ServerRecordId;
                // The server stores each upload as `{id}-{FileName}`. An exact byte match proves
                // the CR, LF and zero bytes of the page crossed the multipart body unchanged.
                Assert.Equal(Page(entry.PageNumber), File.ReadAllBytes(Path.Combine(folder, $"{id}-{entry.FileName}")));
                var record = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path.Combine(folder, $"{id}.json")))!;
                if (workflow == DesktopUploadWorkflow.DqfDocument)
                {
                    // The server's record keeps every field as a string, so the ids are compared
                    // as "12" and "104", and document 104 carries the label MVR.
                    Assert.Equal(("12", "104", "MVR"), (record["driver_id"], record["compliance_item_id"], record["document_label"]));
                }
            }
        });
    }

    [Theory]
    // The middle page is the one refused, whichever way round the queue walks the pages.
    [InlineData(DesktopUploadWorkflow.DqfDocument, Sysop, "Uploaded Failed Pending", "That compliance item is not on the driver's DQF list.")]
    [InlineData(DesktopUploadWorkflow.FuelReceipt, null, "Failed Pending Pending", "The desktop session token is not recognised. Import a fresh token.")]
    public void ARefusedUploadMarksTheItemFailedAndStopsTheBatch(DesktopUploadWorkflow workflow, string? email, string statuses, string error)
    {
        Ui.Run(async () =>
        {
            using var server = new TestServer();
            using var form = await Open(server, email);
            if (email is null)
            {
                InstallUnknownToken(server);
            }

            // Three pages with compliance items 104, 101 and 103, all for driver 12.
            await Queue(form, new DesktopUploadQueueItem { Workflow = workflow, DriverId = 12 }, 104, 101, 103);
            // The queue order is read before the upload, because the upload empties this list.
            var order = Ui.Get<List<DesktopUploadQueueItem>>(form, Names(workflow).Pending).Select(entry => entry.Id).ToList();
            await Ui.CallAsync(form, Names(workflow).Upload);

            var history = (await Ui.Get<DesktopUploadQueue>(form, "_uploadQueue").HistoryAsync()).ToDictionary(entry => entry.Id);
            // Statuses are joined in queue order, so the DQF row reads "Uploaded Failed Pending":
            // the first page uploads, the second is refused, and the third is never tried.
            Assert.Equal(statuses, string.Join(" ", order.Select(id => history[id].Status)));
            // `Single` also requires that exactly one item in the batch is marked failed.
            Assert.Equal(error, history.Values.Single(entry => entry.Status == DesktopUploadQueueStatus.Failed).LastError);
            Assert.Contains("before an error", Ui.Get<TextBox>(form, "txtResponse").Text);
        });
    }

    [Fact]
    public async Task AnInventoryReceiptComesBackAsTheInvoiceRecord()
    {
        using var server = new TestServer();
        var client = new DesktopApiClient(server.Settings);

        var result = await client.UploadInventoryReceiptAsync("dev-token-sysop-0001",
            new DesktopInventoryReceiptUploadRequest("receipt.jpg", "image/jpeg", Page(1), "Dock scanner", "single", "inv-1", 1, 1), CancellationToken.None);

        Assert.True(result.Ok, result.Error);
        // An inventory receipt is filed as invoice receiving record 1 with receipt id 1, and the
        // stored JSON records that it came in as inventory.
        Assert.Equal(("invoice_receiving", 1, 1), (result.LinkedRecordType, result.LinkedRecordId, result.ReceiptId));
        var record = File.ReadAllText(Path.Combine(server.DataDirectory, "uploads", "invoice_receiving", "1.json"));
        Assert.Contains("\"inventory\"", record);
    }

    [Fact]
    public void UpdateCheckFollowsTheFeedAndEnablesTheInstall()
    {
        Ui.Run(async () =>
        {
            using var server = new TestServer();
            using var form = await Open(server);
            var menu = Ui.Get<ToolStripMenuItem>(form, "openUpdateInstallerToolStripMenuItem");
            var response = Ui.Get<TextBox>(form, "txtResponse");
            var releases = Path.Combine(server.DataDirectory, "releases.json");
            var feed = File.ReadAllText(releases);
            var current = DesktopAppVersion.CurrentVersion();
            var build = DesktopAppVersion.CurrentBuild();

            // Rewrites the feed so its latest release is the running version and build, which must
            // leave both install controls disabled.
            File.WriteAllText(releases, feed.Replace("\"9.9.9\"", $"\"{current}\"").Replace("\"build_number\": 9", $"\"build_number\": {build}"));
            Ui.Click(form, "checkUpdatesToolStripMenuItem");
            // The wait ends when the response names the running version and build.
            await Ui.Until(() => response.Text.Contains($"Version {current} build {build}."));
            Assert.False(menu.Enabled || Ui.Get<Button>(form, "btnOpenUpdate").Enabled);

            // Restoring the feed makes version 9.9.9 build 9 newer again, and both controls must
            // be enabled once the full-installer message appears.
            File.WriteAllText(releases, feed);
            Ui.Click(form, "checkUpdatesToolStripMenuItem");
            await Ui.Until(() => response.Text == "A desktop app update is available. Version 9.9.9 build 9 (full installer).");
            Assert.True(menu.Enabled && Ui.Get<Button>(form, "btnOpenUpdate").Enabled);
        });
    }

    [Fact]
    public void WhatsNewShowsTheReleaseNotes()
    {
        Ui.Run(async () =>
        {
            using var server = new TestServer();
            // The release notes form is opened on its own, with only the server settings, and not
            // through the main window.
            using var whatsNew = new WhatsNewForm(server.Settings);
            whatsNew.Show();
            var notes = Ui.Get<RichTextBox>(whatsNew, "_releaseNotes");

            // The notes load in the background, so the test waits for their heading before
            // checking the text.
            await Ui.Until(() => notes.Text.Contains("Release notes:"));

            Assert.Contains("Latest release: 9.9.9 build 9", notes.Text);
            Assert.Contains("Preferred package: Full installer for 9.9.9 build 9", notes.Text);
            Assert.Contains("Example release served by the API stand-in.", notes.Text);
        });
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void InstallDownloadsTheInstallerAndChecksItsSha256(bool tampered)
    {
        Ui.Run(async () =>
        {
            using var server = new TestServer();
            using var form = await Open(server);
            var served = Path.Combine(server.DataDirectory, Installer);
            if (tampered)
            {
                // The feed hashed the file at the check; a different file is served at the install.
                File.AppendAllText(served, "changed");
            }

            await Ui.CallAsync(form, "InstallUpdateAsync", false);

            var downloaded = Path.Combine(Ui.AppFolder, "Updates", Path.GetFileName(Installer));
            var response = Ui.Get<TextBox>(form, "txtResponse").Text;
            // Both rows end in a failure message. Only the tampered row names the hash mismatch,
            // and only the untampered row keeps the downloaded installer on disk.
            Assert.StartsWith("Update install failed: ", response);
            Assert.True(Ui.Get<ToolStripMenuItem>(form, "openUpdateInstallerToolStripMenuItem").Enabled);
            Assert.Equal(tampered, response.Contains("SHA-256 did not match"));
            Assert.Equal(!tampered, File.Exists(downloaded));
            if (!tampered)
            {
                // The kept download is byte-for-byte the served file, compared through the two
                // hashes.
                Assert.Equal(Sha256(File.ReadAllBytes(served)), Sha256(File.ReadAllBytes(downloaded)));
            }
        });
    }

    [Fact]
    public void InstallStagesThePatchForTheRunningBuild()
    {
        Ui.Run(async () =>
        {
            using var server = new TestServer();
            var releases = Path.Combine(server.DataDirectory, "releases.json");
            // Retargets the first release's first patch so it starts from the running version and
            // build, which makes it the patch chosen for this app.
            var feed = JsonNode.Parse(File.ReadAllText(releases))!;
            var patch = feed[0]!["patches"]![0]!;
            patch["from_version"] = DesktopAppVersion.CurrentVersion();
            patch["from_build_number"] = DesktopAppVersion.CurrentBuild();
            File.WriteAllText(releases, feed.ToJsonString());
            var content = Encoding.UTF8.GetBytes("patched");
            // The zip is written at the path the feed's `patch_url` names under the data
            // directory, so the server serves exactly this archive.
            var zip = Path.Combine(server.DataDirectory, (string)patch["patch_url"]!);
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                // The archive holds the new file under `files/` and a `patch.json` manifest that
                // lists its path without that prefix, with its hash and size.
                Write(archive, "files/docs/new.txt", content);
                Write(archive, "patch.json", Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new DesktopPatchManifest
                {
                    PatchSchema = 1,
                    Channel = "release",
                    FromVersion = DesktopAppVersion.CurrentVersion(),
                    FromBuildNumber = DesktopAppVersion.CurrentBuild(),
                    ToVersion = "9.9.9",
                    ToBuildNumber = 9,
                    Files = [new DesktopPatchFile { Path = "docs/new.txt", Sha256 = Sha256(content), Size = content.Length }]
                })));
            }

            using var form = await Open(server);
            Ui.Click(form, "checkUpdatesToolStripMenuItem");
            // A response ending in "(patch)." shows that the check picked the patch over the full
            // installer.
            await Ui.Until(() => Ui.Get<TextBox>(form, "txtResponse").Text.EndsWith("(patch)."));
            await Ui.CallAsync(form, "InstallUpdateAsync", false);

            // The patch is staged in a folder named after the zip, with `-stage` appended, inside
            // the app's Updates folder.
            var stage = Path.Combine(Ui.AppFolder, "Updates", Path.GetFileNameWithoutExtension(zip) + "-stage");
            Assert.Equal("patched", File.ReadAllText(Path.Combine(stage, "files", "docs", "new.txt")));
            // The staged folder gets both the extracted file and the script that applies it.
            Assert.True(File.Exists(Path.Combine(stage, "apply-patch.ps1")));
            // Mono has no powershell to start the script with, and the failure is reported.
            Assert.StartsWith("Update install failed: ", Ui.Get<TextBox>(form, "txtResponse").Text);
        });
    }

    public ServerJobTests() => Dispose();

    /// <summary>
    /// Each test starts and leaves without an installed token, queue or downloaded update.
    /// </summary>
    public void Dispose()
    {
        // `File.Delete` does nothing for a missing file but throws when the directory is missing,
        // so the app folder is created first.
        Directory.CreateDirectory(Ui.AppFolder);
        File.Delete(DesktopTokenFile.InstalledPath());
        // Only the folders that exist are deleted, each with all of its contents.
        foreach (var folder in new[] { "UploadQueue", "Updates" }.Select(name => Path.Combine(Ui.AppFolder, name)).Where(Directory.Exists))
        {
            Directory.Delete(folder, true);
        }
    }

    /// <summary>
    /// A main window on the stand-in, past its start-up steps: the last one, the update check,
    /// finds the stand-in's newer release. The user's token is installed first when one is named.
    /// </summary>
    private static async Task<Form1> Open(TestServer server, string? email = null)
    {
        if (email is not null)
        {
            // The token is installed before the window opens, so the window's start-up steps run
            // with it already in place.
            server.InstallToken(email);
        }

        var form = await Ui.OpenMainWindow(server.Settings);
        // Waits for the last start-up step to enable the install menu, so the tests begin after
        // start-up has finished.
        await Ui.Until(() => Ui.Get<ToolStripMenuItem>(form, "openUpdateInstallerToolStripMenuItem").Enabled);
        return form;
    }

    private static void InstallUnknownToken(TestServer server)
    {
        // Builds a version 2 package for a user with an unknown token and this server's URL, then
        // installs its text as an import would, so only the token itself can cause a refusal.
        DesktopTokenFile.InstallPackageContent(Encoding.ASCII.GetString(DesktopTokenFile.CreatePortablePackage(
            $$"""{"type":"privetix_desktop_token","version":2,"server_url":"{{server.Url}}","api_path":"/api/desktop","user_email":"nobody@example.test","token":"unknown-token"}""")));
    }

    /// <summary>
    /// Queues one page per compliance item, as a scan does, and reloads the form's lists.
    /// </summary>
    private static async Task Queue(Form1 form, DesktopUploadQueueItem template, params int[] complianceItems)
    {
        // Pages are numbered from 1, and page n takes the compliance item at index n - 1, so
        // `Queue(form, t, 104, 101, 103)` gives page 2 item 101.
        for (var page = 1; page <= complianceItems.Length; page++)
        {
            // Each page is written to a uniquely named file, so the queued copies never clash
            // across tests or pages.
            var file = Path.Combine(Ui.Root, Guid.NewGuid().ToString("N") + ".jpg");
            File.WriteAllBytes(file, Page(page));
            await Ui.Get<DesktopUploadQueue>(form, "_uploadQueue").EnqueueAsync(template with
            {
                FilePath = file,
                FileName = $"page{page}.jpg",
                ContentType = "image/jpeg",
                ScannerName = "Dock scanner",
                ScanBatchId = "batch-1",
                PageNumber = page,
                TotalPages = complianceItems.Length,
                ComplianceItemId = complianceItems[page - 1],
                CreatedAt = DateTimeOffset.UtcNow.AddSeconds(page)
            }, CancellationToken.None);
        }

        // The form's pending lists are reloaded from the queue; the upload methods and the
        // `Pending` checks use those lists.
        await Ui.CallAsync(form, "ReloadUploadQueuesAsync");
    }

    /// <summary>
    /// Maps a workflow to its upload method, its pending-list field and the server's upload folder;
    /// any workflow other than the first two maps to the DQF names.
    /// </summary>
    private static (string Upload, string Pending, string Kind) Names(DesktopUploadWorkflow workflow) => workflow switch
    {
        DesktopUploadWorkflow.FuelReceipt => ("UploadFuelReceiptScansAsync", "_pendingFuelReceiptScans", "fuel_receipts"),
        DesktopUploadWorkflow.InvoiceReceiving => ("UploadInvoiceScansAsync", "_pendingInvoiceScans", "invoice_receiving"),
        _ => ("UploadDqfScansAsync", "_pendingDqfScans", "dqf_documents")
    };

    // Binary page bytes, with CR, LF and zero bytes, so a damaged multipart body shows.
    private static byte[] Page(int page) => [0xFF, 0xD8, (byte)page, 0, 13, 10, 0x2D, 0x2D, 0xFF, 0xD9];

    /// <summary>
    /// Lowercase hex, the same form the patch manifest carries.
    /// </summary>
    private static string Sha256(byte[] bytes) => Convert.ToHexString(SHA256.HashData(bytes)).ToLowerInvariant();

    private static void Write(ZipArchive archive, string name, byte[] bytes)
    {
        // The entry stream is disposed before the next entry is created.
        using var stream = archive.CreateEntry(name).Open();
        stream.Write(bytes, 0, bytes.Length);
    }
}
