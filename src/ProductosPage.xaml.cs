/*
 * Lists the inventory products, lets the user filter them by description, and produces a shareable
 * PDF price list from them. CargarProductos fills _allProductos from App.Database, attaching an
 * image to each product that has one. The search box and the PDF builder both read that cached
 * list, and it is reloaded each time the page appears and after a delete. Every action that
 * changes data or opens another admin page first calls ValidarAccesoAdminAsync. For the price
 * list, data and logos are collected on the UI thread, the PDF is written to the cache directory
 * on a background task, and the file is then passed to the system share sheet.
 */
using CommunityToolkit.Maui.Views;
using MauiApp6.Pages.Almacen;
using MauiApp6.Models;
using Microsoft.Maui.Storage;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Colors = QuestPDF.Helpers.Colors;
using IContainer = QuestPDF.Infrastructure.IContainer;

namespace MauiApp6;

public partial class ProductosPage : ContentPage
{
    /// <summary>
    /// Sorted snapshot from the last CargarProductos call. Searching filters this list in memory
    /// and never queries the database, so it shows the data as of the last reload.
    /// </summary>
    private List<Producto> _allProductos = new();

    public ProductosPage()
    {
        InitializeComponent();
        // Binding the page to itself lets bindings declared on the page resolve against
        // IsSwipeEnabled and ShowInventario.
        BindingContext = this;
        AndroidInsetsHelper.AjustarPadding(this);//alinear los tres botones
    }

    public bool IsSwipeEnabled => true;

    /// <summary>
    /// Read from preferences on every access and false when the key was never stored. Because
    /// OnAppearing reads it again, a change made on another page takes effect when the user returns
    /// here.
    /// </summary>
    public bool ShowInventario => Preferences.Default.Get("Inventario", false);

