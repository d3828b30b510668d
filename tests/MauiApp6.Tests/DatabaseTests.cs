/*
 * Drives DatabaseService on its own throwaway database for each test, and checks each behaviour by
 * reading rows back: ids and UUIDs on save, insert or update, download upserts, whole-day date
 * ranges, temporary negative ids, stock movements and reset. xUnit builds a new instance for every
 * test, so the constructor's folder and service are never shared between tests.
 */
using MauiApp6.Models;
using MauiApp6.Services;
using Microsoft.Maui.Storage;

namespace MauiApp6.Tests;

/// <summary>DatabaseService on a fresh RenreRo.db3 in a temp app-data folder per test (Essentials are global, hence the collection).</summary>
[Collection("Essentials")]
public class DatabaseTests
{
    readonly DatabaseService db;

    public DatabaseTests()
    {
        // Install runs first so that the RenreRo.db3 the reset test finds under
        // FileSystem.AppDataDirectory is created in this test's folder.
        Microsoft.Maui.StandInEssentials.Install(Directory.CreateTempSubdirectory("db").FullName);
        db = new DatabaseService();
    }

    static Ventas Venta(DateTime fecha, string status = "Finalizada") => new() { Fecha = fecha, Total = 10, Status = status };

    [Fact]
    public async Task SaveVentasReturnsTheNewIdAndGivesAUuid()
    {
        // The returned id is also written back to venta.Id and differs between rows, and each sale
        // gets a Guid UUID that is stored with it.
        int a = await db.SaveVentasAsync(Venta(DateTime.Now));
        var venta = Venta(DateTime.Now);
        int b = await db.SaveVentasAsync(venta);

        Assert.Equal(venta.Id, b);
        Assert.NotEqual(a, b);
        Assert.True(Guid.TryParse(venta.UUID, out _));
        Assert.Equal(venta.UUID, (await db.GetVentasByIdAsync(b))!.UUID);
    }

    [Fact]
    public async Task SaveMovimientoInsertsNewAndUpdatesExisting()
    {
        // Three saves make two rows: saving mov again updates it rather than inserting a copy, so
        // only the Retiro is left without a cut.
        var mov = new Movimientos { Tipo = "Ingreso", Monto = 50 };
        await db.SaveMovimientoAsync(mov);
        await db.SaveMovimientoAsync(new Movimientos { Tipo = "Retiro", Monto = 5 });
        mov.Corte = true;
        await db.SaveMovimientoAsync(mov);

        var corte = new Cortes();
        await db.SaveCorteAsync(corte);
        Assert.True(corte.IdCorte > 0);
        Assert.Equal("Retiro", Assert.Single(await db.GetMovimientosSinCorteAsync()).Tipo);
    }

    [Fact]
    public async Task DownloadsUpsertAndMarkSynced()
    {
        // A second download with the same server id replaces the row and keeps the latest values,
        // and downloaded products come back marked Sincronizado.
        await db.InsertAllProductosAsync(new() { new Producto { IdInventario = 7, Descripcion = "A" } });
        await db.InsertAllProductosAsync(new() { new Producto { IdInventario = 7, Descripcion = "B" } });
        await db.InsertAllClientesAsync(new() { new Clientes { IdCliente = 3, Nombre = "X" } });
        await db.InsertAllClientesAsync(new() { new Clientes { IdCliente = 3, Nombre = "Y" } });

        var p = Assert.Single(await db.GetProductosAsync());
        Assert.Equal("B", p.Descripcion);
        Assert.True(p.Sincronizado);
        Assert.Equal("Y", Assert.Single(await db.GetClientesAsync()).Nombre);
    }

