// Stand-in for MAUI's Android-only Platform.CurrentActivity (net10.0's Platform class is empty).
namespace Microsoft.Maui.ApplicationModel
{
    public static class PlatformStandIn
    {
        /// <summary>The activity the host has started; set by MauiAppCompatActivity.</summary>
        internal static Android.App.Activity? CurrentActivity;

        extension(Platform)
        {
            public static Android.App.Activity? CurrentActivity => PlatformStandIn.CurrentActivity;
        }
    }
}
