using System.Globalization;

namespace MauiApp6.Converters
{
    /// <summary>
    /// bool → Color; ConverterParameter is "colorIfTrue,colorIfFalse" (names or hex).
    /// </summary>
    public class BoolToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var colores = (parameter as string ?? "Transparent,Transparent").Split(',');
            var color = value is true ? colores[0] : colores[1];
            return Color.Parse(color.Trim());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
