/*
 * Shows a splash page and, once it appears, replaces the app's main page with navigation rooted at
 * MainPage.
 */
using Microsoft.Maui.Controls;
using System.Threading.Tasks;
using MauiApp6;

namespace MauiApp6.Views
{
    public partial class SplashPage : ContentPage
    {
        public SplashPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Replacing MainPage discards this page, so navigating back never returns to the splash.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Espera educada de 2.5 segundos
            await Task.Delay(2500);

            // Transición suave
            Application.Current.MainPage = new NavigationPage(new MainPage());
        }
    }
}
