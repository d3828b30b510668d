/*
 * Shows one sale's amounts and records a payment against it. The constructor starts CargarDatos,
 * which fills the labels and looks up the sale's customer. Confirming checks the input, waits for
 * that lookup, then lowers the sale's balance, lowers the customer's balance when one was found,
 * and saves a separate payment record through App.Database. On success the page reports the
 * remaining balance and closes itself.
 */
using MauiApp6.Models;

namespace MauiApp6;

public partial class AbonarPage : ContentPage
{
    private Ventas _ventas;
    private Clientes _cliente;
    private readonly Task _carga;

    public AbonarPage(Ventas ventas)
    {
        InitializeComponent();
        _ventas = ventas;
        _carga = CargarDatos();
    }

    /// <summary>
    /// Not awaited here, so the labels show immediately and the client name fills in once the lookup
    /// finishes. Confirming awaits it, so the customer balance is always updated.
    /// </summary>
    private async Task CargarDatos()
    {
        LblVentaInfo.Text = $"Venta #{_ventas.Id}";
        LblVentaTotal.Text = _ventas.Total.ToString("C");
        LblVentaAbono.Text = _ventas.Abono.ToString("C");
        LblVentaSaldo.Text = _ventas.Saldo.ToString("C");

        // Buscar nombre del cliente
        var clientes = await App.Database.GetClientesAsync();
        // With no matching customer, _cliente stays null: the label shows the general public and
        // the customer balance update is skipped.
        _cliente = clientes.FirstOrDefault(c => c.IdCliente == _ventas.idCliente);
        LblClienteNombre.Text = _cliente != null ? _cliente.Nombre : "Público General";
    }

    private async void OnVolverClicked(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }

    private async void OnConfirmarAbonoClicked(object sender, EventArgs e)
    {
        if (string.IsNullOrWhiteSpace(TxtMontoAbono.Text))
        {
            await DisplayAlert("Error", "Por favor ingresa un monto válido.", "OK");
            return;
        }

        // The parse follows the current culture's number format, and zero or negative amounts get
        // the same message as text that cannot be parsed.
        if (!decimal.TryParse(TxtMontoAbono.Text, out decimal cantAbono) || cantAbono <= 0)
        {
            await DisplayAlert("Error", "El abono debe ser mayor a cero.", "OK");
            return;
        }

        // A payment equal to the balance passes this check and brings Saldo to zero.
        if (cantAbono > _ventas.Saldo)
        {
            await DisplayAlert("Error", "El abono no puede ser mayor al saldo pendiente.", "OK");
            return;
        }

        await _carga;
        // The snapshot is taken after the lookup, so the customer balance saved here is the loaded
        // one. The fallback 0 is never written back, because the restore checks for null in the
        // same way.
        var (abonoAntes, saldoAntes, statusAntes, saldadaAntes, saldoClienteAntes) = (_ventas.Abono, _ventas.Saldo, _ventas.Status, _ventas.Saldada, _cliente?.Saldo ?? 0);
        try
        {
            // Actualizar la venta original (acumulativo)
            _ventas.Abono += cantAbono;
            _ventas.Saldo -= cantAbono;
            _ventas.Sincronizado = false;
            
            // Example: with Saldo 100, a payment of 100 leaves Saldo 0 and marks the sale
            // Finalizada and Saldada. A payment of 40 leaves Saldo 60 and the status unchanged.
            if (_ventas.Saldo <= 0)
            {
                _ventas.Status = "Finalizada";
                _ventas.Saldada = true;
            }

            await App.Database.UpdateVentasAsync(_ventas);

            // Actualizar el saldo global del cliente
            if (_cliente != null)
            {
                _cliente.Saldo -= cantAbono;
                await App.Database.UpdateClienteAsync(_cliente);
            }

            // Registrar abono en tabla independiente
            int idEmpresa = Microsoft.Maui.Storage.Preferences.Get("IdEmpresa", 0);
            int idDispositivo = Microsoft.Maui.Storage.Preferences.Get("IdDispositivo", 0);
            
            var nuevoAbono = new Abonos
            {
                idEmpresa = idEmpresa,
                idVenta = _ventas.Id,
                VentaUUID = _ventas.UUID,
                idCliente = _ventas.idCliente,
                idDispositivo = idDispositivo,
                Fecha = DateTime.Now,
                Abono = cantAbono,
                Sincronizado = false
            };
            await App.Database.SaveAbonoAsync(nuevoAbono);

            await DisplayAlert("Éxito", $"Abono registrado correctamente. Saldo restante: {_ventas.Saldo:C}", "OK");
            await Navigation.PopAsync();
        }
        catch (Exception ex)
        {
            // The in-memory sale and customer go back as they were, so confirming again applies the payment once.
            (_ventas.Abono, _ventas.Saldo, _ventas.Status, _ventas.Saldada) = (abonoAntes, saldoAntes, statusAntes, saldadaAntes);
            if (_cliente != null) _cliente.Saldo = saldoClienteAntes;
            await DisplayAlert("Error", "Ocurrió un error al registrar el abono: " + ex.Message, "OK");
        }
    }
}
