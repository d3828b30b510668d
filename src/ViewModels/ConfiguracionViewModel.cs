/*
 * Backs a settings screen where most device settings are read from MAUI Preferences on each get
 * and written back through Guardar only when the value changes, while a live scale readout comes
 * from the injected Mary3W service. IniciarLectura subscribes to the service's weight and
 * connection events and then starts it. DetenerLectura unsubscribes and then stops the service, in
 * the same order, and resets the status. The event handlers move to the main thread before setting
 * properties that raise PropertyChanged.
 */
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
        /// <summary>
        /// Both IniciarLectura and DetenerLectura go through this service, and only DetenerLectura
        /// removes the handlers that IniciarLectura attaches.
        /// </summary>
        private readonly IMary3WService _mary3WService;
        private CancellationTokenSource _cts;

        /// <summary>
        /// These starting values match what DetenerLectura restores, so a new model and a stopped
        /// one show the same state.
        /// </summary>
        private string _pesoEnVivo = "0.000";
        private string _estadoBascula = "Desconectado";
        private Color _estadoColor = Colors.Red;

        public string PesoEnVivo
        {
            get => _pesoEnVivo;
            set { _pesoEnVivo = value; OnPropertyChanged(nameof(PesoEnVivo)); }
        }

        /// <summary>
        /// These three values are read from Preferences once, when the model is built, and are
        /// never written back. NotDispositivoAutorizado inverts the stored "Activado" flag, so a
        /// device that has no stored flag starts as not authorized (true).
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
        public string OrientacionVenta { get => Preferences.Default.Get("OrientacionVenta", "Horizontal"); set => Guardar(value, OrientacionVenta); }
        public bool HabilitarUsuariosPerfiles { get => Preferences.Default.Get("HabilitarUsuariosPerfiles", false); set => Guardar(value, HabilitarUsuariosPerfiles); }
        public bool BasculaConectada { get => Preferences.Default.Get("BasculaConectada", false); set => Guardar(value, BasculaConectada); }
        public string BasculaGuardada { get => Preferences.Default.Get("BasculaGuardada", "Mary3W"); set => Guardar(value, BasculaGuardada); }
        public bool ImpresoraConectada { get => Preferences.Default.Get("ImpresoraConectada", false); set => Guardar(value, ImpresoraConectada); }
        public string ImpresoraGuardada { get => Preferences.Default.Get("ImpresoraGuardada", string.Empty); set => Guardar(value, ImpresoraGuardada); }
        public string TamanoPapel { get => Preferences.Default.Get("TamanoPapel", "80mm"); set => Guardar(value, TamanoPapel); }
        public bool PreguntarImpresion { get => Preferences.Default.Get("PreguntarImpresion", true); set => Guardar(value, PreguntarImpresion); }
        public bool CajonConectado { get => Preferences.Default.Get("CajonConectado", false); set => Guardar(value, CajonConectado); }
        public bool LectorConectado { get => Preferences.Default.Get("LectorConectado", false); set => Guardar(value, LectorConectado); }
        public bool ActivarPantallaSecundaria { get => Preferences.Default.Get("ActivarPantallaSecundaria", false); set => Guardar(value, ActivarPantallaSecundaria); }
        public bool MostrarUrlPublicidad { get => Preferences.Default.Get("MostrarUrlPublicidad", false); set => Guardar(value, MostrarUrlPublicidad); }
        public string UrlPublicidad { get => Preferences.Default.Get("UrlPublicidad", string.Empty); set => Guardar(value, UrlPublicidad); }
        public string TicketTitulo { get => Preferences.Default.Get("TicketTitulo", string.Empty); set => Guardar(value, TicketTitulo); }
        public string Serie { get => Preferences.Default.Get("Serie", "A"); set => Guardar(value, Serie); }

        // Solo se escribe lo que cambió: un valor sin tocar sigue leyéndose con el predeterminado de cada página.
        private static void Guardar<T>(T valor, T actual, [CallerMemberName] string clave = null)
        {
            // CallerMemberName supplies the calling property's name as the key, which is the same
            // key its getter reads. The current value includes the getter's default, so setting
            // Serie to "A" on a device that never stored it compares "A" with "A" and writes
            // nothing.
            if (!EqualityComparer<T>.Default.Equals(valor, actual)) Preferences.Default.Set(clave, valor);
        }

        public ConfiguracionViewModel(IMary3WService mary3WService)
        {
            _mary3WService = mary3WService;
        }

        /// <summary>
        /// The status shows "Buscando..." in orange until the service reports a connection. The
        /// handlers are attached before IniciarConexion so that an event raised as the connection
        /// starts is not missed. Each call adds another subscription, so each call should be paired
        /// with one DetenerLectura.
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
            // Whatever thread the service raises this on, the update runs on the main thread
            // because these setters notify bound UI.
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

                // The pattern takes the first run of digits with an optional decimal part, so "ST
                // 12.345 kg" gives "12.345". If the data has no digits, the match is empty and the
                // last shown weight stays.
                if (!string.IsNullOrEmpty(pesoExtraido))
                {
                    PesoEnVivo = pesoExtraido;
                }
            });
        }

        /// <summary>
        /// The handlers are removed before the service stops, so connection events raised during
        /// shutdown no longer change the status. The status is then set to disconnected directly.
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
