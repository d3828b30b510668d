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

        // Ajustes del dispositivo: cada cambio se guarda al momento y las demás páginas los leen.
        public string OrientacionVenta { get => Preferences.Default.Get("OrientacionVenta", "Horizontal"); set => Preferences.Default.Set("OrientacionVenta", value); }
        public bool HabilitarUsuariosPerfiles { get => Preferences.Default.Get("HabilitarUsuariosPerfiles", false); set => Preferences.Default.Set("HabilitarUsuariosPerfiles", value); }
        public bool BasculaConectada { get => Preferences.Default.Get("BasculaConectada", false); set => Preferences.Default.Set("BasculaConectada", value); }
        public string BasculaGuardada { get => Preferences.Default.Get("BasculaGuardada", "Mary3W"); set => Preferences.Default.Set("BasculaGuardada", value); }
        public bool ImpresoraConectada { get => Preferences.Default.Get("ImpresoraConectada", false); set => Preferences.Default.Set("ImpresoraConectada", value); }
        public string ImpresoraGuardada { get => Preferences.Default.Get("ImpresoraGuardada", string.Empty); set => Preferences.Default.Set("ImpresoraGuardada", value); }
        public string TamanoPapel { get => Preferences.Default.Get("TamanoPapel", "80mm"); set => Preferences.Default.Set("TamanoPapel", value); }
        public bool PreguntarImpresion { get => Preferences.Default.Get("PreguntarImpresion", true); set => Preferences.Default.Set("PreguntarImpresion", value); }
        public bool CajonConectado { get => Preferences.Default.Get("CajonConectado", false); set => Preferences.Default.Set("CajonConectado", value); }
        public bool LectorConectado { get => Preferences.Default.Get("LectorConectado", false); set => Preferences.Default.Set("LectorConectado", value); }
        public bool ActivarPantallaSecundaria { get => Preferences.Default.Get("ActivarPantallaSecundaria", false); set => Preferences.Default.Set("ActivarPantallaSecundaria", value); }
        public bool MostrarUrlPublicidad { get => Preferences.Default.Get("MostrarUrlPublicidad", false); set => Preferences.Default.Set("MostrarUrlPublicidad", value); }
        public string UrlPublicidad { get => Preferences.Default.Get("UrlPublicidad", string.Empty); set => Preferences.Default.Set("UrlPublicidad", value); }
        public string TicketTitulo { get => Preferences.Default.Get("TicketTitulo", string.Empty); set => Preferences.Default.Set("TicketTitulo", value); }
        public string Serie { get => Preferences.Default.Get("Serie", "A"); set => Preferences.Default.Set("Serie", value); }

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
