using Microsoft.Maui.Controls;

namespace MauiApp6
{
    public partial class VentasPage : ContentPage
    {
        private DataTemplate CrearPlantillaProducto()
        {
            // Factory runs for every card created; each subscribes to the page handler.
            return new DataTemplate(() =>
            {
                var card = new Controls.ProductCard();
                card.Tapped += OnProductoTapped;
                return card;
            });
        }
    }
}
