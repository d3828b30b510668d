/*
 * Page that binds a new view model, runs its start command on every appearance, fills three text
 * fields from saved preferences and the device id, and opens the online catalog on a tap.
 */
using MauiApp6.ViewModels;

namespace MauiApp6;

public partial class SincronizacionPage : ContentPage
{
    public SincronizacionPage()
    {
        InitializeComponent();
        BindingContext = new SincronizacionViewModel();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        if (BindingContext is SincronizacionViewModel vm)
        {
            // The command runs only when its own CanExecute allows it.
            if (vm.InicioCommand.CanExecute(null))
                vm.InicioCommand.Execute(null);
        }

        // Mostrar datos de configuración guardados
        txtEmpresa.Text = Preferences.Default.Get("EMPRESA", "");
        // An empty string is shown when no value was saved.
        txtAlias.Text = Preferences.Default.Get("ALIAS", "");
        txtID.Text = ConfiguracionPage.ObtenerIdDispositivo();
    }

    private async void OnCatalogoOnLineTapped(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new CatalogoOnLine());
    }
}
