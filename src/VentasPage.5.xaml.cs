using System.Runtime.CompilerServices;
using MauiApp6.Controls;
using MauiApp6.Models;
using MauiApp6.Services;
using MauiApp6.Models.Ventas;
using MauiApp6.Services.Ventas;
using DatabaseReportOrder = MauiApp6.Models.DatabaseReportOrder;
using ExcelTickets = MauiApp6.Models.Ventas.Excel;
using VentasRows = MauiApp6.Models.Ventas.VentasRows;
using VentasResponse = MauiApp6.Models.Ventas.VentasResponse;
using Microsoft.Maui.Controls;
using System.Text.Json;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using Advertencia = MauiApp6.Models.Ventas.Advertencia;
using Tickets = MauiApp6.Models.Ventas.Tickets;
using Comandas = MauiApp6.Models.Ventas.Comandas;

namespace MauiApp6
{
    public partial class VentasPage : ContentPage
    {
        private static DataTemplate CreateLineaCardTemplate()
        {
            return new DataTemplate(() =>
            {
                var card = new LineaCard();

                // Each card's BindingContext is its product line, so the command is read from the
                // enclosing page's BindingContext; bound against the item, the path would find no
                // command.
                card.SetBinding(
                    LineaCard.CommandProperty,
                    new Binding(
                        "BindingContext.FiltrarPorLineaCommand",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(ContentPage))));

                // "." passes the whole line item to the filter command.
                card.SetBinding(LineaCard.CommandParameterProperty, new Binding("."));

                return card;
            });
        }
    }
}
