using MauiApp6.Models;
using MauiApp6.Services;
using MauiApp6.Pages.Touch;
using MauiApp6.Controls;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.Controls; // Importante para Entry
#if ANDROID
using Android.Content;
#endif
namespace MauiApp6;

public partial class VentasPage : ContentPage
{
    private async void ScannerTimer_Tick(object sender, EventArgs e)
    {
        _scannerTimer.Stop();
        string codigo = TxtScanner.Text?.Trim();

        if (string.IsNullOrEmpty(codigo)) return;

        TxtScanner.Text = string.Empty;

        // A. Búsqueda en DB
        var producto = await App.Database.GetProductoByCodigoAsync(codigo);

        if (producto != null)
        {
            // Éxito: Agregamos sin abrir ventanas
            AgregarAlCarrito(producto, 1, producto.Precio1);
        }
        else
        {
            // Error: Vibración + Página no encontrado
            try { HapticFeedback.Perform(HapticFeedbackType.LongPress); } catch { }
            
            var paginaNoEncontrado = new MauiApp6.Pages.Touch.ProductoNoEncontradoPage(codigo);

            // Escuchar cuando se cierre la página para devolver el foco
            paginaNoEncontrado.Disappearing += (s, ev) => FocusScanner();

            await Navigation.PushModalAsync(paginaNoEncontrado);
            return;
        }

        // Si agregamos silenciosamente, devolvemos el foco aquí.
        // Si no se encontró, el foco se devuelve al cerrar el modal (gracias al evento anterior).
        FocusScanner();
    }


    #region Eventos Existentes (Completed y Buscar)
    private async void TxtScanner_Completed(object sender, EventArgs e)
    {
        if (!string.IsNullOrEmpty(TxtScanner.Text))
        {
            _scannerTimer.Stop(); // Detener el timer de tiempo
            ScannerTimer_Tick(this, EventArgs.Empty); // Procesar inmediatamente
        }
    }

    private async void OnBuscarClick(object sender, EventArgs e)
    {
        var listaProductos = await App.Database.GetProductosAsync();
        if(listaProductos != null) listaProductos = listaProductos.Where(p => p.IdLinea != -1).ToList();
        var paginaBusqueda = new MauiApp6.Pages.Touch.BusquedaRapidaPage(listaProductos, async (productoEncontrado) =>
        {
            // ESTO SE EJECUTA CUANDO LA PÁGINA ANTERIOR DEVUELVE EL PRODUCTO
            await ProcesarProductoSeleccionado(productoEncontrado);
        });

        // Escuchar cuando se cierre la página para devolver el foco
        paginaBusqueda.Disappearing += (s, ev) => FocusScanner();

        // IMPORTANTE: Usamos PushModalAsync porque esa página también abre otras ventanas encima
        await Navigation.PushModalAsync(paginaBusqueda);
    }
    #endregion

