/*
 * Keeps a page's bottom padding clear of the Android navigation bar. When the page's Loaded event
 * fires, it takes the native view from the page's handler and registers a listener that wraps a
 * delegate. Each time window insets are applied, the delegate converts the navigation bar's bottom
 * inset from pixels to device-independent units. It then writes that value to the page's bottom
 * padding on the dispatcher and returns the insets unchanged.
 */
using Android.Views;
using AndroidX.Core.Graphics;
using AndroidX.Core.View;
using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Handlers;

namespace MauiApp6
{
public static class AndroidInsetsHelper
{
    public static void AjustarPadding(Page page)
    {
        page.Loaded += (s, e) =>
        {
            // If the handler or its native view is not available when Loaded fires, no listener is
            // attached.
            if (page.Handler?.PlatformView is Android.Views.View nativeView)
            {
                ViewCompat.SetOnApplyWindowInsetsListener(nativeView, new InsetsListener((v, insets) =>
                {
                    var navInsets = insets.GetInsets(WindowInsetsCompat.Type.NavigationBars());
                    int bottom = navInsets.Bottom;

                    // Convertimos a DP para MAUI
                    float density = Android.App.Application.Context.Resources.DisplayMetrics.Density;
                    // Example: a 126 px bar at density 3.0 becomes 42 units.
                    float bottomDp = bottom / density;

                    // Aplicamos padding inferior
                    page.Dispatcher.Dispatch(() =>
                    {
                        var current = page.Padding;
                        // Only the bottom side is replaced, so left, top and right padding survive
                        // every inset change.
                        page.Padding = new Thickness(current.Left, current.Top, current.Right, bottomDp);
                    });

                    return insets;
                }));
            }
        };
    }
}

/// <summary>
/// Adapts a managed delegate to the Java listener interface; deriving from Java.Lang.Object lets
/// Android call into it.
/// </summary>
internal class InsetsListener : Java.Lang.Object, AndroidX.Core.View.IOnApplyWindowInsetsListener
{
    private readonly Func<Android.Views.View, WindowInsetsCompat, WindowInsetsCompat> _onApplyWindowInsets;

    public InsetsListener(Func<Android.Views.View, WindowInsetsCompat, WindowInsetsCompat> onApplyWindowInsets)
    {
        _onApplyWindowInsets = onApplyWindowInsets;
    }

    public WindowInsetsCompat OnApplyWindowInsets(Android.Views.View? v, WindowInsetsCompat? insets)
    {
        return _onApplyWindowInsets(v!, insets!);
    }
}
}
