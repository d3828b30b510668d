/*
 * Turns a Base64 string into an image source for one-way bindings; ConvertBack throws, so two-way
 * bindings are not supported.
 */
using System.Globalization;

namespace MauiApp6.Converters
{
    /// <summary>
    /// Base64 text → ImageSource (App.xaml key StringToImage).
    /// </summary>
    public class Base64ToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, non-string and blank values all yield no image.
            if (value is not string base64 || string.IsNullOrWhiteSpace(base64)) return null;
            var bytes = System.Convert.FromBase64String(base64);
            // The bytes are decoded once, and the factory opens a fresh stream over them each time
            // the image loads.
            return ImageSource.FromStream(() => new MemoryStream(bytes));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
