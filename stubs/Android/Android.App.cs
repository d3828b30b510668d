// Stand-in for Android's Android.App namespace: the host is not rebuilt, only the members the app calls.
using Android.Content;
using Android.OS;
using Android.Views;
using View = Android.Views.View;
using Window = Android.Views.Window;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string? Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Application : Android.Content.Context
    {
        /// <summary>The application context, set when the host creates the application.</summary>
        public static Android.Content.Context Context { get; internal set; } = new Android.Content.Context();

        public Application() => Context = this;

        public virtual void OnCreate() { }
    }

    public class Activity : Android.Content.Context
    {
        public Window Window { get; } = new Window();

        public bool IsFinishing { get; private set; }

        public bool IsDestroyed { get; private set; }

        public Android.Content.PM.ScreenOrientation RequestedOrientation { get; set; } = Android.Content.PM.ScreenOrientation.Unspecified;

        public View? CurrentFocus { get; internal set; }

        /// <summary>The host has one UI thread: the action runs at once on the calling thread.</summary>
        public void RunOnUiThread(Action action)
        {
            var looper = Microsoft.Maui.MainLooper.Current;
            if (looper.IsMainThread) action(); else looper.Post(action);
        }

        /// <summary>Android's activity lifecycle callbacks: the created activity becomes the current one.</summary>
        protected virtual void OnCreate(Bundle? savedInstanceState) =>
            Microsoft.Maui.ApplicationModel.PlatformStandIn.CurrentActivity = this;

        protected virtual void OnDestroy()
        {
            IsFinishing = IsDestroyed = true;
            if (Microsoft.Maui.ApplicationModel.PlatformStandIn.CurrentActivity == this)
                Microsoft.Maui.ApplicationModel.PlatformStandIn.CurrentActivity = null;
        }

        public virtual void OnBackPressed() { }
    }

    /// <summary>A dialog shown on another display (the customer screen): its views are kept for the host to read.</summary>
    public class Presentation : Java.Lang.Object
    {
        bool created;

        public Presentation(Android.Content.Context? outerContext, Display? display)
        {
            Context = outerContext;
            Display = display;
        }

        public Android.Content.Context? Context { get; }

        public Display? Display { get; }

        public Window? Window { get; } = new Window();

        public bool IsShowing { get; private set; }

        internal View? ContentView { get; private set; }

        public void SetContentView(View view) => ContentView = view;

        public void Show()
        {
            if (!created) { created = true; OnCreate(null); }
            IsShowing = true;
            if (Display != null) Display.Shown = this;
        }

        public void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            if (Display?.Shown == this) Display.Shown = null;
            OnStop();
        }

        protected virtual void OnCreate(Bundle? savedInstanceState) { }

        protected virtual void OnStop() { }
    }

    [Flags]
    public enum PendingIntentFlags { UpdateCurrent = 0x8000000, Immutable = 0x4000000, Mutable = 0x2000000 }

    public sealed class PendingIntent : Java.Lang.Object
    {
        PendingIntent(Intent intent) => Intent = intent;

        internal Intent Intent { get; }

        /// <summary>A broadcast to send later; no receiver of the app's is registered, so sending it reaches nobody.</summary>
        public static PendingIntent GetBroadcast(Android.Content.Context? context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent(intent);
    }
}
