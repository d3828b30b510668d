// Stand-in for Android's Android.OS namespace (and Android.Manifest): the host is not rebuilt, only the members the app calls.
namespace Android.OS
{
    public class Bundle : Java.Lang.Object { }

    public interface IBinder { }

    public enum BuildVersionCodes { S = 31, Tiramisu = 33, UpsideDownCake = 34 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The host's Android API level.</summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.UpsideDownCake;
        }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string Bluetooth = "android.permission.BLUETOOTH";
            public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
            public const string BluetoothScan = "android.permission.BLUETOOTH_SCAN";
        }
    }
}
