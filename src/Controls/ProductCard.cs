/*
 * Builds a fixed-height product tile bound to ImgSource, Descripcion and Precio1. A tap only
 * raises Tapped with the card as sender, so the listener reaches the product through the sender's
 * BindingContext.
 */
using Microsoft.Maui.Controls.Shapes;

namespace MauiApp6.Controls;

/// <summary>
/// Tarjeta de producto del grid de ventas; su BindingContext es el Producto.
/// </summary>
public class ProductCard : ContentView
{
    public event EventHandler Tapped;

    public ProductCard()
    {
        var imagen = new Image { Aspect = Aspect.AspectFit, HeightRequest = 70 };
        imagen.SetBinding(Image.SourceProperty, "ImgSource");
        // Two lines at most, so a long description cannot push the price out of the 130-unit card.
        var descripcion = new Label { FontSize = 12, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center, MaxLines = 2 };
        descripcion.SetBinding(Label.TextProperty, "Descripcion");
        var precio = new Label { FontSize = 13, TextColor = Color.FromArgb("#2E7D32"), HorizontalTextAlignment = TextAlignment.Center };
        // Only the first price is shown, formatted as currency in the current culture.
        precio.SetBinding(Label.TextProperty, new Binding("Precio1", stringFormat: "{0:C}"));

        var tap = new TapGestureRecognizer();
        tap.Tapped += (s, e) => Tapped?.Invoke(this, EventArgs.Empty);
        GestureRecognizers.Add(tap);

        Content = new Border
        {
            StrokeShape = new RoundRectangle { CornerRadius = 8 },
            StrokeThickness = 0,
            BackgroundColor = Colors.White,
            Padding = 4,
            HeightRequest = 130,
            Content = new VerticalStackLayout { Spacing = 2, Children = { imagen, descripcion, precio } }
        };
    }
}
