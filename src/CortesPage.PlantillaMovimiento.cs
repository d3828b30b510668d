/*
 * Builds the visual row for one movement entry as a three-column grid, showing its type, amount
 * and notes. Each label is bound by property name to the row's data item. Two triggers color the
 * type label green for "Ingreso" and red for "Retiro".
 */
namespace MauiApp6;

public partial class CortesPage : ContentPage
{
    private sealed partial class MovimientoTemplate
    {
        /// <summary>
        /// Each call builds a new grid. The bindings set no source, so they resolve against the
        /// BindingContext that the grid passes down to its labels.
        /// </summary>
        internal object LoadDataTemplate()
        {
            // The first two columns are fixed at 100 units for type and amount. The star column
            // gives the notes all remaining width.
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
            // The trigger fires only on an exact string match with Tipo. Any other value keeps the
            // label's default text color.
            tipoLabel.Triggers.Add(new DataTrigger(typeof(Label))
            {
                Binding = new Binding("Tipo"),
                Value = "Ingreso",
                Setters =
                {
                    new Setter { Property = Label.TextColorProperty, Value = Color.FromArgb("#10B981") }
                }
            });
            tipoLabel.Triggers.Add(new DataTrigger(typeof(Label))
            {
                Binding = new Binding("Tipo"),
                Value = "Retiro",
                Setters =
                {
                    new Setter { Property = Label.TextColorProperty, Value = Color.FromArgb("#EF4444") }
                }
            });
            grid.Children.Add(tipoLabel);

            var montoLabel = new Label
            {
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromArgb("#1F2937")
            };
            Grid.SetColumn(montoLabel, 1);
            // C2 formats the amount as currency with two decimals in the current culture, so
            // 1234.5 shows as "$1,234.50" under en-US.
            montoLabel.SetBinding(Label.TextProperty, new Binding("Monto", stringFormat: "{0:C2}"));
            grid.Children.Add(montoLabel);

            // Tail truncation ends long notes with an ellipsis instead of wrapping them.
            var observacionesLabel = new Label
            {
                FontSize = 13,
                TextColor = Color.FromArgb("#4B5563"),
                LineBreakMode = LineBreakMode.TailTruncation
            };
            Grid.SetColumn(observacionesLabel, 2);
            observacionesLabel.SetBinding(Label.TextProperty, new Binding("Observaciones"));
            grid.Children.Add(observacionesLabel);

            return grid;
        }
    }
}
