/*
 * Drives the running app through AppDriver as a user would, by tapping, typing and picking
 * on-screen text. It then checks the outcome in App.Database, in the printer output file and on
 * the customer screen. Every test starts with AbrirVentas, which resets the install, sets
 * preferences, seeds data and opens the sales screen. Each test passes in, or sets afterwards,
 * whatever its feature needs. Amounts follow from the seeded prices: Refresco costs 15 each, and
 * Manzana is sold by weight at 40 or 35 a kilo.
 */
using MauiApp6.Host;
using MauiApp6.Models;
using Microsoft.Maui.Storage;

namespace MauiApp6.Tests;

/// <summary>The sales screen driven as the host shows it: catalog, cart, checkout, orders, history and cash movements.</summary>
[Collection("Essentials")]
public class SalesTests
{
    /// <summary>
    /// These are the glyph texts of the history, movements and view-orders buttons, which Tap
    /// matches like any other label.
    /// </summary>
    const string Historial = "\uE889", Movimientos = "\uE850", VerPedidos = "\uE551";

    // Company 5 (not the demo) with one line, two products and the counter customer; then the sales screen.
    async Task<AppDriver> AbrirVentas(params (string clave, object valor)[] preferencias)
    {
        var dir = await Instalacion.NuevaAsync("sales");
        // These are set after the reset, which clears preferences, and before AppDriver.Start, so
        // the app opens with them.
        Preferences.Set("IdEmpresa", 5);
        Preferences.Set("PreguntarImpresion", false);
        // Booleans are stored as bools and any other value is cast to string, so only bool and
        // string settings can be passed.
        foreach (var (clave, valor) in preferencias)
            if (valor is bool b) Preferences.Set(clave, b); else Preferences.Set(clave, (string)valor);
        await App.Database.SaveLineaAsync(new Lineas { IdLinea = 1, NombreLinea = "Frutas" });
        await App.Database.InsertAllProductosAsync(new()
        {
            new Producto { IdInventario = 1, Codigo = "750100", Descripcion = "Refresco", IdLinea = 1, Precio1 = 15, Costo = 9, Existencia = 10, Status = true },
            new Producto { IdInventario = 2, Codigo = "200", Descripcion = "Manzana", IdLinea = 1, Precio1 = 40, Precio2 = 35, Costo = 20, Existencia = 10, Status = true, esGranel = true },
        });
        // The cash sale below is booked to customer 1, and only customer 2 has credit.
        await App.Database.InsertAllClientesAsync(new() { new Clientes { IdCliente = 1, Nombre = "Mostrador" }, new Clientes { IdCliente = 2, Nombre = "Juan Pérez", Credito = true } });
        var app = AppDriver.Start(dir);
        app.Tap("Ventas");
        // Waiting for a product name makes sure the catalog has loaded before the test taps
        // anything.
        app.WaitFor("Refresco");
        return app;
    }

    /// <summary>
    /// Adds a product by unit count through its quantity dialog.
    /// </summary>
    static void Agregar(AppDriver app, string producto, string cantidad)
    {
        app.Tap(producto);
        app.Type("Cantidad", cantidad);
        app.Tap("Aceptar");
    }

