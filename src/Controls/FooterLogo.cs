/*
 * Builds a fixed, centred row with a small grey "Powered by" label beside a 20-unit-high logo
 * image; it has no bindable properties and raises no events.
 */
namespace MauiApp6.Controls
{
    /// <summary>
    /// Footer of the main menu: the brand logo.
    /// </summary>
    public class FooterLogo : ContentView
    {
        public FooterLogo()
        {
            Content = new HorizontalStackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 6,
                Children =
                {
                    new Label { Text = "Powered by", FontSize = 10, TextColor = Colors.Gray, VerticalOptions = LayoutOptions.Center },
                    new Image { Source = "logorenrero.png", HeightRequest = 20 }
                }
            };
        }
    }
}
