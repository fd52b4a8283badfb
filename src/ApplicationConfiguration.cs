namespace TelteZo.Desktop;

/// <summary>
/// The start-up configuration that the Windows Forms generator writes for newer .NET targets; the
/// .NET Framework build needs it written out.
/// </summary>
internal static class ApplicationConfiguration
{
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
    }
}
