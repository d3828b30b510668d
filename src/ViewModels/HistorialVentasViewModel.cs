/*
 * Backs a sales-history screen. CargarHistorialAsync loads the sales for FechaConsulta, newest
 * first, and tags each one with its client's name; changing the date triggers a reload on the main
 * thread. SeleccionarVentaAsync sets the selected sale and fills its detail lines.
 * CancelarVentaAsync checks the selected sale's status, credit payments and cash-register cut. It
 * then asks for confirmation, lowers the client's balance, deletes the sale's payments, returns
 * stock when the Inventario preference is on, and marks the sale cancelled before reloading.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MauiApp6.Models;
using Microsoft.Maui.Controls;

namespace MauiApp6.ViewModels;

public partial class HistorialVentasViewModel : ObservableObject
{
    /// <summary>
    /// Cleared and refilled in place by CargarHistorialAsync, so bound views keep the same
    /// collection instance.
    /// </summary>
    public ObservableCollection<Ventas> ListaVentas { get; set; } = new();
    /// <summary>
    /// Holds the lines of the sale SeleccionarVentaAsync last loaded; a history reload does not
    /// clear it.
    /// </summary>
    public ObservableCollection<VentasDetalle> DetallesVentaSeleccionada { get; set; } = new();

    [ObservableProperty]
    private Ventas _ventaSeleccionada;

    [ObservableProperty]
    private bool _puedoCancelar;
    [ObservableProperty]
    private bool _hayVentaSeleccionada;

    [ObservableProperty]
    DateTime _fechaConsulta = DateTime.Now; 

    /// <summary>
    /// Every date change fires a reload, posted to the main thread because the reload mutates bound
    /// collections.
    /// </summary>
    partial void OnFechaConsultaChanged(DateTime value)
    {
        MainThread.BeginInvokeOnMainThread(async () => await CargarHistorialAsync());
    }

    public HistorialVentasViewModel()
    {
    }

    public async Task CargarHistorialAsync()
    {
        var ventas = await App.Database.GetVentasPorFechaAsync(FechaConsulta);
        var clientes = await App.Database.GetClientesAsync();

        ListaVentas.Clear();
        foreach (var v in ventas.OrderByDescending(x => x.Fecha))
        {
            // Clients are fetched once per load and matched in memory; a sale whose idCliente has
            // no match shows "Desconocido".
            var cliente = clientes.FirstOrDefault(c => c.IdCliente == v.idCliente);
            v.ClienteNombre = cliente?.Nombre ?? "Desconocido";
            ListaVentas.Add(v);
        }
        // Hides the detail panel after a reload, while VentaSeleccionada keeps its previous value.
        HayVentaSeleccionada = false;
    }

    [RelayCommand]
    public async Task SeleccionarVentaAsync(Ventas venta)
    {
        if (venta == null) return;
        VentaSeleccionada = venta;
        HayVentaSeleccionada = true;
        // HayVentaSeleccionada is set before the details arrive, so the previous sale's lines can
        // show until the clear below.
        var detalles = await App.Database.ObtenerDetallesPorVentasIdAsync(venta.Id);
        DetallesVentaSeleccionada.Clear();
        foreach (var d in detalles) DetallesVentaSeleccionada.Add(d);
    }

    partial void OnVentaSeleccionadaChanged(Ventas value)
    {
        // Tracks only non-null; the status, payment and cut rules are checked later in
        // CancelarVentaAsync.
        PuedoCancelar = value != null;
    }

    [RelayCommand]
    public async Task CancelarVentaAsync()
    {
        if (VentaSeleccionada == null) return;

        var mainPageCancelar = Application.Current?.MainPage;
        if (mainPageCancelar == null) return;

        if (VentaSeleccionada.Status == "Cancelada")
        {
            await mainPageCancelar.DisplayAlert("Aviso", "Esta nota ya se encuentra cancelada.", "Aceptar");
            return;
        }

        // Credit sales are blocked only by recorded payments, and cash sales only by inclusion in
        // a cut; a credit sale with Abono 0 passes even when Corte is set.
        if (VentaSeleccionada.Credito)
        {
            if (VentaSeleccionada.Abono > 0)
            {
                await mainPageCancelar.DisplayAlert("Aviso", "No es posible cancelar la nota de crédito porque ya tiene abonos registrados.", "Aceptar");
                return;
            }
        }
        else if (VentaSeleccionada.Corte)
        {
            await mainPageCancelar.DisplayAlert("Aviso", "No es posible cancelar la nota de contado porque ya ha sido considerada en un corte de caja.", "Aceptar");
            return;
        }

        bool confirm = await mainPageCancelar.DisplayAlert("Confirmar",
            $"¿Deseas cancelar la venta #{VentaSeleccionada.Id}?", "Sí", "No");

        if (!confirm) return;

        try
        {
            // --- RESTAURAR SALDO DEL CLIENTE SI LA NOTA DEJÓ SALDO (CRÉDITO O PEDIDO EN RUTA) ---
            if (VentaSeleccionada.Saldo > 0)
            {
                var clientes = await App.Database.GetClientesAsync();
                var cliente = clientes.FirstOrDefault(c => c.IdCliente == VentaSeleccionada.idCliente);
                if (cliente != null)
                {
                    // Example: client balance 300 minus sale balance 500 gives -200, which is
                    // clamped to 0.
                    cliente.Saldo -= VentaSeleccionada.Saldo;
                    if (cliente.Saldo < 0) cliente.Saldo = 0;
                    await App.Database.UpdateClienteAsync(cliente);
                }
            }

            // Payments are deleted whether or not the sale had a balance.
            await App.Database.EliminarAbonosPorVentaAsync(VentaSeleccionada.Id);
            bool inventarioHabilitado = Preferences.Default.Get("Inventario", false);

            if (inventarioHabilitado)
            {
                var detalles = await App.Database.GetDetallesByVentasIdAsync(VentaSeleccionada.Id);

                foreach (var item in detalles)
                {
                    if (item.ProductoId > 0)
                    {
                        // Only the quantity not already returned goes back to stock; 5 sold with 2
                        // returned adds 3, and Sincronizado false marks the product for sync.
                        decimal cantRevertir = item.Cantidad - item.Devolucion;

                        if (cantRevertir != 0)
                        {
                            var producto = await App.Database.GetProductoByIdAsync(item.ProductoId);
                            if (producto != null)
                            {
                                producto.Existencia += cantRevertir;
                                producto.Sincronizado = false;
                                await App.Database.UpdateProductoAsync(producto);
                            }
                        }
                    }
                }
            }

            // Saldo is zeroed after being subtracted from the client; a repeat cancel is then
            // stopped by the status check.
            VentaSeleccionada.Status = "Cancelada";
            VentaSeleccionada.Saldo = 0;
            VentaSeleccionada.Sincronizado = false;

            await App.Database.UpdateVentasAsync(VentaSeleccionada);

            await CargarHistorialAsync();
            // Raises a change on the same sale object so bindings pick up its new status, because
            // the reload leaves VentaSeleccionada untouched.
            OnPropertyChanged(nameof(VentaSeleccionada));
            PuedoCancelar = true;

            await mainPageCancelar.DisplayAlert("Éxito", "La venta ha sido cancelada.", "Aceptar");
        }
        catch (Exception ex)
        {
            // Any exception from the steps above lands here; writes that already completed stay in
            // the database.
            await mainPageCancelar.DisplayAlert("Error", "No se pudo cancelar la venta: " + ex.Message, "Aceptar");
        }
    }
}
