/*
 * Shows a cash payment dialog for a fixed total. Calcular reruns on every edit of the paid amount:
 * it reparses the text, enables Cobrar only when the amount covers the total and shows the change.
 * Cobrar closes with the last parsed amount and its change.
 */
using System.Globalization;
using CommunityToolkit.Maui.Views;

namespace MauiApp6;

/// <summary>
/// Cobro en efectivo: muestra el total, recibe el pago y calcula el cambio.
/// Cierra con (true, pagoCon, cambio), o null al cancelar.
/// </summary>
public class CobroPopup : Popup
{
    public CobroPopup(decimal total)
    {
        CanBeDismissedByTappingOutsideOfPopup = false;
        Color = Colors.Transparent;

        // Prefilled with the exact total, so Cobrar is enabled as soon as the dialog opens.
        var txtPagoCon = new Entry { Text = total.ToString("0.00", CultureInfo.InvariantCulture), Placeholder = "Pago con", Keyboard = Keyboard.Numeric, FontSize = 28, HorizontalTextAlignment = TextAlignment.Center };
        var lblCambio = new Label { FontSize = 22, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Center };
        var cobrar = new Button { Text = "Cobrar", BackgroundColor = Color.FromArgb("#10B981"), TextColor = Colors.White };
        var cancelar = new Button { Text = "Cancelar", BackgroundColor = Color.FromArgb("#E53935"), TextColor = Colors.White };

        // This local is shared by Calcular and the Cobrar handler, so Cobrar always uses the value
        // from the most recent parse.
        decimal pagoCon = 0;
        void Calcular()
        {
            // With a total of 87.50, the text "100" gives change of 12.50, while "80" disables
            // Cobrar. An unparsable text leaves pagoCon at 0 and also disables it.
            bool valido = decimal.TryParse(txtPagoCon.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out pagoCon) && pagoCon >= total;
            cobrar.IsEnabled = valido;
            lblCambio.Text = valido ? $"Cambio: {pagoCon - total:C}" : "Pago insuficiente";
        }
        txtPagoCon.TextChanged += (s, e) => Calcular();
        // The result is a (bool, decimal, decimal) tuple: paid flag, amount received, change.
        cobrar.Clicked += (s, e) => Close((true, pagoCon, pagoCon - total));
        cancelar.Clicked += (s, e) => Close(null);
        // Sets the label and the button state before the popup is first shown.
        Calcular();

        var botones = new Grid { ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star) }, ColumnSpacing = 10 };
        botones.Add(cancelar, 0, 0);
        botones.Add(cobrar, 1, 0);
        Content = new Border
        {
            BackgroundColor = Colors.White, Padding = 20, WidthRequest = 380,
            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 15 },
            Content = new VerticalStackLayout
            {
                Spacing = 12,
                Children =
                {
                    new Label { Text = $"Total: {total:C}", FontSize = 28, FontAttributes = FontAttributes.Bold, TextColor = Color.FromArgb("#2E7D32"), HorizontalOptions = LayoutOptions.Center },
                    new Label { Text = "Pago con", TextColor = Colors.Gray, HorizontalOptions = LayoutOptions.Center },
                    txtPagoCon, lblCambio, botones
                }
            }
        };
    }
}
