/*
 * Builds the sales-history page. The constructor sets a HistorialVentasViewModel as the binding
 * context, and every appearance awaits its CargarHistorialAsync. Two factories build row views in
 * code. The sale row uses bound labels, plus data triggers that swap text and color based on field
 * values. The detail row lays out one item of a sale in four columns. Neither row shows data until
 * a binding context with the bound property names is set on it.
 */
using MauiApp6.ViewModels;

namespace MauiApp6.Pages.Touch;

public partial class HistorialVentasPage : ContentPage
{
    public HistorialVentasPage()
    {
        InitializeComponent();
        BindingContext = new HistorialVentasViewModel();
    }

    // Carga inicial del día; después recarga al cambiar la fecha
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // The cast relies on the BindingContext assigned in the constructor still being a
        // HistorialVentasViewModel.
        await ((HistorialVentasViewModel)BindingContext).CargarHistorialAsync();
    }

    private object CrearItemVenta()
    {
        var folio = new Label { FontAttributes = FontAttributes.Bold, TextColor = Color.FromArgb("#333333") };
        folio.SetBinding(Label.TextProperty, new Binding("Id", stringFormat: "Folio: {0}"));
        var cliente = new Label { FontAttributes = FontAttributes.Bold, FontSize = 13, TextColor = Color.FromArgb("#1565C0") };
        cliente.SetBinding(Label.TextProperty, "ClienteNombre");
        var fecha = new Label { FontSize = 12, TextColor = Colors.Gray };
        fecha.SetBinding(Label.TextProperty, new Binding("Fecha", stringFormat: "{0:dd/MM/yy HH:mm}"));
        var total = new Label { FontAttributes = FontAttributes.Bold, TextColor = Color.FromArgb("#2E7D32"), HorizontalOptions = LayoutOptions.End };
        // N2 adds group separators and two decimals, so 1234.5 shows as $1,234.50 in a culture
        // that groups with commas.
        total.SetBinding(Label.TextProperty, new Binding("Total", stringFormat: "${0:N2}"));
        // "Contado" is the default text when no trigger matches. The triggers replace it when
        // Credito is true or Status equals "Cancelada".
        var tipo = new Label { Text = "Contado", FontSize = 10, TextColor = Color.FromArgb("#2E7D32"), HorizontalOptions = LayoutOptions.End };
        var credito = new DataTrigger(typeof(Label)) { Binding = new Binding("Credito"), Value = true };
        credito.Setters.Add(new Setter { Property = Label.TextProperty, Value = "Crédito" });
        credito.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.FromArgb("#FFA726") });
        var cancelada = new DataTrigger(typeof(Label)) { Binding = new Binding("Status"), Value = "Cancelada" };
        cancelada.Setters.Add(new Setter { Property = Label.TextProperty, Value = "Cancelada" });
        cancelada.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.FromArgb("#E53935") });
        tipo.Triggers.Add(credito);
        tipo.Triggers.Add(cancelada);

        // Marcas de la venta: sincronizada (o pendiente de subir) y ya incluida en un corte (o pendiente)
        Label Marca(string ruta, string si, string colorSi, string no, string colorNo)
        {
            var marca = new Label { FontFamily = "MaterialIcons", FontSize = 14, VerticalOptions = LayoutOptions.Center };
            // Adds one trigger for true and one for false. For example, Sincronizado true shows
            // the first glyph in #2E7D32, and false shows the second in #FFA726. Any other value,
            // such as null, leaves the label without text.
            foreach (var (valor, glifo, color) in new[] { (true, si, colorSi), (false, no, colorNo) })
            {
                var trigger = new DataTrigger(typeof(Label)) { Binding = new Binding(ruta), Value = valor };
                trigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = glifo });
                trigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.FromArgb(color) });
                marca.Triggers.Add(trigger);
            }
            return marca;
        }
        var encabezado = new HorizontalStackLayout
        {
            Spacing = 6,
            Children = { folio, Marca("Sincronizado", "\uE2C4", "#2E7D32", "\uE2C6", "#FFA726"), Marca("Corte", "\uE897", "#3F51B5", "\uE898", "#B0BEC5") }
        };

        // The star column takes the remaining width for folio, client and date. The auto column
        // sizes itself to the total and the sale type.
        var fila = new Grid { ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) }, Padding = new Thickness(15, 10) };
        fila.Add(new VerticalStackLayout { Spacing = 2, Children = { encabezado, cliente, fecha } }, 0, 0);
        fila.Add(new VerticalStackLayout { VerticalOptions = LayoutOptions.Center, Children = { total, tipo } }, 1, 0);
        return fila;
    }

    private object CrearItemDetalle()
    {
        // The fixed 80, 80 and 100 widths keep quantity, price and amount aligned from row to row,
        // while the description gets whatever width is left.
        var fila = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(new GridLength(80)), new ColumnDefinition(new GridLength(80)), new ColumnDefinition(new GridLength(100)) },
            Padding = new Thickness(0, 5)
        };
        // Adds the label to row 0 at the given column and returns it, so the caller can style it
        // further, as the bold amount cell does.
        Label Celda(string ruta, string formato, LayoutOptions alineacion, int columna)
        {
            var celda = new Label { HorizontalOptions = alineacion };
            celda.SetBinding(Label.TextProperty, new Binding(ruta, stringFormat: formato));
            fila.Add(celda, columna, 0);
            return celda;
        }
        Celda("Descripcion", "{0}", LayoutOptions.Start, 0);
        // The format shows up to three decimals without trailing zeros: 2.5 shows as 2.5, 3 as 3,
        // and 1.23456 as 1.235.
        Celda("Cantidad", "{0:0.###}", LayoutOptions.Center, 1);
        Celda("Precio", "${0:N2}", LayoutOptions.End, 2);
        Celda("ImporteTotal", "${0:N2}", LayoutOptions.End, 3).FontAttributes = FontAttributes.Bold;
        return fila;
    }
}
