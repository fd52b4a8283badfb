using System.Reflection;
using System.Runtime.CompilerServices;

namespace TelteZo.Desktop.Tests;

/// <summary>
/// Mono's Windows Forms wants one UI thread: every form test runs on the same STA thread, inside
/// its message loop, one at a time. The app's folders point at a temporary directory so tests never
/// touch the user's own settings, token or queue.
/// </summary>
public static class Ui
{
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "teltezo-tests-" + Guid.NewGuid().ToString("N"));
    private static SynchronizationContext? _context;

    [ModuleInitializer]
    internal static void UseTemporaryFolders()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
        Environment.SetEnvironmentVariable("TELTEZO_WIA_SCANNER_ROOT", Path.Combine(Root, "scanners"));
    }

    public static string AppFolder => Path.Combine(Root, "config", "PRIVETIX Fleet", "Desktop");

    public static void Run(Func<Task> test, int timeoutSeconds = 60)
    {
        var done = new TaskCompletionSource<bool>();
        Context().Post(async _ =>
        {
            try
            {
                await test();
                done.SetResult(true);
            }
            catch (Exception ex)
            {
                done.SetException(ex);
            }
        }, null);
        if (!done.Task.Wait(TimeSpan.FromSeconds(timeoutSeconds)))
        {
            throw new TimeoutException("The UI test did not finish in time.");
        }

        done.Task.GetAwaiter().GetResult();
    }

    private static SynchronizationContext Context()
    {
        if (_context is not null)
        {
            return _context;
        }

        var ready = new ManualResetEventSlim();
        var thread = new Thread(() =>
        {
            Application.EnableVisualStyles();
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            _context = SynchronizationContext.Current;
            ready.Set();
            Application.Run();
        })
        {
            IsBackground = true
        };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        ready.Wait();
        return _context!;
    }

    /// <summary>
    /// Lets queued messages and continuations run on the UI thread.
    /// </summary>
    public static async Task Pump(int milliseconds = 50)
    {
        await Task.Delay(milliseconds);
        Application.DoEvents();
    }

    public static async Task Until(Func<bool> condition, int timeoutMilliseconds = 10000)
    {
        var waited = 0;
        while (!condition())
        {
            if (waited > timeoutMilliseconds)
            {
                throw new TimeoutException("The expected state was not reached.");
            }

            await Pump();
            waited += 50;
        }
    }

    /// <summary>
    /// Closes the next message box the app shows and hands back the text of its controls (Mono
    /// paints the message itself, so that is its buttons); empty when no box came.
    /// </summary>
    public static async Task<string> CloseMessageBox(Task showing)
    {
        Form? box = null;
        await Until(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.GetType().Name.Contains("MessageBox"))) is not null || showing.IsCompleted);
        var text = box is null ? string.Empty : string.Join(" ", box.Controls.Cast<Control>().Select(control => control.Text));
        box?.Close();
        await showing;
        return text;
    }

    public static T Get<T>(object target, string name)
    {
        var type = target.GetType();
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        var field = type.GetField(name, flags);
        if (field is not null)
        {
            return (T)field.GetValue(target)!;
        }

        return (T)type.GetProperty(name, flags)!.GetValue(target)!;
    }

    public static object? Call(object target, string name, params object?[] args)
    {
        var method = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
            .Single(candidate => candidate.Name == name && candidate.GetParameters().Length == args.Length);
        try
        {
            return method.Invoke(method.IsStatic ? null : target, args);
        }
        catch (TargetInvocationException ex) when (ex.InnerException is not null)
        {
            throw ex.InnerException;
        }
    }

    public static Task CallAsync(object target, string name, params object?[] args)
    {
        return (Task)Call(target, name, args)!;
    }

    /// <summary>
    /// Clicks a designer-wired button or menu item the way a user would.
    /// </summary>
    public static void Click(object target, string controlName)
    {
        switch (Get<object>(target, controlName))
        {
            case Button button:
                button.PerformClick();
                break;
            case ToolStripItem item:
                item.PerformClick();
                break;
        }
    }

    public static void SaveSettings(DesktopServiceSettings settings)
    {
        DesktopSettingsStore.Save(settings);
    }

    /// <summary>
    /// A main window as Program.Main builds it, shown and past its start-up steps.
    /// </summary>
    public static async Task<Form1> OpenMainWindow(DesktopServiceSettings? settings = null)
    {
        // Without a server of its own a test points the app at a closed local port, so the start-up
        // calls fail at once instead of waiting on an outside host.
        SaveSettings(settings ?? new DesktopServiceSettings
        {
            UseLocalDevService = true,
            LocalDevUrl = "http://localhost:9",
            UpdateBaseUrl = "http://localhost:9"
        });
        var form = new Form1();
        form.Show();
        await Pump(300);
        return form;
    }
}
