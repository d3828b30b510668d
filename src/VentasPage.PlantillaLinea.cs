/*
 * Builds a LineaCard whose tap command comes from the enclosing page's view model and whose
 * parameter is the card's own bound item.
 */
using MauiApp6.Controls;
using MauiApp6.Models;
using MauiApp6.Services;
using Microsoft.Maui.Controls;

namespace MauiApp6
{
    public partial class VentasPage : ContentPage
    {
        private object CrearPlantillaLinea()
        {
                var card = new LineaCard();

                // The card's BindingContext is its item, so the command is looked up on the
                // nearest ContentPage ancestor's BindingContext.
                card.SetBinding(
                    LineaCard.CommandProperty,
                    new Binding(
                        "BindingContext.FiltrarPorLineaCommand",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(ContentPage))));

                // The "." path passes the whole bound item as the command parameter.
                card.SetBinding(LineaCard.CommandParameterProperty, new Binding("."));

                return card;
        }
    }
}
