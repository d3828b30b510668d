/*
 * Prints one sale ticket to a printer paired as a temporary file, then reads the file back and
 * checks the raw bytes for the drawer command, the item line, the padded total and the customer
 * name.
 */
using System.Text;
using MauiApp6.Models;
using MauiApp6.Platforms.Android;
using MauiApp6.Services;
using Microsoft.Maui;

namespace MauiApp6.Tests;

/// <summary>A sale's ticket through the ticket services, as the paired printer receives it.</summary>
[Collection("Essentials")]
public class TicketsTests
{
    [Fact]
    public async Task SaleTicketReachesThePrinterWithItsLinesAndTotal()
    {
        StandInEssentials.Install(Directory.CreateTempSubdirectory().FullName);
        // The returned path receives everything sent to the paired printer.
        var file = StandInDevices.PairPrinter("PT-210", Path.GetTempFileName());
        try
        {
            var bluetooth = new BluetoothService();
            var servicio = new ServicioImpresionTickets(bluetooth);
            var venta = new Ventas { Id = 7, Serie = "A", Fecha = DateTime.Now, Total = 45m, PagoCon = 50m, Cambio = 5m };
            var detalles = new List<VentasDetalle> { new() { Descripcion = "Manzana roja", Cantidad = 1.5m, Precio = 30m } };

            await servicio.ImprimirTicketAsync("PT-210", venta, new Clientes { Nombre = "Público en general" }, detalles, true);

            var bytes = File.ReadAllBytes(file);
            // Expects the drawer command right after the first five bytes written.
            Assert.Equal(EscPosCommands.OpenCashDrawer, bytes.Skip(5).Take(5));
            // Latin-1 maps each byte to one char, so the ú survives and line lengths count bytes.
            var lineas = Encoding.Latin1.GetString(bytes).Split('\n');
            Assert.Contains(lineas, l => l.Contains("Manzana roja"));
            // The total fills the paper width, after the 3 bytes that turn bold on.
            Assert.Contains(lineas, l => l.Contains("TOTAL") && l.EndsWith(45m.ToString("C2")) && l.Length == 48 + 3);
            Assert.Contains(lineas, l => l.Contains("Público en general"));
        }
        finally { StandInDevices.Unpair("PT-210"); File.Delete(file); }
    }
}
