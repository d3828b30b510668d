/*
 * Covers customer payments, cash closing, the closing history and the reports. AbrirAsync starts
 * from a fresh folder with company 7, sets each named flag to true and runs the datos callback on
 * App.Database, and only then starts the app, so data and flags are in place before the first page
 * loads. VentaAsync stores a sale at a chosen hour today. Printer tests pair a printer by name and
 * read the file it writes, and report tests wait for StandInEssentials.Shared to grow before
 * reading an exported PDF.
 */
using MauiApp6.Host;
using MauiApp6.Models;
using Microsoft.Maui;
using Microsoft.Maui.Storage;

namespace MauiApp6.Tests;

/// <summary>Clients, cash closing, its history and the reports, driven through the app as the host shows it.</summary>
public class CortesTests
{
    /// <summary>
    /// Hours are counted from midnight today, so the sales fall in today's range and in their own
    /// hour slots.
    /// </summary>
    static DateTime Hoy(double horas) => DateTime.Today.AddHours(horas);

    /// <summary>A linked (non-demo) company on a fresh data folder, the given settings and data, then the app started on MainPage.</summary>
    static async Task<AppDriver> AbrirAsync(Func<Services.DatabaseService, Task> datos, params string[] banderas)
    {
        var dir = await Instalacion.NuevaAsync("cortes");
        Preferences.Default.Set("IdEmpresa", 7);
        foreach (var bandera in banderas) Preferences.Default.Set(bandera, true);
        await datos(App.Database);
        return AppDriver.Start(dir);
    }

    static async Task<Ventas> VentaAsync(Services.DatabaseService db, decimal total, bool credito = false, string status = "Finalizada", double hora = 10, int cliente = 0)
    {
        // A credit sale starts with its whole total as its balance; a cash sale starts with a
        // balance of 0.
        var venta = new Ventas { idCliente = cliente, Fecha = Hoy(hora), Total = total, Saldo = credito ? total : 0, Credito = credito, Status = status };
        await db.SaveVentasAsync(venta);
        return venta;
    }

    [Fact]
    public async Task UnAbonoBajaElSaldoDeLaVentaYDelCliente()
    {
        var app = await AbrirAsync(async db =>
        {
            // The client's balance of 100 matches its single credit sale of 100, so both should
            // fall by the same payment.
            await db.InsertAllClientesAsync([new Clientes { IdCliente = 5, Nombre = "ANA", Credito = true, Saldo = 100 }]);
            await VentaAsync(db, 100, credito: true, cliente: 5);
        }, "Clientes");

        app.Tap("Clientes");
        app.Tap("Abonar", row: "ANA");
        // The sale is chosen by the dialog button whose text starts with "Venta #1".
        app.Answer(app.Dialog!.Buttons.First(b => b.StartsWith("Venta #1")));
        app.Type("TxtMontoAbono", "150");
        app.Tap("BtnConfirmar");
        // 150 is more than the balance of 100 and is refused; 40 is then accepted, leaving 100 −
        // 40 = 60 on both the sale and the client.
        Assert.Contains("no puede ser mayor al saldo", app.Screen());
        app.Answer("OK");
        app.Type("TxtMontoAbono", "40");
        app.Tap("BtnConfirmar");
        app.Answer("OK");

        Assert.Equal(60, (await App.Database.GetVentasByIdAsync(1))!.Saldo);
        Assert.Equal(60, (await App.Database.GetClientesAsync()).Single().Saldo);
        Assert.Equal(40, (await App.Database.GetAbonosSinCorteAsync()).Single().Abono);
        Assert.Contains("60.00", app.WaitFor("ANA"));
    }

