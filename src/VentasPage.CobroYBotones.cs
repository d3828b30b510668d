/*
 * Handles checkout and the sales page's toolbar buttons. Checkout picks a seller when that feature
 * is on, takes payment in a popup and picks a customer. It then saves the sale, its payment and
 * its lines in one database transaction. Only after the commit does it try to print the ticket or
 * open the cash drawer. The remaining handlers open modal pages, pulse the drawer and switch the
 * customer display. The back button is intercepted while any cart holds items. The
 * `_isProcessingCobro` flag, `CarritoLista`, `_ventaActiva` and the printing and display services
 * are shared with the rest of the page.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Platform;
using MauiApp6.Models;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics;
using System;
using MauiApp6.Services;
using Microsoft.Maui.Layouts;

namespace MauiApp6;

public partial class VentasPage : ContentPage
{
    /// <summary>
    /// Async void event handler, so exceptions that escape both try blocks would not reach the
    /// caller. The outer finally resets the busy flag on every exit, including the early returns
    /// for validation and cancellation.
    /// </summary>
    private async void OnCobrarTapped(object sender, EventArgs e)
    {
        // Drops repeated taps while a checkout is already running, which would otherwise show a
        // second set of popups and could save the cart twice.
        if (_isProcessingCobro)
            return;

        _isProcessingCobro = true;

        try
        {
            // Nothing is saved for an empty cart.
            if (!CarritoLista.Any())
            {
                await DisplayAlert("Aviso", "No has capturado ninguna cantidad.", "OK");
                return;
            }

            // Validar límite de ventas del modo DEMO
            bool puedeVender = await App.Database.PuedeRealizarVentaDemoAsync();
            if (!puedeVender)
            {
                await DisplayAlert("Modo DEMO",
                    "Has alcanzado el límite de 20 ventas por día para este dispositivo en modo DEMO.\n\nPara continuar realizando ventas ilimitadas, registra o activa tu propia empresa.",
                    "Entendido");
                return;
            }

            // Each line's ImporteTotal is summed. For example, lines of 30.00 and 12.50 give a
            // total of 42.50, which is shown in the payment popup and stored as both Total and
            // Abono.
            decimal totalVenta = CarritoLista.Sum(p => p.ImporteTotal);

            // Stays 0 when the seller feature is off or no sellers are registered, so the sale is
            // then saved with IdVendedor 0.
            int idVendedorSeleccionado = 0;
            bool usarVendedores = Preferences.Default.Get("Vendedores", false);

            var vendedoresRegistrados = await App.Database.GetVendedoresAsync();
            if (usarVendedores && vendedoresRegistrados != null && vendedoresRegistrados.Any())
            {
                var selectVendPopup = new VendedoresPopup();
                var resultVend = await this.ShowPopupAsync(selectVendPopup);

                // Any result that is not a Vendedores object, including a dismissed popup, ends
                // the checkout without saving.
                if (resultVend is Vendedores vendedorElegido)
                {
                    idVendedorSeleccionado = vendedorElegido.Id;
                }
                else
                {
                    return; // El usuario canceló la selección del vendedor
                }
            }

            var cobroPopup = new CobroPopup(totalVenta);

            var result = await this.ShowPopupAsync(cobroPopup);

            // The popup must return a (bool, decimal, decimal) tuple whose first item is true. Any
            // other shape, or a false confirmation, is treated as a cancel.
            if (result is not (bool confirmado, decimal pagoCon, decimal cambio) || !confirmado)
                return;


            // The customer display is updated before anything is written to the database, and only
            // if the display service exists.
            _customerDisplayService?.MostrarCobroExitoso(totalVenta, pagoCon, cambio);

            var clientes = await App.Database.GetClientesAsync();

            // Sales are booked to the first customer whose name contains "Mostrador", ignoring
            // case. If none matches, the customer with the lowest IdCliente is used. The list is
            // empty only when no customers exist, which stops the checkout.
            var clienteSeleccionado = clientes.FirstOrDefault(c =>
                c.Nombre.Contains("Mostrador", StringComparison.OrdinalIgnoreCase))
                ?? clientes.OrderBy(c => c.IdCliente).FirstOrDefault();

            if (clienteSeleccionado == null)
            {
                await DisplayAlert("Error", "No se encontró ningún cliente registrado.", "OK");
                return;
            }

            // === MOSTRAR OVERLAY DE CARGA ===
            CargaOverlay.IsVisible = true;
            try
            {
            

                // Recorded as a cash sale paid in full: Saldo is 0, Abono equals the total,
                // Credito is false and Saldada is true. VentaNumero takes the active cart slot
                // number, and Serie falls back to "A" when no preference is stored.
                var venta = new Ventas
                {
                    idCliente = clienteSeleccionado.IdCliente,
                    Fecha = DateTime.Now,
                    Total = totalVenta,
                    Saldo = 0,
                    Abono = totalVenta,
                    VentaNumero = _ventaActiva,
                    Status = "Finalizada",
                    PagoCon = pagoCon,
                    Cambio = cambio,
                    IdVendedor = idVendedorSeleccionado,
                    Serie = Preferences.Get("Serie", "A"),
                    Credito = false,
                    Saldada = true
                };


                // Every save up to ConfirmarTransaccionAsync runs inside this transaction. The
                // catch below undoes it when any step throws.
                await App.Database.IniciarTransaccionAsync();
                int ventasId = await App.Database.SaveVentasAsync(venta);
                int idEmpresa = Preferences.Get("IdEmpresa", 0);

                // The payment row links to the sale both by the id returned from SaveVentasAsync
                // and by the sale's UUID. It is stored with Sincronizado false.
                var abono = new Abonos
                {
                    idEmpresa = idEmpresa ,
                    idVenta = ventasId,
                    VentaUUID = venta.UUID,
                    idCliente = clienteSeleccionado.IdCliente,
                    Fecha = DateTime.Now,
                    Abono = totalVenta,
                    Sincronizado = false
                };
                await App.Database.SaveAbonoAsync(abono);

                
                clienteSeleccionado.Saldo += 0;
                await App.Database.UpdateClienteAsync(clienteSeleccionado);

                // The sale, its payment and its lines are saved in one transaction: a failure
                // partway saves none of them, so retrying the kept cart saves the sale once.
                foreach (var prod in CarritoLista)
                {
                    var detalle = new VentasDetalle
                    {
                        VentasId = ventasId,
                        ProductoId = prod.ProductoId,
                        Descripcion = prod.Descripcion,
                        Cantidad = prod.Cantidad,
                        Precio = prod.Precio,
                        Costo = prod.Costo,
                        Devolucion = prod.Devolucion
                    };
                    await App.Database.SaveDetalleAsync(detalle);
                }
                await App.Database.ConfirmarTransaccionAsync();

                // Lógica de Impresión: Imprimir ticket en la impresora guardada
                // ======================================================
                bool usarImpresora = Preferences.Default.Get("ImpresoraConectada", false);
                // Printing is attempted only when the printer is enabled and a printer name is
                // stored. The sale is already committed at this point.
                string printerName = Preferences.Default.Get<string>("ImpresoraGuardada", string.Empty);

                if (usarImpresora && !string.IsNullOrEmpty(printerName))
                {
                    try
                    {
                        // The status is read before the request. If permission was not granted
                        // yet, a system dialog may have just been shown, so the code waits 500 ms
                        // before showing its own dialog.
                        var status = await Permissions.CheckStatusAsync<Bascula.BluetoothLEPermissions>();
                        bool permisosOtorgados = await CheckAndRequestBluetoothPermissions();
                        if (permisosOtorgados)
                        {
                            if (status != PermissionStatus.Granted)
                            {
                                await Task.Delay(500); // Esperamos a que la ventana del sistema se cierre por completo
                            }

                            // When PreguntarImpresion is false or missing, the ticket prints
                            // without asking.
                            bool preguntarImpresion = Preferences.Default.Get("PreguntarImpresion", true);
                            bool imprimir = true;

                            if (preguntarImpresion)
                            {
                                imprimir = await DisplayAlert("Imprimir Ticket", "¿Desea imprimir el ticket de esta venta?", "Sí", "No");
                                await Task.Delay(500); // Pausa para que cierre por completo y no congele
                            }

                            // Verificamos si la caja está configurada para abrir en ventas
                            bool abrirCajon = usarImpresora && Preferences.Default.Get("CajonConectado", false);

                            if (imprimir)
                            {
                                // Only the exact value "58mm" selects the 58 mm service. Every
                                // other value, including the default, uses the standard service.
                                string tamPapel = Preferences.Default.Get("TamanoPapel", "80mm");
                                System.Collections.Generic.List<MauiApp6.Models.VentasDetalle> items = CarritoLista.ToList();

                                if (tamPapel == "58mm")
                                {
                                    await _servicioImpresion58mm.ImprimirTicketAsync(printerName, venta, clienteSeleccionado, items, abrirCajon, null, false);
                                }
                                else
                                {
                                    await _servicioImpresion.ImprimirTicketAsync(printerName, venta, clienteSeleccionado, items, abrirCajon, null, false);
                                }
                            }
                            else
                            {
                                // Si no quiere imprimir el ticket, pero SÍ quiere abrir la caja, mandamos el comando directo
                                if (abrirCajon)
                                {
                                    // Sends the drawer pulse without a ticket, using the same
                                    // command sequence as btnAbrirCajon_Clicked. Failures here are
                                    // ignored, so the checkout continues to its success message.
                                    System.Collections.Generic.List<byte> payload = new System.Collections.Generic.List<byte>();
                                    payload.AddRange(EscPosCommands.Initialize);
                                    payload.AddRange(EscPosCommands.SelectCodePage1252);
                                    payload.AddRange(EscPosCommands.OpenCashDrawer);
                                    payload.AddRange(EscPosCommands.FeedLine);

                                    try
                                    {
                                        await _bluetoothService.PrintBytesAsync(printerName, payload.ToArray());
                                    }
                                    catch (Exception) { }
                                }
                            }
                        }
                        else
                        {
                            var errorToast = Toast.Make("No se otorgaron permisos de Bluetooth. No se puede imprimir ni abrir el cajón.", ToastDuration.Short, 14);
                            await errorToast.Show();
                        }
                    }
                    catch (Exception exPrint)
                    {
                        // Print failures are reported here and do not undo the sale, because the
                        // transaction was committed before printing began.
                        await DisplayAlert("Error de Impresión", "Venta registrada, pero no se pudo imprimir el ticket: " + exPrint.Message, "Aceptar");
                    }
                }

                // The cart is cleared only after a successful save. When a save fails, the cart is
                // kept so the user can retry.
                CarritoLista.Clear();
                // _ventaActiva is 1-based, so active sale 2 clears slot 1 of the
                // selected-customers array.
                _clientesSeleccionados[_ventaActiva - 1] = null;
                ActualizarBotonCliente();
                CalcularTotal();
                _hayCambiosSinGuardar = false;

                var toast = Toast.Make("Venta registrada correctamente", ToastDuration.Short, 14);
                await toast.Show();
            }
            catch (Exception ex)
            {
                // Rolls back whatever part of the sale, payment and lines was written before the
                // failure.
                await App.Database.DeshacerTransaccionAsync();
                await DisplayAlert("Error", ex.Message, "OK");
            }
            finally
            {
                CargaOverlay.IsVisible = false; // <--- OCULTAMOS AL TERMINAR
            }
        }
        finally
        {
            _isProcessingCobro = false;
        }
    }

    private void Button_Clicked(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// The button is disabled during navigation so repeated taps cannot push several copies of the
    /// page. PushModalAsync completes once the page has been pushed, so the finally block runs at
    /// that point.
    /// </summary>
    private async void btnVerPedidos_Clicked(object sender, EventArgs e)
    {
        // Deshabilitar el botón mientras se abre la página de pedidos
        if (sender is Button btn)
            btn.IsEnabled = false;

        try
        {
            await Navigation.PushModalAsync(new MauiApp6.Pages.Touch.VerPedidosPage());
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", $"No se pudo abrir la página de pedidos: {ex.Message}", "OK");
        }
        finally
        {
            // Habilitar el botón después de cerrar el Modal
            if (sender is Button b) b.IsEnabled = true;
            // Called after every attempt, whether the page opened or failed to open.
            FocusScanner();
        }
    }

    /// <summary>
    /// Unlike the handlers around it, this one has no try/finally, so the button is re-enabled only
    /// when the push completes without throwing.
    /// </summary>
    private async void btnHistorial_Clicked(object sender, EventArgs e)
    {
        if (sender is Button btn)
            btn.IsEnabled = false;

        await Navigation.PushModalAsync(new MauiApp6.Pages.Touch.HistorialVentasPage());

        if (sender is Button b)
            b.IsEnabled = true;

    }

    private async void btnMovimientos_Clicked(object sender, EventArgs e)
    {
        // Deshabilitar el botón mientras se abre la página de movimientos
        if (sender is Button btn)
            btn.IsEnabled = false;

        try
        {
            // Navegar a la página de Movimientos (modal)
            await Navigation.PushModalAsync(new MauiApp6.Pages.Touch.MovimientosPage());
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", $"No se pudo abrir la página de movimientos: {ex.Message}", "OK");
        }
        finally
        {
            // Habilitar el botón después de cerrar el Modal
            if (sender is Button b) b.IsEnabled = true;
            FocusScanner();
        }
    }

    /// <summary>
    /// Pulses the cash drawer through the stored Bluetooth printer. The button stays disabled until
    /// the attempt finishes, and any failure is shown in an alert.
    /// </summary>
    private async void btnAbrirCajon_Clicked(object sender, EventArgs e)
    {
        if (sender is Button btn) btn.IsEnabled = false;
        try
        {
            // 1. Validar si ya tenemos una impresora configurada en el sistema
            bool usarImpresora = Preferences.Default.Get("ImpresoraConectada", false);
            string printerName = Preferences.Default.Get<string>("ImpresoraGuardada", string.Empty);

            // Both the enabled preference and a non-empty printer name are required. Otherwise the
            // user is told that no printer is configured.
            if (usarImpresora && !string.IsNullOrEmpty(printerName))
            {
                // 2. Verificar Permisos
                bool permisosOtorgados = await CheckAndRequestBluetoothPermissions();
                if (permisosOtorgados)
                {
                    // 3. Lanzar comando de pulso hacia la impresora guardada
                    System.Collections.Generic.List<byte> payload = new System.Collections.Generic.List<byte>();
                    payload.AddRange(EscPosCommands.Initialize);
                    payload.AddRange(EscPosCommands.SelectCodePage1252);
                    payload.AddRange(EscPosCommands.OpenCashDrawer);
                    payload.AddRange(EscPosCommands.FeedLine);

                    await _bluetoothService.PrintBytesAsync(printerName, payload.ToArray());
                }
                else
                {
                    var errorToast = Toast.Make("No se otorgaron permisos de Bluetooth", ToastDuration.Short, 14);
                    await errorToast.Show();
                }
            }
            else
            {
                await DisplayAlert("Aviso", "No hay impresora configurada.", "OK");
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", $"No se pudo abrir el cajón: {ex.Message}", "OK");
        }
        finally
        {
            if (sender is Button b) b.IsEnabled = true;
        }
    }

    /// <summary>
    /// Switches the customer display between sale mode and advertising mode. The button's color and
    /// icon are updated to match the new mode. Nothing happens when no display service exists.
    /// </summary>
    private void btnAlternarPublicidad_Clicked(object sender, EventArgs e)
    {
        if (_customerDisplayService == null)
            return;

        if (_customerDisplayService.EstaEnModoPublicidad)
        {
            // Regresar a modo venta
            _customerDisplayService.MostrarModoVenta();
            btnAlternarPublicidad.BackgroundColor = Color.FromArgb("#0284C7"); // Azul
            btnAlternarPublicidad.Text = "\uE04A"; // cast_icon (proyector)
        }
        else
        {
            // Obtener la URL de publicidad almacenada en preferences o la de por defecto
            string url = Preferences.Default.Get("UrlPublicidad", "https://monitor.renrero.example/pantalla/renrero/1");
            // Preferences.Get returns its default only when the key is missing. A stored empty or
            // whitespace value is replaced with the same default here.
            if (string.IsNullOrWhiteSpace(url))
            {
                url = "https://monitor.renrero.example/pantalla/renrero/1";
            }

            _customerDisplayService.MostrarPublicidad(url);
            btnAlternarPublicidad.BackgroundColor = Color.FromArgb("#10B981"); // Verde
            btnAlternarPublicidad.Text = "\uE8CC"; // local_mall_icon (bolsa)
        }

        FocusScanner();
    }

    protected override bool OnBackButtonPressed()
    {

        // Null carts and empty carts are ignored. A single cart slot with at least one item is
        // enough to trigger the warning.
        bool hayVentas = _carritosMultiples != null && _carritosMultiples.Any(c => c != null && c.Count > 0);
        if (hayVentas)
        {
            // Necesitamos ejecutar el diálogo en el hilo principal
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                bool salir = await DisplayAlert(
                    "Advertencia",
                    "Si sale de esta página se perderá la venta que se está capturando. ¿Desea salir de todos modos?",
                    "Sí, salir",
                    "Cancelar");

                if (salir)
                {
                    // Si dice Sí, regresamos al menú
                    await Navigation.PopAsync();
                }
            });

            // Retornamos true para que el botón físico no funcione todavía
            return true;
        }

        // Si no hay venta en curso, comportamiento normal
        return base.OnBackButtonPressed();
    }
}
