/*
 * Sets up the Android launcher activity for the MAUI app. On creation it gives the window
 * transparent system bars over a dark blue background. It answers back presses and destruction
 * with alert dialogs on the app's current main page. The listed configuration changes are handled
 * by the running activity rather than by recreating it.
 */
using System.Text.Json;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Graphics;

namespace MauiApp6
{
    /// <summary>
    /// SingleTask keeps one instance.
    /// </summary>
    [Activity(Theme = "@style/Maui.SplashTheme",
        MainLauncher = true,                     // 冷啟動
        LaunchMode = LaunchMode.SingleTask,      // ✅ 防止 Service 跳轉開新 Activity
        ConfigurationChanges = ConfigChanges.ScreenSize
                             | ConfigChanges.Orientation
                             | ConfigChanges.UiMode
                             | ConfigChanges.ScreenLayout
                             | ConfigChanges.SmallestScreenSize
                             | ConfigChanges.Density
        )]
    public class MainActivity : MauiAppCompatActivity
    {
        protected override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (Window != null)
            {
                // 取消設定旗標，設定窗口背景全透明
                Window.ClearFlags(WindowManagerFlags.TranslucentNavigation | WindowManagerFlags.TranslucentStatus);
                // The bar colors only take effect once the translucent flags above are cleared.
                Window.SetStatusBarColor(Android.Graphics.Color.Transparent);
                Window.SetNavigationBarColor(Android.Graphics.Color.Transparent);
                // This dark blue shows through the now transparent bars.
                Window.SetBackgroundDrawable(new Android.Graphics.Drawables.ColorDrawable(Android.Graphics.Color.DarkBlue));
            }
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The null-conditionals skip the alert when no app or main page exists.
            App.Current?.MainPage?.DisplayAlert("App Exit", "Code [-161], GC will be clean up aplication, you lost all temperator UI data!", "I see");
        }

        public override void OnBackPressed()
        {
            // Base is never called, so back presses show this alert instead of leaving the
            // activity.
            App.Current.MainPage.DisplayAlert("Back Pressed", "Code [-131], you can swipe menu and tap TV app information.", "Yes");
        }
    }
}
