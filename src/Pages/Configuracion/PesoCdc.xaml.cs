using MauiApp6.Services;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace MauiApp6.Pages.Configuracion;

public partial class PesoCdc : ContentPage
{
    /// <summary>
    /// Service events hold references to this page, so handlers attached in OnAppearing must be
    /// detached in OnDisappearing or the page stays reachable and keeps updating hidden labels.
    /// </summary>
    private readonly IBasculaCdcService _basculaService;

    public PesoCdc(IBasculaCdcService bascula)
    {
        InitializeComponent();

        _basculaService = bascula;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Enganchar los eventos de peso, error y conexión
        _basculaService.OnPesoRecibido += Bascula_OnPesoRecibido;
        _basculaService.OnError += Bascula_OnError;
        _basculaService.OnConexionCambiada += Bascula_OnConexionCambiada;
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Reading is stopped before unsubscribing so no further weights are raised toward a page
        // being left.
        _basculaService.DetenerLecturaContinua();
        _basculaService.OnPesoRecibido -= Bascula_OnPesoRecibido;
        _basculaService.OnError -= Bascula_OnError;
        _basculaService.OnConexionCambiada -= Bascula_OnConexionCambiada;
    }

    private void OnConectarClicked(object sender, EventArgs e)
    {
        _basculaService.IniciarConexion();
    }

    private void Bascula_OnConexionCambiada(object? sender, bool conectada)
    {
        if (conectada)
        {
            // Service events may fire off the UI thread; label and alert changes are marshalled to
            // the main thread.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                StatusLabel.Text = "Estado: Conectada (leyendo en vivo)";
                DisplayAlert("Éxito", "Báscula USB (CDC) conectada y leyendo en vivo", "OK");
            });

            // Arrancamos la lectura continua de la báscula CDC
            _basculaService.IniciarLecturaContinua();
        }
        else
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                StatusLabel.Text = "Estado: Desconectada";
            });
        }
    }

    private void Bascula_OnPesoRecibido(object? sender, double peso)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            // El formato redondea a 3 decimales siempre
            WeightLabel.Text = $"{peso:F3}";
        });
    }

    private void Bascula_OnError(object? sender, string mensajeError)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            DisplayAlert("Error de Báscula", mensajeError, "OK");
        });
    }
}
