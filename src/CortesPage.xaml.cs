/*
 * Shows a cash-cut summary of every sale, cash movement and payment not yet included in a cut, and
 * on request closes them into one new cut record. CargarResumenCorte loads the pending records
 * into three fields, totals them and shows the totals. OnPrintCorteClicked reuses those same
 * fields, so the cut covers what was last loaded. It computes the totals again, asks for
 * confirmation and saves a Cortes record. It then stamps each pending record with the new cut's id
 * and prints a ticket through a Bluetooth printer service chosen by paper size. The history page
 * is reached only after an activation flag and an admin check pass.
 */
using CommunityToolkit.Maui.Alerts;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Controls;
using MauiApp6.Models;
using Microsoft.Extensions.DependencyInjection;
using System.Linq;
using Microsoft.Maui.ApplicationModel;
namespace MauiApp6
{
    public partial class CortesPage : ContentPage
    {
        /// <summary>
        /// Pending records from the last CargarResumenCorte call; OnPrintCorteClicked reads these
        /// instead of querying again, so the cut matches the summary on screen.
        /// </summary>
        private List<Ventas> _ventasSinCorte = new List<Ventas>();
        private List<Movimientos> _movimientosSinCorte = new List<Movimientos>();
        private List<Abonos> _abonosSinCorte = new List<Abonos>();

        public CortesPage()
        {
            InitializeComponent();
            // The picker starts at today; its value becomes the cut's DiaCorte and the date on the
            // confirmation and ticket.
            DpFecha.Date = DateTime.Today;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reloading on every appearance picks up records added elsewhere, for example after
            // returning from the history page.
            CargarResumenCorte();
        }

        private void OnFechaSelected(object sender, DateChangedEventArgs e)
        {
            // The loading queries take no date, so a date change reloads the same pending set.
            CargarResumenCorte();
        }

        private async void CargarResumenCorte()
        {
            
            try
            {
                // Results stay hidden until every label is filled, so a failed load leaves them
                // hidden behind the error alert.
                SlResultados.IsVisible = false;

                var todasLasVentas = await App.Database.GetVentasSinCorteAsync();
                // Only finalized and cancelled sales are taken; any other status stays pending and
                // is not marked by the cut. Cancelled sales are kept so the cut marks them, but
                // every total below counts only "Finalizada".
                _ventasSinCorte = todasLasVentas.Where(v => v.Status == "Finalizada" || v.Status == "Cancelada").ToList();
                _movimientosSinCorte = await App.Database.GetMovimientosSinCorteAsync();
                _abonosSinCorte = await App.Database.GetAbonosSinCorteAsync();

                // Cálculos para el resumen
                decimal totalVentasContado = _ventasSinCorte.Where(v => !v.Credito && v.Status == "Finalizada").Sum(v => v.Total);
                decimal totalVentasCredito = _ventasSinCorte.Where(v => v.Credito && v.Status == "Finalizada").Sum(v => v.Total);
                // Counts finalized sales only; a cancelled sale is neither counted nor summed.
                int numeroNotas = _ventasSinCorte.Count(v => v.Status == "Finalizada");
                decimal totalAbonosCredito = 0;
                // One lookup per payment; a payment counts only if its sale exists and is on
                // credit.
                foreach (var abono in _abonosSinCorte)
                {
                    var ventaAbono = await App.Database.GetVentasByIdAsync(abono.idVenta);
                    if (ventaAbono != null && ventaAbono.Credito) totalAbonosCredito += abono.Abono;
                }

                decimal totalIngresos = _movimientosSinCorte.Where(x => x.Tipo == "Ingreso").Sum(x => x.Monto);
                decimal totalRetiros = _movimientosSinCorte.Where(x => x.Tipo == "Retiro").Sum(x => x.Monto);
                // Credit sales are left out because that money has not reached the drawer; for
                // example, contado 500 + abonos crédito 200 + ingresos 100 − retiros 50 gives 750.
                decimal granTotal = (totalVentasContado + totalAbonosCredito + totalIngresos) - totalRetiros;

                // Llenado de UI
                LblTotalVentasContado.Text = totalVentasContado.ToString("C");
                LblTotalVentasCredito.Text = totalVentasCredito.ToString("C");
                LblTotalAbonosCredito.Text = totalAbonosCredito.ToString("C");
                LblNumeroNotas.Text = numeroNotas.ToString();
                LblTotalIngresos.Text = totalIngresos.ToString("C");
                LblTotalRetiros.Text = totalRetiros.ToString("C");
                LblGranTotal.Text = granTotal.ToString("C");

                // The movements grid is bound to the same list that a later cut will mark.
                CvMovimientos.ItemsSource = _movimientosSinCorte;
                SlResultados.IsVisible = true;

            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "No se pudieron cargar los datos del corte: " + ex.Message, "OK");
            }

        }

