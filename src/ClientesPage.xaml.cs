using MauiApp6.Models;

namespace MauiApp6;

/// <summary>
/// The customers list (Clientes module): edit a customer or take a payment on one of their credit sales.
/// </summary>
public partial class ClientesPage : ContentPage
{
    public ClientesPage()
    {
        InitializeComponent();
    }

    // Reloads on every appearance, so balances changed by a payment or an edit show on return.
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        CvClientes.ItemsSource = await App.Database.GetClientesAsync();
    }

    private async void OnBackTapped(object sender, TappedEventArgs e) => await Navigation.PopAsync();

    private async void OnEditarClicked(object sender, EventArgs e) =>
        await Navigation.PushAsync(new EditarClientePage((Clientes)((Button)sender).CommandParameter));

    private async void OnAbonarClicked(object sender, EventArgs e)
    {
        var cliente = (Clientes)((Button)sender).CommandParameter;
        var ventas = await App.Database.GetVentasCreditoPendientesAsync(cliente.IdCliente);
        if (ventas.Count == 0)
        {
            await DisplayAlert("Aviso", "El cliente no tiene ventas a crédito pendientes.", "OK");
            return;
        }

        var opciones = ventas.Select(v => $"Venta #{v.Id} - {v.Fecha:dd/MM/yyyy} - Saldo {v.Saldo:C2}").ToArray();
        var eleccion = await DisplayActionSheet("Selecciona la venta a abonar", "Cancelar", null, opciones);
        int i = Array.IndexOf(opciones, eleccion);
        if (i >= 0) await Navigation.PushAsync(new AbonarPage(ventas[i]));
    }
}
