/*
 * Builds the view for one movement item as a three-column grid. The first column is a bold type
 * label whose text color changes with the Tipo value. The second is the amount, and the third is
 * truncated observations text. All three labels bind by property name to the grid's
 * BindingContext.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
namespace MauiApp6;

public partial class ConsultaCortePage : ContentPage
{
    private sealed partial class MovimientoTemplate
    {
        internal object LoadDataTemplate()
        {
            // The two 100-unit columns stay fixed, and the star column takes the remaining width,
            // so only the observations narrow on small screens.
            var grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(new GridLength(100)),
                    new ColumnDefinition(new GridLength(100)),
                    new ColumnDefinition(GridLength.Star)
                },
                Padding = new Thickness(10, 8)
            };

            var tipoLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 14
            };
            Grid.SetColumn(tipoLabel, 0);
            tipoLabel.SetBinding(Label.TextProperty, new Binding("Tipo"));

            // Both triggers need Tipo to equal "Ingreso" or "Retiro" exactly; any other value
            // leaves the label's default color.
            var ingresoTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("Tipo"),
                Value = "Ingreso"
            };
            ingresoTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.FromArgb("#10B981") });
            tipoLabel.Triggers.Add(ingresoTrigger);

            var retiroTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("Tipo"),
                Value = "Retiro"
            };
            retiroTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.FromArgb("#EF4444") });
            tipoLabel.Triggers.Add(retiroTrigger);

            grid.Children.Add(tipoLabel);

            var montoLabel = new Label
            {
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromArgb("#1F2937")
            };
            Grid.SetColumn(montoLabel, 1);
            // C2 formats Monto as currency with two decimals in the current culture, for example
            // 1500 as "$1,500.00" under en-US.
            montoLabel.SetBinding(Label.TextProperty, new Binding("Monto", stringFormat: "{0:C2}"));
            grid.Children.Add(montoLabel);

            var observacionesLabel = new Label
            {
                FontSize = 13,
                TextColor = Color.FromArgb("#4B5563"),
                LineBreakMode = LineBreakMode.TailTruncation
            };
            Grid.SetColumn(observacionesLabel, 2);
            // Long observations are cut at the end with an ellipsis instead of wrapping, which
            // keeps every row the same height.
            observacionesLabel.SetBinding(Label.TextProperty, new Binding("Observaciones"));
            grid.Children.Add(observacionesLabel);

            return grid;
        }
    }
}
