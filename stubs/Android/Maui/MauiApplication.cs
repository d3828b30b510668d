// Stand-in for MAUI's Android-only application and activity classes: what the Android host starts.
using Android.OS;
using Android.Runtime;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Platform;

namespace Microsoft.Maui
{
    public abstract class MauiApplication : Android.App.Application
    {
        protected MauiApplication(IntPtr handle, JniHandleOwnership ownership) { }

        public static MauiApplication Current { get; private set; } = null!;

        public IServiceProvider Services { get; protected set; } = null!;

        public IApplication Application { get; protected set; } = null!;

        /// <summary>Set when the app quits (Application.Quit).</summary>
        public bool Finished { get; internal set; }

        /// <summary>The app's data folder: MAUIAPP6_DATA, else ./appdata under the working directory.</summary>
        public static string DataDirectory =>
            Environment.GetEnvironmentVariable("MAUIAPP6_DATA") is { Length: > 0 } dir ? Path.GetFullPath(dir) : Path.GetFullPath("appdata");

        protected abstract MauiApp CreateMauiApp();

        public override void OnCreate()
        {
            Current = this;
            DispatcherProvider.SetCurrent(MainLooper.Current);
            StandInEssentials.Install(DataDirectory);
            HostDialog.Clear();
            var mauiApp = CreateMauiApp();
            Services = mauiApp.Services;
            Application = Services.GetRequiredService<IApplication>();
            Application.ToHandler(new MauiContext(new StandInServices(Services)));
            base.OnCreate();
        }
    }

    public class MauiAppCompatActivity : Android.App.Activity
    {
        /// <summary>The MAUI window this activity shows.</summary>
        public IWindow? MauiWindow { get; private set; }

        protected override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var context = new MauiContext(new StandInServices(MauiApplication.Current.Services));
            MauiWindow = MauiApplication.Current.Application.CreateWindow(new ActivationState(context));
            MauiWindow.ToHandler(context);
            MauiWindow.Created();
        }

        /// <summary>What Android does when it starts the activity: OnCreate, then the window comes to the front.</summary>
        public void PerformCreate(Bundle? savedInstanceState = null)
        {
            OnCreate(savedInstanceState);
            MauiWindow!.Activated();
        }

        /// <summary>The Back key: MAUI's back handling first (modal, navigation stack, the page's OnBackButtonPressed), then the activity's.</summary>
        public void PerformBack()
        {
            if (MauiWindow?.BackButtonClicked() != true)
                OnBackPressed();
        }
    }
}
