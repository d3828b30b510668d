/*
 * Exercises the catalogue and stock screens. InventarioAsync seeds company 7, one line with id 7
 * and the given products, then starts the app and opens the inventory page. Each test then acts
 * through the UI and checks the database, a printer's output file or a shared PDF. Queso is a
 * property that builds a new product on every read, so a test can change its copy without
 * affecting the others. Contenido pulls the drawn text out of a shared PDF.
 */
using System.Text;
using System.Text.RegularExpressions;
using MauiApp6.Host;
using MauiApp6.Models;
using MauiApp6.Platforms.Android;
using Microsoft.Maui;
using Microsoft.Maui.Storage;

namespace MauiApp6.Tests;

/// <summary>The catalogue and stock pages, reached from the main menu's "Inventario" card.</summary>
public class CatalogTests
{
    /// <summary>A linked company on a fresh data folder, a line and the given products, the app started and "Inventario" opened.</summary>
    static async Task<AppDriver> InventarioAsync(bool inventario, params Producto[] productos)
    {
        var dir = await Instalacion.NuevaAsync("catalog");
        Preferences.Default.Set("IdEmpresa", 7);
        Preferences.Default.Set("Inventario", inventario); // module flag: the test sets it itself
        await App.Database.InsertAllLineasAsync([new Lineas { IdLinea = 7, NombreLinea = "Lacteos", Orden = 1 }]);
        await App.Database.InsertAllProductosAsync(productos.ToList());
        var app = AppDriver.Start(dir);
        app.Tap("Inventario");
        app.WaitFor("Inventario de productos");
        return app;
    }

    /// <summary>
    /// Prices 80 and 75 and a stock of 10 are the starting values that the edit and stock tests
    /// measure against.
    /// </summary>
    static Producto Queso => new() { IdInventario = 70, Codigo = "700", Descripcion = "Queso fresco", IdLinea = 7, Orden = 1, Precio1 = 80, Precio2 = 75, Existencia = 10, Status = true };

    [Fact]
    public async Task NewLineAndProductReachTheSalesCatalogue()
    {
        var app = await InventarioAsync(false);
        // Both galleries are filled after start, each with one image to pick.
        await App.Database.InsertAllImagenesLineasAsync([new ImagenLinea { IdImagenLinea = 3, Descripcion = "Manzana", DatosImagen = [1] }]);
        await App.Database.InsertAllImagenesInventarioAsync([new ImagenesInventario { IdImagen = 9, Descripcion = "Manzana verde", Categoria = "BASICOS", DatosImagen = [1] }]);
        app.Tap("btnNuevaLinea");
        app.Tap("Nueva Línea");
        // The name is typed in lower case; the test expects it stored as "Frutas", just as
        // "MANZANA roja" is expected back as "Manzana roja".
        app.Type("TxtNombre", "frutas");
        app.Type("TxtOrden", "2");
        app.Tap("Abrir galería");
        app.Pick("Manzana");
        app.Tap("Guardar linea");
        app.Answer("OK");
        app.Back();

        app.Tap("btnNuevo");
        app.Type("TxtCodigo", "501");
        app.Select("PckLinea", "Frutas");
        // Saving with a code but no description must be refused with a message.
        app.Tap("Guardar producto");
        Assert.Contains("El código y la descripción son obligatorios.", app.Screen());
        app.Answer("OK");
        app.Type("TxtDescripcion", "MANZANA roja");
        app.Tap("SwGranel");
        app.Type("TxtP1", "30");
        app.Tap("Seleccionar de galería");
        app.Pick("Manzana verde");
        app.Tap("Guardar producto");
        app.Answer("OK");
        Assert.Contains("Manzana roja", app.WaitFor("Granel"));

        var linea = (await App.Database.GetLineasAsync()).Single(l => l.NombreLinea == "Frutas");
        var producto = (await App.Database.GetProductosAsync()).Where(p => p.IdLinea != -1).Single();
        // Items created on the device are expected to get negative ids: the new line must be below
        // -1, the value that means no line (see sinLinea), and the product below 0.
        Assert.True(linea.IdLinea < -1 && producto.IdInventario < 0);
        Assert.Equal((linea.IdLinea, 3, 9, "Manzana roja", 30m, true, true), (producto.IdLinea, linea.IdImagenLinea!.Value, producto.IdImagen!.Value, producto.Descripcion, producto.Precio1, producto.esGranel, producto.Status));
    }

