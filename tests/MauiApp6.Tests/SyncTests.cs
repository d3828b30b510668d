/*
 * Exercises SyncService and ApiService end to end against a real HTTP back end. StartBackendAsync
 * gives each test a reset install and a back end with its own data file on a free port, and points
 * UrlServidor at it. The returned handle stops the server when the test's await using ends.
 * Results are checked in what the calls return and in the local preferences and database they
 * update.
 */
using MauiApp6.Models;
using MauiApp6.Services;
using Microsoft.Maui.Storage;

namespace MauiApp6.Tests;

/// <summary>SyncService and ApiService against the back-end replacement (stubs/Backend), started in-process on 127.0.0.1.</summary>
[Collection("Essentials")]
public class SyncTests
{
    static async Task<IAsyncDisposable> StartBackendAsync()
    {
        // The reset comes before UrlServidor is set, so the new URL is not cleared afterwards.
        await Instalacion.NuevaAsync("sync");
        // Port 0 lets the system choose a free port, and app.Urls reports the bound one after
        // StartAsync.
        var app = Backend.Server.Build(["--urls", "http://127.0.0.1:0", "--data", Path.Combine(Directory.CreateTempSubdirectory("backend").FullName, "data.json")]);
        await app.StartAsync();
        Preferences.Default.Set("UrlServidor", app.Urls.First() + "/api");
        return app;
    }

    [Fact]
    public async Task RegisterLinkAndDownloadWithTheLicenceRefused()
    {
        await using var backend = await StartBackendAsync();
        var sync = new SyncService();

        var registro = await sync.RegistrarEmpresaNuevaAsync("Ana", "ABARROTES ANA", "ana@correo.mx", "ABA12F3C", "123456", "Simulador");
        // Registration stores the new company's id in IdEmpresa. The sample catalog can be created
        // only once, and a second company with the same email is refused.
        Assert.True(registro.Exito, registro.Mensaje);
        int idEmpresa = Preferences.Default.Get("IdEmpresa", 0);
        Assert.True((await sync.CrearCatalogoMuestraAsync(idEmpresa)).Exito);
        Assert.False((await sync.CrearCatalogoMuestraAsync(idEmpresa)).Exito);
        Assert.False((await sync.RegistrarEmpresaNuevaAsync("Otro", "OTRO", "ana@correo.mx", "OTR12345", "1", "x")).Exito);

        Assert.False((await sync.VincularDispositivoAsync("NOEXISTE", "dev-1", "Caja 1")).exito);
        // These are set beforehand to show that linking clears them, while it also stores
        // IdEmpresa and an AuthToken.
        Preferences.Default.Set("Activado", true);
        Preferences.Default.Set("Clientes", true);
        Assert.True((await sync.VincularDispositivoAsync("ABA12F3C", "dev-1", "Caja 1")).exito);
        Assert.Equal(idEmpresa, Preferences.Default.Get("IdEmpresa", 0));
        Assert.NotEmpty(Preferences.Default.Get("AuthToken", ""));
        Assert.False(Preferences.Default.Get("Activado", true));
        Assert.False(Preferences.Default.Get("Clientes", true));
        // The device is linked but fails validation, since the licence is refused.
        Assert.False(await new ApiService().ValidarDispositivoAsync("dev-1"));

        await sync.DescargarUsuariosAsync();
        await sync.DescargarEmpresaAsync();
        var db = App.Database;
        var admin = Assert.Single(await db.GetUsuariosAsync());
        Assert.Equal(("Ana", 1), (admin.Nombre, admin.Perfil));
        Assert.Equal("ABARROTES ANA", (await db.GetDatosEmpresaAsync()).Single().NombreEmpresa);
    }

    [Fact]
    public async Task UploadedSalesReKeyLocalIdsAndFeedTheConsolidatedReport()
    {
        await using var backend = await StartBackendAsync();
        var sync = new SyncService();
        // The back end already knows FRUTERIA, and the report below shows that it leads to company
        // 46.
        Assert.True((await sync.VincularDispositivoAsync("FRUTERIA", "dev-2", "Caja Demo")).exito);
        var db = App.Database;
        // The line, the product and the sale's detail start with local negative ids, and one sale
        // is cancelled.
        int idLinea = await db.GetNextNegativeLineaIdAsync();
        await db.SaveLineaAsync(new Lineas { IdLinea = idLinea, NombreLinea = "LACTEOS", Orden = 3, Sincronizado = false });
        int idProducto = await db.GetNextNegativeProductoIdAsync();
        await db.SaveProductoAsync(new Producto { IdInventario = idProducto, Descripcion = "Queso fresco", IdLinea = idLinea, Precio1 = 80, Costo = 50 });
        int idVenta = await db.SaveVentasAsync(new Ventas { Fecha = DateTime.Now, Total = 160, Status = "Finalizada" });
        await db.SaveDetalleAsync(new VentasDetalle { VentasId = idVenta, ProductoId = idProducto, Cantidad = 2, Precio = 80, Costo = 50, Descripcion = "Queso fresco" });
        await db.SaveVentasAsync(new Ventas { Fecha = DateTime.Now, Total = 80, Status = "Cancelada" });

        Assert.Equal(4, await sync.SubirPendientesAsync());

        var producto = Assert.Single(await db.GetProductosAsync());
        // After upload, the product and its line carry positive server ids and the detail points
        // at the product's new id. No sale is left pending.
        Assert.True(producto.IdInventario > 0 && producto.IdLinea > 0 && producto.Sincronizado);
        Assert.Equal(producto.IdInventario, (await db.GetDetallesByVentasIdAsync(idVenta)).Single().ProductoId);
        Assert.Empty(await db.GetPendientesAsync<Ventas>());
        // Only the finalized sale counts: 2 units of the new product, listed under its line.
        var reporte = await new ApiService().GetConsolidadoVentasPorProductoAsync(46, DateTime.Today, DateTime.Today);
        var fila = Assert.Single(reporte);
        Assert.Equal(("Queso fresco", 2m, "LACTEOS"), (fila.Descripcion, fila.CantidadTotal, fila.LineaDescripcion));
    }
}
