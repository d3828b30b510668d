using MauiApp6.Services;

namespace MauiApp6.Pages.Configuracion;

public partial class PesoRhino : ContentPage
{
    private readonly IBasculaRhinoService _basculaService;

    /// <summary>
    /// The service is injected; this page attaches its handlers in OnAppearing, each time it shows.
    /// </summary>
    public PesoRhino(IBasculaRhinoService bascula)
	{
        InitializeComponent();

        _basculaService = bascula;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Nos suscribimos a lo que pase ahí abajo
        _basculaService.OnPesoRecibido += Bascula_OnPesoRecibido;
        _basculaService.OnError += Bascula_OnError;
        _basculaService.OnConexionCambiada += Bascula_OnConexionCambiada;
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        // IMPORTANTE: Cuando el usuario se sale de la ventana, debemos
        // pedirle al servicio que deje de escuchar para ahorrar batería y recursos.
        _basculaService.DetenerLecturaContinua();

        // Siempre cancelamos suscripciones cuando la página desaparece
        _basculaService.OnPesoRecibido -= Bascula_OnPesoRecibido;
        _basculaService.OnError -= Bascula_OnError;
        _basculaService.OnConexionCambiada -= Bascula_OnConexionCambiada;
    }

    private void OnConectarClicked(object sender, EventArgs e)
    {
        _basculaService.IniciarConexion();
    }

    private void OnLeerPesoClicked(object sender, EventArgs e)
    {
        _basculaService.SolicitarPeso();
    }

    /// <summary>
    /// Disconnection events are ignored, so the label keeps the last weight shown.
    /// </summary>
    private void Bascula_OnConexionCambiada(object? sender, bool conectada)
    {
        if (conectada)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                DisplayAlert("Éxito", "Báscula conectada y leyendo en vivo", "OK");
            });
            // Live reading starts only after the service reports a connection, so continuous
            // requests are never sent before the scale is connected.
            _basculaService.IniciarLecturaContinua();
            
        }
    }

    private void Bascula_OnPesoRecibido(object? sender, double peso)
    {
        // Service events may come from a non-UI thread, so label updates are marshalled to the
        // main thread.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            // This uses default double formatting, so 12.5 shows as "12.5" and not "12.500" like
            // the XAML placeholder.
            WeightLabel.Text = $"{peso}";
        });
    }

    private void Bascula_OnError(object? sender, string mensajeError)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            DisplayAlert("Error de Báscula", mensajeError, "OK");
        });
    }

    private void Button_Clicked(object sender, EventArgs e)
    {

    }
}
