using Microsoft.Maui.ApplicationModel;

namespace MauiApp6;

/// <summary>
/// Android 12+ runtime permission to connect to the paired Bluetooth printer (the closing ticket and its reprint).
/// </summary>
public class BluetoothConnectPermission : Permissions.BasePlatformPermission
{
    public override (string androidPermission, bool isRuntime)[] RequiredPermissions =>
        [(Android.Manifest.Permission.BluetoothConnect, true)];
}
