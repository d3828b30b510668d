/*
 * Edits an existing client in place. The constructor loads the client's text fields, credit flag
 * and coordinates into the controls and the two location fields. The user then edits them and can
 * pick a point in a map popup. Saving copies everything back into the same client object, marks it
 * unsynchronized, updates the database and leaves the page. Pressing Completed moves focus from
 * name to address, phone and WhatsApp, and completing WhatsApp saves. The layout uses two columns
 * in landscape and one in portrait.
 */
using CommunityToolkit.Maui.Views;
using MauiApp6.Models;
using MauiApp6.Popups;
using Microsoft.Maui.Controls;

namespace MauiApp6;

public partial class EditarClientePage : ContentPage
{
    /// <summary>
    /// The edits are written into this same instance on save, so any other holder of the reference
    /// sees them even before the database update finishes.
    /// </summary>
    private readonly Models.Clientes _cliente;
    /// <summary>
    /// Working copy of the location, where null means none assigned. It reaches the client only on
    /// save, so cancelling keeps the stored location.
    /// </summary>
    private double? _latitude;
    private double? _longitude;

    public EditarClientePage(Models.Clientes cliente)
    {
        InitializeComponent();

        _cliente = cliente ?? throw new ArgumentNullException(nameof(cliente));

        // Pre‑cargar campos
        TxtNombre.Text    = _cliente.Nombre;
        TxtDireccion.Text = _cliente.Direccion;
        TxtTelefono.Text  = _cliente.Telefono;
        TxtWhatsApp.Text  = _cliente.WhatsApp;

        // With the "Credito" preference off, the switch is disabled and off, so saving writes
        // false to Credito whatever it held before.
        var creditoHabilitado = Preferences.Default.Get("Credito", false);
        SwCredito.IsEnabled = creditoHabilitado;
        SwCredito.IsToggled = creditoHabilitado && (_cliente.Credito == true);

        // Cargar ubicación del cliente
        _latitude  = _cliente.Latitude;
        _longitude = _cliente.Longitude;

        // Both coordinates are needed to show a location, formatted to five decimals, for example
        // -34.603722 as "-34.60372".
        if (_latitude.HasValue && _longitude.HasValue)
        {
            LblUbicacionStatus.Text = $"{_latitude.Value:F5}, {_longitude.Value:F5}";
            LblUbicacionStatus.TextColor = Color.FromArgb("#10B981");
        }
        else
        {
            LblUbicacionStatus.Text = "No asignada";
            LblUbicacionStatus.TextColor = Color.FromArgb("#DC2626");
        }
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        // Sizes of zero or less are skipped, so the layout is arranged only once real dimensions
        // arrive.
        if (width > 0 && height > 0)
        {
            // A square size counts as portrait, because only a strictly wider width picks the
            // two-column branch.
            if (width > height) // Horizontal
            {
                GridInfoCliente.ColumnDefinitions[1].Width = GridLength.Star;
                Grid.SetRow(ContenedorNombre, 0);    Grid.SetColumn(ContenedorNombre, 0);
                Grid.SetRow(ContenedorDireccion, 0); Grid.SetColumn(ContenedorDireccion, 1);
                Grid.SetRow(ContenedorTelefono, 1);  Grid.SetColumn(ContenedorTelefono, 0);
                Grid.SetRow(ContenedorWhatsApp, 1);  Grid.SetColumn(ContenedorWhatsApp, 1);
                Grid.SetRow(ContenedorSwitches, 2);  Grid.SetColumn(ContenedorSwitches, 0);
                Grid.SetRow(ContenedorUbicacion, 2); Grid.SetColumn(ContenedorUbicacion, 1);
            }
            else // Vertical
            {
                // Column 1 is collapsed to zero width and every container is restacked into rows 0
                // to 5 of column 0.
                GridInfoCliente.ColumnDefinitions[1].Width = new GridLength(0);
                Grid.SetRow(ContenedorNombre, 0);    Grid.SetColumn(ContenedorNombre, 0);
                Grid.SetRow(ContenedorDireccion, 1); Grid.SetColumn(ContenedorDireccion, 0);
                Grid.SetRow(ContenedorTelefono, 2);  Grid.SetColumn(ContenedorTelefono, 0);
                Grid.SetRow(ContenedorWhatsApp, 3);  Grid.SetColumn(ContenedorWhatsApp, 0);
                Grid.SetRow(ContenedorSwitches, 4);  Grid.SetColumn(ContenedorSwitches, 0);
                Grid.SetRow(ContenedorUbicacion, 5); Grid.SetColumn(ContenedorUbicacion, 0);
            }
        }
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Focus is dispatched instead of called directly, so it runs after the current appearing
        // work.
        Dispatcher.Dispatch(() => TxtNombre.Focus());
    }

    private void OnNombreCompleted(object sender, EventArgs e)
    {
        TxtDireccion.Focus();
    }
    
    private void OnDireccionCompleted(object sender, EventArgs e)
    {
        TxtTelefono.Focus();
    }

    private void OnTelefonoCompleted(object sender, EventArgs e)
    {
        TxtWhatsApp.Focus();
    }

    private void OnWhatsAppCompleted(object sender, EventArgs e)
    {
        // Completing the last field saves, which runs the same name check as the button.
        OnGuardarClicked(sender, e);
    }

    private async void OnSeleccionarUbicacionClicked(object sender, EventArgs e)
    {
        var popup = new MapaPopup(_latitude, _longitude);
        var result = await this.ShowPopupAsync(popup);

        // Only a (double, double) tuple changes the location. Any other result, including null,
        // keeps the current coordinates.
        if (result is ValueTuple<double, double> loc)
        {
            _latitude = loc.Item1;
            _longitude = loc.Item2;
            
            LblUbicacionStatus.Text = $"{_latitude.Value:F5}, {_longitude.Value:F5}";
            LblUbicacionStatus.TextColor = Color.FromArgb("#10B981");
        }
    }

    private async void OnGuardarClicked(object sender, EventArgs e)
    {
        if (string.IsNullOrWhiteSpace(TxtNombre.Text))
        {
            await DisplayAlert("Atención", "El nombre del cliente es obligatorio.", "OK");
            return;
        }

        // Name and address are stored in upper case, while the phone numbers are only trimmed.
        // Blank optional fields are saved as empty strings.
        _cliente.Nombre    = TxtNombre.Text.Trim().ToUpper();
        _cliente.Direccion = string.IsNullOrWhiteSpace(TxtDireccion.Text) ? "" : TxtDireccion.Text.Trim().ToUpper();
        _cliente.Telefono  = string.IsNullOrWhiteSpace(TxtTelefono.Text)  ? "" : TxtTelefono.Text.Trim();
        _cliente.WhatsApp  = string.IsNullOrWhiteSpace(TxtWhatsApp.Text)  ? "" : TxtWhatsApp.Text.Trim();
        _cliente.Credito   = SwCredito.IsToggled;
        _cliente.Latitude  = _latitude;
        _cliente.Longitude = _longitude;
        _cliente.Sincronizado = false; // para subirlo de nuevo a la nube

        // The success alert and the navigation back both wait for the update to finish.
        await App.Database.UpdateClienteAsync(_cliente);
        await DisplayAlert("Éxito", "Los cambios se han guardado correctamente.", "OK");
        await Navigation.PopAsync();
    }

    private async void OnCancelarClicked(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }
}
