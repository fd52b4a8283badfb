/*
 * Exercises the scanning workflows against scanners made of folders: each subfolder under
 * Ui.Root/scanners is a device, and its PNG files are the pages in its feeder. Each test clears
 * those folders along with the app's queue and scan folders, then adds pages. It opens the main
 * window, often against a TestServer with an installed token, and presses a scan button. It then
 * reads the upload queue history, the status text and the JSON records the server writes for each
 * upload. Scanned pages leave the feeder and are queued as JPEG files.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Text.Json;

namespace TelteZo.Desktop.Tests;

public class ScannerJobTests
{
    /// <summary>
    /// Root of the folder-based scanners; each subfolder's name is the scanner name the device
    /// lists show.
    /// </summary>
    private static readonly string Scanners = Path.Combine(Ui.Root, "scanners");

    /// <summary>
    /// The three cases: a saved name matches regardless of case ("zeta" selects "Zeta"); with no
    /// saved name, "Neat 600" is chosen; a saved name that is no longer present falls back to
    /// "Alpha".
    /// </summary>
    [Theory]
    [InlineData("Alpha,Neat 600,Zeta", "zeta", "Zeta")]
    [InlineData("Alpha,Neat 600,Zeta", "", "Neat 600")]
    [InlineData("Alpha,Zeta", "Gone", "Alpha")]
    public void FuelPanelFindsScannersAndSelectsTheSavedOrPreferredOne(string names, string saved, string expected)
    {
        Ui.Run(async () =>
        {
            Reset();
            // Zero pages: the scanner exists, but its feeder is empty.
            foreach (var name in names.Split(','))
            {
                AddPages(name, 0);
            }

            // Starting with a token saves the form's settings before any scanner list is filled.
            using var server = new TestServer();
            server.InstallToken("sysop@example.test");
            // The with-copy keeps the server's addresses and changes only the saved scanner name.
            using var form = await Ui.OpenMainWindow(server.Settings with { FuelReceiptScannerName = saved });
            Ui.Click(form, "fuelReceiptsToolStripMenuItem");
            var combo = Ui.Get<ComboBox>(form, "cboScannerDevices");
            // The list fills in the background, so this waits until a selection has been made.
            await Ui.Until(() => combo.SelectedItem is not null);
            Assert.Equal(names.Split(','), combo.Items.Cast<DesktopScannerDevice>().Select(device => device.Name));
            Assert.Equal(expected, combo.SelectedItem!.ToString());
            // The count in the message is the number of scanner folders, here 3 or 2.
            Assert.Equal($"{names.Split(',').Length} scanners found.", Text(form));
        });
    }

    [Fact]
    public void FuelReceiptsQueueASinglePageAndAnAdfStackAsJpegsAndAutoUploadThem()
    {
        Ui.Run(async () =>
        {
            Reset();
            // One page in the feeder for the single-page scan.
            var feeder = AddPages("Desk", 1);
            using var server = new TestServer();
            server.InstallToken("sysop@example.test");
            using var form = await Ui.OpenMainWindow(server.Settings);
            // Calls the panel-opening method directly and awaits it, so the scanner list is ready
            // before the button is pressed.
            await Ui.CallAsync(form, "OpenFuelReceiptsPanelAsync");

            Assert.Equal("Scanned 1 fuel receipt image.", await Press(form, "btnScanFuelReceipts"));
            var single = Assert.Single(await Queue());
            Assert.StartsWith("fuel-receipt-", single.FileName);
            // A single scan is page 1 of 1 and stays Pending because auto upload is still off.
            Assert.Equal(("single", 1, 1, DesktopUploadQueueStatus.Pending), (single.ScanMode, single.PageNumber, single.TotalPages, single.Status));
            // 0xFF 0xD8 is the JPEG start-of-image marker, so the PNG page was stored as a JPEG.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(single.FilePath).Take(2));
            // The scan itself moved into the queue; the workflow's scan folder keeps no copy.
            Assert.Empty(Directory.GetFiles(Path.Combine(Ui.AppFolder, "Scans", "Fuel Receipts")));

            // Three more pages, which the ADF mode takes as one stack in a single press.
            AddPages("Desk", 3);
            Ui.Get<ComboBox>(form, "cboFuelReceiptScanMode").SelectedItem = "ADF stack";
            Ui.Get<CheckBox>(form, "chkAutoUploadFuelReceiptScans").Checked = true;
            // 4 counts the earlier pending single scan as well as the three new pages, so auto
            // upload sends the whole queue, not only this batch.
            Assert.StartsWith("4 fuel receipt scans were uploaded and confirmed by the server.", await Press(form, "btnScanFuelReceipts"));
            Assert.Empty(Directory.GetFiles(feeder));
            var items = await Queue();
            Assert.All(items, item => Assert.True(item.Status == DesktopUploadQueueStatus.Uploaded && item.ServerRecordId > 0));
            // The ADF items share one batch id and are numbered 1 to 3 of 3, while the single scan
            // has a batch of its own.
            var stack = items.Where(item => item.ScanMode == "adf").OrderBy(item => item.PageNumber).ToList();
            Assert.Equal(new[] { 1, 2, 3 }, stack.Select(item => item.PageNumber));
            Assert.All(stack, item => Assert.Equal((stack[0].ScanBatchId, 3), (item.ScanBatchId, item.TotalPages)));
            Assert.NotEqual(single.ScanBatchId, stack[0].ScanBatchId);
            var uploads = Path.Combine(server.DataDirectory, "uploads", "fuel_receipts");
            Assert.All(Directory.GetFiles(uploads, "*.jpg"), file => Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(file).Take(2)));
            // Server records are numbered 1 to 4 in upload order: first the single page (1/1),
            // then the stack pages in order.
            Assert.Equal(new[] { "1/1", "1/3", "2/3", "3/3" }, Enumerable.Range(1, 4).Select(id => Record(uploads, id)).Select(record => record["page_number"] + "/" + record["total_pages"]));
            Assert.Empty(Ui.Get<ListBox>(form, "lstFuelReceiptScans").Items);
        });
    }

    /// <summary>
    /// Each row gives the panel opener, scan button, upload method, file-name prefix, scan folder,
    /// server upload folder, and a record field with its expected value: the scan mode for
    /// invoices, a compliance item id for DQF documents.
    /// </summary>
    [Theory]
    [InlineData("OpenInvoiceReceivingPanelAsync", "btnScanInvoiceReceiving", "UploadInvoiceScansAsync", "invoice-", "Invoice Receiving", "invoice_receiving", "scan_mode", "single")]
    [InlineData("OpenDqfDocumentsPanelAsync", "btnScanDqfDocuments", "UploadDqfScansAsync", "dqf-document-", "DQF Documents", "dqf_documents", "compliance_item_id", "101")]
    public void InvoiceAndDqfScansQueueUnderTheirOwnPrefixAndUpload(string open, string scan, string upload, string prefix, string folder, string kind, string field, string value)
    {
        Ui.Run(async () =>
        {
            Reset();
            AddPages("Desk", 1);
            using var server = new TestServer();
            server.InstallToken("sysop@example.test");
            using var form = await Ui.OpenMainWindow(server.Settings);
            await Ui.CallAsync(form, open);

            Assert.StartsWith("Scanned 1 ", await Press(form, scan));
            var queued = Assert.Single(await Queue());
            Assert.StartsWith(prefix, queued.FileName);
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(queued.FilePath).Take(2));
            // Only existence is checked: each workflow keeps a scan folder under its own name.
            Assert.True(Directory.Exists(Path.Combine(Ui.AppFolder, "Scans", folder)));

            await Ui.CallAsync(form, upload);
            // One pattern covers both rows, invoice or DQF document.
            Assert.Matches(@"^1 (invoice|DQF document) scan was uploaded and confirmed by the server\.", Text(form));
            Assert.Equal(DesktopUploadQueueStatus.Uploaded, Assert.Single(await Queue()).Status);
            var record = Record(Path.Combine(server.DataDirectory, "uploads", kind), 1);
            // The stored photo path has two characters in front of the queued file name, which
            // Substring(2) drops.
            Assert.Equal((queued.FileName, value), (record["photo"].Substring(2), record[field]));
        });
    }

    [Fact]
    public void ScansAreRefusedWithoutAScannerOrADqfChoice()
    {
        Ui.Run(async () =>
        {
            Reset();
            // No TestServer and no token, so only the local scanner steps can run.
            using var form = await Ui.OpenMainWindow();
            await Ui.CallAsync(form, "OpenFuelReceiptsPanelAsync");
            // Reset left no scanner folders, so the panel finds none.
            Assert.Equal("No WIA scanners found. Confirm the scanner is connected and visible in Windows.", Text(form));
            Assert.Equal("Select a scanner before scanning fuel receipts.", await Press(form, "btnScanFuelReceipts"));

            // The server is out of reach, so no driver or document can be chosen.
            var feeder = AddPages("Desk", 2);
            await Ui.CallAsync(form, "OpenDqfDocumentsPanelAsync");
            // A scanner is selected, so the refusal below comes from the missing driver and
            // document choice, not from the device.
            Assert.NotNull(Ui.Get<ComboBox>(form, "cboDqfScannerDevices").SelectedItem);
            Assert.Equal("Select a driver and DQF document type before scanning.", await Press(form, "btnScanDqfDocuments"));
            // The refused scan leaves both pages in the feeder and queues nothing.
            Assert.Equal(2, Directory.GetFiles(feeder).Length);
            Assert.Empty(await Queue());
        });
    }

    [Fact]
    public void PagesQueuedOfflineAreAllKeptPastFiveHundred()
    {
        Ui.Run(async () =>
        {
            Reset();
            var feeder = AddPages("Desk", 1);
            var queueFolder = Path.Combine(Ui.AppFolder, "UploadQueue");
            Directory.CreateDirectory(queueFolder);
            // 500 pending items written before start-up, all pointing at one feeder page, dated
            // from an hour back and one second apart, so waiting-0 is the oldest.
            var waiting = Enumerable.Range(0, 500).Select(i => new DesktopUploadQueueItem
            {
                Id = "waiting-" + i,
                FilePath = Directory.GetFiles(feeder)[0],
                CreatedAt = DateTimeOffset.UtcNow.AddHours(-1).AddSeconds(i)
            });
            // Serialized with web defaults, which give camelCase property names.
            File.WriteAllText(Path.Combine(queueFolder, "queue.json"), JsonSerializer.Serialize(waiting, new JsonSerializerOptions(JsonSerializerDefaults.Web)));

            using var form = await Ui.OpenMainWindow();
            await Ui.CallAsync(form, "OpenFuelReceiptsPanelAsync");
            Assert.Equal("Scanned 1 fuel receipt image.", await Press(form, "btnScanFuelReceipts"));
            var items = await Queue();
            // 500 waiting items plus the new scan make 501 pending, so none was dropped.
            Assert.Equal(501, items.Count(item => item.Status == DesktopUploadQueueStatus.Pending));
            // The oldest item is still present, so nothing was trimmed from the front.
            Assert.Contains(items, item => item.Id == "waiting-0");
        });
    }

    [Fact]
    public void DiagnosticsReportFiltersRetriesDeletesAndClearsTheQueue()
    {
        Ui.Run(async () =>
        {
            Reset();
            // One page for each of the three scan presses below.
            AddPages("Desk", 3);
            using var server = new TestServer();
            server.InstallToken("sysop@example.test");
            // Scanned while the server is out of reach: two uploads fail, one scan waits.
            using (var offline = await Ui.OpenMainWindow(server.Settings with { LocalDevUrl = "http://localhost:9" }))
            {
                await Ui.CallAsync(offline, "OpenFuelReceiptsPanelAsync");
                await Press(offline, "btnScanFuelReceipts");
                await Ui.CallAsync(offline, "UploadFuelReceiptScansAsync");
                await Ui.CallAsync(offline, "OpenInvoiceReceivingPanelAsync");
                await Press(offline, "btnScanInvoiceReceiving");
                await Ui.CallAsync(offline, "UploadInvoiceScansAsync");
                // The failed invoice upload reports how many were sent before the error: none.
                Assert.StartsWith("Uploaded 0 before an error. Invoice upload failed:", Text(offline));
                await Ui.CallAsync(offline, "OpenFuelReceiptsPanelAsync");
                // This last fuel scan is never uploaded, so it stays pending.
                await Press(offline, "btnScanFuelReceipts");
            }

            // A second main window, now on the reachable server, picks the queue up from disk.
            using var form = await Ui.OpenMainWindow(server.Settings);
            // The toolbar counts the two failed uploads as retry and the unsent scan as pending.
            Assert.Equal("Queue: 1 pending, 2 retry", Ui.Get<ToolStripLabel>(form, "uploadQueueStatusToolStripLabel").Text);
            Ui.Click(form, "scannerDiagnosticsToolStripMenuItem");
            var report = Ui.Get<TextBox>(form, "txtScannerDiagnostics");
            await Ui.Until(() => report.Text.StartsWith("Scanner Diagnostics"));
            Assert.Contains("Detected scanners: 1" + Environment.NewLine + "- Desk", report.Text);
            // One count line per workflow in the report's order: fuel has one pending and one
            // failed, invoice has one failed, and the last has none.
            Assert.Equal(new[] { "- Pending: 1  Failed: 1  Uploaded: 0", "- Pending: 0  Failed: 1  Uploaded: 0", "- Pending: 0  Failed: 0  Uploaded: 0" },
                report.Lines.Where(line => line.StartsWith("- Pending:")));
            Assert.Contains("- Last error: ", report.Text);

            var list = Ui.Get<ListView>(form, "lstScannerDiagnosticsQueue");
            var status = Ui.Get<ComboBox>(form, "cboScannerDiagnosticsStatus");
            var workflow = Ui.Get<ComboBox>(form, "cboScannerDiagnosticsWorkflow");
            // Unfiltered, the list shows all three queued items.
            Assert.Equal(3, list.Items.Count);
            // The filters combine: Failed leaves 2 rows, and Invoice Receiving then leaves only
            // the invoice item.
            status.SelectedItem = "Failed";
            Assert.Equal(2, list.Items.Count);
            workflow.SelectedItem = "Invoice Receiving";
            Assert.Equal("Invoice Receiving", Assert.Single(list.Items.Cast<ListViewItem>()).SubItems[1].Text);

            // Retry resends only the failed items the filters show.
            Ui.Click(form, "btnRetryScannerDiagnosticFailed");
            await Ui.Until(() => Text(form).StartsWith("1 invoice scan was uploaded and confirmed by the server."));
            await Ui.Until(() => list.Items.Count == 0);
            var items = await Queue();
            Assert.True(items.Single(item => item.Workflow == DesktopUploadWorkflow.InvoiceReceiving).ServerRecordId > 0);
            // After the retry there is one item in each status; the failed fuel scan was outside
            // the filter, so it is still failed.
            Assert.Equal("Pending Failed Uploaded", string.Join(" ", items.Select(item => item.Status).OrderBy(value => value)));

            workflow.SelectedItem = "All Workflows";
            status.SelectedItem = "Pending";
            var pending = items.Single(item => item.Status == DesktopUploadQueueStatus.Pending);
            // Selects the one pending row; Delete acts on the selected item and also removes its
            // file.
            Assert.Single(list.Items.Cast<ListViewItem>()).Selected = true;
            Ui.Click(form, "btnDeleteScannerDiagnosticItem");
            await Ui.Until(() => Text(form) == "Deleted queue item: " + pending.FileName);
            Assert.False(File.Exists(pending.FilePath));

            // Clears only uploaded items, leaving the failed fuel scan in place.
            Ui.Click(form, "btnClearScannerDiagnosticUploaded");
            await Ui.Until(() => Text(form) == "1 uploaded scanner queue item was cleared.");
            Assert.Equal(DesktopUploadQueueStatus.Failed, Assert.Single(await Queue()).Status);
            // The report refreshes without another click: the fuel line drops to one failed and
            // the invoice line to zero.
            await Ui.Until(() => report.Lines.Where(line => line.StartsWith("- Pending:")).SequenceEqual(new[] { "- Pending: 0  Failed: 1  Uploaded: 0", "- Pending: 0  Failed: 0  Uploaded: 0", "- Pending: 0  Failed: 0  Uploaded: 0" }));
        });
    }

    /// <summary>
    /// Deletes the scanner, queue and scan folders, so each test starts with no devices, no queue
    /// file and no scans.
    /// </summary>
    private static void Reset()
    {
        foreach (var folder in new[] { Scanners, Path.Combine(Ui.AppFolder, "UploadQueue"), Path.Combine(Ui.AppFolder, "Scans") })
        {
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }
    }

    /// <summary>
    /// Puts pages in a scanner's feeder (creating the scanner) and hands back its folder.
    /// </summary>
    private static string AddPages(string scanner, int count)
    {
        var folder = Path.Combine(Scanners, scanner);
        Directory.CreateDirectory(folder);
        for (var i = 0; i < count; i++)
        {
            // A small solid-colour bitmap is enough for a page; it is saved as PNG even though the
            // queue holds JPEGs.
            using var page = new Bitmap(40, 60);
            using (var graphics = Graphics.FromImage(page))
            {
                graphics.Clear(Color.SteelBlue);
            }

            // Ticks plus the index keep file names unique across calls, so added pages never
            // overwrite earlier ones.
            page.Save(Path.Combine(folder, $"page-{DateTime.UtcNow.Ticks}-{i}.png"), ImageFormat.Png);
        }

        return folder;
    }

    /// <summary>
    /// Clicks a scan button and waits for the workflow to hand its buttons back.
    /// </summary>
    private static async Task<string> Press(Form1 form, string button)
    {
        Ui.Click(form, button);
        // The scan button is disabled while a scan runs, so its return to enabled marks the
        // workflow as done.
        await Ui.Until(() => Ui.Get<Button>(form, button).Enabled);
        return Text(form);
    }

    private static string Text(Form1 form) => Ui.Get<TextBox>(form, "txtResponse").Text;

    /// <summary>
    /// A fresh queue object, so the results come from what the form stored rather than from the
    /// form's own instance.
    /// </summary>
    private static Task<IReadOnlyList<DesktopUploadQueueItem>> Queue() => new DesktopUploadQueue().HistoryAsync();

    /// <summary>
    /// Server records are read as string-to-string maps, so every field, page numbers included, is
    /// compared as text.
    /// </summary>
    private static Dictionary<string, string> Record(string uploads, int id) =>
        JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path.Combine(uploads, id + ".json")))!;
}
