using MauiApp6.Services;

namespace MauiApp6;

/// <summary>
/// Pantalla de ventas vertical (OrientacionVenta distinto de "Horizontal"): el mismo catálogo,
/// carrito y cobro de VentasPage, con el carrito debajo del catálogo.
/// </summary>
public class ConsultarVentasPage : VentasPage
{
    public ConsultarVentasPage()
        : base(Application.Current.Handler.MauiContext.Services.GetService<IBasculaService>())
    {
        // La rejilla de VentasPage tiene dos columnas (catálogo | carrito); aquí la columna del carrito pasa abajo
        var raiz = (Grid)Content;
        raiz.ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star));
        raiz.RowDefinitions = new RowDefinitionCollection(new RowDefinition(new GridLength(120)), new RowDefinition(GridLength.Star), new RowDefinition(new GridLength(76)),
                                                          new RowDefinition(new GridLength(120)), new RowDefinition(GridLength.Star), new RowDefinition(new GridLength(76)));
        foreach (var hijo in raiz.Children.OfType<BindableObject>())
        {
            if (Grid.GetColumnSpan(hijo) == 2) Grid.SetRowSpan(hijo, 6);
            else if (Grid.GetColumn(hijo) == 1) { Grid.SetColumn(hijo, 0); Grid.SetRow(hijo, Grid.GetRow(hijo) + 3); }
        }
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        if (Microsoft.Maui.ApplicationModel.Platform.CurrentActivity != null)
            Microsoft.Maui.ApplicationModel.Platform.CurrentActivity.RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
    }
}
