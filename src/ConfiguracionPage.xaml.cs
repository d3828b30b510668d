using MauiApp6.Pages.Configuracion;
using MauiApp6.Services;
using MauiApp6.ViewModels;

namespace MauiApp6;

public partial class ConfiguracionPage : ContentPage
{
    private readonly ConfiguracionViewModel _viewModel;
    private bool _leyendoMary3W;

    public ConfiguracionPage(ConfiguracionViewModel viewModel, IBluetoothService bluetoothService)
    {
        InitializeComponent();
        _viewModel = viewModel;
        // Las impresoras vinculadas llenan la lista antes de enlazar, así la elegida se conserva.
        PickerImpresora.ItemsSource = bluetoothService.GetPairedDevices().ToList();
        PickerImpresora.SetBinding(Picker.SelectedItemProperty, nameof(ConfiguracionViewModel.ImpresoraGuardada));
        BindingContext = _viewModel;
    }

    /// <summary>
    /// Identificador estable de este dispositivo: se crea la primera vez y se guarda en MiApp_DeviceID.
    /// </summary>
    public static string ObtenerIdDispositivo()
    {
        string id = Preferences.Default.Get("MiApp_DeviceID", string.Empty);
        if (string.IsNullOrEmpty(id))
        {
            id = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpper();
            Preferences.Default.Set("MiApp_DeviceID", id);
        }
        return id;
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        if (_leyendoMary3W)
        {
            _leyendoMary3W = false;
            _viewModel.DetenerLectura();
        }
    }

    private void OnMary3WClicked(object sender, EventArgs e)
    {
        // Otro toque vuelve a intentar: la lectura anterior se detiene primero, así cada evento se atiende una vez.
        if (_leyendoMary3W) _viewModel.DetenerLectura();
        _leyendoMary3W = true;
        _viewModel.IniciarLectura();
    }

    private async void OnPesoRhinoClicked(object sender, EventArgs e)
        => await Navigation.PushAsync(Handler.MauiContext.Services.GetService<PesoRhino>());

    private async void OnPesoCdcClicked(object sender, EventArgs e)
        => await Navigation.PushAsync(Handler.MauiContext.Services.GetService<PesoCdc>());

    private async void OnPruebaBasculaClicked(object sender, EventArgs e)
        => await Navigation.PushAsync(new PruebaBasculaPage());

    /// <summary>
    /// Tras la primera descarga esta página es la raíz: continuar lleva al inicio de sesión o al menú.
    /// </summary>
    private async void OnContinuarClicked(object sender, EventArgs e)
    {
        if (Preferences.Default.Get("VieneDeDescargarImagenes", false))
        {
            Preferences.Default.Set("VieneDeDescargarImagenes", false);
            Application.Current.MainPage = new NavigationPage(Preferences.Default.Get("HabilitarUsuariosPerfiles", false) ? new SeleccionUsuarioPage() : new MainPage());
        }
        else
        {
            await Navigation.PopAsync();
        }
    }

    private async void OnResetClicked(object sender, EventArgs e)
    {
        bool confirmar = await DisplayAlert("Restablecer aplicación", "Se borrarán todos los datos y la vinculación de este dispositivo. La aplicación se cerrará.", "Restablecer", "Cancelar");
        if (confirmar)
        {
            await App.ResetApplicationAsync();
        }
    }
}
