/*
 * Declares the runtime permissions that Bluetooth LE needs, choosing them by Android version.
 * Android 12 and later require the scan and connect permissions. Earlier versions require the
 * legacy Bluetooth permission plus fine location.
 */
using Microsoft.Maui.ApplicationModel;
using System.Collections.Generic;

namespace Bascula
{
public class BluetoothLEPermissions : Permissions.BasePlatformPermission
{
    public override (string androidPermission, bool isRuntime)[] RequiredPermissions
    {
        get
        {
            var permissions = new List<(string, bool)>();

            // Android 12 (API 31) o superior
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.S)
            {
                permissions.Add((Android.Manifest.Permission.BluetoothScan, true));
                permissions.Add((Android.Manifest.Permission.BluetoothConnect, true));
            }
            else
            {
                // Android 11 o inferior
                permissions.Add((Android.Manifest.Permission.Bluetooth, true));
                // Before Android 12, BLE scanning also needs location access.
                permissions.Add((Android.Manifest.Permission.AccessFineLocation, true));
            }

            return permissions.ToArray();
        }
    }
}
}
