/*
 * Picks a scanner device by trying, in order, an explicit preferred name, then a Neat device, then
 * the first device. An empty device list returns null.
 */
namespace TelteZo.Desktop;

using System;
using System.Collections.Generic;
using System.Linq;

public static class DesktopScannerDefaults
{
    public const int WiaCurrentIntentProperty = 6146;
    public const int DefaultColorIntent = 1;

    public static DesktopScannerDevice? SelectPreferredDevice(IEnumerable<DesktopScannerDevice> devices, string preferredName = "")
    {
        // The sequence is copied to a list once, because up to three FirstOrDefault passes may run
        // over it.
        var available = devices.ToList();
        if (!string.IsNullOrWhiteSpace(preferredName))
        {
            // The preferred text matches either the display name or the device id, so the caller
            // can pass either one.
            var preferred = available.FirstOrDefault(device =>
                string.Equals(device.Name, preferredName.Trim(), StringComparison.OrdinalIgnoreCase) ||
                string.Equals(device.DeviceId, preferredName.Trim(), StringComparison.OrdinalIgnoreCase));
            if (preferred is not null)
            {
                return preferred;
            }
        }

        // A preferred name that matches nothing falls through to the same fallbacks as a blank
        // name.
        return available.FirstOrDefault(IsNeatScanner) ?? available.FirstOrDefault();
    }

    private static bool IsNeatScanner(DesktopScannerDevice device)
    {
        return device.Name.Contains("Neat", StringComparison.OrdinalIgnoreCase) ||
               device.DeviceId.Contains("Neat", StringComparison.OrdinalIgnoreCase);
    }
}
