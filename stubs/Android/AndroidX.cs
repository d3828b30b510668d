// Stand-in for AndroidX.Core (ViewCompat, WindowInsetsCompat, Insets): only the members the app calls.
namespace AndroidX.Core.Graphics
{
    public sealed class Insets(int left, int top, int right, int bottom) : Java.Lang.Object
    {
        public int Left { get; } = left;
        public int Top { get; } = top;
        public int Right { get; } = right;
        public int Bottom { get; } = bottom;
    }
}

namespace AndroidX.Core.View
{
    public interface IOnApplyWindowInsetsListener
    {
        WindowInsetsCompat OnApplyWindowInsets(Android.Views.View? v, WindowInsetsCompat? insets);
    }

    public static class ViewCompat
    {
        /// <summary>Kept on the view; called when the window hands the view its insets.</summary>
        public static void SetOnApplyWindowInsetsListener(Android.Views.View view, IOnApplyWindowInsetsListener? listener) =>
            view.InsetsListener = listener;
    }

    /// <summary>The system bars' sizes in px, by type.</summary>
    public sealed class WindowInsetsCompat(Dictionary<int, AndroidX.Core.Graphics.Insets> byType) : Java.Lang.Object
    {
        public AndroidX.Core.Graphics.Insets GetInsets(int typeMask) =>
            byType.TryGetValue(typeMask, out var insets) ? insets : new AndroidX.Core.Graphics.Insets(0, 0, 0, 0);

        public static class Type
        {
            public static int StatusBars() => 1;
            public static int NavigationBars() => 2;
        }
    }
}
