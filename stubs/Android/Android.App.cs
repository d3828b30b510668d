// Stand-in for Android's Android.App namespace: the host is not rebuilt, only the members the app calls.
using Android.OS;

namespace Android.App
{
    public class Application : Android.Content.Context
    {
        /// <summary>The application context, set when the host creates the application.</summary>
        public static Android.Content.Context Context { get; internal set; } = new Android.Content.Context();

        public virtual void OnCreate() { }
    }

    public class Activity : Android.Content.Context
    {
        protected virtual void OnCreate(Bundle? savedInstanceState) { }
        protected virtual void OnDestroy() { }
        public virtual void OnBackPressed() { }
    }
}