    private async void OnClienteTapped(object sender, EventArgs e) 
    {
        // 1. Validación previa: ¿Hay productos en el carrito?
        if (!CarritoLista.Any())
        {
            await DisplayAlert("Aviso", "No has capturado ninguna cantidad.", "OK");
            return; // Salimos de la función, no pasamos a pagar
        }

        // 2. Si hay productos, abrimos el selector de cliente
        // ✅ VALIDAR LÍMITE DEMO
        bool puedeVender = await App.Database.PuedeRealizarVentaDemoAsync();
        if (!puedeVender)
        {
            await DisplayAlert("Modo DEMO",
                "Has alcanzado el límite de 20 ventas por día para este dispositivo en modo DEMO.\n\n" +
                "Para continuar realizando ventas ilimitadas, registra o activa tu propia empresa.",
                "Entendido");
            return;
        }

        var clientesPopup = new SeleccionarClientePopup();
        var resultado = await this.ShowPopupAsync(clientesPopup);

        var clienteSeleccionado = resultado as Clientes;
        if (clienteSeleccionado == null) return; // Usuario canceló el cliente

        CargaOverlay.IsVisible = true;
        try
        {
            decimal totalVenta = CarritoLista.Sum(p => p.ImporteTotal);
            int idVendedorSeleccionado = 0;
            decimal pagoCon = 0;
            decimal cambio = 0;

            // --- FLUJO DE PAGO SEGÚN CRÉDITO ---
            if (!clienteSeleccionado.Credito)
            {
                // Es cliente de contado -> Pedir PIN de vendedor y abrir Popup de Cobro automáticamente
                CargaOverlay.IsVisible = false;

                bool usarVendedores = Microsoft.Maui.Storage.Preferences.Default.Get("Vendedores", false);
                var listaVendedores = await App.Database.GetVendedoresAsync();
                if (usarVendedores && listaVendedores != null && listaVendedores.Any())
                {
                    var vendedoresPopup = new VendedoresPopup();
                    var seleccionado = await this.ShowPopupAsync(vendedoresPopup);
                    if (seleccionado is MauiApp6.Models.Vendedores vendedor)
                    {
                        idVendedorSeleccionado = vendedor.Id;
                    }
                    else
                    {
                        return; // Cancelado o sin PIN
                    }
                }

                var cobroPopup = new CobroPopup(totalVenta);
                var resultadoCobro = await this.ShowPopupAsync(cobroPopup);

                if (resultadoCobro is (bool confirmado, decimal pagado, decimal camb) && confirmado)
                {
                    pagoCon = pagado;
                    cambio = camb;

                    // ✅ MOSTRAR EN MONITOR DE CLIENTE
                    _customerDisplayService?.MostrarCobroExitoso(totalVenta, pagoCon, cambio);
                }
                else
                {
                    return; // Cobro cancelado
                }

                CargaOverlay.IsVisible = true; // Restaurar Overlay de carga
            }

            // --- GUARDADO DE VENTA ---
            // 1. Guardar Venta Maestro
            var venta = new Ventas
            {
                idCliente = clienteSeleccionado.IdCliente,
                Fecha = DateTime.Now,
                Total = totalVenta,
                // Si es crédito, va a saldo. Si es de contado, el saldo queda en 0 (Abono inmediato).
                Saldo = clienteSeleccionado.Credito ? totalVenta : 0,
                Abono = clienteSeleccionado.Credito ? 0 : totalVenta,
                VentaNumero = _ventaActiva,
                Status = "Finalizada",
                PagoCon = clienteSeleccionado.Credito ? 0 : pagoCon,
                Cambio = clienteSeleccionado.Credito ? 0 : cambio,
                Observaciones = clienteSeleccionado.Credito ? "Venta a Crédito" : "Venta de Contado",
                Credito = clienteSeleccionado.Credito,
                Saldada = !clienteSeleccionado.Credito,
                IdVendedor = idVendedorSeleccionado,
                Serie = Microsoft.Maui.Storage.Preferences.Default.Get("Serie", "A")
            };

            await App.Database.IniciarTransaccionAsync(); // up to the lines: a failure saves none of it
            int ventasId = await App.Database.SaveVentasAsync(venta);

            if (!clienteSeleccionado.Credito)
            {
                int idEmpresa = Microsoft.Maui.Storage.Preferences.Get("IdEmpresa", 0);
                var abonoOfflineContado = new Abonos
                {
                    idEmpresa = idEmpresa,
                    idVenta = ventasId,
                    VentaUUID = venta.UUID,
                    idCliente = clienteSeleccionado.IdCliente,
                    Fecha = DateTime.Now,
                    Abono = totalVenta,
                    Sincronizado = false
                };
                await App.Database.SaveAbonoAsync(abonoOfflineContado);
            }

            // 2. Actualizar saldo del cliente
            clienteSeleccionado.Saldo = clienteSeleccionado.Saldo + venta.Saldo;
            await App.Database.UpdateClienteAsync(clienteSeleccionado);

            // 3. Guardar detalles de venta
            foreach (var item in CarritoLista)
            {
                var detalle = new VentasDetalle
                {
                    VentasId = ventasId,
                    ProductoId = item.ProductoId,
                    Descripcion = item.Descripcion,
                    Cantidad = item.Cantidad,
                    Precio = item.Precio,
                    Costo = item.Costo,
                    Devolucion = item.Devolucion
                };
                await App.Database.SaveDetalleAsync(detalle);
            }
            await App.Database.ConfirmarTransaccionAsync();

            // 4. Impresión del Ticket
            // ✅ IMPRIMIR TICKET Y ABRIR CAJÓN
            bool usarImpresora = Microsoft.Maui.Storage.Preferences.Default.Get("ImpresoraConectada", false);
            string printerName = Microsoft.Maui.Storage.Preferences.Default.Get("ImpresoraGuardada", string.Empty);

            if (usarImpresora && !string.IsNullOrEmpty(printerName))
            {
                try
                {
                    var originalStatus = await Microsoft.Maui.ApplicationModel.Permissions.CheckStatusAsync<Bascula.BluetoothLEPermissions>();
                    
                    bool permisosOtorgados = await CheckAndRequestBluetoothPermissions();
                    if (permisosOtorgados)
                    {
                        if (originalStatus != Microsoft.Maui.ApplicationModel.PermissionStatus.Granted)
                        {
                            await Task.Delay(500);
                        }

                        bool preguntarImpresion = Microsoft.Maui.Storage.Preferences.Default.Get("PreguntarImpresion", true);
                        bool imprimirTicket = true;

                        if (preguntarImpresion)
                        {
                            imprimirTicket = await this.DisplayAlert("Imprimir Ticket", "¿Desea imprimir el ticket de esta venta?", "Sí", "No");
                            await Task.Delay(500);
                        }

                        bool cajonConectado = usarImpresora && Microsoft.Maui.Storage.Preferences.Default.Get("CajonConectado", false);

                        if (imprimirTicket)
                        {
                            var tamanoPapel = Microsoft.Maui.Storage.Preferences.Default.Get("TamanoPapel", "80mm");
                            var detallesImpresion = CarritoLista.ToList();

                            if (clienteSeleccionado.Credito)
                            {
                                if (tamanoPapel == "58mm")
                                {
                                    await _servicioImpresion58mm.ImprimirTicketAsync(printerName, venta, clienteSeleccionado, detallesImpresion, cajonConectado, "COPIA CLIENTE");
                                    await Task.Delay(1000);
                                    await _servicioImpresion58mm.ImprimirTicketAsync(printerName, venta, clienteSeleccionado, detallesImpresion, false, "COPIA NEGOCIO", true);
                                }
                                else
                                {
                                    await _servicioImpresion.ImprimirTicketAsync(printerName, venta, clienteSeleccionado, detallesImpresion, cajonConectado, "COPIA CLIENTE");
                                    await Task.Delay(1000);
                                    await _servicioImpresion.ImprimirTicketAsync(printerName, venta, clienteSeleccionado, detallesImpresion, false, "COPIA NEGOCIO", true);
                                }
                            }
                            else
                            {
                                if (tamanoPapel == "58mm")
                                {
                                    await _servicioImpresion58mm.ImprimirTicketAsync(printerName, venta, clienteSeleccionado, detallesImpresion, cajonConectado);
                                }
                                else
                                {
                                    await _servicioImpresion.ImprimirTicketAsync(printerName, venta, clienteSeleccionado, detallesImpresion, cajonConectado);
                                }
                            }
                        }
                        else if (cajonConectado)
                        {
                            List<byte> cajonData = new List<byte>();
                            cajonData.AddRange(EscPosCommands.Initialize);
                            cajonData.AddRange(EscPosCommands.SelectCodePage1252);
                            cajonData.AddRange(EscPosCommands.OpenCashDrawer);
                            cajonData.AddRange(EscPosCommands.FeedLine);

                            try
                            {
                                await _bluetoothService.PrintBytesAsync(printerName, cajonData.ToArray());
                            }
                            catch (Exception)
                            {
                                // Si el cajón falla, continuamos silenciosamente, la venta ya se registró
                            }
                        }
                    }
                    else
                    {
                        var toast = Toast.Make("No se otorgaron permisos de Bluetooth. No se puede imprimir la venta.", ToastDuration.Short, 14);
                        await toast.Show();
                    }
                }
                catch (Exception exPrint)
                {
                    await this.DisplayAlert("Error de Impresión", $"Venta registrada, pero no se pudo imprimir el ticket: {exPrint.Message}", "Aceptar");
                }
            }

            // 5. Limpiar pestaña
            CarritoLista.Clear();
            _clientesSeleccionados[_ventaActiva - 1] = null;

            // Refrescar UI del carrito y Botón Cliente
            ActualizarBotonCliente();
            CalcularTotal();

            _hayCambiosSinGuardar = false;

            string mensaje = clienteSeleccionado.Credito ? "Venta a crédito registrada correctamente" : "Venta registrada correctamente";
            var toastFinal = Toast.Make(mensaje, ToastDuration.Short, 14);
            await toastFinal.Show();
        }
        catch (Exception ex)
        {
            await App.Database.DeshacerTransaccionAsync();
            await this.DisplayAlert("Error", ex.Message, "OK");
        }
        finally
        {
            CargaOverlay.IsVisible = false;
            FocusScanner();
        }
    }