    [Fact]
    public async Task PriceLineAndImageChangesAreKept()
    {
        // Queso returns a fresh object, so setting IdLinea to -1 here gives a product without a
        // line and leaves other tests untouched.
        var sinLinea = Queso;
        sinLinea.IdLinea = -1;
        var app = await InventarioAsync(false, sinLinea);
        await App.Database.InsertAllImagenesInventarioAsync([new ImagenesInventario { IdImagen = 9, Descripcion = "Queso", Categoria = "LACTEOS", DatosImagen = [1] }]);
        app.Tap("Editar", row: "Queso fresco");
        app.Type("TxtP1", "95.5");
        app.Select("PckLinea", "Lacteos");
        app.Tap("Seleccionar de galería");
        app.Pick("Queso");
        app.Tap("Guardar cambios");
        // The list shows the price in the current culture's currency format, so the expected text
        // is formatted the same way.
        Assert.Contains($"P1: {95.5m:C}", app.WaitFor("Inventario de productos"));
        var queso = (await App.Database.GetProductoByIdAsync(70))!;
        // Only P1 was edited, so P2 keeps 75; Sincronizado false marks the change as not yet
        // uploaded.
        Assert.Equal((95.5m, 75m, false, 7, 9), (queso.Precio1, queso.Precio2, queso.Sincronizado, queso.IdLinea, queso.IdImagen));
    }

    [Fact]
    public async Task DeletingASoldProductWarnsFirstAnUnsoldOneIsLogged()
    {
        var app = await InventarioAsync(false, Queso, new Producto { IdInventario = 71, Codigo = "710", Descripcion = "Crema", IdLinea = 7, Status = true });
        // A sale detail for product 70 makes the app warn before deleting it; product 71 has no
        // sales.
        await App.Database.SaveDetalleAsync(new VentasDetalle { VentasId = 1, ProductoId = 70, Cantidad = 1 });

        app.Tap("Eliminar", row: "Queso fresco");
        Assert.Contains("ya tiene ventas asociadas", app.Screen());
        app.Answer("CANCELAR");
        app.Tap("Eliminar", row: "Crema");
        app.Answer("ELIMINAR");
        app.Answer("OK");
        Assert.DoesNotContain("Crema", app.Screen());
        Assert.Contains("Queso fresco", app.Screen());
        // The deleted product is recorded in the deleted-products table under its own id, 71.
        Assert.Equal(71, (await App.Database.GetProductosEliminadosAsync()).Single().IdInventario);
    }

    [Fact]
    public async Task EntryRaisesStockAndExitLowersIt()
    {
        // Passing true turns on the stock module, which the warehouse button needs.
        var app = await InventarioAsync(true, Queso);
        app.Tap("btnAlmacen");
        app.Tap("Registrar entrada");
        app.Type("Queso fresco", "5");
        app.Tap("Guardar documento");
        // Folios are numbered per movement type, so the first entry and the first exit are both
        // number 1.
        Assert.Contains("Folio: ENT-1", app.Screen());
        app.Answer("Aceptar");
        app.Tap("Registrar salida");
        app.Type("Queso fresco", "3");
        app.Tap("Guardar documento");
        Assert.Contains("Folio: SAL-1", app.Screen());
        app.Answer("Aceptar");
        // The printer writes to a temporary file; the saved printer name must match the paired one
        // before the exit is reprinted.
        var impresora = StandInDevices.PairPrinter("PT-210", Path.GetTempFileName());
        Preferences.Default.Set("ImpresoraGuardada", "PT-210");
        app.Pick("Movimiento: Salida");
        app.Answer("Imprimir");
        StandInDevices.Unpair("PT-210");
        // The ticket is read as Latin-1, and the folio is expected without its dash.
        Assert.Contains("SAL1", File.ReadAllText(impresora, Encoding.Latin1));
        app.Back();
        // Stock goes 10 + 5 − 3 = 12 and is shown with two decimals.
        Assert.Contains("Existencia: 12.00", app.WaitFor("Inventario de productos"));
    }

