using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using MauiApp6.Services;
using CommunityToolkit.Mvvm.ComponentModel;

namespace MauiApp6.ViewModels
{
    public class ConfiguracionViewModel : INotifyPropertyChanged
    {
        private readonly IMary3WService _mary3WService;
        private CancellationTokenSource _cts;

        private string _pesoEnVivo = "0.000";
        private string _estadoBascula = "Desconectado";
        private Color _estadoColor = Colors.Red;

        public string PesoEnVivo
        {
            get => _pesoEnVivo;
            set { _pesoEnVivo = value; OnPropertyChanged(nameof(PesoEnVivo)); }
        }

        /// <summary>
        /// Read once when the view model is built; later preference changes are not seen.
        /// </summary>
        public string Empresa { get; set; } = Preferences.Default.Get("EMPRESA", "");
        public string AndroidID { get; set; } = Preferences.Default.Get("MiApp_DeviceID", "");
        public bool NotDispositivoAutorizado { get; set; } = !Preferences.Default.Get("Activado", false);

        public string EstadoBascula
        {
            get => _estadoBascula;
            set { _estadoBascula = value; OnPropertyChanged(nameof(EstadoBascula)); }
        }

        public Color EstadoColor
        {
            get => _estadoColor;
            set { _estadoColor = value; OnPropertyChanged(nameof(EstadoColor)); }
        }

        public bool IsBusy { get; set; }

        public ConfiguracionViewModel(IMary3WService mary3WService)
        {
            _mary3WService = mary3WService;
        }

        /// <summary>
        /// Calling this twice without DetenerLectura subscribes the handlers twice, so each event
        /// is handled twice.
        /// </summary>
        public void IniciarLectura()
        {
            EstadoBascula = "Buscando...";
            EstadoColor = Colors.Orange;

            // Suscribirse a eventos
            _mary3WService.OnPesoRecibido += OnPesoRecibidoMary3W;
            _mary3WService.OnConexionCambiada += OnConexionCambiadaMary3W;

            // Iniciar conexión
            _mary3WService.IniciarConexion();
        }

        private void OnConexionCambiadaMary3W(object sender, bool conectada)
        {
            // The service may raise events off the UI thread, and bound properties must change on
            // the main thread.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (conectada)
                {
                    EstadoBascula = "Conectado";
                    EstadoColor = Colors.Green;
                }
                else
                {
                    EstadoBascula = "Desconectado";
                    EstadoColor = Colors.Red;
                }
            });
        }

        private void OnPesoRecibidoMary3W(object sender, string datos)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Extraer peso usando regex
                string pesoExtraido = Regex.Match(datos, @"\d+(\.\d+)?").Value;

                // A frame with no digits leaves the last weight shown rather than blanking it.
                if (!string.IsNullOrEmpty(pesoExtraido))
                {
                    PesoEnVivo = pesoExtraido;
                }
            });
        }

        /// <summary>
        /// Unsubscribing before stopping keeps a late disconnect event from overwriting the state
        /// set below.
        /// </summary>
        public void DetenerLectura()
        {
            // Desuscribirse de eventos
            _mary3WService.OnPesoRecibido -= OnPesoRecibidoMary3W;
            _mary3WService.OnConexionCambiada -= OnConexionCambiadaMary3W;

            // Detener conexión
            _mary3WService.DetenerConexion();

            EstadoBascula = "Desconectado";
            EstadoColor = Colors.Red;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
