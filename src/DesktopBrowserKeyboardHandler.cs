/*
 * Catches the desktop shortcut keys before the page sees them and hands them to the host's hotkey
 * callback. Only the first key-down of each press is examined. CEF's key code and modifier flags
 * are combined into a WinForms Keys value, and that value must exactly match one entry in the
 * hotkey list. Any other key, and every other event type, is passed on to the page unchanged.
 */
using System.Windows.Forms;
using CefSharp;
using CefSharp.Handler;

namespace TelteZo.Desktop;

public sealed class DesktopBrowserKeyboardHandler : CefSharp.Handler.KeyboardHandler
{
    private readonly Func<Keys, bool> _processHotKey;

    public DesktopBrowserKeyboardHandler(Func<Keys, bool> processHotKey)
    {
        _processHotKey = processHotKey;
    }

    protected override bool OnPreKeyEvent(
        IWebBrowser chromiumWebBrowser,
        IBrowser browser,
        KeyType type,
        int windowsKeyCode,
        int nativeKeyCode,
        CefEventFlags modifiers,
        bool isSystemKey,
        ref bool isKeyboardShortcut)
    {
        // Char and key-up events are never treated as hotkeys, so each press triggers the callback
        // only once.
        if (type != KeyType.RawKeyDown)
        {
            return false;
        }

        var keyData = ToWinFormsKeyData(windowsKeyCode, modifiers);
        if (!IsDesktopHotKey(keyData))
        {
            return false;
        }

        // Marks the key as a shortcut; the callback's result decides whether the event is consumed
        // before the page receives it.
        isKeyboardShortcut = true;
        return _processHotKey(keyData);
    }

    protected override bool OnKeyEvent(
        IWebBrowser chromiumWebBrowser,
        IBrowser browser,
        KeyType type,
        int windowsKeyCode,
        int nativeKeyCode,
        CefEventFlags modifiers,
        bool isSystemKey)
    {
        // Key events that reach this stage are always left to default handling.
        return false;
    }

    public static bool IsDesktopHotKey(Keys keyData)
    {
        // The match is exact, including modifiers: Ctrl+L matches, but Ctrl+Alt+L does not.
        // Escape, F1 and F5 count only when pressed with no modifiers.
        return keyData is
            Keys.Escape or Keys.F1 or Keys.F5 or
            (Keys.Control | Keys.D1) or
            (Keys.Control | Keys.D2) or
            (Keys.Control | Keys.D3) or
            (Keys.Control | Keys.H) or
            (Keys.Control | Keys.I) or
            (Keys.Control | Keys.L) or
            (Keys.Control | Keys.M) or
            (Keys.Control | Keys.U) or
            (Keys.Control | Keys.W) or
            (Keys.Control | Keys.Oemcomma) or
            (Keys.Control | Keys.Shift | Keys.L) or
            (Keys.Control | Keys.Shift | Keys.O) or
            (Keys.Control | Keys.Shift | Keys.S) or
            (Keys.Control | Keys.Shift | Keys.V) or
            (Keys.Control | Keys.Shift | Keys.D) or
            (Keys.Control | Keys.Shift | Keys.M) or
            (Keys.Control | Keys.Shift | Keys.R) or
            (Keys.Control | Keys.Shift | Keys.Home) or
            (Keys.Control | Keys.Shift | Keys.D1) or
            (Keys.Control | Keys.Shift | Keys.D2) or
            (Keys.Control | Keys.Shift | Keys.D3) or
            (Keys.Control | Keys.Shift | Keys.NumPad1) or
            (Keys.Control | Keys.Shift | Keys.NumPad2) or
            (Keys.Control | Keys.Shift | Keys.NumPad3) or
            (Keys.Alt | Keys.Left) or
            (Keys.Alt | Keys.Right);
    }

    private static Keys ToWinFormsKeyData(int windowsKeyCode, CefEventFlags modifiers)
    {
        // For example, key code 0x4C with Control and Shift held becomes Keys.L | Keys.Control |
        // Keys.Shift.
        var keyData = (Keys)windowsKeyCode;
        if (modifiers.HasFlag(CefEventFlags.ControlDown))
        {
            keyData |= Keys.Control;
        }

        if (modifiers.HasFlag(CefEventFlags.AltDown))
        {
            keyData |= Keys.Alt;
        }

        if (modifiers.HasFlag(CefEventFlags.ShiftDown))
        {
            keyData |= Keys.Shift;
        }

        return keyData;
    }
}
