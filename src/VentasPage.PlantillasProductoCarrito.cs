/*
 * Builds, in code, the item templates for the sales page's product list and cart list. The product
 * template is a ProductCard whose taps go to OnProductoTapped. The cart template is a grid row
 * inside a SwipeView. Every swipe item and button in that row binds its CommandParameter to the
 * row's own item, so each handler receives the VentasDetalle that was acted on.
 */
using Microsoft.Maui.Controls;
using MauiApp6.Models;

namespace MauiApp6
{
    public partial class VentasPage : ContentPage
    {
        /// <summary>
        /// Each call creates a new card, so every templated item gets its own instance and its own
        /// Tapped subscription.
        /// </summary>
        private object CrearPlantillaProducto()
        {
                var card = new Controls.ProductCard();
                card.Tapped += OnProductoTapped;
                return card;
        }

        // Fila del carrito: deslizar para quitar o modificar, botones - / + para la cantidad
        private object CrearPlantillaCarrito()
        {
            var quitar = new SwipeItem { Text = "Quitar", BackgroundColor = Colors.Red };
            // "." binds the parameter to the whole bound item rather than to one of its
            // properties.
            quitar.SetBinding(SwipeItem.CommandParameterProperty, ".");
            quitar.Invoked += OnEliminarProductoInvoked;
            var modificar = new SwipeItem { Text = "Modificar", BackgroundColor = Color.FromArgb("#3B82F6") };
            modificar.SetBinding(SwipeItem.CommandParameterProperty, ".");
            modificar.Invoked += OnModificarProductoInvoked;

            // Local helper that builds a 32x32 transparent icon button, with the same item binding
            // as the swipe items, for the quantity controls.
            ImageButton Boton(string glyph, EventHandler alPulsar)
            {
                var boton = new ImageButton
                {
                    Source = new FontImageSource { FontFamily = "MaterialIcons", Glyph = glyph, Color = Color.FromArgb("#555555") },
                    WidthRequest = 32, HeightRequest = 32, BackgroundColor = Colors.Transparent
                };
                boton.SetBinding(ImageButton.CommandParameterProperty, ".");
                boton.Clicked += alPulsar;
                return boton;
            }

            var descripcion = new Label { FontAttributes = FontAttributes.Bold, LineBreakMode = LineBreakMode.TailTruncation };
            descripcion.SetBinding(Label.TextProperty, nameof(VentasDetalle.Descripcion));
            var detalle = new Label { FontSize = 12, TextColor = Colors.Gray };
            // For example, Cantidad 2.5 and Precio 10 show as "2.5 x" followed by 10 in the
            // current culture's currency format. The format "0.###" shows 3 as "3".
            detalle.SetBinding(Label.TextProperty, new MultiBinding
            {
                Bindings = { new Binding(nameof(VentasDetalle.Cantidad)), new Binding(nameof(VentasDetalle.Precio)) },
                StringFormat = "{0:0.###} x {1:C}"
            });
            var importe = new Label { FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center };
            importe.SetBinding(Label.TextProperty, new Binding(nameof(VentasDetalle.ImporteTotal), stringFormat: "{0:C}"));

            // The star column takes the remaining width, so a long description is truncated while
            // the buttons and total keep their size.
            var fila = new Grid
            {
                ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Auto) },
                Padding = new Thickness(5, 6), ColumnSpacing = 4, BackgroundColor = Colors.White
            };
            fila.Add(new VerticalStackLayout { Children = { descripcion, detalle } }, 0, 0);
            fila.Add(Boton("\uE15B", OnDecrementarClicked), 1, 0);
            fila.Add(Boton("\uE145", OnIncrementarClicked), 2, 0);
            fila.Add(importe, 3, 0);

            return new SwipeView { RightItems = new SwipeItems { modificar, quitar }, Content = fila };
        }
    }
}
