// Stand-in for Android's Android.Views, Android.Widget and Android.Webkit namespaces: plain view objects that keep
// what the app sets on them (text, visibility, children), so the host can read a screen built from them.
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Color = Android.Graphics.Color;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum GravityFlags { CenterVertical = 0x10, CenterHorizontal = 0x01, Center = 0x11 }

    [Flags]
    public enum WindowManagerFlags { KeepScreenOn = 0x80, TranslucentStatus = 0x4000000, TranslucentNavigation = 0x8000000 }

    public class View : Java.Lang.Object
    {
        public View(Context context) => Context = context;

        public Context Context { get; }

        public ViewGroup.LayoutParams? LayoutParameters { get; set; }

        public ViewStates Visibility { get; set; } = ViewStates.Visible;

        public Drawable? Background { get; set; }

        public IBinder? WindowToken { get; internal set; }

        internal AndroidX.Core.View.IOnApplyWindowInsetsListener? InsetsListener { get; set; }

        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);

        /// <summary>
        /// The values are ignored in this stub, while Android keeps them and lays the view's
        /// content out inside that padding.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom) { }

        /// <summary>The text a person sees in this view and the visible ones inside it, one line each.</summary>
        internal virtual IEnumerable<string> VisibleText() => [];
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new();

        public ViewGroup(Context context) : base(context) { }

        /// <summary>
        /// Android throws when the child already has a parent, while this stub adds it again, so
        /// one view can sit in two groups and its text is listed twice.
        /// </summary>
        public void AddView(View child) => children.Add(child);

        internal override IEnumerable<string> VisibleText() =>
            children.Where(c => c.Visibility == ViewStates.Visible).SelectMany(c => c.VisibleText());

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height) { Width = width; Height = height; }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }

            public int TopMargin { get; set; }
            public int BottomMargin { get; set; }
            public int LeftMargin { get; set; }
            public int RightMargin { get; set; }
        }
    }

    public class Window : Java.Lang.Object
    {
        public WindowManagerFlags Flags { get; private set; }
        public Color StatusBarColor { get; private set; }
        public Color NavigationBarColor { get; private set; }
        public Drawable? BackgroundDrawable { get; private set; }

        public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;
        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Flags = (Flags & ~mask) | (flags & mask);
        public void SetStatusBarColor(Color color) => StatusBarColor = color;
        public void SetNavigationBarColor(Color color) => NavigationBarColor = color;
        public void SetBackgroundDrawable(Drawable? drawable) => BackgroundDrawable = drawable;
    }

    /// <summary>A screen of the device; the second one (the customer screen) is added by the host.</summary>
    public class Display : Java.Lang.Object
    {
        internal Display(int displayId, bool presentation) { DisplayId = displayId; IsPresentation = presentation; }

        public int DisplayId { get; }

        internal bool IsPresentation { get; }

        /// <summary>The presentation showing on this display, if any.</summary>
        internal Android.App.Presentation? Shown { get; set; }
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }

    public sealed class InputMethodManager : Java.Lang.Object
    {
        internal static InputMethodManager Instance { get; } = new();

        /// <summary>The host shows no soft keyboard: there is nothing to hide, so nothing was hidden.</summary>
        public bool HideSoftInputFromWindow(IBinder? windowToken, HideSoftInputFlags flags) => false;
    }
}

namespace Android.Widget
{
    using Android.Views;

    public enum Orientation { Horizontal = 0, Vertical = 1 }

    public enum ToastLength { Short = 0, Long = 1 }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }

        public new class LayoutParams(int width, int height) : MarginLayoutParams(width, height) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }

        public Orientation Orientation { get; set; }

        public GravityFlags Gravity { get; private set; }

        public void SetGravity(GravityFlags gravity) => Gravity = gravity;

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }

            public LayoutParams(int width, int height, float weight) : base(width, height) => Weight = weight;

            public float Weight { get; set; }
        }
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }

        public string? Text { get; set; }

        public Typeface? Typeface { get; set; }

        public GravityFlags Gravity { get; set; }

        public float TextSize { get; private set; }

        public Color TextColor { get; private set; }

        public void SetTextSize(ComplexUnitType unit, float size) => TextSize = TypedValue.ApplyDimension(unit, size, Context.Resources.DisplayMetrics);

        public void SetTextColor(Color color) => TextColor = color;

        public void SetText(string? text, BufferType type) => Text = text;

        internal override IEnumerable<string> VisibleText() => string.IsNullOrEmpty(Text) ? [] : [Text];

        public enum BufferType { Normal = 0, Spannable = 1, Editable = 2 }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }

        public bool ShowSoftInputOnFocus { get; set; } = true;
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }

        public Bitmap? Bitmap { get; private set; }

        public int ResourceId { get; private set; }

        public ScaleType Scale { get; private set; }

        public bool AdjustViewBounds { get; private set; }

        public void SetScaleType(ScaleType scaleType) => Scale = scaleType;

        public void SetAdjustViewBounds(bool adjust) => AdjustViewBounds = adjust;

        public void SetImageResource(int resId) { ResourceId = resId; Bitmap = null; }

        public void SetImageBitmap(Bitmap? bitmap) { Bitmap = bitmap; ResourceId = 0; }

        internal override IEnumerable<string> VisibleText() => Bitmap == null ? [] : [$"[imagen {Bitmap.Width}x{Bitmap.Height}]"];

        public enum ScaleType { Matrix, FitXy, FitStart, FitCenter, FitEnd, Center, CenterCrop, CenterInside }
    }

    public sealed class Toast : Java.Lang.Object
    {
        readonly string text;

        Toast(string text) => this.text = text;

        /// <summary>The toasts shown, newest last, for the host to read.</summary>
        internal static List<string> Shown { get; } = new();

        public static Toast MakeText(Context? context, string? text, ToastLength duration) => new Toast(text ?? "");

        public void Show() { lock (Shown) Shown.Add(text); }
    }
}

namespace Android.Webkit
{
    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool DomStorageEnabled { get; set; }
        public bool LoadWithOverviewMode { get; set; }
        public bool UseWideViewPort { get; set; }
        public bool MediaPlaybackRequiresUserGesture { get; set; } = true;
    }

    public class WebViewClient : Java.Lang.Object { }

    /// <summary>Keeps the address it was told to show (the host fetches nothing).</summary>
    public class WebView : Android.Views.View
    {
        public WebView(Context context) : base(context) { }

        public WebSettings Settings { get; } = new WebSettings();

        public string? Url { get; private set; }

        public bool Destroyed { get; private set; }

        /// <summary>
        /// The client is ignored in this stub, while Android keeps it and calls it as pages load,
        /// for instance to decide whether a link opens inside the view.
        /// </summary>
        public void SetWebViewClient(WebViewClient client) { }

        public void LoadUrl(string url)
        {
            if (Destroyed) throw new InvalidOperationException("WebView destroyed");
            Url = url;
        }

        public void Destroy() => Destroyed = true;

        internal override IEnumerable<string> VisibleText() => [$"[web {Url}]"];
    }
}