    [Fact]
    public async Task ElCorteSumaElDiaLoGuardaMarcaCadaRegistroEImprime()
    {
        var app = await AbrirAsync(async db =>
        {
            // Expected totals: cash 500, credit 300, payments 500 + 120 = 620 (120 of them on
            // credit), income 200 and withdrawals 80, giving 620 + 200 − 80 = 740; the cancelled
            // sale of 50 does not count, which leaves two notes.
            var contado = await VentaAsync(db, 500);
            var credito = await VentaAsync(db, 300, credito: true);
            await VentaAsync(db, 50, status: "Cancelada");
            await db.SaveAbonoAsync(new Abonos { idVenta = contado.Id, Abono = 500 });
            await db.SaveAbonoAsync(new Abonos { idVenta = credito.Id, Abono = 120 });
            await db.SaveMovimientoAsync(new Movimientos { Tipo = "Ingreso", Monto = 200, Observaciones = "Cambio" });
            await db.SaveMovimientoAsync(new Movimientos { Tipo = "Retiro", Monto = 80, Observaciones = "Gas" });
        }, "ImpresoraConectada");
        Preferences.Default.Set("ImpresoraGuardada", "Impresora Corte");
        var impresora = StandInDevices.PairPrinter("Impresora Corte");

        app.Tap("Cortes");
        Assert.Contains("740.00", app.WaitFor("Gas"));
        app.Tap("Realizar e imprimir corte");
        Assert.Contains("Notas a procesar: 2", app.Screen());
        app.Answer("Sí, realizar corte");
        app.WaitFor("No hay movimientos de caja pendientes");

        var corte = (await App.Database.GetCortesAsync()).Single();
        Assert.Equal((500m, 300m, 620m, 120m, 200m, 80m, 740m, 2),
            (corte.TotalVentasContado, corte.TotalVentasCredito, corte.TotalAbonos, corte.TotalAbonosCredito, corte.TotalIngresos, corte.TotalRetiros, corte.GranTotal, corte.NumeroNotas));
        // After closing, no sale or payment is left outside a closing, and both movements belong
        // to the new one.
        Assert.Empty(await App.Database.GetVentasSinCorteAsync());
        Assert.Empty(await App.Database.GetAbonosSinCorteAsync());
        Assert.Equal(2, (await App.Database.GetMovimientosPorCorteAsync(corte.IdCorte)).Count);
        Assert.Contains("CORTE DE CAJA", File.ReadAllText(impresora));
    }

    [Fact]
    public async Task ElHistorialPideActivacionListaElCorteYSuDetalleMuestraSusMovimientos()
    {
        var app = await AbrirAsync(async db =>
        {
            // The Gas withdrawal is tied to this closing, while "Abierto" has no closing and must
            // not appear in its detail.
            var corte = new Cortes { DiaCorte = new DateTime(2026, 3, 10), GranTotal = 740, NumeroNotas = 2 };
            await db.SaveCorteAsync(corte);
            await db.SaveMovimientoAsync(new Movimientos { Tipo = "Retiro", Monto = 80, Observaciones = "Gas", Corte = true, idCorte = corte.IdCorte });
            await db.SaveMovimientoAsync(new Movimientos { Tipo = "Ingreso", Monto = 5, Observaciones = "Abierto" });
        }, "ImpresoraConectada");
        Preferences.Default.Set("ImpresoraGuardada", "Impresora 2");
        var impresora = StandInDevices.PairPrinter("Impresora 2");

        app.Tap("Cortes");
        app.Tap("Consultas Corte");
        // Without Activado the history stays closed; setting it lets the second tap through.
        Assert.Contains("disponible para usuarios activos", app.Screen());
        app.Answer("OK");
        Preferences.Default.Set("Activado", true);
        app.Tap("Consultas Corte");
        var historial = app.WaitFor("Historial de cortes");
        Assert.Contains("Corte del 10/03/2026", historial);
        // Only the shape of the creation timestamp is checked, not its value.
        Assert.Matches(@"Realizado el \d\d/\d\d/\d{4} a las \d\d:\d\d", historial);
        app.Tap("Consultar corte", row: "10/03/2026");
        var detalle = app.WaitFor("Gas");
        Assert.Contains("740.00", detalle);
        Assert.DoesNotContain("Abierto", detalle);
        app.Tap("Reimprimir corte");
        // The test waits up to five seconds for the printer file to appear before reading it.
        Assert.True(SpinWait.SpinUntil(() => File.Exists(impresora), 5000));
        Assert.Contains("10/03/2026", File.ReadAllText(impresora));
    }

