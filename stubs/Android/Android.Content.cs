// Stand-in for Android's Android.Content namespace (with .PM and .Res): the host is not rebuilt, only the members the app calls.
using Android.Content.Res;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string DisplayService = "display";
        public const string InputMethodService = "input_method";
        public const string UsbService = "usb";

        public virtual Resources Resources { get; } = new Resources();

        public virtual string PackageName => "com.renrero.app";

        /// <summary>The host's system services; one of each, shared by every context.</summary>
        public virtual Java.Lang.Object? GetSystemService(string name) => name switch
        {
            UsbService => Android.Hardware.Usb.UsbManager.Instance,
            DisplayService => Android.Hardware.Display.DisplayManager.Instance,
            InputMethodService => Android.Views.InputMethods.InputMethodManager.Instance,
            _ => null
        };
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionSend = "android.intent.action.SEND";
        public const string ExtraText = "android.intent.extra.TEXT";

        readonly Dictionary<string, string?> extras = new();

        public Intent(string? action) => Action = action;

        public string? Action { get; set; }

        public Intent PutExtra(string name, string? value) { extras[name] = value; return this; }

        public string? GetStringExtra(string name) => extras.GetValueOrDefault(name);
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80, ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400, SmallestScreenSize = 0x800, Density = 0x1000
    }

    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        /// <summary>Resource ids of the app's packaged resources by "type/name"; this host packages none, so 0 (not found).</summary>
        public int GetIdentifier(string? name, string? defType, string? defPackage) => packaged.GetValueOrDefault($"{defType}/{name}");

        static readonly Dictionary<string, int> packaged = new();
    }
}