    private void ActualizarBotonCliente()
    {
        if (BtnCliente == null) return;

        var clienteActivo = _clientesSeleccionados[_ventaActiva - 1];
        if (clienteActivo != null)
        {
            BtnCliente.ButtonText = clienteActivo.Nombre;
            BtnCliente.CardBackgroundColor = Color.FromArgb("#F0FDF4"); // Light green
            BtnCliente.PrimaryColor = Color.FromArgb("#10B981"); // Emerald 500
        }
        else
        {
            BtnCliente.ButtonText = "Cliente";
            BtnCliente.CardBackgroundColor = Color.FromArgb("#F5F3FF"); // Light purple
            BtnCliente.PrimaryColor = Color.FromArgb("#A855F7"); // Vibrant Purple
        }
    }
    //PEDIDO A DOMICILIO!!!
    private async void OnDomicilioTapped(object sender, EventArgs e) 
    {
        // 1. Validación previa
        if (!CarritoLista.Any())
        {
            await DisplayAlert("Aviso", "No has capturado ninguna cantidad.", "OK");
            return;
        }

        // ✅ VALIDAR LÍMITE DEMO
        bool puedeVender = await App.Database.PuedeRealizarVentaDemoAsync();
        if (!puedeVender)
        {
            await DisplayAlert("Modo DEMO",
                "Has alcanzado el límite de 20 ventas por día para este dispositivo en modo DEMO.\n\n" +
                "Para continuar realizando ventas ilimitadas, registra o activa tu propia empresa.",
                "Entendido");
            return;
        }

        // 2. Abrir popup para capturar los datos de dirección (sin seleccionar cliente)
        var domicilioPopup = new DomicilioPopup();
        var resultado = await this.ShowPopupAsync(domicilioPopup);

        if (resultado == null) return; // Usuario canceló el popup

        string observacionesText = resultado.ToString();

        var clientesLista = await App.Database.GetClientesAsync();
        var clienteSeleccionado = _clientesSeleccionados[_ventaActiva - 1];
        if (clienteSeleccionado == null)
        {
            clienteSeleccionado = clientesLista.OrderBy(c => c.IdCliente).FirstOrDefault();
        }

        if (clienteSeleccionado == null)
        {
            await DisplayAlert("Error", "No se encontró ningún cliente registrado.", "OK");
            return;
        }

        decimal totalVenta = CarritoLista.Sum(p => p.ImporteTotal);

        CargaOverlay.IsVisible = true;
        try
        {
            // 3. Guardar Venta Maestro
            var venta = new Ventas
            {
                idCliente = clienteSeleccionado.IdCliente,
                Fecha = DateTime.Now,
                Total = totalVenta,
                Saldo = totalVenta,
                VentaNumero = _ventaActiva,
                Status = "En Ruta",
                PagoCon = 0,
                Cambio = 0,
                Observaciones = observacionesText,
                Credito = clienteSeleccionado.Credito,
                Saldada = false
            };

            await App.Database.IniciarTransaccionAsync(); // up to the lines: a failure saves none of it
            int ventasId = await App.Database.SaveVentasAsync(venta);

            // 4. Actualizar Saldo del Cliente (Se asume a cuenta del cliente poseedor del ticket)
            clienteSeleccionado.Saldo += venta.Total;
            await App.Database.UpdateClienteAsync(clienteSeleccionado);

            // 5. Guardar detalles de venta
            foreach (var item in CarritoLista)
            {
                var detalle = new VentasDetalle
                {
                    VentasId = ventasId,
                    ProductoId = item.ProductoId,
                    Descripcion = item.Descripcion,
                    Cantidad = item.Cantidad,
                    Precio = item.Precio,
                    Costo = item.Costo,
                    Devolucion = item.Devolucion
                };
                await App.Database.SaveDetalleAsync(detalle);
            }
            await App.Database.ConfirmarTransaccionAsync();
            // 6. Impresión del Ticket
            bool usarImpresora = Microsoft.Maui.Storage.Preferences.Default.Get("ImpresoraConectada", false);
            string printerName = Microsoft.Maui.Storage.Preferences.Default.Get("ImpresoraGuardada", string.Empty);

            if (usarImpresora && !string.IsNullOrEmpty(printerName))
            {
                try
                {
                    var originalStatus = await Microsoft.Maui.ApplicationModel.Permissions.CheckStatusAsync<Bascula.BluetoothLEPermissions>();
                    
                    bool permisosOtorgados = await CheckAndRequestBluetoothPermissions();
                    if (permisosOtorgados)
                    {
                        if (originalStatus != Microsoft.Maui.ApplicationModel.PermissionStatus.Granted)
                        {
                            await Task.Delay(500);
                        }

                        bool preguntarImpresion = Microsoft.Maui.Storage.Preferences.Default.Get("PreguntarImpresion", true);
                        bool imprimirTicket = true;

                        if (preguntarImpresion)
                        {
                            imprimirTicket = await this.DisplayAlert("Imprimir Ticket", "¿Desea imprimir el ticket de este pedido?", "Sí", "No");
                            await Task.Delay(500);
                        }

                        if (imprimirTicket)
                        {
                            var tamanoPapel = Microsoft.Maui.Storage.Preferences.Default.Get("TamanoPapel", "80mm");
                            var detallesImpresion = CarritoLista.ToList();

                            if (tamanoPapel == "58mm")
                            {
                                await _servicioImpresion58mm.ImprimirTicketAsync(printerName, venta, clienteSeleccionado, detallesImpresion, false);
                            }
                            else
                            {
                                await _servicioImpresion.ImprimirTicketAsync(printerName, venta, clienteSeleccionado, detallesImpresion, false);
                            }
                        }
                    }
                    else
                    {
                        var toast = Toast.Make("No se otorgaron permisos de Bluetooth. No se puede imprimir el pedido.", ToastDuration.Short, 14);
                        await toast.Show();
                    }
                }
                catch (Exception exPrint)
                {
                    await this.DisplayAlert("Error de Impresión", $"Pedido registrado, pero no se pudo imprimir el ticket: {exPrint.Message}", "Aceptar");
                }
            }

            // 7. Limpiar pestaña
            CarritoLista.Clear();
            _clientesSeleccionados[_ventaActiva - 1] = null;

            // Refrescar UI del carrito y Botón Cliente
            ActualizarBotonCliente();
            CalcularTotal();

            _hayCambiosSinGuardar = false;

            var toastFinal = Toast.Make("Pedido a domicilio registrado en ruta", ToastDuration.Short, 14);
            await toastFinal.Show();
        }
        catch (Exception ex)
        {
            await App.Database.DeshacerTransaccionAsync();
            await this.DisplayAlert("Error", ex.Message, "OK");
        }
        finally
        {
            CargaOverlay.IsVisible = false;
            FocusScanner();
        }
    }
}
