/*
 * Maps a selected chip (the value true) to blue; false, null or any non-boolean value gives light
 * grey. ConvertBack throws, so it works in one-way bindings only.
 */
using System.Globalization;

namespace MauiApp6.Converters
{
    /// <summary>
    /// Category chip selected → chip background.
    /// </summary>
    public class FilterColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is true ? Color.FromArgb("#0284C7") : Color.FromArgb("#F3F4F6");

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
