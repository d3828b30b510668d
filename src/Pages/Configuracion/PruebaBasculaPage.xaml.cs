/*
 * Shows live readings from a USB scale service that the page creates itself. The constructor
 * attaches the handlers once, for the page's lifetime. Each handler switches to the main thread
 * before it touches the label or shows an alert. The two buttons start the connection and ask for
 * a weight.
 */
using MauiApp6.Platforms.Android;

namespace MauiApp6.Pages.Configuracion;

public partial class PruebaBasculaPage : ContentPage
{
    private UsbScaleService _scaleService;

    public PruebaBasculaPage()
    {
        InitializeComponent();
        _scaleService = new UsbScaleService();

        _scaleService.OnPesoRecibido += (s, peso) =>
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                // Shows three decimals: a weight of 1.5 displays as 1.500, using the current
                // culture's decimal separator.
                lblPeso.Text = $"{peso:F3}";
            });
        };

        _scaleService.OnConexionCambiada += (s, conectada) =>
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                // A false value, meaning a disconnection, shows nothing.
                if (conectada) await DisplayAlert("Éxito", "Báscula Rhino conectada a 9600 baudios. ¡Lista para pesar!", "OK");
            });
        };

        _scaleService.OnError += (s, mensajeError) =>
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await DisplayAlert("Aviso USB", mensajeError, "OK");
            });
        };
    }

    private void OnConectarClicked(object sender, EventArgs e)
    {
        _scaleService.IniciarConexion();
    }

    private void OnLeerPesoClicked(object sender, EventArgs e)
    {
        _scaleService.SolicitarPeso();
    }
}
