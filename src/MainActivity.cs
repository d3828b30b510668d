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
    /// SingleTask keeps one instance, so a later share arrives through OnNewIntent instead of a
    /// fresh OnCreate.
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
                Window.SetStatusBarColor(Android.Graphics.Color.Transparent);
                Window.SetNavigationBarColor(Android.Graphics.Color.Transparent);
                Window.SetBackgroundDrawable(new Android.Graphics.Drawables.ColorDrawable(Android.Graphics.Color.DarkBlue));
            }
        }
        protected override void OnNewIntent(Intent? intent)
        {
            base.OnNewIntent(intent);
            Logger.Log("🔄 OnNewIntent");
            HandleIntent(intent!);
        }

        /// <summary>
        /// async void: exceptions escaping the try would crash the process, so every step that can
        /// throw stays inside it; callers cannot await completion.
        /// </summary>
        public async void HandleIntent(Intent intent)
        {
            string? msgID;
            await Task.Delay(100);
            try
            {
                if (intent.Action == Intent.ActionSend)
                {
                    //不要用intent.Data!.ToString()
                    string? data = intent.GetStringExtra(Intent.ExtraText);
                    if (!string.IsNullOrWhiteSpace(data))
                    {
                        FtiEvent fEvent = null!;
                        var uri = Android.Net.Uri.Parse(data);
                        // A shared text that parses without a scheme is not a usable link, so it
                        // is dropped silently.
                        if (uri is null || uri.Scheme is null)
                        {
                            return;
                        }
                        { fEvent = await new FileTransferInstruction().PrepareTransFile(uri); }
                        string json = JsonSerializer.Serialize(fEvent);
                        msgID = App.TaskID.ToString("D3");
                        // Message format is Oid=~{id},SendFile2Dev,{json},Type=TaskS; with the id
                        // zero-padded to three digits, e.g. TaskID 7 gives "007". MainPage.soc
                        // must already be open, or this throws into the catch.
                        await MainPage.soc!.SendMessageAsync($"Oid=~{msgID},SendFile2Dev,{json},Type=TaskS;");
                        Logger.Log($"[SendFile2Dev, {msgID}, {String.Join(", ", uri.Path)}]");
                        Toast.MakeText(Platform.CurrentActivity, $"檔案{uri.Path}，送進佇列${msgID}下載！", ToastLength.Long)!.Show();
                    }
                }
            }
            catch (System.Exception err)
            {
                Logger.Log(err);
                // The inner exception is logged separately so its message and stack trace are kept
                // next to the outer error.
                if (err.InnerException is System.Exception inErr)
                    Logger.Log(inErr.Message + "\r\nStackTrace:" + inErr.StackTrace);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Shell.Current.DisplayAlert("App Exit", "Code [-161], GC will be clean up aplication, you lost all temperator UI data!", "I see");
        }

        /// <summary>
        /// Back is not passed to the base, so the activity never closes on Back; only an alert is
        /// shown.
        /// </summary>
        public override void OnBackPressed()
        {
            Shell.Current.DisplayAlert("Back Pressed", "Code [-131], you can swipe menu and tap TV app information.", "Yes");
        }
    }
}
