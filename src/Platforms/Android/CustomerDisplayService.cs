/*
 * Drives a customer-facing Android presentation on the first secondary display in the presentation
 * category. The presentation is gated by two preference switches, PantallaSecundaria and
 * ActivarPantallaSecundaria, which each public method reads before acting. MostrarPantallaCliente
 * creates or reuses the single CustomerDisplayPresentation held in _presentation. Some content
 * methods bring the screen up first, while others return when there is nothing to draw on. Every
 * call into the presentation is posted to the current activity's UI thread with RunOnUiThread, and
 * exceptions are caught and written to debug output instead of being thrown. _modoPublicidad
 * remembers whether advertising or sale mode was last requested, so a rebuilt presentation starts
 * in that mode.
 */
using MauiApp6.Services;
using Microsoft.Maui.Storage;
using Microsoft.Maui.ApplicationModel;

namespace MauiApp6.Platforms.Android
{
    public class CustomerDisplayService : ICustomerDisplayService
    {
        /// <summary>
        /// The only presentation this service owns. It is null until the creation posted by
        /// MostrarPantallaCliente runs, and OcultarPantallaCliente sets it back to null before
        /// dismissing the old instance.
        /// </summary>
        private CustomerDisplayPresentation? _presentation;
        /// <summary>
        /// Last requested mode, written by MostrarPublicidad (true) and MostrarModoVenta (false).
        /// It is read when no presentation exists and when a new one is built.
        /// </summary>
        private bool _modoPublicidad = false;

        /// <summary>
        /// Prefers the live presentation's own flag and falls back to the stored mode when no
        /// presentation exists.
        /// </summary>
        public bool EstaEnModoPublicidad => _presentation?.EstaEnModoPublicidad ?? _modoPublicidad;

        /// <summary>
        /// Serializes MostrarPantallaCliente and OcultarPantallaCliente. The content methods read
        /// and use _presentation without taking this lock.
        /// </summary>
        private readonly object _lock = new object();

        // Advierte si la 2ª pantalla está disponible (solo Android puede saberlo)
        public bool IsSecondaryDisplayAvailable
        {
            get
            {
                try
                {
                    // Uses the application context instead of an activity, so it can answer with
                    // no activity on screen. A failed lookup or cast lands in the catch and
                    // reports false.
                    var displayManager = (global::Android.Hardware.Display.DisplayManager?)global::Android.App.Application.Context.GetSystemService(global::Android.Content.Context.DisplayService);
                    var displays = displayManager?.GetDisplays(global::Android.Hardware.Display.DisplayManager.DisplayCategoryPresentation);
                    return displays != null && displays.Length > 0;
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine($"Error checking display: {ex.Message}");
                    return false;
                }
            }
        }