        private async void OnPrintCorteClicked(object sender, EventArgs e)
        {
            // A cancelled sale alone also counts as pending here, so a cut can run with zero
            // notes.
            bool hayVentas = _ventasSinCorte != null && _ventasSinCorte.Any();
            bool hayMovimientos = _movimientosSinCorte != null && _movimientosSinCorte.Any();
            bool hayAbonos = _abonosSinCorte != null && _abonosSinCorte.Any();

            if (!hayVentas && !hayMovimientos && !hayAbonos)
            {
                await DisplayAlert("Aviso", "No hay ventas, movimientos ni abonos pendientes de corte.", "OK");
                return;
            }

            // Disabled until the finally block so a second tap cannot start a second cut while
            // this one runs.
            BtnImprimir.IsEnabled = false;

            try
            {
                // 1. Cálculos para el registro del corte
                decimal totalVendido = _ventasSinCorte.Where(v => v.Status == "Finalizada").Sum(v => v.Total);
                decimal totalVentasContado = _ventasSinCorte.Where(v => !v.Credito && v.Status == "Finalizada").Sum(v => v.Total);
                decimal totalVentasCredito = _ventasSinCorte.Where(v => v.Credito && v.Status == "Finalizada").Sum(v => v.Total);
                int numeroNotas = _ventasSinCorte.Count(v => v.Status == "Finalizada");

                decimal totalIngresos = _movimientosSinCorte.Where(x => x.Tipo == "Ingreso").Sum(x => x.Monto);
                decimal totalRetiros = _movimientosSinCorte.Where(x => x.Tipo == "Retiro").Sum(x => x.Monto);

                // The picked date is stored as DiaCorte, while FechaHora below takes the current
                // clock time.
                DateTime fechaCorte = DpFecha.Date.Value;
                // Sums every payment, whereas totalAbonosCredito below keeps only those whose sale
                // is on credit.
                decimal totalAbonos = _abonosSinCorte.Sum(a => a.Abono);

                // Calcular Abonos de Crédito individualmente
                decimal totalAbonosCredito = 0;
                // Recomputed with fresh sale lookups rather than taken from the summary labels.
                foreach (var abono in _abonosSinCorte)
                {
                    var venta = await App.Database.GetVentasByIdAsync(abono.idVenta);
                    if (venta != null && venta.Credito)
                    {
                        totalAbonosCredito += abono.Abono;
                    }
                }

                decimal granTotal = (totalVentasContado + totalAbonosCredito + totalIngresos) - totalRetiros;

                // Amounts are formatted with the current culture's currency symbol and two
                // decimals.
                bool confirm = await DisplayAlert("Confirmar Corte",
                    $"¿Desea realizar el corte de caja para todos los movimientos pendientes?\n\n" +
                    $"Fecha de elaboración: {fechaCorte:dd/MM/yyyy}\n" +
                    $"Notas a procesar: {numeroNotas}\n" +
                    $"Ventas Contado: {totalVentasContado:C2}\n" +
                    $"Ventas Crédito: {totalVentasCredito:C2}\n" +
                    $"Abonos Crédito: {totalAbonosCredito:C2}\n" +
                    $"Total Ingresos: {totalIngresos:C2}\n" +
                    $"Total Retiros: {totalRetiros:C2}\n" +
                    $"Gran Total Caja: {granTotal:C2}\n\n" +
                    $"Esto marcará las notas, movimientos y abonos como cortados.",
                    "Sí, realizar corte", "Cancelar");

                // Returning inside the try still runs the finally block, so the button is
                // re-enabled.
                if (!confirm) return;

                // 2. Crear el registro maestro del Corte
                var corteRecord = new Cortes
                {
                    FechaHora = DateTime.Now,
                    DiaCorte = fechaCorte,
                    TotalVentas = totalVendido,
                    TotalVentasContado = totalVentasContado,
                    TotalVentasCredito = totalVentasCredito,
                    TotalAbonos = totalAbonos,
                    TotalAbonosCredito = totalAbonosCredito,
                    TotalIngresos = totalIngresos,
                    TotalRetiros = totalRetiros,
                    GranTotal = granTotal,
                    NumeroNotas = numeroNotas,
                    Sincronizado = false
                };

                // The marking steps below depend on IdCorte being set on this object once the save
                // completes.
                await App.Database.SaveCorteAsync(corteRecord);

                // Obtenemos el ID autogenerado para asignarlo a las ventas
                int idCorteCreado = corteRecord.IdCorte;

                // 3. Marcar Ventas como Cortadas y asignar el ID del Corte
                foreach (var venta in _ventasSinCorte)
                {
                    // Cancelled sales are stamped as well, so they do not reappear in the next
                    // summary.
                    venta.Corte = true;
                    venta.idCorte = idCorteCreado; 
                   
                    await App.Database.UpdateVentasAsync(venta);
                }

                // 4. Marcar Movimientos
                foreach (var movimiento in _movimientosSinCorte)
                {
                    movimiento.Corte = true;
                    movimiento.idCorte = idCorteCreado;
                    await App.Database.SaveMovimientoAsync(movimiento);
                }

                // 5. Marcar Abonos con el ID del Corte
                foreach (var abono in _abonosSinCorte)
                {
                    abono.Corte = true;
                    abono.idCorte = idCorteCreado;
                    await App.Database.UpdateAbonoAsync(abono);
                }

                // A separate copy is taken before the reload below, which replaces the field with
                // a newly queried list.
                var movimientosImpresion = _movimientosSinCorte.ToList();

                // The last argument is the toast's text size.
                var toastExito = CommunityToolkit.Maui.Alerts.Toast.Make("Corte de caja realizado con éxito", CommunityToolkit.Maui.Core.ToastDuration.Short, 14);
                await toastExito.Show();
                // The reload is not awaited; the ticket uses the local totals computed above, not
                // the refreshed screen.
                CargarResumenCorte();

                // 6. Proceso de Impresión
                bool printerConected = Preferences.Default.Get("ImpresoraConectada", false);
                string printerName = Preferences.Default.Get("ImpresoraGuardada", string.Empty);
               
                // Printing is skipped silently unless a printer is flagged as connected and its
                // name is saved.
                if (printerConected && !string.IsNullOrEmpty(printerName))
                {
                    try
                    {
                        PermissionStatus status = Microsoft.Maui.ApplicationModel.PermissionStatus.Unknown;
                        // Android 12 and later require the runtime Bluetooth connect permission,
                        // so it is checked and requested only there.
                        if (Microsoft.Maui.Devices.DeviceInfo.Platform == Microsoft.Maui.Devices.DevicePlatform.Android && DeviceInfo.Version.Major >= 12)
                        {
                            status = await Microsoft.Maui.ApplicationModel.Permissions.CheckStatusAsync<BluetoothConnectPermission>();
                            if (status != Microsoft.Maui.ApplicationModel.PermissionStatus.Granted)
                            {
                                status = await Microsoft.Maui.ApplicationModel.Permissions.RequestAsync<BluetoothConnectPermission>();
                            }
                        }
                        else
                        {
                            // Other platforms and older Android versions go straight to printing.
                            status = Microsoft.Maui.ApplicationModel.PermissionStatus.Granted;
                        }

                        if (status == Microsoft.Maui.ApplicationModel.PermissionStatus.Granted)
                        {
                            string tamanoPapel = Preferences.Default.Get("TamanoPapel", "80mm");
                            // Any value other than "58mm", including the default "80mm", uses the
                            // standard ticket service.
                            if (tamanoPapel == "58mm")
                            {
                                var servicio = Handler.MauiContext.Services.GetService<MauiApp6.Services.ServicioImpresionTickets58mm>();
                                await servicio.ImprimirCorteAsync(
                                    printerName,
                                    fechaCorte,
                                    totalVendido,
                                    numeroNotas,
                                    totalIngresos,
                                    totalRetiros,
                                    granTotal,
                                    movimientosImpresion,
                                    totalAbonos,
                                    totalVentasContado,
                                    totalVentasCredito,
                                    totalAbonosCredito);
                            }
                            else
                            {
                                
                                var servicio = Handler.MauiContext.Services.GetService<MauiApp6.Services.ServicioImpresionTickets>();
                                await servicio.ImprimirCorteAsync(
                                    printerName,
                                    fechaCorte,
                                    totalVendido,
                                    numeroNotas,
                                    totalIngresos,
                                    totalRetiros,
                                    granTotal,
                                    movimientosImpresion,
                                    totalAbonos,
                                    totalVentasContado,
                                    totalVentasCredito,
                                    totalAbonosCredito);
                            }
                        }
                        else
                        {
                            await DisplayAlert("Permiso Denegado", "Se requiere permiso de Bluetooth para imprimir el corte.", "OK");
                        }
                    }
                    catch (Exception exPrint)
                    {
                        // Print errors are caught apart from the outer handler because the cut is
                        // already saved and marked at this point.
                        await DisplayAlert("Error de Impresión", "Corte finalizado, pero no se pudo imprimir el ticket: " + exPrint.Message, "Aceptar");
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "No se pudo realizar el corte: " + ex.Message, "OK");
            }
            finally
            {
                BtnImprimir.IsEnabled = true;
            }
        }

        private async void OnConsultasCorteClicked(object sender, EventArgs e)
        {
            // Without the "Activado" preference set, the history page is refused before any admin
            // check runs.
            bool dispositivoactivado= Preferences.Default.Get("Activado", false);
            if (dispositivoactivado==false)
            {
                await DisplayAlert("Aviso", "Esta sección esta disponible para usuarios activos", "OK");
                return;

            }
            // Validamos antes de navegar a consultar cortes
            bool accesoPermitido = await ValidarAccesoAdminAsync();
            // Navigation happens only when ValidarAccesoAdminAsync returns true.
            if (!accesoPermitido) return;

            // Si es el admin, lo mandamos a la página de historial
            await Navigation.PushAsync(new ConsultasCortePage());
        }

    }
}