    [Fact]
    public async Task CashSaleIsSavedPrintedAndShownToTheCustomer()
    {
        string impresora = StandInDevices.PairPrinter();
        var pantalla = StandInDevices.ConnectSecondDisplay();
        var app = await AbrirVentas(("ImpresoraConectada", true), ("ImpresoraGuardada", "Impresora BT"), ("PantallaSecundaria", true), ("ActivarPantallaSecundaria", true));
        Agregar(app, "Refresco", "2");
        // The scale settings are set after the screen opens. The weighing dialog still picks them
        // up and shows the 1.5 kg reading, which is then accepted.
        Preferences.Set("BasculaConectada", true);
        Preferences.Set("BasculaGuardada", "Mary3W");
        StandInDevices.PairMary3W();
        AppDriver.SetWeight(1.5);
        app.Tap("Manzana");
        app.WaitFor("1.5");
        app.Tap("Aceptar");
        // 2 × 15 + 1.5 × 40 = 90, shown on the customer screen before checkout.
        Assert.Contains("90.00", StandInDevices.CustomerScreenText());

        app.Tap("Cobrar");
        app.Type("Pago con", "100");
        app.Tap("Cobrar");
        app.WaitFor("Venta registrada correctamente");

        var venta = Assert.Single(await App.Database.GetVentasPorFechaAsync(DateTime.Today));
        // Paying 100 against 90 gives 10 in change, yet the recorded payment (Abono) is 90, the
        // sale total.
        Assert.Equal((90m, 100m, 10m, "Finalizada", 1), (venta.Total, venta.PagoCon, venta.Cambio, venta.Status, venta.idCliente));
        Assert.Equal(new[] { 2m, 1.5m }, (await App.Database.GetDetallesByVentasIdAsync(venta.Id)).Select(d => d.Cantidad));
        Assert.Equal(90m, Assert.Single(await App.Database.GetAbonosSinCorteAsync()).Abono);
        Assert.Contains("Manzana", System.Text.Encoding.Latin1.GetString(File.ReadAllBytes(impresora)));
        StandInDevices.DisconnectDisplay(pantalla);
    }

    [Fact]
    public async Task CreditSaleRaisesTheCustomersBalance()
    {
        var app = await AbrirVentas(("Clientes", true));
        Agregar(app, "Refresco", "3");
        // Choosing a customer with credit completes the sale on credit with no payment step. The 3
        // × 15 = 45 goes to both the sale's balance and the customer's.
        app.Tap("Cliente");
        app.WaitFor("Juan Pérez");
        app.Pick("Juan Pérez");
        app.WaitFor("Venta a crédito registrada correctamente");

        var venta = Assert.Single(await App.Database.GetVentasPorFechaAsync(DateTime.Today));
        Assert.True(venta.Credito);
        Assert.Equal(45m, venta.Saldo);
        Assert.Equal(45m, (await App.Database.GetClientesAsync()).Single(c => c.IdCliente == 2).Saldo);
    }

    [Fact]
    public async Task ModifyingALineShowsItsNewPriceInTheCart()
    {
        var app = await AbrirVentas();
        // 2 kg at Precio1 comes to 80.00. Editing the line and tapping the 35.00 price re-prices
        // it to 2 × 35 = 70.00, and the old amount must be gone.
        app.Tap("Manzana");
        app.Type("Peso (kg)", "2");
        app.Tap("Aceptar");
        app.Tap("Modificar", "2 x");
        app.Type("Peso (kg)", "2");
        app.Tap("35.00");
        app.Tap("Aceptar");
        app.WaitFor("70.00");
        Assert.DoesNotContain("80.00", app.Screen());
    }

    [Fact]
    public async Task SellerChosenAtCheckoutIsSavedWithTheSaleAndCancellingStopsIt()
    {
        var app = await AbrirVentas(("Vendedores", true));
        // The sellers are saved after the screen opens and are still offered at checkout.
        await App.Database.ReemplazarTodosAsync(new List<Vendedores> { new() { Id = 7, Vendedor = "Ana" }, new() { Id = 8, Vendedor = "Ruta Centro" } });
        Agregar(app, "Refresco", "1");
        app.Tap("Cobrar");
        app.WaitFor("Seleccionar Vendedor");
        // Cancelling the seller choice stops the checkout with nothing saved.
        app.Tap("CANCELAR");
        Assert.Empty(await App.Database.GetVentasPorFechaAsync(DateTime.Today));

        app.Tap("Cobrar");
        // Although typed in upper case, the search still matches Ruta Centro and hides the other
        // seller.
        app.Type("Buscar vendedor...", "RUTA");
        Assert.DoesNotContain("Ana", app.WaitFor("Ruta Centro"));
        app.Tap("Ruta Centro");
        app.Type("Pago con", "20");
        app.Tap("Cobrar");
        app.WaitFor("Venta registrada correctamente");
        Assert.Equal(8, Assert.Single(await App.Database.GetVentasPorFechaAsync(DateTime.Today)).IdVendedor);
    }

