/*
 * Checks that the main window opens with its menu and an embedded browser on the portal home page,
 * and that the program's patch mode applies a staged manifest. MakeStage builds a fresh stage and
 * install folder pair under Ui.Root. ApplyPatch then runs the non-public Program.Main by
 * reflection with the patch arguments. A good patch must add the new file, delete old.txt and keep
 * keep.txt. A bad hash or an escaping path must throw before the install folder changes.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using CefSharp.WinForms;

namespace TelteZo.Desktop.Tests;

public class StartAndPatchTests
{
    [Fact]
    public void MainWindowOpensWithMenusAndThePortalHome()
    {
        // Ui.Run posts the body to the shared UI thread and blocks until it finishes or times out.
        Ui.Run(async () =>
        {
            using var form = await Ui.OpenMainWindow();
            var menu = Ui.Get<MenuStrip>(form, "mainMenu");
            Assert.Contains(menu.Items.Cast<ToolStripItem>(), item => item.Text == "File");
            var host = Ui.Get<Panel>(form, "browserHostPanel");
            // Assert.Single requires the host panel to hold exactly one control, and IsType
            // requires that control to be the browser.
            var browser = Assert.IsType<ChromiumWebBrowser>(Assert.Single(host.Controls.Cast<Control>()));
            // The browser navigates asynchronously, so the test polls until its address reaches
            // the policy's home URL.
            await Ui.Until(() => browser.Address == DesktopBrowserPolicy.HomeUrl);
            Assert.True(host.Visible);
        });
    }

    private static string Sha256Hex(byte[] bytes)
    {
        using var sha = SHA256.Create();
        // BitConverter gives dash-separated uppercase pairs, so removing the dashes and
        // lowercasing yields the 64-character lowercase hex form written into the manifest.
        return BitConverter.ToString(sha.ComputeHash(bytes)).Replace("-", string.Empty).ToLowerInvariant();
    }

    private static (string Stage, string Install) MakeStage(string path, byte[] content, string? manifestSha = null)
    {
        // The "N" format gives a GUID with no dashes, so every call gets its own folder and tests
        // never share files.
        var root = Path.Combine(Ui.Root, "patch-" + Guid.NewGuid().ToString("N"));
        var stage = Path.Combine(root, "stage");
        var install = Path.Combine(root, "install");
        Directory.CreateDirectory(Path.Combine(stage, "files", "docs"));
        Directory.CreateDirectory(install);
        File.WriteAllText(Path.Combine(install, "old.txt"), "old");
        File.WriteAllText(Path.Combine(install, "keep.txt"), "keep");
        // The content always lands at files/docs/new.txt whatever path the manifest names, so the
        // escaping-path case still has a real file to copy.
        File.WriteAllBytes(Path.Combine(stage, "files", "docs", "new.txt"), content);
        // With $$ single braces stay literal JSON and only {{...}} are holes; a null manifestSha
        // falls back to the real hash, and size is the byte count.
        var manifest = $$"""
            {"patch_schema":1,"channel":"release","from_version":"1.0.0","from_build_number":1,"to_version":"1.0.1","to_build_number":2,
             "files":[{"path":"{{path}}","sha256":"{{manifestSha ?? Sha256Hex(content)}}","size":{{content.Length}}}],"delete":["old.txt"]}
            """;
        File.WriteAllText(Path.Combine(stage, "patch.json"), manifest);
        return (stage, install);
    }

    private static int ApplyPatch(string stage, string install)
    {
        var main = typeof(Form1).Assembly.GetType("TelteZo.Desktop.Program")!
            .GetMethod("Main", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)!;
        try
        {
            // Main takes one string[] parameter, so the argument array is wrapped as the single
            // element of Invoke's object array.
            return (int)main.Invoke(null, [new[] { "--apply-patch", "--stage", stage, "--install-dir", install }])!;
        }
        catch (System.Reflection.TargetInvocationException ex)
        {
            throw ex.InnerException!;
        }
    }

    [Fact]
    public void PatchModeCopiesAndDeletesAsTheManifestSays()
    {
        var content = Encoding.UTF8.GetBytes("new file");
        var (stage, install) = MakeStage("docs/new.txt", content);

        Assert.Equal(0, ApplyPatch(stage, install));

        Assert.Equal("new file", File.ReadAllText(Path.Combine(install, "docs", "new.txt")));
        Assert.False(File.Exists(Path.Combine(install, "old.txt")));
        Assert.True(File.Exists(Path.Combine(install, "keep.txt")));
    }

    [Theory]
    [InlineData("docs/new.txt", "0000000000000000000000000000000000000000000000000000000000000000")]
    [InlineData("../docs/new.txt", null)]
    public void PatchModeRefusesABadHashOrAnEscapingPath(string path, string? manifestSha)
    {
        var (stage, install) = MakeStage(path, Encoding.UTF8.GetBytes("new file"), manifestSha);

        // Either refusal must throw, and the checks below show it throws before anything in the
        // install folder is deleted or created.
        Assert.ThrowsAny<Exception>(() => ApplyPatch(stage, install));

        Assert.True(File.Exists(Path.Combine(install, "old.txt")));
        Assert.False(Directory.Exists(Path.Combine(install, "docs")));
    }
}
