using System;
using Microsoft.Maui.Controls;
using MauiApp6.Models;



namespace MauiApp6;

public partial class ConsultasCortePage : ContentPage
{
    public ConsultasCortePage()
    {
        InitializeComponent();
    }
    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Reloads every time the page shows, so returning from a pushed closing page refreshes the
        // list. The call is not awaited; failures are caught inside.
        CargarHistorialCortes();
    }

    private async void CargarHistorialCortes()
    {
        try
        {
            // Obtenemos los cortes y los asignamos al CollectionView
            var cortes = await App.Database.GetCortesAsync();

            // An empty list shows the EmptyView message instead of rows.
            CvCortes.ItemsSource = cortes;
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", "No se pudo cargar el historial de cortes: " + ex.Message, "OK");
        }
    }

    private async void OnBackTapped(object sender, EventArgs e) => await Navigation.PopAsync();

    private async void OnConsultarClicked(object sender, System.EventArgs e)
    {
        var boton = sender as Button;
        if (boton == null) return;

        // Obtenemos el corte del Binding del botón (CommandParameter)
        var corteSeleccionado = boton.CommandParameter as Cortes;

        if (corteSeleccionado == null) return;

        // Navegamos pasando exactamente el corte seleccionado por el usuario
        await Navigation.PushAsync(new ConsultaCortePage(corteSeleccionado));
    }
}
