// Stand-in for CommunityToolkit.Maui (not served here): the Popup view and ShowPopupAsync, only the members the app calls.
// A popup is shown as a modal page holding it, and the page is popped when the popup is closed.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Behaviors")]

namespace CommunityToolkit.Maui.Views
{
    public class Popup : ContentView
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(Popup), Colors.White);
        public static readonly BindableProperty CanBeDismissedByTappingOutsideOfPopupProperty =
            BindableProperty.Create(nameof(CanBeDismissedByTappingOutsideOfPopup), typeof(bool), typeof(Popup), true);

        static readonly List<Popup> open = new();
        TaskCompletionSource<object?>? result;
        ContentPage? page;
        Page? owner;

        // The popups now shown, the last one on top (the host shows and taps it).
        public static IReadOnlyList<Popup> Open => open;

        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public bool CanBeDismissedByTappingOutsideOfPopup
        {
            get => (bool)GetValue(CanBeDismissedByTappingOutsideOfPopupProperty);
            set => SetValue(CanBeDismissedByTappingOutsideOfPopupProperty, value);
        }

        public event EventHandler? Opened;

        public async void Close(object? result = null)
        {
            if (this.result is not { } tcs || page is null || owner is null) return;
            this.result = null;
            open.Remove(this);
            await owner.Navigation.PopModalAsync(false);
            page.Content = null;
            (page, owner) = (null, null);
            tcs.TrySetResult(result);
        }

        // Tapping outside the popup (the host's back) dismisses it with no result when allowed.
        public void TapOutside()
        {
            if (CanBeDismissedByTappingOutsideOfPopup) Close(null);
        }

        internal async Task<object?> Show(Page owner, CancellationToken token)
        {
            result = new TaskCompletionSource<object?>();
            var task = result.Task;
            this.owner = owner;
            page = new PopupPage(this) { BackgroundColor = Color, Content = this };
            open.Add(this);
            using var registration = token.Register(() => Close(null));
            await owner.Navigation.PushModalAsync(page, false);
            Opened?.Invoke(this, EventArgs.Empty);
            return await task;
        }

        sealed class PopupPage(Popup popup) : ContentPage
        {
            protected override bool OnBackButtonPressed()
            {
                popup.TapOutside();
                return true;
            }
        }
    }

    public static class PopupExtensions
    {
        // Shows the popup over the page; the task ends with the value given to Close.
        public static Task<object?> ShowPopupAsync<TPopup>(this Page page, TPopup popup, CancellationToken token = default) where TPopup : Popup
            => popup.Show(page, token);
    }
}
