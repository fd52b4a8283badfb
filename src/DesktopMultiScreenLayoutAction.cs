/*
 * Lists multi-screen layout actions; None is zero, the default value.
 */
namespace TelteZo.Desktop
{
    public enum DesktopMultiScreenLayoutAction
    {
        None = 0,
        Save = 1,
        SaveAndOpen = 2,
        Restore = 3,
        BringAllToPrimary = 4,
        CloseAll = 5
    }
}
