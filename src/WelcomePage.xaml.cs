/*
 * Welcome screen with three routes: registering a new business, linking an existing one, or
 * entering a demo. Each route pushes a page onto the navigation stack, so back navigation returns
 * here.
 */
using Microsoft.Maui.Storage;
using System;

namespace MauiApp6;

public partial class WelcomePage : ContentPage
{
    public WelcomePage()
    {
        InitializeComponent();

        // Runs on every construction of this page, overwriting any previously stored orientation
        // value.
        Preferences.Set("OrientacionVenta", "Horizontal");

        // Mostrar la version al abrir
        LblVersion.Text = $"Versión {AppInfo.Current.VersionString}";
    }

    private async void OnRegistrarNuevoClicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new Registro.RegistroPage());
    }

    private async void OnVincularClicked(object sender, EventArgs e)
    {
        // Opens the link page with no code and false; the demo route opens the same page with
        // "FRUTERIA" and true.
        await Navigation.PushAsync(new MauiApp6.Pages.Configuracion.VincularPage(null, false));
    }

    private async void OnEntrarDemoClicked(object sender, EventArgs e)
    {
        bool aceptar = await DisplayAlert("Modo Demostración",
            "Accederás a un entorno de prueba con catálogo de productos y líneas preconfigurados ('FRUTERIA').\n\nPodrás simular ventas, crear o editar productos y explorar todas las funciones sin restricciones.\n\nNota: Si posteriormente deseas registrar tu propio negocio o cambiar de empresa, puedes resetear la aplicación en cualquier momento desde la pantalla de Configuración.",
            "Entrar a la prueba", "Cancelar");
            
        // Cancelling leaves the user on this page without navigating.
        if (aceptar)
        {
            await Navigation.PushAsync(new MauiApp6.Pages.Configuracion.VincularPage("FRUTERIA", true));
        }
    }
}