    [Fact]
    public async Task DateRangesCoverTheirWholeLastDay()
    {
        // The day starts at midnight. 23.5 and 23.6 hours are 23:30 and 23:36, and AddDays(1) is
        // the next midnight, just outside the day.
        var dia = new DateTime(2026, 3, 10);
        await db.SaveVentasAsync(Venta(dia.AddHours(23.5)));
        await db.SaveVentasAsync(Venta(dia.AddDays(1)));
        await db.SaveVentasAsync(Venta(dia.AddHours(23.6), "Cancelada"));
        await db.SaveDocumentosAsync(new Documentos { Fecha = dia.AddHours(23.5), idTipo = 5 }, new());
        await db.SaveDocumentosAsync(new Documentos { Fecha = dia.AddDays(1), idTipo = 5 }, new());

        // The 09:00 time is ignored: both same-day sales count, the cancelled one included. Hour
        // bucket 23 holds one ticket because the cancelled 23:36 sale is left out.
        Assert.Equal(2, (await db.GetVentasPorFechaAsync(dia.AddHours(9))).Count);
        Assert.Single(await db.GetDocumentosAsync(dia, dia));
        var horas = await db.GetVentasPorHoraAsync(dia, dia);
        Assert.Equal(24, horas.Count);
        Assert.Equal(1, horas[23].Tickets);
    }

    [Fact]
    public async Task NegativeTemporaryIdsSkipSinLineaAndTodas()
    {
        // Line ids start at -2 and product ids at -1, and positive server ids such as 5 are
        // ignored. Once -2 is used, -3 comes next.
        Assert.Equal(-2, await db.GetNextNegativeLineaIdAsync());
        await db.SaveLineaAsync(new Lineas { IdLinea = 5, NombreLinea = "Server" });
        await db.SaveLineaAsync(new Lineas { IdLinea = -2, NombreLinea = "Local" });
        Assert.Equal(-3, await db.GetNextNegativeLineaIdAsync());

        Assert.Equal(-1, await db.GetNextNegativeProductoIdAsync());
        await db.SaveProductoAsync(new Producto { IdInventario = -1 });
        Assert.Equal(-2, await db.GetNextNegativeProductoIdAsync());
    }

    [Fact]
    public async Task StockFollowsSalesAndWarehouseDocuments()
    {
        // With Inventario off, stock stays at 10. With it on, a line subtracts Cantidad minus
        // Devolucion: 10 - (3 - 1) = 8.
        await db.SaveProductoAsync(new Producto { IdInventario = 1, Existencia = 10 });
        var linea = new VentasDetalle { VentasId = 1, ProductoId = 1, Cantidad = 3, Devolucion = 1 };
        await db.SaveDetalleAsync(linea);
        Assert.Equal(10, (await db.GetProductoByIdAsync(1))!.Existencia);

        Preferences.Default.Set("Inventario", true);
        await db.SaveDetalleAsync(new VentasDetalle { VentasId = 1, ProductoId = 1, Cantidad = 3, Devolucion = 1 });
        Assert.Equal(8, (await db.GetProductoByIdAsync(1))!.Existencia);

        // Type 5 adds stock and type 6 subtracts it: 8 + 5 - 2 = 11, and the product is marked
        // unsynced. salida gets its new idDocumento written back.
        await db.SaveDocumentosAsync(new Documentos { idTipo = 5 }, new() { new DocumentosDetalle { idInventario = 1, Descripcion = "A", Cantidad = 5 } });
        var salida = new Documentos { idTipo = 6 };
        await db.SaveDocumentosAsync(salida, new() { new DocumentosDetalle { idInventario = 1, Descripcion = "A", Cantidad = 2 } });
        var producto = (await db.GetProductoByIdAsync(1))!;
        Assert.Equal(11, producto.Existencia);
        Assert.False(producto.Sincronizado);
        Assert.Single(await db.GetDocumentosDetalleAsync(salida.idDocumento));
        Assert.Equal(2, (await db.GetDetallesByVentasIdAsync(1)).Count);
    }

    [Fact]
    public async Task ResetDeletesTheDatabaseFile()
    {
        await db.SaveVentasAsync(Venta(DateTime.Now));
        var path = Path.Combine(FileSystem.AppDataDirectory, "RenreRo.db3");
        Assert.True(File.Exists(path));

        await db.ResetDatabaseAsync();
        Assert.False(File.Exists(path));
    }
}
