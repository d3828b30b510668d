// Stand-in for MAUI's Android-only application and activity classes: what the Android host starts.
using Android.OS;
using Android.Runtime;

namespace Microsoft.Maui
{
    public abstract class MauiApplication : Android.App.Application
    {
        protected MauiApplication(IntPtr handle, JniHandleOwnership ownership) { }

        public static MauiApplication Current { get; private set; } = null!;

        public IServiceProvider Services { get; protected set; } = null!;

        public IApplication Application { get; protected set; } = null!;

        protected abstract MauiApp CreateMauiApp();

        public override void OnCreate()
        {
            Current = this;
            var mauiApp = CreateMauiApp();
            Services = mauiApp.Services;
            base.OnCreate();
        }
    }

    public class MauiAppCompatActivity : Android.App.Activity
    {
        protected override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
    }
}