    [Fact]
    public async Task ScannedCodeIsAddedOrReportedMissing()
    {
        var app = await AbrirVentas(("LectorConectado", true));
        // Pressing Enter on the scan box adds the product by its code, so Refresco appears a
        // second time, in the cart.
        app.Type("Escanear...", "750100");
        app.Enter("Escanear...");
        Assert.Contains("Refresco", app.Screen().Split("Refresco", 2)[1]);

        // An unknown code shows a message that must be dismissed before the sales screen comes
        // back.
        app.Type("Escanear...", "999");
        app.Enter("Escanear...");
        app.WaitFor("no está registrado");
        app.Tap("Entendido");
        app.WaitFor("Refresco");
    }

    [Fact]
    public async Task DeliveryOrderGoesOnTheRoadAndIsDelivered()
    {
        var app = await AbrirVentas(("Pedidos", true));
        Agregar(app, "Refresco", "2");
        // With a typed address, the order is stored with status En Ruta instead of being charged.
        app.Tap("Domicilio");
        app.Type("Escriba aquí", "CALLE 5");
        app.Tap("Aceptar");
        app.WaitFor("Pedido a domicilio registrado en ruta");
        Assert.Equal("En Ruta", Assert.Single(await App.Database.GetPedidosEnRutaAsync()).Status);

        app.Tap(VerPedidos);
        app.WaitFor("CALLE 5");
        app.Pick("CALLE 5");
        app.Tap("Entregar y cobrar");
        // Paying 50 for 30 on delivery finalizes the sale with 20 in change and no balance. It
        // also removes the order from those on the road.
        app.Type("Pago con", "50");
        app.Tap("Cobrar");
        app.WaitFor("Pedido entregado.");
        app.Answer("OK");

        var venta = Assert.Single(await App.Database.GetVentasPorFechaAsync(DateTime.Today));
        Assert.Equal(("Finalizada", 0m, 20m), (venta.Status, venta.Saldo, venta.Cambio));
        Assert.Empty(await App.Database.GetPedidosEnRutaAsync());
        Assert.Equal(0m, (await App.Database.GetClientesAsync()).Single(c => c.IdCliente == 1).Saldo);
    }

    [Fact]
    public async Task CancellingACreditSaleRestoresStockAndBalance()
    {
        // Inventario is on, so the credit sale takes the stock from 10 to 7.
        var app = await AbrirVentas(("Clientes", true), ("Inventario", true));
        Agregar(app, "Refresco", "3");
        app.Tap("Cliente");
        app.WaitFor("Juan Pérez");
        app.Pick("Juan Pérez");
        app.WaitFor("Venta a crédito registrada correctamente");
        Assert.Equal(7m, (await App.Database.GetProductoByIdAsync(1))!.Existencia);

        app.Tap(Historial);
        app.WaitFor("Juan Pérez");
        app.Pick("Juan Pérez");
        app.Tap("Cancelar");
        app.Answer("Sí");
        app.WaitFor("La venta ha sido cancelada.");
        app.Answer("Aceptar");

        // Cancelling from the history puts the 3 units back and clears the customer's 45 balance.
        Assert.Equal("Cancelada", Assert.Single(await App.Database.GetVentasPorFechaAsync(DateTime.Today)).Status);
        Assert.Equal(10m, (await App.Database.GetProductoByIdAsync(1))!.Existencia);
        Assert.Equal(0m, (await App.Database.GetClientesAsync()).Single(c => c.IdCliente == 2).Saldo);
    }