    [Fact]
    public async Task PriceListPdfHasTheProducts()
    {
        var app = await InventarioAsync(false, Queso, new Producto { IdInventario = 71, Descripcion = "Crema acida", IdLinea = 7, Precio1 = 25, Status = true });
        // The count is taken before the tap, so the wait below only passes once a new file has
        // been shared.
        int compartidos = StandInEssentials.Shared.Count;
        app.Tap("btnListaPrecios");
        app.Answer("Sí");
        Assert.True(SpinWait.SpinUntil(() => StandInEssentials.Shared.Count > compartidos, 5000));
        Assert.StartsWith("%PDF", File.ReadAllText(StandInEssentials.Shared.Last()));
        var texto = Contenido(StandInEssentials.Shared.Last());
        Assert.Contains("Queso fresco", texto);
        Assert.Contains("Crema acida", texto);
    }

    [Fact]
    public async Task LimitedUserNeedsAnAdminPassword()
    {
        var app = await InventarioAsync(false);
        // Seeded after start, this profile-1 user's password is the only one that unlocks the
        // admin prompt.
        await App.Database.ReemplazarTodosAsync([new Usuarios { idUsuario = 1, Nombre = "Ana", Password = "1234", Perfil = 1 }]);
        Preferences.Default.Set("HabilitarUsuariosPerfiles", true);
        // Logged-in profile 2, with profiles on, is expected to make new-product creation ask for
        // the admin password first.
        Preferences.Default.Set("UsuarioLogeado_Perfil", 2);
        app.Tap("btnNuevo");
        app.Type("Contraseña Administrador", "9");
        app.Tap("Aceptar");
        Assert.Contains("Contraseña de Administrador incorrecta.", app.Screen());
        app.Type("Contraseña Administrador", "1234");
        app.Tap("Aceptar");
        app.WaitFor("Alta de Producto");
    }

    [Fact]
    public async Task UserPhotoIsAddedToTheCompanysImages()
    {
        var app = await InventarioAsync(false);
        Preferences.Default.Set("EMPRESA", "QUESERIA");
        app.Tap("btnFotosUsuario");
        // The picked photo path is set only around the tap and cleared afterwards, so later tests
        // pick nothing.
        StandInEssentials.PickedPhoto = Path.Combine(Path.GetTempPath(), "mostrador.png");
        File.WriteAllBytes(StandInEssentials.PickedPhoto, [1, 2, 3]);
        app.Tap("Agregar foto");
        StandInEssentials.PickedPhoto = null;
        Assert.Contains("mostrador", app.WaitFor("mostrador"));
        var foto = (await App.Database.GetImagenesInventarioAsync()).Single();
        // The photo is expected to get id -1, the EMPRESA value as its category, and its bytes 1,
        // 2, 3 stored unchanged.
        Assert.Equal((-1, "QUESERIA", "010203"), (foto.IdImagen, foto.Categoria, Convert.ToHexString(foto.DatosImagen!)));
    }

    /// <summary>The text the PDF draws: its streams inflated, then the "(...) Tj" strings (the stand-in draws WinAnsi strings, a word each).</summary>
    static string Contenido(string ruta) =>
        string.Concat(Regex.Matches(Instalacion.TextoDelPdf(ruta), @"\((.*?)\) ?Tj").Select(m => m.Groups[1].Value));
}
