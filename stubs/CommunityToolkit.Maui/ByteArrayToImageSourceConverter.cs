// Stand-in for CommunityToolkit.Maui (not served here): ByteArrayToImageSourceConverter, only the members the app calls.
using System.Globalization;
using Microsoft.Maui.Controls;

namespace CommunityToolkit.Maui.Converters
{
    // Turns image bytes into an ImageSource (null stays null).
    public class ByteArrayToImageSourceConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => value is byte[] bytes ? ImageSource.FromStream(() => new MemoryStream(bytes)) : null;

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
