/*
 * Builds, in code, the modal detail of a route order: a header with the customer, notes and total,
 * the order's lines from the local database, and three buttons. Delivering records the payment for
 * a cash order and marks the sale Finalizada. Cancelling hands the sale to
 * HistorialVentasViewModel. The delivery and cancel paths close the modal only when the sale was
 * actually changed.
 */
using CommunityToolkit.Maui.Views;
using MauiApp6.Models;
using MauiApp6.ViewModels;

namespace MauiApp6.Pages.Touch;

/// <summary>
/// Pedido a domicilio en ruta: se entrega y cobra (queda "Finalizada") o se cancela ("Cancelada").
/// </summary>
public class DetallePedidoRutaPage : ContentPage
{
    private readonly Ventas _venta;
    private readonly CollectionView _lineas;

    public DetallePedidoRutaPage(Ventas venta)
    {
        _venta = venta;
        Title = $"Pedido #{venta.Id}";
        BackgroundColor = Colors.White;

        _lineas = new CollectionView
        {
            ItemTemplate = new DataTemplate(() =>
            {
                var linea = new Label();
                // Each line reads as quantity with up to three decimals, then the description,
                // then the line total in the current culture's currency format.
                linea.SetBinding(Label.TextProperty, new MultiBinding
                {
                    Bindings = { new Binding(nameof(VentasDetalle.Cantidad)), new Binding(nameof(VentasDetalle.Descripcion)), new Binding(nameof(VentasDetalle.ImporteTotal)) },
                    StringFormat = "{0:0.###} x {1}   {2:C}"
                });
                return new ContentView { Padding = new Thickness(5, 6), Content = linea };
            })
        };

        var entregar = new Button { Text = "Entregar y cobrar", BackgroundColor = Color.FromArgb("#10B981"), TextColor = Colors.White };
        entregar.Clicked += OnEntregarClicked;
        var cancelar = new Button { Text = "Cancelar pedido", BackgroundColor = Color.FromArgb("#E53935"), TextColor = Colors.White };
        cancelar.Clicked += OnCancelarClicked;
        var cerrar = new Button { Text = "Cerrar", BackgroundColor = Color.FromArgb("#90A4AE"), TextColor = Colors.White };
        cerrar.Clicked += async (s, e) => await Navigation.PopModalAsync();
        var botones = new HorizontalStackLayout { Spacing = 10, Children = { entregar, cancelar, cerrar } };

        var raiz = new Grid { RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star), new RowDefinition(GridLength.Auto) }, Padding = 20, RowSpacing = 10 };
        raiz.Add(new VerticalStackLayout
        {
            Children =
            {
                new Label { Text = $"Pedido #{venta.Id} - {venta.ClienteNombre}", FontSize = 22, FontAttributes = FontAttributes.Bold },
                new Label { Text = venta.Observaciones, TextColor = Colors.Gray },
                new Label { Text = $"Total: {venta.Total:C}", FontSize = 20, FontAttributes = FontAttributes.Bold, TextColor = Color.FromArgb("#2E7D32") }
            }
        }, 0, 0);
        raiz.Add(_lineas, 0, 1);
        raiz.Add(botones, 0, 2);
        Content = raiz;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Lines are reloaded on every appearance, looked up by the sale's local Id.
        _lineas.ItemsSource = await App.Database.ObtenerDetallesPorVentasIdAsync(_venta.Id);
    }

    private async void OnEntregarClicked(object? sender, EventArgs e)
    {
        // The whole customer table is read and searched by id. A missing customer leaves any
        // balance untouched, but the sale is still delivered.
        var clientes = await App.Database.GetClientesAsync();
        var cliente = clientes.FirstOrDefault(c => c.IdCliente == _venta.idCliente);

        // A crédito el pedido entregado queda en la cuenta del cliente; de contado se cobra ahora.
        if (!_venta.Credito)
        {
            var resultado = await this.ShowPopupAsync(new CobroPopup(_venta.Total));
            // The popup must return a (bool, decimal, decimal) tuple whose first item is true. A
            // dismissal or any other result leaves the sale unchanged and the page open.
            if (resultado is not (bool confirmado, decimal pagoCon, decimal cambio) || !confirmado) return;

            _venta.PagoCon = pagoCon;
            _venta.Cambio = cambio;
            // A cash delivery is paid in full at once: Abono takes the whole Total and Saldo drops
            // to 0. PagoCon and Cambio are whatever the popup returned.
            _venta.Abono = _venta.Total;
            _venta.Saldo = 0;
            _venta.Saldada = true;
            // The payment is also stored as its own unsynced Abonos row, tied to the sale by both
            // its local Id and its UUID.
            await App.Database.SaveAbonoAsync(new Abonos
            {
                idEmpresa = Preferences.Get("IdEmpresa", 0),
                idVenta = _venta.Id,
                VentaUUID = _venta.UUID,
                idCliente = _venta.idCliente,
                Fecha = DateTime.Now,
                Abono = _venta.Total,
                Sincronizado = false
            });
            // Math.Max keeps the customer's balance from going negative: a balance of 150 against
            // a 250 order ends at 0, not -100.
            if (cliente != null)
            {
                // El pedido sumó su total al saldo del cliente al salir a ruta
                cliente.Saldo = Math.Max(0, cliente.Saldo - _venta.Total);
                await App.Database.UpdateClienteAsync(cliente);
            }
        }

        // Both credit and cash orders reach this point. Sincronizado false queues the changed sale
        // for the next upload.
        _venta.Status = "Finalizada";
        _venta.Sincronizado = false;
        await App.Database.UpdateVentasAsync(_venta);
        await DisplayAlert("Pedido", "Pedido entregado.", "OK");
        await Navigation.PopModalAsync();
    }

    private async void OnCancelarClicked(object? sender, EventArgs e)
    {
        // La misma cancelación del historial: saldo del cliente, abonos, existencias y estatus
        var historial = new HistorialVentasViewModel { VentaSeleccionada = _venta };
        await historial.CancelarVentaAsync();
        // The status is checked afterwards: if the sale did not end up Cancelada, the page stays
        // open.
        if (_venta.Status == "Cancelada") await Navigation.PopModalAsync();
    }
}
