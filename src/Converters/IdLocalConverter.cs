using System.Globalization;

namespace MauiApp6.Converters
{
    /// <summary>
    /// Product id → text; a negative id is a local product not yet synchronised.
    /// </summary>
    public class IdLocalConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is int id && id < 0 ? "Local (pendiente de sincronizar)" : $"ID: {value}";

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
