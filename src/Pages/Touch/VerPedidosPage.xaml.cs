/*
 * Lists the orders that are on route, loaded from the app database into a collection view, and
 * holds Android in landscape while the page is shown. Tapping an order opens its detail page
 * modally, and the close button pops this page off the modal stack.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using MauiApp6.Models;

namespace MauiApp6.Pages.Touch
{
    public partial class VerPedidosPage : ContentPage
    {
        public VerPedidosPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (Microsoft.Maui.ApplicationModel.Platform.CurrentActivity != null)
                Microsoft.Maui.ApplicationModel.Platform.CurrentActivity.RequestedOrientation = Android.Content.PM.ScreenOrientation.Landscape;

            // Runs on every appearance, so the list is reloaded when the detail modal closes.
            await CargarPedidosEnRuta();
        }

        /// <summary>
        /// Load errors are caught and shown in an alert, so they never escape the async void
        /// OnAppearing.
        /// </summary>
        private async Task CargarPedidosEnRuta()
        {
            try
            {
                var pedidos = await App.Database.GetPedidosEnRutaAsync();
                CvPedidos.ItemsSource = pedidos;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", $"No se pudieron cargar los pedidos: {ex.Message}", "OK");
            }
        }

        private async void OnPedidoTapped(object? sender, EventArgs e)
        {
            // Taps whose element is not bound to a Ventas are ignored.
            if (sender is BindableObject element && element.BindingContext is Ventas venta)
            {
                await Navigation.PushModalAsync(new DetallePedidoRutaPage(venta));
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Sets the orientation back to Unspecified, not to whatever it was before.
            if (Microsoft.Maui.ApplicationModel.Platform.CurrentActivity != null)
                Microsoft.Maui.ApplicationModel.Platform.CurrentActivity.RequestedOrientation = Android.Content.PM.ScreenOrientation.Unspecified;
        }

        private async void OnCerrarClicked(object? sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}