    [Fact]
    public async Task UtilidadesYVentasPorHoraSalenDeLasVentasLocalesYElPdfLlevaSusFilas()
    {
        var app = await AbrirAsync(async db =>
        {
            // The sales at 10:00 and 17:00 land in different hour slots; their margins are 2 × (30
            // − 20) = 20 and 50 − 30 = 20.
            var manana = await VentaAsync(db, 60, hora: 10);
            await db.SaveDetalleAsync(new VentasDetalle { VentasId = manana.Id, ProductoId = 1, Descripcion = "MANZANA", Cantidad = 2, Precio = 30, Costo = 20 });
            var tarde = await VentaAsync(db, 50, hora: 17);
            await db.SaveDetalleAsync(new VentasDetalle { VentasId = tarde.Id, ProductoId = 2, Descripcion = "PERA", Cantidad = 1, Precio = 50, Costo = 30 });
        }, "Activado");

        app.Tap("Informes");
        app.Tap("Utilidades por periodo");
        var utilidades = app.WaitFor("MANZANA");
        Assert.Contains("PERA", utilidades);
        Assert.Contains("40.00", utilidades);
        int compartidos = StandInEssentials.Shared.Count;
        app.Select("DtFin", DateTime.Today.AddDays(1).ToString("yyyy-MM-dd")); // changed, not reloaded
        app.Tap("Exportar a PDF y compartir");
        Assert.True(SpinWait.SpinUntil(() => StandInEssentials.Shared.Count > compartidos, 5000));
        // TextoDelPdf returns the PDF's inflated content, where drawn strings appear in
        // parentheses, hence "(MANZANA)".
        var pdf = Instalacion.TextoDelPdf(StandInEssentials.Shared.Last());
        Assert.Contains("(MANZANA)", pdf);
        Assert.DoesNotContain($"{DateTime.Today.AddDays(1):dd/MM/yyyy}", pdf); // the range loaded ends today

        app.Back();
        app.Tap("Ventas por hora");
        var horas = app.WaitFor("10:00 - 10:59");
        Assert.Contains("17:00 - 17:59", horas);
        // Hours with no sales are expected to be left out of the list.
        Assert.DoesNotContain("11:00 - 11:59", horas);
        app.Select("DtInicio", DateTime.Today.AddDays(1).ToString("yyyy-MM-dd"));
        app.Tap("Mostrar");
        // A start date after the end date is refused with a message.
        Assert.Contains("La fecha de inicio no puede ser mayor que la fecha fin.", app.Screen());
    }

    [Fact]
    public async Task ElConsolidadoPorProductoVieneDelServidor()
    {
        // A backend on a free port with an empty data file, disposed when the test ends.
        await using var servidor = Backend.Server.Build(["--urls", "http://127.0.0.1:0", "--data", Path.Combine(Directory.CreateTempSubdirectory("backend").FullName, "data.json")]);
        await servidor.StartAsync();
        var app = await AbrirAsync(async db =>
        {
            Preferences.Default.Set("UrlServidor", servidor.Urls.First() + "/api");
            var sync = new Services.SyncService();
            // Inside the data callback the device is linked and the sale is uploaded before the
            // app starts, so the report page can find the sale on the server.
            await sync.VincularDispositivoAsync("FRUTERIA", "dev-1", "Caja 1");
            var venta = await VentaAsync(db, 160);
            await db.SaveDetalleAsync(new VentasDetalle { VentasId = venta.Id, ProductoId = 1, Descripcion = "Manzana roja", Cantidad = 2, Precio = 80 });
            await sync.SubirPendientesAsync();
            Preferences.Default.Set("Activado", true);
        });

        app.Tap("Informes");
        app.Tap("Ventas por producto");
        Assert.Contains("2.00", app.WaitFor("Manzana roja"));
        int compartidos = StandInEssentials.Shared.Count;
        app.Select("DtInicio", DateTime.Today.AddDays(-40).ToString("yyyy-MM-dd")); // changed, not reloaded
        app.Tap("Exportar a PDF y compartir");
        Assert.True(SpinWait.SpinUntil(() => StandInEssentials.Shared.Count > compartidos, 5000));
        // The PDF is expected to carry the start of the loaded range, the first day of the month
        // (on the 15th, AddDays(1 − 15) gives the 1st), not the date chosen 40 days back.
        Assert.Contains($"({DateTime.Today.AddDays(1 - DateTime.Today.Day):dd/MM/yyyy} )", Instalacion.TextoDelPdf(StandInEssentials.Shared.Last())); // the range loaded
    }
}