        public void MostrarPantallaCliente()
        {
            lock (_lock)
            {
                try
                {
                    // Both switches must be on. With either one off, the screen is hidden instead,
                    // so turning a setting off takes effect on the next call of this method.
                    var pantallaSecundaria = Preferences.Default.Get("PantallaSecundaria", false);
                    var activarPantallaSecundaria = Preferences.Default.Get("ActivarPantallaSecundaria", false);

                    if (!pantallaSecundaria || !activarPantallaSecundaria)
                    {
                        // OcultarPantallaCliente takes the same lock again. A C# lock is
                        // re-entrant on the owning thread, so this nested call does not block.
                        OcultarPantallaCliente();
                        return;
                    }

                    var activity = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity;
                    // Without a live activity there is no window to attach the presentation to.
                    // The method just returns, and a later call has to try again.
                    if (activity == null || activity.IsFinishing || activity.IsDestroyed)
                    {
                        System.Diagnostics.Debug.WriteLine("CustomerDisplay: Activity no disponible, reintentando...");
                        return;
                    }

                    var displayManager = (global::Android.Hardware.Display.DisplayManager?)activity.GetSystemService(global::Android.Content.Context.DisplayService);
                    var displays = displayManager?.GetDisplays(global::Android.Hardware.Display.DisplayManager.DisplayCategoryPresentation);

                    if (displays is null || displays.Length == 0)
                    {
                        System.Diagnostics.Debug.WriteLine("CustomerDisplay: No se encontró pantalla secundaria");
                        return;
                    }

                    // Only the first presentation display is used, even when several are attached.
                    var targetDisplay = displays[0];

                    // Already showing on the same display: nothing is rebuilt and the current
                    // content stays on screen.
                    if (_presentation != null &&
                        _presentation.Display?.DisplayId == targetDisplay.DisplayId &&
                        _presentation.IsShowing)
                    {
                        return;
                    }

                    // A presentation on another display, or one that is no longer showing, is
                    // dismissed here on the calling thread. Only then is a new one built.
                    if (_presentation != null)
                    {
                        _presentation.Dismiss();
                        _presentation = null;
                    }

                    // Android runs the action at once when called from the UI thread. Otherwise it
                    // is queued, and _presentation stays null until the queued action runs.
                    activity.RunOnUiThread(() =>
                    {
                        try
                        {
                            _presentation = new CustomerDisplayPresentation(activity, targetDisplay);
                            _presentation.Show();

                            // Restores the last requested mode. The advertising page comes from
                            // the UrlPublicidad preference, and the built-in default is used when
                            // that value is missing or blank.
                            if (_modoPublicidad)
                            {
                                var urlPublicidad = Preferences.Default.Get("UrlPublicidad", "https://monitor.renrero.com/pantalla/renrero/1");
                                if (string.IsNullOrWhiteSpace(urlPublicidad))
                                {
                                    urlPublicidad = "https://monitor.renrero.com/pantalla/renrero/1";
                                }
                                _presentation.MostrarPublicidadWeb(urlPublicidad);
                            }
                            else
                            {
                                _presentation.MostrarBienvenida();
                            }
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Debug.WriteLine($"CustomerDisplay: Error creando presentación: {ex.Message}");
                        }
                    });
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine($"CustomerDisplay: Error general: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Detaches the presentation under the lock and dismisses it, on the UI thread when an
        /// activity is alive. When nothing is shown, it only writes the log line.
        /// </summary>
        public void OcultarPantallaCliente()
        {
            lock (_lock)
            {
                try
                {
                    if (_presentation != null)
                    {
                        // The field is cleared before the dismissal runs, so any call made
                        // meanwhile already sees no presentation while the local copy is being
                        // closed.
                        var pres = _presentation;
                        _presentation = null;

                        // Cerrar siempre en el hilo de la UI cuando la activity está disponible.
                        var act = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity;
                        if (act != null && !act.IsFinishing && !act.IsDestroyed)
                        {
                            act.RunOnUiThread(() =>
                            {
                                try { if (pres.IsShowing) pres.Dismiss(); } catch { }
                            });
                        }
                        else
                        {
                            // No usable activity: dismissal is attempted on the calling thread,
                            // and any exception it raises is swallowed.
                            try { if (pres.IsShowing) pres.Dismiss(); } catch { }
                        }
                    }
                    // Logged even when there was nothing to hide.
                    System.Diagnostics.Debug.WriteLine("CustomerDisplay: Ocultada correctamente");
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine($"CustomerDisplay: Error ocultando: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Sends the running total and item count to the screen, bringing the screen up first when
        /// it is not showing. cantidadArticulos is 0 when the caller omits it.
        /// </summary>
        public void ActualizarTotal(decimal total, int cantidadArticulos = 0)
        {
            try
            {
                var pantallaSecundaria = Preferences.Default.Get("PantallaSecundaria", false);
                var activarPantallaSecundaria = Preferences.Default.Get("ActivarPantallaSecundaria", false);
                if (!pantallaSecundaria || !activarPantallaSecundaria) return;

                if (_presentation == null || !_presentation.IsShowing)
                    MostrarPantallaCliente();

                // The lambda reads _presentation when it runs, not now. Because queued UI actions
                // run in order, it sees any presentation whose creation MostrarPantallaCliente
                // queued just before.
                if (_presentation != null)
                {
                    var activity = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity;
                    activity?.RunOnUiThread(() =>
                    {
                        try { _presentation?.ActualizarMonto(total, cantidadArticulos); }
                        catch (Exception ex) { System.Diagnostics.Debug.WriteLine($"CustomerDisplay: ActualizarMonto error: {ex.Message}"); }
                    });
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"CustomerDisplay: Error en ActualizarTotal: {ex.Message}");
            }
        }

        /// <summary>
        /// Same flow as ActualizarTotal, but for a single product line. All six values go to
        /// MostrarDetallePesaje unchanged, and imagePath may be null.
        /// </summary>
        public void MostrarDetalleProducto(string descripcion, decimal precio,
            decimal cantidad, decimal subtotal, bool esGranel, string? imagePath = null)
        {
            try
            {
                var pantallaSecundaria = Preferences.Default.Get("PantallaSecundaria", false);
                var activarPantallaSecundaria = Preferences.Default.Get("ActivarPantallaSecundaria", false);
                if (!pantallaSecundaria || !activarPantallaSecundaria) return;

                if (_presentation == null || !_presentation.IsShowing)
                    MostrarPantallaCliente();

                if (_presentation != null)
                {
                    var activity = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity;
                    activity?.RunOnUiThread(() =>
                    {
                        try { _presentation?.MostrarDetallePesaje(descripcion, precio, cantidad, subtotal, esGranel, imagePath); }
                        catch (Exception ex) { System.Diagnostics.Debug.WriteLine($"CustomerDisplay: MostrarDetallePesaje error: {ex.Message}"); }
                    });
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"CustomerDisplay: Error en MostrarDetalleProducto: {ex.Message}");
            }
        }

        /// <summary>
        /// Unlike ActualizarTotal, this never brings the screen up. With no presentation it returns
        /// and the request is dropped.
        /// </summary>
        public void RestaurarPantallaVenta()
        {
            try
            {
                var pantallaSecundaria = Preferences.Default.Get("PantallaSecundaria", false);
                var activarPantallaSecundaria = Preferences.Default.Get("ActivarPantallaSecundaria", false);
                if (!pantallaSecundaria || !activarPantallaSecundaria || _presentation == null) return;
                var activity = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity;
                activity?.RunOnUiThread(() =>
                {
                    try { _presentation?.RestaurarVistaVenta(); }
                    catch (Exception ex) { System.Diagnostics.Debug.WriteLine($"CustomerDisplay: RestaurarVistaVenta error: {ex.Message}"); }
                });
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"CustomerDisplay: Error en RestaurarPantallaVenta: {ex.Message}");
            }
        }

        /// <summary>
        /// Shows the payment summary. total, pagoCon and cambio are passed through as given, and no
        /// arithmetic is done here.
        /// </summary>
        public void MostrarCobroExitoso(decimal total, decimal pagoCon, decimal cambio)
        {
            try
            {
                var pantallaSecundaria = Preferences.Default.Get("PantallaSecundaria", false);
                var activarPantallaSecundaria = Preferences.Default.Get("ActivarPantallaSecundaria", false);
                if (!pantallaSecundaria || !activarPantallaSecundaria || _presentation == null) return;
                var activity = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity;
                activity?.RunOnUiThread(() =>
                {
                    try { _presentation?.MostrarCobro(total, pagoCon, cambio); }
                    catch (Exception ex) { System.Diagnostics.Debug.WriteLine($"CustomerDisplay: MostrarCobro error: {ex.Message}"); }
                });
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"CustomerDisplay: Error en MostrarCobroExitoso: {ex.Message}");
            }
        }

        /// <summary>
        /// Public entry that only redraws the welcome view on an existing presentation. It returns
        /// when there is none, like RestaurarPantallaVenta.
        /// </summary>
        public void MostrarBienvenida()
        {
            try
            {
                var pantallaSecundaria = Preferences.Default.Get("PantallaSecundaria", false);
                var activarPantallaSecundaria = Preferences.Default.Get("ActivarPantallaSecundaria", false);
                if (!pantallaSecundaria || !activarPantallaSecundaria || _presentation == null) return;
                var activity = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity;
                activity?.RunOnUiThread(() =>
                {
                    try { _presentation?.MostrarBienvenida(); }
                    catch (Exception ex) { System.Diagnostics.Debug.WriteLine($"CustomerDisplay: MostrarBienvenida error: {ex.Message}"); }
                });
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"CustomerDisplay: Error en MostrarBienvenida: {ex.Message}");
            }
        }

        public void MostrarPublicidad(string url)
        {
            try
            {
                var pantallaSecundaria = Preferences.Default.Get("PantallaSecundaria", false);
                var activarPantallaSecundaria = Preferences.Default.Get("ActivarPantallaSecundaria", false);
                if (!pantallaSecundaria || !activarPantallaSecundaria) return;

                // The flag is set before any presentation check, so even if the screen cannot
                // appear now, a presentation built later starts in advertising mode. That later
                // presentation loads the UrlPublicidad preference, not this url.
                _modoPublicidad = true;

                if (_presentation == null || !_presentation.IsShowing)
                    MostrarPantallaCliente();

                if (_presentation != null)
                {
                    var activity = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity;
                    activity?.RunOnUiThread(() =>
                    {
                        try { _presentation?.MostrarPublicidadWeb(url); }
                        catch (Exception ex) { System.Diagnostics.Debug.WriteLine($"CustomerDisplay: MostrarPublicidad error: {ex.Message}"); }
                    });
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"CustomerDisplay: Error en MostrarPublicidad: {ex.Message}");
            }
        }

        /// <summary>
        /// Switches the screen to sale mode, bringing it up first if needed.
        /// </summary>
        public void MostrarModoVenta()
        {
            try
            {
                var pantallaSecundaria = Preferences.Default.Get("PantallaSecundaria", false);
                var activarPantallaSecundaria = Preferences.Default.Get("ActivarPantallaSecundaria", false);
                if (!pantallaSecundaria || !activarPantallaSecundaria) return;

                // Cleared first, so a presentation rebuilt later opens on MostrarBienvenida rather
                // than on the advertising page.
                _modoPublicidad = false;

                if (_presentation == null || !_presentation.IsShowing)
                    MostrarPantallaCliente();

                if (_presentation != null)
                {
                    var activity = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity;
                    activity?.RunOnUiThread(() =>
                    {
                        try { _presentation?.MostrarModoVenta(); }
                        catch (Exception ex) { System.Diagnostics.Debug.WriteLine($"CustomerDisplay: MostrarModoVenta error: {ex.Message}"); }
                    });
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"CustomerDisplay: Error en MostrarModoVenta: {ex.Message}");
            }
        }
    }
}