    /// <summary>
    /// The reload runs every time the page is shown, so products added or edited on pages pushed
    /// from here appear once the user navigates back.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        
        // Both the navigation bar and the back button are hidden, which makes this page act as a
        // root screen with no way back through the shell.
        Microsoft.Maui.Controls.Shell.SetNavBarIsVisible(this, false);
        Shell.SetBackButtonBehavior(this, new BackButtonBehavior 
        { 
            IsEnabled = false, 
            IsVisible = false 
        });
        btnNuevaLinea.IsVisible = true;
        btnNuevo.IsVisible = true;
        btnFotosUsuario.IsVisible = true;
        btnAlmacen.IsVisible = ShowInventario;
        await CargarProductos();
    }

    private async Task CargarProductos()
    {
        var lista = await App.Database.GetProductosAsync();

        var imagenes = await App.Database.GetImagenesInventarioAsync();
        // IdImagen values must be unique, because ToDictionary throws ArgumentException on a
        // duplicate key. The dictionary replaces a separate database lookup for each product.
        var diccionarioImagenes = imagenes.ToDictionary(img => img.IdImagen, img => img.DatosImagen);

        foreach (var p in lista)
        {
            if (p.IdImagen.HasValue)
            {
                // A product is left without an ImgSource from this loop when its IdImagen is null,
                // has no matching image, or maps to null or empty bytes.
                if (diccionarioImagenes.TryGetValue(p.IdImagen.Value, out var imgData) && imgData != null && imgData.Length > 0)
                {
                    // Usamos un Factory que crea un nuevo MemoryStream cada vez que se le pide
                    p.ImgSource = ImageSource.FromStream(() => new MemoryStream(imgData));
                }
            }
        }

        // The string comparer puts null descriptions first. The same order is used later for the
        // PDF grid.
        _allProductos = lista.OrderBy(p => p.Descripcion).ToList();
        CvProductos.ItemsSource = _allProductos;
    }

    private void OnSearchTextChanged(object sender, TextChangedEventArgs e)
    {
        var searchText = e.NewTextValue ?? string.Empty;

        // An empty or whitespace-only query puts back the full cached list, not a new query.
        if (string.IsNullOrWhiteSpace(searchText))
        {
            CvProductos.ItemsSource = _allProductos;
            return;
        }

        // Splitting on spaces removes empty entries, and only the first four words are kept. For
        // example, "  camisa  roja " gives ["camisa", "roja"], and any fifth word is ignored.
        var searchTerms = searchText.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                                    .Take(4)
                                    .ToList();

        // A product matches only if its description contains every term, in any order and ignoring
        // case. "roja cam" matches "Camisa Roja", while a product with a null description never
        // matches.
        var filtered = _allProductos.Where(p =>
        {
            if (p.Descripcion == null) return false;
            foreach (var term in searchTerms)
            {
                if (!p.Descripcion.Contains(term, StringComparison.OrdinalIgnoreCase))
                    return false;
            }
            return true;
        }).ToList();

        CvProductos.ItemsSource = filtered;
    }

    /// <summary>
    /// Users who are not limited pass with no prompt. For a limited user, only a popup result that
    /// is a boolean true grants access, so a cancelled or dismissed popup (null or any other value)
    /// counts as denied.
    /// </summary>
    private async Task<bool> ValidarAccesoAdminAsync()
    {
        if (App.EsUsuarioLimitado())
        {
            var popup = new PasswordAdminPopup();
            var result = await this.ShowPopupAsync(popup);
            if (result is not bool validado || !validado)
            {
                return false;
            }
        }

        return true;
    }

    private async void btnNuevaLinea_Clicked(object sender, EventArgs e)
    {
        var validado = await ValidarAccesoAdminAsync();
        if (!validado)
        {
            return;
        }

        await Navigation.PushAsync(new LineasPage());
    }

    private async void btnFotosUsuario_Clicked(object sender, EventArgs e)
    {
        var validado = await ValidarAccesoAdminAsync();
        if (!validado)
        {
            return;
        }

        await Navigation.PushAsync(new ImagenesUsuarioPage());
    }

    private async void btnNuevo_Clicked(object sender, EventArgs e)
    {
        var validado = await ValidarAccesoAdminAsync();
        if (!validado)
        {
            return;
        }

        var lineas = await App.Database.GetLineasAsync();

        // A product can only be created once at least one line exists. A null or empty result
        // shows the warning and does not open the new-product page.
        if (lineas == null || lineas.Count == 0)
        {
            await DisplayAlert("Aviso", "Primero necesitas dar de alta una linea antes de dar de alta productos.", "OK");
            return;
        }

        await Navigation.PushAsync(new NuevoProductoPage());
    }

    private async void OnEditarSwipeInvoked(object sender, EventArgs e)
    {
        // The swipe item's BindingContext is the Producto of the row that was swiped. The password
        // is only asked for after a product has been found.
        var swipeItem = (SwipeItem)sender;
        var producto = (Producto)swipeItem.BindingContext;
        if (producto != null)
        {
            var validado = await ValidarAccesoAdminAsync();
            if (!validado)
            {
                return;
            }

            await Navigation.PushAsync(new EditarPrecioPage(producto));
        }
    }

    private async void OnEliminarSwipeInvoked(object sender, EventArgs e)
    {
        var swipeItem = (SwipeItem)sender;
        var producto = (Producto)swipeItem.BindingContext;
        if (producto == null)
        {
            return;
        }

        var validado = await ValidarAccesoAdminAsync();
        if (!validado)
        {
            return;
        }

        // Existing sales only choose which confirmation is shown. Deletion goes ahead either way
        // if the user confirms.
        bool tieneVentas = await App.Database.ProductoTieneVentasAsync(producto.IdInventario);

        bool confirmar = false;

        if (tieneVentas)
        {
            confirmar = await DisplayAlert(
                "⚠️ ADVERTENCIA",
                $"El producto '{producto.Descripcion}' ya tiene ventas asociadas. Si realiza la eliminación, puede haber inconsistencias en los reportes de ventas.\n\n¿Está seguro de que desea eliminarlo?",
                "SÍ, ELIMINAR",
                "CANCELAR"
            );
        }
        else
        {
            confirmar = await DisplayAlert(
                "Confirmar eliminación",
                $"¿Está seguro de que desea eliminar el producto '{producto.Descripcion}'?",
                "ELIMINAR",
                "CANCELAR"
            );
        }

        if (confirmar)
        {
            // On success the list is reloaded, so the deleted product leaves both the displayed
            // list and the search cache. On failure the list is left as it was.
            var resultado = await App.Database.EliminarProductoConBitacoraAsync(producto.IdInventario);
            if (resultado)
            {
                await DisplayAlert("Éxito", "Producto eliminado correctamente.", "OK");
                await CargarProductos();
            }
            else
            {
                await DisplayAlert("Error", "No se pudo eliminar el producto.", "OK");
            }
        }
    }

    private async void btnAlmacen_Clicked(object sender, EventArgs e)
    {
        var validado = await ValidarAccesoAdminAsync();
        if (!validado)
        {
            return;
        }

        await Navigation.PushAsync(new Pages.Almacen.ListadoAlmacenPage());
    }

    private async void btnListaPrecios_Clicked(object sender, EventArgs e)
    {
        var validado = await ValidarAccesoAdminAsync();
        if (!validado)
        {
            return;
        }

        bool confirmar = await DisplayAlert("Generar Lista de Precios", "¿Desea generar una lista de precios en PDF para compartir por WhatsApp?", "Sí", "No");
        if (!confirmar) return;

        try
        {
            // Disabling the button blocks a second tap while the PDF is being built. The finally
            // block turns it back on on every exit from the try, including the early return and
            // any exception.
            btnListaPrecios.IsEnabled = false;

            // The PDF uses the full cached list, so a search filter that is active on screen does
            // not limit the catalog.
            var productos = _allProductos;
            if (productos == null || productos.Count == 0)
            {
                await DisplayAlert("Aviso", "No hay productos disponibles para generar la lista.", "OK");
                btnListaPrecios.IsEnabled = true;
                return;
            }

            var imagenes = await App.Database.GetImagenesInventarioAsync();
            // Images are fetched again as raw bytes, because QuestPDF needs byte arrays rather
            // than the ImageSource objects built for the list.
            var diccionarioImagenes = imagenes.ToDictionary(img => img.IdImagen, img => img.DatosImagen);

            var empresas = await App.Database.GetDatosEmpresaAsync();
            // Only the first company record is used. With no record, the header has no logo and
            // uses the fallback title.
            var empresa = empresas?.FirstOrDefault();
            byte[] logoEmpresa = empresa?.LogoPequeño;
            string nombreEmpresa = !string.IsNullOrWhiteSpace(empresa?.NombreEmpresa) ? empresa.NombreEmpresa : "LISTA DE PRECIOS";

            // Leemos los bytes del logo de la app desde el paquete compilado
            byte[] renreroLogoBytes = await ObtenerRenreroLogoBytes();

            // Ejecutar en segundo plano para no congelar la UI
            string rutaPdfArchivo = await Task.Run(() => GenerarCatalogoPdf(productos, diccionarioImagenes, logoEmpresa, nombreEmpresa, renreroLogoBytes));

            // The file shared is the one GenerarCatalogoPdf returned in the cache directory.
            var shareFile = new ShareFileRequest
            {
                Title = "Lista de Precios",
                File = new ShareFile(rutaPdfArchivo)
            };

            await Share.RequestAsync(shareFile);
        }
        catch (Exception ex)
        {
            // Failures while loading data, rendering the PDF or opening the share sheet all end up
            // in this single message.
            await DisplayAlert("Error", "No se pudo generar la lista de precios: " + ex.Message, "OK");
        }
        finally
        {
            btnListaPrecios.IsEnabled = true;
        }
    }

    // Método de apoyo para extraer el logo desde Resources/Images
    private async Task<byte[]> ObtenerRenreroLogoBytes()
    {
        try
        {
            // Any failure, such as the asset not being in the package, returns null, and the PDF
            // footer then leaves out the logo.
            using var stream = await FileSystem.OpenAppPackageFileAsync("renrero.png");
            using var memoryStream = new MemoryStream();
            await stream.CopyToAsync(memoryStream);
            return memoryStream.ToArray();
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Runs inside Task.Run, so it works only on the values passed in and touches no controls. It
    /// returns the path of the written file.
    /// </summary>
    private string GenerarCatalogoPdf(List<Producto> productos, Dictionary<int, byte[]> diccionarioImagenes, byte[] logoEmpresa, string nombreEmpresa, byte[] renreroLogo)
    {
        try
        {
            QuestPDF.Settings.License = LicenseType.Community;
        }
        catch { }

        QuestPDF.Settings.License = LicenseType.Community;
        // Turns off QuestPDF's check that every character has a glyph in the selected font, so
        // such text is still rendered instead of stopping generation.
        QuestPDF.Settings.CheckIfAllTextGlyphsAreAvailable = false;

        // The timestamp has one-second resolution, so two lists generated in the same second share
        // one file name and the later one overwrites the earlier.
        string nombreArchivo = $"Lista_de_Precios_{DateTime.Now:yyyyMMdd_HHmmss}.pdf";
        string rutaCache = Path.Combine(FileSystem.CacheDirectory, nombreArchivo);

        Document.Create(document =>
        {
            document.Page(page =>
            {
                // Márgenes de 30 puntos en tamaño carta
                page.Size(PageSizes.Letter);
                page.Margin(30);
                page.PageColor(Colors.White);
                page.DefaultTextStyle(x => x.FontSize(10).FontFamily("sans-serif").FontColor(Colors.Black));

                // HEADER: Logo izquierda, textos derecha
                page.Header().Row(row =>
                {
                    // The 50-point logo column is added only when there are logo bytes. Without
                    // it, the name column takes the whole header width.
                    if (logoEmpresa != null && logoEmpresa.Length > 0)
                    {
                        // Logo alineado centrado verticalmente y pegado a la izquierda
                        row.ConstantItem(50).AlignLeft().AlignMiddle().Image(logoEmpresa).FitArea();
                    }

                    row.RelativeItem().PaddingLeft(10).Column(col =>
                    {
                        col.Item().Text(nombreEmpresa)
                           .FontSize(20).Bold().FontColor("#0284C7");

                        col.Item().Text($"Lista de precios - Generada el: {DateTime.Now:dd/MM/yyyy HH:mm}")
                           .FontSize(9).FontColor(Colors.Grey.Darken1);
                    });
                });

                page.Content()
                    .PaddingVertical(15)
                    .Grid(grid =>
                    {
                        // Products fill the two columns left to right, row by row, in the sorted
                        // order of _allProductos, and QuestPDF continues the grid onto new pages
                        // as needed.
                        grid.Columns(2);
                        grid.HorizontalSpacing(15);
                        grid.VerticalSpacing(8);

                        foreach (var prod in productos)
                        {
                            // Each cell gets the bottom border and padding from EstiloFilaReporte.
                            grid.Item().Element(EstiloFilaReporte).Row(row =>
                            {
                                // A fixed 45-point column keeps every description and price block
                                // aligned whether or not the product has a photo.
                                var imgContainer = row.ConstantItem(45).AlignCenter().AlignMiddle();

                                byte[] imgProductoBytes = null;
                                // A product with no IdImagen, or whose id is not in the
                                // dictionary, keeps null bytes and falls through to the "Sin Foto"
                                // label.
                                if (prod.IdImagen.HasValue)
                                {
                                    if (diccionarioImagenes.TryGetValue(prod.IdImagen.Value, out var bytesTemp))
                                        imgProductoBytes = bytesTemp;
                                }

                                if (imgProductoBytes != null && imgProductoBytes.Length > 0)
                                {
                                    // An image that QuestPDF rejects falls back to the "Sin Foto"
                                    // label so one bad photo doesn't stop the whole catalog. The
                                    // sized box is already attached, so the label goes in it.
                                    var fotoContainer = imgContainer.Width(40).Height(40);
                                    try
                                    {
                                        fotoContainer.Image(imgProductoBytes).FitArea();
                                    }
                                    catch
                                    {
                                        fotoContainer.Text("Sin Foto").FontSize(7).FontColor(Colors.Grey.Medium);
                                    }
                                }
                                else
                                {
                                    imgContainer.Text("Sin Foto").FontSize(7).FontColor(Colors.Grey.Medium);
                                }

                                row.RelativeItem().PaddingLeft(5).Column(col =>
                                {
                                    col.Item().Text(prod.Descripcion ?? string.Empty).FontSize(9).Bold();

                                    // Fila para colocar los precios 1 y 2 lado a lado de forma horizontal
                                    col.Item().Row(priceRow =>
                                    {
                                        // Prices are formatted with the current culture's currency
                                        // format, and P1 and P2 share the row equally.
                                        priceRow.RelativeItem().Text("P1: " + prod.Precio1.ToString("C")).FontSize(8).FontColor("#0284C7").SemiBold();
                                        priceRow.RelativeItem().Text("P2: " + prod.Precio2.ToString("C")).FontSize(8).FontColor("#0D9488").SemiBold();
                                    });
                                });
                            });
                        }
                    });

                // FOOTER: logo de la app centrado, texto a la izquierda y numeración a la derecha
                page.Footer().PaddingTop(10).Column(col =>
                {
                    // The footer logo is optional. When ObtenerRenreroLogoBytes returned null,
                    // only the text row is drawn.
                    if (renreroLogo != null && renreroLogo.Length > 0)
                    {
                        col.Item().AlignCenter().Height(20).Width(80).Image(renreroLogo).FitArea();
                    }

                    col.Item().PaddingTop(4).Row(row =>
                    {
                        row.RelativeItem().Text("Catálogo de Productos")
                           .FontSize(8).Italic().FontColor(Colors.Grey.Medium);

                        row.RelativeItem().AlignRight().Text(x =>
                        {
                            // QuestPDF fills these in during layout, so page two of five reads "2
                            // / 5".
                            x.CurrentPageNumber().FontSize(8).FontColor(Colors.Grey.Medium);
                            x.Span(" / ").FontSize(8).FontColor(Colors.Grey.Medium);
                            x.TotalPages().FontSize(8).FontColor(Colors.Grey.Medium);
                        });
                    });
                });
            });
        }).GeneratePdf(rutaCache);

        // GeneratePdf has already written the file by this point, so the path can be shared
        // directly.
        return rutaCache;
    }

    private IContainer EstiloCabeceraReporte(IContainer container)
    {
        return container.DefaultTextStyle(x => x.SemiBold().FontColor("#0284C7"))
                        .PaddingVertical(5)
                        .BorderBottom(1)
                        .BorderColor("#0284C7");
    }

    private IContainer EstiloFilaReporte(IContainer container)
    {
        // Gives each product cell a thin light-grey bottom border and 5 points of vertical
        // padding.
        return container.BorderBottom(0.5f)
                        .BorderColor(Colors.Grey.Lighten2)
                        .PaddingVertical(5);
    }
}
