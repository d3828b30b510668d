/*
 * Lists warehouse documents within a chosen date range, shows one document's lines in an alert,
 * and can print that document as a ticket. The two date pickers hold the range that
 * CargarDocumentos reads each time the page appears or the show button is pressed. Tapping a row
 * loads its detail lines and builds a text summary. If the user picks print, the same document and
 * lines go to a printing service chosen by the saved paper size. The entry and exit taps open a
 * NuevoDocumento page, passing the movement type as text.
 */
using MauiApp6.Models;
using System.Text;

namespace MauiApp6.Pages.Almacen;

public partial class ListadoAlmacenPage : ContentPage
{
    public ListadoAlmacenPage()
    {
        InitializeComponent();

        // Establecer rango de fechas por defecto (mes actual)
        var hoy = DateTime.Today;
        // On the 17th of a month, for example, Desde becomes the 1st of that month and Hasta the
        // 17th.
        DpDesde.Date = new DateTime(hoy.Year, hoy.Month, 1);
        DpHasta.Date = hoy;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Reloading on every appearance refreshes the list when the user returns from a pushed
        // NuevoDocumento page.
        CargarDocumentos();
    }

    /// <summary>
    /// Being async void, callers cannot await it, so a failed query is caught here and shown as an
    /// alert instead of propagating.
    /// </summary>
    private async void CargarDocumentos()
    {
        try
        {
            var desde = DpDesde.Date;
            var hasta = DpHasta.Date;

            var documentos = await App.Database.GetDocumentosAsync(desde, hasta);
            // Replacing ItemsSource swaps the whole list rather than merging rows into the
            // previous one.
            CvDocumentos.ItemsSource = documentos;
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", "No se pudo cargar el historial: " + ex.Message, "Aceptar");
        }
    }

    private void OnMostrarClicked(object sender, EventArgs e)
    {
        CargarDocumentos();
    }

    private async void OnEntradaTapped(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new NuevoDocumento("Entrada"));
    }

    private async void OnSalidaTapped(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new NuevoDocumento("Salida"));
    }

    /// <summary>
    /// Acts only when the sender is a Grid bound to a Documentos item; any other tap is ignored
    /// without a message.
    /// </summary>
    private async void OnDocumentoTapped(object sender, EventArgs e)
    {
        // Obtenemos los datos del documento seleccionado
        if (sender is Grid grid && grid.BindingContext is Documentos doc)
        {
            try
            {
                var detalles = await App.Database.GetDocumentosDetalleAsync(doc.idDocumento);
                
                var sb = new StringBuilder();
                sb.AppendLine($"Tipo: {doc.Tipo}");
                sb.AppendLine($"Serie: {doc.Serie}  Folio: {doc.Folio}");
                sb.AppendLine($"Fecha: {doc.Fecha:dd/MM/yyyy HH:mm}");
                // The Obs line is left out when the observations are null or empty.
                if (!string.IsNullOrEmpty(doc.Observaciones)) sb.AppendLine($"Obs: {doc.Observaciones}");
                
                sb.AppendLine("--------------------------------");
                foreach (var d in detalles)
                {
                    sb.AppendLine($"{d.Descripcion}");
                    // N2 always shows two decimals, so a quantity of 3 appears as 3.00 with period
                    // decimals; C and N2 follow the current culture.
                    sb.AppendLine($"   Cant: {d.Cantidad:N2}  x  Costo: {d.Costo:C}  =  Sub: {d.TotalCosto:C}");
                }
                sb.AppendLine("--------------------------------");
                sb.AppendLine($"Gran Total: {doc.Total:C}");

                // The two-button DisplayAlert returns true for Imprimir and false for Cerrar.
                bool imprimir = await DisplayAlert($"Documento #{doc.idDocumento}", sb.ToString() + "\n¿Desea imprimir el ticket de este documento?", "Imprimir", "Cerrar");
                
                if (imprimir)
                {
                    await ImprimirTicketDocumentoAsync(doc, detalles);
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "No se pudieron obtener los detalles del movimiento: " + ex.Message, "Aceptar");
            }
        }
    }

    private async Task ImprimirTicketDocumentoAsync(Documentos doc, List<DocumentosDetalle> detalles)
    {
        try
        {
            // The empty-string default marks that no printer was saved, and the method returns
            // before resolving any service.
            var printer = Preferences.Default.Get("ImpresoraGuardada", string.Empty);
            if (string.IsNullOrEmpty(printer))
            {
                await DisplayAlert("Impresora", "No hay una impresora configurada en las preferencias.", "Aceptar");
                return;
            }

            // Any value other than exactly "58mm", including the default when nothing is saved,
            // goes to the 80mm service.
            string tamano = Preferences.Default.Get("TamanoPapel", "80mm");
            if (tamano == "58mm")
            {
                // Looks the service up through this page's handler; if the page has no handler, it
                // falls back to the main page's services, and it is null when neither yields one.
                var printService = Handler?.MauiContext?.Services.GetService<MauiApp6.Services.ServicioImpresionTickets58mm>()
                                 ?? Application.Current?.MainPage?.Handler?.MauiContext?.Services.GetService<MauiApp6.Services.ServicioImpresionTickets58mm>();

                if (printService != null)
                {
                    await printService.ImprimirDocumentoAlmacenAsync(printer, doc, detalles);
                }
                else
                {
                    await DisplayAlert("Error", "No se pudo obtener el servicio de impresión de 58mm.", "Aceptar");
                }
            }
            else
            {
                var printService = Handler?.MauiContext?.Services.GetService<MauiApp6.Services.ServicioImpresionTickets>()
                                 ?? Application.Current?.MainPage?.Handler?.MauiContext?.Services.GetService<MauiApp6.Services.ServicioImpresionTickets>();

                if (printService != null)
                {
                    await printService.ImprimirDocumentoAlmacenAsync(printer, doc, detalles);
                }
                else
                {
                    await DisplayAlert("Error", "No se pudo obtener el servicio de impresión de 80mm.", "Aceptar");
                }
            }
        }
        catch (Exception ex)
        {
            // Errors thrown by either print service are shown here, so the caller's catch never
            // sees them.
            await DisplayAlert("Error de impresión", "No se pudo imprimir el ticket: " + ex.Message, "Aceptar");
        }
    }
}
