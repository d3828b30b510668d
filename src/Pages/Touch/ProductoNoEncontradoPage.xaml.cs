/*
 * Modal page that reports a code as not registered and closes itself when its button is clicked.
 */
namespace MauiApp6.Pages.Touch;

public partial class ProductoNoEncontradoPage : ContentPage
{
    public ProductoNoEncontradoPage(string codigo)
    {
        InitializeComponent();
        // The code is interpolated as given, so a null code shows as empty quotes.
        LblMensaje.Text = $"El código '{codigo}' no está registrado en la base de datos.";
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Foco en el campo oculto para la entrada del escáner (teclado)
        Dispatcher.DispatchDelayed(TimeSpan.FromMilliseconds(200), () => TxtScannerError.Focus());
    }

    private async void OnCerrarClicked(object sender, EventArgs e)
    {
        // This pops the modal stack, so the page must have been shown with PushModalAsync.
        await Navigation.PopModalAsync();
    }
}