    [Fact]
    public async Task HistoryReprintsTheSalesTicketOnlyWithThePrinterOn()
    {
        var impresora = StandInDevices.PairPrinter("PT-58", Path.GetTempFileName());
        try
        {
            var app = await AbrirVentas(("ImpresoraConectada", true), ("ImpresoraGuardada", "PT-58"), ("TamanoPapel", "58mm"));
            Agregar(app, "Refresco", "2");
            app.Tap("Cobrar");
            // The first Cobrar opens checkout, and the second confirms it without a typed payment.
            app.Tap("Cobrar");
            app.WaitFor("Venta registrada correctamente");
            // This is the printer output so far, so that later reads take only the reprint's
            // bytes.
            long alCobrar = new FileInfo(impresora).Length;

            app.Tap(Historial);
            string hoy = $"{DateTime.Today:yyyy-MM-dd}", ayer = $"{DateTime.Today.AddDays(-1):yyyy-MM-dd}";
            // The first Select leaves the sale out; swapping the two dates lists it.
            app.Select(hoy, ayer);
            Assert.DoesNotContain("Mostrador", app.Screen());
            app.Select(ayer, hoy);
            app.WaitFor("Mostrador");
            app.Pick("Mostrador");
            app.Tap("Re-Imprimir");
            app.Answer("Sí");
            var lineas = System.Text.Encoding.Latin1.GetString(File.ReadAllBytes(impresora)[(int)alCobrar..]).Split('\n');
            Assert.Contains(lineas, l => l.Contains("Refresco"));
            // 58 mm paper: the total fills 32 columns, after the 3 bytes that turn bold on.
            Assert.Contains(lineas, l => l.Contains("TOTAL") && l.EndsWith(30m.ToString("C2")) && l.Length == 32 + 3);

            // With printing off, as at the checkout: nothing is sent and nothing is said.
            Preferences.Set("ImpresoraConectada", false);
            // This is the size before the second reprint; it must not grow, and no dialog may
            // appear.
            long reimpreso = new FileInfo(impresora).Length;
            app.Tap("Re-Imprimir");
            app.Answer("Sí");
            Assert.Null(app.Dialog);
            Assert.Equal(reimpreso, new FileInfo(impresora).Length);
        }
        finally { StandInDevices.Unpair("PT-58"); File.Delete(impresora); }
    }

    [Fact]
    public async Task CashWithdrawalIsRecordedEvenIfItsTicketFails()
    {
        var app = await AbrirVentas(("ImpresoraConectada", true), ("ImpresoraGuardada", "PT-58")); // not paired
        // The printer is configured but not paired, so the ticket fails after the withdrawal is
        // already saved.
        app.Tap(Movimientos);
        app.Tap("RbRetiro");
        app.Type("TxtMonto", "50.5");
        app.Type("TxtObservaciones", "Pago de luz");
        app.Tap("Aceptar");
        // The print failure is reported first. After it is dismissed, the success message follows,
        // and the movement holds the typed amount and note.
        Assert.Contains("Movimiento registrado, pero no se pudo imprimir", app.Screen());
        app.Answer("Aceptar");
        app.WaitFor("Movimiento registrado correctamente");

        var movimiento = Assert.Single(await App.Database.GetMovimientosSinCorteAsync());
        Assert.Equal(("Retiro", 50.5m, "Pago de luz"), (movimiento.Tipo, movimiento.Monto, movimiento.Observaciones));
    }

    [Fact]
    public async Task DemoCompanyIsRefusedThe21stSaleOfTheDay()
    {
        var app = await AbrirVentas();
        // Company 46 is set after the screen opens, and 20 sales are saved directly. The next
        // checkout is therefore the 21st of the day and is refused, leaving the count at 20.
        Preferences.Set("IdEmpresa", 46);
        for (int i = 0; i < 20; i++) await App.Database.SaveVentasAsync(new Ventas { Fecha = DateTime.Now, Total = 1, Status = "Finalizada" });
        Agregar(app, "Refresco", "1");
        app.Tap("Cobrar");
        app.WaitFor("límite de 20 ventas");
        app.Answer("Entendido");
        Assert.Equal(20, (await App.Database.GetVentasPorFechaAsync(DateTime.Today)).Count);
    }

    [Fact]
    public async Task ChargingAnEmptyCartIsRefused()
    {
        var app = await AbrirVentas();
        app.Tap("Cobrar");
        app.WaitFor("No has capturado ninguna cantidad.");
    }
}
