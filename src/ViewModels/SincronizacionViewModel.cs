/*
 * Backs the synchronization page. Inicio loads the saved company name, the device id and the
 * authorization flag. The Validar, SincronizarTodo and DescargarEmpresa commands each run through
 * Ejecutar, which drops overlapping runs, turns any exception into an error message and shows the
 * result in an alert.
 */
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MauiApp6.Services;

namespace MauiApp6.ViewModels
{
    /// <summary>
    /// Estado y acciones de SincronizacionPage: validar el dispositivo, sincronizar y descargar los datos de la empresa.
    /// </summary>
    public partial class SincronizacionViewModel : ObservableObject
    {
        private readonly SyncService _syncService = new SyncService();

        [ObservableProperty] private bool validarHabilitado;
        [ObservableProperty] private bool dispositivoAutorizado;
        [ObservableProperty] private bool isBusy;
        [ObservableProperty] private string mensajeEstado;
        [ObservableProperty] private string empresa;
        [ObservableProperty] private string androidID;

        /// <summary>
        /// Saves the name typed into Empresa under the "EMPRESA" preference, which Inicio reads
        /// back.
        /// </summary>
        public ICommand GuardarEmpresa => new RelayCommand(() => Preferences.Default.Set("EMPRESA", Empresa));

        [RelayCommand]
        private void Inicio()
        {
            Empresa = Preferences.Default.Get("EMPRESA", "");
            AndroidID = ConfiguracionPage.ObtenerIdDispositivo();
            DispositivoAutorizado = Preferences.Default.Get("Activado", false);
            // Validation is offered only while the device is not yet authorized.
            ValidarHabilitado = !DispositivoAutorizado;
        }

        [RelayCommand]
        private async Task Validar()
        {
            await Ejecutar("Validando dispositivo...", async () =>
            {
                bool activo = await new ApiService().ValidarDispositivoAsync(AndroidID);
                // The server's answer overwrites the stored flag. Inicio is re-run so that
                // DispositivoAutorizado and ValidarHabilitado reflect it.
                Preferences.Default.Set("Activado", activo);
                Inicio();
                return (activo, activo ? "Dispositivo autorizado." : "Este dispositivo no está autorizado.");
            });
        }

        /// <summary>
        /// Sube lo pendiente y baja los usuarios y vendedores de la empresa.
        /// </summary>
        [RelayCommand]
        private Task SincronizarTodo() => Ejecutar("Sincronizando datos...", async () =>
        {
            // The upload runs first. If it throws, users and sellers are not downloaded and
            // Ejecutar reports the error.
            int enviados = await _syncService.SubirPendientesAsync();
            await _syncService.DescargarUsuariosAsync();
            await _syncService.DescargarVendedoresAsync();
            return (true, $"Sincronización terminada: {enviados} registro(s) enviados.");
        });

        [RelayCommand]
        private Task DescargarEmpresa() => Ejecutar("Descargando datos de la empresa...", async () =>
        {
            await _syncService.DescargarEmpresaAsync();
            return (true, "Datos de la empresa descargados.");
        });

        /// <summary>
        /// Muestra el estado mientras corre la acción y al final su resultado en una alerta.
        /// </summary>
        private async Task Ejecutar(string mensaje, Func<Task<(bool exito, string mensaje)>> accion)
        {
            // A second command started while one is running returns at once, without an alert.
            if (IsBusy) return;
            IsBusy = true;
            MensajeEstado = mensaje;
            (bool exito, string mensaje) resultado;
            try
            {
                resultado = await accion();
            }
            catch (Exception ex)
            {
                // Any exception, including a failed status thrown by SyncService, is shown as a
                // connection error with its message.
                resultado = (false, "No pudimos conectar con el servidor: " + ex.Message);
            }
            finally
            {
                // IsBusy is cleared before the alert is awaited, so the page is no longer busy
                // while the result is shown.
                IsBusy = false;
            }
            await Application.Current.MainPage.DisplayAlert(resultado.exito ? "Sincronización" : "Error", resultado.mensaje, "OK");
        }
    }
}
