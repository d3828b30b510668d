/*
 * Gives white text for a selected chip (true) and dark grey otherwise, pairing with the blue and
 * grey backgrounds of FilterColorConverter.
 */
using System.Globalization;

namespace MauiApp6.Converters
{
    /// <summary>
    /// Category chip selected → chip text colour.
    /// </summary>
    public class FilterTextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is true ? Colors.White : Color.FromArgb("#374151");

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
