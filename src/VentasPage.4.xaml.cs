using MauiApp6.Models;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Storage;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Buffers;
using System.Runtime.InteropServices;
using QuestPDF.Fluent;

using MauiApp6.Services;
using MauiApp6.Controls;
using MauiApp6.Config;
using MauiApp6.Converters;

namespace MauiApp6;

public partial class VentasPage : ContentPage
{
    private readonly DatabaseService _db;
    private string? _publicidadCache;
    private byte[]? _imgCache;
    private bool _visible = false;
    private bool _isLoading;

    public bool IsLoading
    {
        get => _isLoading;
        set { _isLoading = value; OnPropertyChanged(nameof(IsLoading)); }
    }

    public VentasPage(DatabaseService db)
    {
        _db = db;
        InitializeComponent();
        BindingContext = this;

        // Siempre responsivo, sin toggle
        ApplyResponsiveLayout((Grid)Content, false);

        CargarMarcasBase();
        LoadLogo();

        // A missing token is stored as an empty string.
        _tiendaToken = AppConfig.Load().BearerToken ?? "";

        // Productos desde SQLite local
        _ = CargarProductosLocalesAsync();
    }

    // Obtiene productos del DatabaseService y los muestra en el grid
    private async Task CargarProductosLocalesAsync()
    {
        try
        {
            // These arguments are passed as page 0 with page size 0. Any failure leaves the grid
            // unchanged.
            var productos = await _db.GetCachedProductosAsync(page: 0, pageSize: 0);
            await MostrarProductosEnGridAsync(productos);
        }
        catch { }
    }

    // ── Grid de productos: chips expresivos q=0 / historial q=1 ──
    private readonly ObservableCollection<BtnVentaConfig> _productosVisibles = new();
    private readonly ObservableCollection<BtnVentaConfig> _historial = new();

    // ── Efecto wave: propiedad DP para registrar el wave en el chip ──
    public static readonly BindableProperty WaveActivoProperty =
        BindableProperty.Create(nameof(WaveActivo), typeof(bool), typeof(VentasPage), false,
            propertyChanged: async (b, o, n) =>
            {
                if (n is not bool activo) return;
                var chip = (Border)b;
                if (activo)
                {
                    await chip.ScaleTo(1.12, 110, Easing.SpringOut);
                    await chip.ScaleTo(1.0,  110, Easing.SpringIn);
                    // The flag is reset after the pulse, so setting it to true again triggers
                    // another wave.
                    chip.SetValue(WaveActivoProperty, false);
                }
            });
    public bool WaveActivo { get => (bool)GetValue(WaveActivoProperty); set => SetValue(WaveActivoProperty, value); }

    // ── Texto del botón de cobro cambia por plataforma ──
    public string TextoBotonCobro { get; } =
        DeviceInfo.Current.Platform == DevicePlatform.Android ? "Enviar a tablet" : "Pre Cobrar";
    public string TextoBotonCliente => _mostrarBtnEditarCliente ? "— Cambiar —" : "+ Cliente";
    // "Cliente" cuando aparece el botón, "Editar cliente" cuando está colapsada
    public string LblClienteInline => _mostrarBtnEditarCliente ? "Editar cliente" : "Cliente";
    private bool _mostrarBtnEditarCliente = false;
    public bool MostrarBtnEditarCliente
    {
        get => _mostrarBtnEditarCliente;
        // The setter starts the update without awaiting it. The field changes at once, while the
        // label update runs later on the main thread.
        set => _ = AplicarMostrarBtnEditarClienteAsync(value);
    }

    private async Task AplicarMostrarBtnEditarClienteAsync(bool valor)
    {
        _mostrarBtnEditarCliente = valor;
        _ = MainThread.InvokeOnMainThreadAsync(() =>
        {
            BtnCliente.ButtonText = valor ? "Cambiar" : "Cliente";
            OnPropertyChanged(nameof(LblClienteInline));
        });
    }



    // ── Detección de modo run-and-gun ──
    private bool _dudaModoRunGun = false;
    private bool _botonesReducidos = false;

    // ── Panel expandible: segundo UICollectionView bajo la fila de chips ──
    public ObservableCollection<MauiApp6.Models.FilaExpandible> _filasExpandibles = new();
    public ObservableCollection<MauiApp6.Models.FilaExpandible> BuscadoresExpandibles => _filasExpandibles;

    private void ColorearChips(string? loteId)
    {
    }

    public void SetLoading(bool value)
    {
        // Marshalled to the main thread so callers on any thread can toggle the overlay.
        _ = MainThread.InvokeOnMainThreadAsync(() =>
        {
            IsLoading = value;
            CargaOverlay.IsVisible = value;
        });
    }

    // ── Precio configurable por producto ──

    private async Task<decimal> CalcularTotalAsync()
    {
        try
        {
            var productos = await _db.GetProductosActivosAsync(page: 0, pageSize: 0);
            decimal total = 0;
            foreach (var payment in _paymentList.Payments)
            {
                if (payment.Pesable)
                    total += payment.Monto;
                else
                {
                    // A product no longer in the active list prices at 0 rather than failing the
                    // total. For example, 3 units at 25 add 75, and weighed lines add their stored
                    // Monto as is.
                    int precio = productos.FirstOrDefault(p => p.Barcode == payment.Barcode)?.Price ?? 0;
                    total += payment.CantidadProductos * precio;
                }
            }
            return total;
        }
        catch { return 0; }
    }

    private async void UpdateLabelProductoAsync()
    {
        var total = await CalcularTotalAsync();
        // The total is shown with two decimals, for example "$12.50".
        MainThread.BeginInvokeOnMainThread(() => LblTotal.Text = $"${total:0.00}");
    }

    // ── Procesar venta ──

    private async Task<int?> GetFacturaLocalAsync()
    {
        try
        {
            // Falls back to 10 when the setting is missing or the read throws.
            return await _db.GetConfigIntAsync("local_factura_codigo", 10);
        }
        catch { return 10; }
    }

    private async Task GenerarPdfVentaAsync(
        string hub,
        string ventaId,
        string cliente,
        List<ImpresionItem> items,
        decimal total,
        int recibido,
        decimal cambio,
        string metodoPago,
        DateTime hora,
        int tipoComprobante,
        double margenCm)
    {
        try
        {
            var printer = new PrinterService();
            printer.SetCadenaPrinciple(hub, "");

            var ticket = new ReceiptBuilderService();
            try
            {
                ticket.Init(); // Inicializa encabezado fiscal, plazas y tienda
                await _paymentList.ConfigurarRangosRecepcionAsync(_db);
                _paymentList.cajero = Preferences.Default.Get("nombre_empleado_activo", "");
                // Payments is replaced by a projection of the printed items, typed as dynamic.
                _paymentList.Payments = items.Select(i => new
                {
                    i.Nombre,
                    i.Barcode,
                    i.CantidadProductos,
                    i.Pesable,
                    i.Monto
                }).Cast<dynamic>().ToList();
                // 3 means online and 2 means offline (duplicate).
                _paymentList.tipo_comprobante = tipoComprobante; // 3=Online, 2=Offline(duplicado)

                await printer.ConectarAsync();
                ticket.ImprimirGenerarFacturaTiendaTolerancia(cliente, items, total, recibido, cambio, metodoPago);
                await printer.DesconectarAsync();
            }
            catch when ((ticket?.LastGenerationFailedFiscalPagos ?? false) || (ticket?.LastGenerationFailedPlazaBed ?? false))
            {
                // The printer is disconnected here as well, because the throw skipped the
                // disconnect in the try block.
                await printer.DesconectarAsync();
                await DisplayAlert("Error", (ticket?.LastGenerationFailedPlazaBed ?? false) ? "No hay plazas disponibles en el catalogo para la tienda actual." : "No hay codigos de pago fiscales disponibles en el catalogo.", "Aceptar");
                return;
            }

            var pdfBytes = QuestPDF.Fluent.Document.Create(container =>
            {
                container.Page(page =>
                {
                    // Anchura fija = contenido XML natural; margen simétrico solo a ambos lados cuando se activa
                    page.Size(
                        Math.Max(1, (float)(ticket.AnchuraX - margenCm * 56.7)),
                        float.MaxValue
                    );
                    page.MarginLeft(50);
                    page.MarginRight(50);
                    page.MarginTop(50);
                    page.MarginBottom(20);

                    page.Content().Text(ticket.GetTextoTicketCompleto());
                });
            }).GeneratePdf();

            OnPropertyChanged(nameof(IsLoading));
            var pdfService = new PdfServices();
            await pdfService.MostrarConPdfJsAsync(pdfBytes);
            OnPropertyChanged(nameof(IsLoading));
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"❌ Error generando PDF de venta {ventaId}: {ex.Message}");
        }
    }

    private async Task GenerarTicketEnvioBDAsync(
        string ventaId,
        string cliente,
        List<ImpresionItem> items,
        decimal total)
    {
        try
        {
            int? facturaLocal = await GetFacturaLocalAsync();
            var productos = await _db.GetProductosActivosAsync(page: 0, pageSize: 0);
            var marcas = await _db.GetMarcasLocalAsync();

            var detalles = items.Select(item =>
            {
                var producto = productos.FirstOrDefault(p => p.Barcode == item.Barcode);
                // Weighed items carry no unit price; their subtotal is the stored amount.
                decimal precioUnit = item.Pesable ? 0 : (producto?.Price ?? 0);
                int idProd = producto?.ID ?? 0;
                int idMarca = producto?.IdMarca ?? 0;
                return new VentaDetalle
                {
                    ID_Venta = ventaId,
                    ID_Producto = idProd,
                    ID_Marca = idMarca,
                    Codigo = item.Barcode,
                    Cantidad = item.Pesable ? (int)Math.Round(item.Monto) : item.CantidadProductos,
                    Nombre = item.Nombre,
                    PrecioUnitario = precioUnit,
                    Subtotal = item.Pesable ? item.Monto : precioUnit * item.CantidadProductos,
                    Pesable = item.Pesable
                };
            }).ToList();

            // The active employee is used, with the day's employee as the fallback. Both may be
            // null, leaving the employee fields empty.
            var empleado = SesionEmpleado.EmpleadoActivo ?? SesionEmpleado.EmpleadoDia;
            var venta = new Venta
            {
                ID_Venta = ventaId,
                ClienteNombre = cliente,
                TotalVenta = total,
                Fecha = DateTime.Now,
                Condicion = "Contado",
                ID_Empleado = empleado?.ID_Empleado,
                Nombre_empleado = empleado?.Nombre
            };

            await _db.SaveVentaAsync(venta, detalles, facturaLocal);
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"❌ Error generando BD de venta {ventaId}: {ex.Message}");
        }
    }

    private async void CambioButton_Clicked(object sender, EventArgs e)
    {
        // This maps the current mode 0 to 1 and 1 to 2, and any other value to 3.
        int nuevoCambio = _cambioActual == 0 ? 1 : _cambioActual == 1 ? 2 : 3;
        await CambiarClaveVenta(nuevoCambio);
        UpdateCambioButtons();
    }

    private async Task CambiarClaveVenta(int nuevaClave)
    {
        // Only keys 1 to 3 are accepted; anything else shows an alert and changes nothing.
        if (nuevaClave < 1 || nuevaClave > 3)
        {
            await DisplayAlert("Error", "Solo se permiten claves de venta 1, 2 o 3.", "Aceptar");
            return;
        }

        this.SetLoading(true);

        try
        {
            _cambioActual = nuevaClave;
            UpdateCambioButtons();
            // Products reload for the active brand, or brand 0 when none is selected. The loading
            // state is cleared in finally even if the load throws.
            await CargarProductosAsync(_marcaActiva?.IdMarca ?? 0);
        }
        finally { this.SetLoading(false); }
    }

    private void UpdateCambioButtons()
    {
        _ = MainThread.InvokeOnMainThreadAsync(() =>
        {
            SetBotonVenta(BtnVenta1, _cambioActual == 0, 1);
            SetBotonVenta(BtnVenta2, _cambioActual == 1, 2);
            SetBotonVenta(BtnVenta3, _cambioActual == 2, 3);
        });
    }

    #region LEER RESPUESTA DE BALANZA

    // Cache de precio por kg: se lee una sola vez por búsqueda en lugar de por cada balanza leída
    private List<BalanzaResultado>? _balanzasResultados;
    private void NormalizarModoVenta()
    {
        // Values outside 1 to 3 are reset to 0.
        if (_cambioActual is < 1 or > 3)
            _cambioActual = 0;
    }

    private string ObtenerPrefijoSeccion()
    {
        NormalizarModoVenta();
        // After normalizing, the mode is 0 to 3, so a mode of 3 yields "0-".
        return _cambioActual is 0 or 1 or 2 ? $"{_cambioActual}-" : "0-";
    }

    private async Task<int?> ObtenerClaveIncluirEnVenta2Async(int idMarcaSeleccionada)
    {
        // A catalog key exists only in mode 1. The result is the first tab 2 configuration that
        // lists the brand, or null.
        if (_cambioActual != 1)
            return null;

        var configs = await ConfigurarCatalogoPetition.GetAllAsync();
        var cfg = configs.FirstOrDefault(c => c.TabNumber == 2 && (c.Marcas?.Contains(idMarcaSeleccionada) ?? false));
        return cfg?.ID;
    }

    private async Task<bool> DelayWithCancellationAsync(int milliseconds, CancellationToken cancellationToken)
    {
        try
        {
            await Task.Delay(milliseconds, cancellationToken);
            return true;
        }
        catch (OperationCanceledException)
        {
            // Cancellation is reported as false instead of thrown, so callers can stop quietly.
            return false;
        }
    }

    private Task ShowChromeLoadingAsync(string message, int progreso = -1)
    {
        ApplyChromeLoadingState(true, message, progreso);
        return Task.CompletedTask;
    }

    private async Task<List<PaymentGridViewModel.Payment>?> GetProductsScannedAsync(string pluBalanza, List<BalanzaResultado> resultadosActualizados)
    {
        string? numeroComercio = Preferences.Default.Get("clientes_numero", string.Empty);
        string prefijoPrueba = $"{AppConfig.CatalogoPrefijoPrueba}-";
        return await BarcodeReaderSIKHelper.GetProductFromBarcodeAsync(pluBalanza, numeroComercio!, prefijoPrueba, resultadosActualizados);
    }

    // Encuentra productos del catálogo cuyos PLU son prefijo exacto de un código PLU aceptado por la balanza
    private async Task<List<(string PLU12, decimal Precio)>> BuscarCandidatosBalanzaAsync(List<PaymentGridViewModel.Payment> productosApi)
    {
        // The scale results are loaded once and reused on later searches until the field is
        // cleared.
        if (_balanzasResultados == null)
            _balanzasResultados = await AppSetup.ObtenerResultadosBalanzaAsync();

        // This takes the first signed or decimal number found in each successful tray text. Blank
        // matches are dropped and duplicate PLUs are removed.
        var plusBalanza = _balanzasResultados.Where(b => b.Exitoso).Select(b => Regex.Match(b.Charola, @"[-]?\d+(?:\.\d+)?").Value).Where(s => !string.IsNullOrWhiteSpace(s)).Distinct().ToList();

        var prefix = $"{AppConfig.CatalogoPrefijoPrueba}-";
        var resultado = new List<(string PLU12, decimal Precio)>();
        var vistos = new HashSet<string>();

        foreach (var plu in plusBalanza)
        {
            string formatted = BarcodeReaderSIKHelper.FormatearCodigoPLU(plu);
            if (await GetProductFromBarcodeAsync(formatted, null, prefix) is not { Count: > 0 })
                continue;

            // Prefixes are tried from longest to shortest, down to 2 characters. The first
            // accepted product ends the search for this PLU.
            for (int len = formatted.Length - 1; len >= 2; len--)
            {
                string prefijo = formatted[..len];
                var productos = await BarcodeReaderSIKHelper.GetProductoFromBarcodeAsync(prefijo);
                if (productos is not { Count: > 0 }) continue;

                var prod = productos[0];
                if (!prod.Pesable || prod.Barcode.Length != CodigoBarrasSIKHelper.LongitudUniversal) continue;
                if (!prod.Pesable || prod.Barcode.Length != 12 && prod.Barcode.Length != 13) continue;

                // Solo incluir si la balanza devuelve un código que empieza exactamente con el prefijo del producto.
                // El resultado de la balanza puede tener el mismo código o un PLU más corto (ej. balanza devolvió
                // 190506 de un código de 13 dígitos 1100190506000 → prefijo "190506" == plu de la balanza). 
                // No aplica truncamiento de padding de la balanza (ej. PLU6 25600 == PLU5 prod 25600).
                if (plu.Length > prefijo.Length) continue;
                // The scale PLU must be a leading part of the product prefix. A longer scale PLU
                // was already skipped above.
                if (!prefijo.StartsWith(plu)) continue;
                // Each barcode is added once, even when several scale PLUs lead to it.
                if (!vistos.Add(prod.Barcode)) continue;

                // A non-positive price is stored as 0.
                decimal precio = prod.Price <= 0 ? 0 : prod.Price;
                resultado.Add((prod.Barcode, precio));
                break;
            }
        }
        return resultado;
    }

    private async Task ResolverPesableTablet(List<PaymentGridViewModel.Payment> productosApi, List<(string PLU12, decimal Precio)> candidatos)
    {
        int idx = 0;
        // Tablet mode listens for a single slot; otherwise 5 slots rotate.
        int numItems = _enviarABDTablet ? 1 : 5;

        await _paymentList.IniciarEscuchaSerialAsync(async (peso, charola) =>
        {
            // The index is clamped to the last item, so productosApi must hold at least one item.
            var item = productosApi[Math.Min(idx, productosApi.Count - 1)];
            _paymentList.SetTabItem(idx, item);
            // Only readings from a tray containing "U", or from trays "A" or "B", update the
            // amount. Other readings still advance the slot.
            if (charola.Contains("U") || charola == "A" || charola == "B")
            {
                item.PesoReal = peso;
                // The charge is the weight times the price per kg of the matching candidate. When
                // no candidate matches, the default tuple gives a price of 0. For example, 0.5 kg
                // at 80 gives 40.
                item.Monto = peso * (candidatos.FirstOrDefault(c => c.PLU12 == item.Barcode).Precio);
                MainThread.BeginInvokeOnMainThread(UpdateLabelProductoAsync);
                AddAndScroll(item);
            }
            // The slot index wraps over 1 slot in tablet mode or 5 otherwise, so with 5 it cycles
            // 0, 1, 2, 3, 4, 0.
            idx = (idx + 1) % Math.Max(1, numItems);
        });
    }

    #endregion

    // ---------------------------------------------------------
    // COMANDO PARA VISUALIZAR IMAGEN
    // ---------------------------------------------------------
    private async Task VisualizarImagenProductoAsync(string guardRailUrl)
    {
        // An empty value or the placeholder image means there is no remote image to open.
        if (string.IsNullOrWhiteSpace(guardRailUrl) || guardRailUrl == "default_image.png")
        {
            await DisplayAlert("Sin Vista Previa", "El servidor no ha asignado una imagen remota para este producto.", "Cerrar");
            return;
        }

        await Navigation.PushModalAsync(new VisorProductoModal(guardRailUrl));
    }

    private ImageSource ObtenerImagenEmbebidaSegura(string? guardRailUrl, dynamic? productoDb = null)
    {
        try
        {
            // 1. Prioridad: Si viene del catálogo con el prefijo "base64_", aplicamos el guard rail y validamos longitud
            if (!string.IsNullOrWhiteSpace(guardRailUrl) && guardRailUrl.StartsWith("base64_"))
            {
                // Seven characters are the length of the "base64_" prefix being removed.
                var b64 = guardRailUrl.Substring(7); // Remover "base64_" de forma segura
                if (EsBase64Valido(b64) && TryConvertirBase64ASegura(b64))
                    return ImageSource.FromStream(() => new MemoryStream(ConvertirBase64ASegura(b64)));
            }

            // 2. Intento directo sobre Guard Rail (por compatibilidad con llamadas directas sin prefijo)
            if (!string.IsNullOrWhiteSpace(guardRailUrl) && EsBase64Valido(guardRailUrl) && TryConvertirBase64ASegura(guardRailUrl))
                return ImageSource.FromStream(() => new MemoryStream(ConvertirBase64ASegura(guardRailUrl)));

            // 3. Intento sobre el objeto de DB legacy si está presente (base64_image)
            if (productoDb is not null && IsValidBase64(productoDb.base64_image))
                return ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(productoDb.base64_image)));

            // 4. Opción definitiva: Ícono por defecto (No se hace petición HTTP/API)
            return "default_image.png";
        }
        catch
        {
            return "default_image.png";
        }
    }

    // ---------------------------------------------------------
    // HELPER PARA VALIDAR BASE64 (EVITA PETICIONES DE RED HTTP)
    // ---------------------------------------------------------
    private bool IsValidBase64(string? str)
    {
        if (string.IsNullOrWhiteSpace(str) || str == "default_image.png")
            return false;

        // Si coincide con una URL absoluta modifica a falso para evitar peticiones a datos crudos
        if (str.StartsWith("http://") || str.StartsWith("https://"))
            return false;

        string cleaned = str.Trim();

        // Eliminar Data URI prefix si existe (ej: "data:image/png;base64,")
        if (cleaned.Contains(','))
        {
            // Only the text after the last comma is kept, which drops a data URI header.
            var parts = cleaned.Split(',');
            cleaned = parts[parts.Length - 1];
        }

        // Remover espacios en blanco o saltos de línea
        cleaned = cleaned.Replace(" ", "").Replace("\r", "").Replace("\n", "");

        // Aceptamos cualquier longitud mayor a 0 — si falla el decode usamos default_image.png
        if (cleaned.Length == 0)
            return false;

        // Base64 no contiene puntos, que usualmente denotan dominios o extensiones de archivo (.com, .png)
        if (cleaned.Contains('.') || cleaned.Contains('\\'))
            return false;

        try
        {
            _ = Convert.FromBase64String(cleaned);
            return true;
        }
        catch
        {
            // Retenemos compatibilidad para decodificar Base64URL (seguridad web) si la cadena usa '-' o '_'
            if (IsValidBase64Url(cleaned))
                return true;
            return false;
        }
    }

    private byte[] ConvertirBase64ASegura(string? str)
    {
        if (!IsValidBase64(str))
            throw new FormatException("Cadena Base64 inválida. Prevenida la conversión para evitar fallos nativos.");

        string cleaned = str!.Trim();
        if (cleaned.Contains(','))
        {
            var parts = cleaned.Split(',');
            cleaned = parts[parts.Length - 1];
        }
        cleaned = cleaned.Replace(" ", "").Replace("\r", "").Replace("\n", "");

        try
        {
            // If standard decoding fails, the Base64URL form is tried, matching how the validator
            // accepts input.
            return Convert.FromBase64String(cleaned);
        }
        catch
        {
            // Si la decodificación estándar falla, usamos la capa Base64Url
            return ConvertFromBase64Url(cleaned);
        }
    }

    private bool TryConvertirBase64ASegura(string? str)
    {
        try
        {
            _ = ConvertirBase64ASegura(str);
            return true;
        }
        catch
        {
            return false;
        }
    }

    private bool IsValidBase64Url(string text)
    {
        try
        {
            // Reemplazar caracteres base64url (-_) por caracteres base64 estándar (+/)
            string base64 = text.Replace('-', '+').Replace('_', '/');

            // Asegurar padding '=' matemático para que la longitud sea múltiplo de 4
            int mod4 = base64.Length % 4;
            // This pads to a multiple of 4; for example, a length of 10 has remainder 2 and gets
            // "==".
            if (mod4 > 0)
            {
                base64 += new string('=', 4 - mod4);
            }

            _ = Convert.FromBase64String(base64);
            return true;
        }
        catch
        {
            return false;
        }
    }

    private byte[] ConvertFromBase64Url(string text)
    {
        string base64 = text.Replace('-', '+').Replace('_', '/');
        int mod4 = base64.Length % 4;
        if (mod4 > 0)
        {
            base64 += new string('=', 4 - mod4);
        }
        return Convert.FromBase64String(base64);
    }

    // ─── Publicidad desde SQLite local ────────────────────────────────────
    
    private async Task<string> ObtenerPublicidadDesdeAPIAsync()
    {
        try
        {
            // Obtener los productos del contenedor para alimentar el carrusel
            var productos = await _db.GetCachedProductosAsync(page: 0, pageSize: 0);
            // The cached products are returned as JSON, or "[]" on any failure.
            return JsonSerializer.Serialize(productos);
        }
        catch
        {
            return "[]";
        }
    }

    private int _recommendationIndex = 0;
    private void RotateCarouselItems(string jsonItems) { }

    // ---------------------------------------------------------
    // TOGGLE ALTERNAR PUBLICIDAD
    // ---------------------------------------------------------
    private async void btnAlternarPublicidad_Clicked(object sender, EventArgs e)
    {
        // Alterna visibilidad y refresca la información
        _visible = !_visible;
        await CargarProductosLocalesAsync();
    }

    // ---------------------------------------------------------
    // DISEÑO DE LA PÁGINA
    // ---------------------------------------------------------
    private Entry TxtScanner;
    private Button btnHistorial;
    private Button btnMovimientos;
    private Button btnAbrirCajon;
    private Button btnVerPedidos;
    private Button btnAlternarPublicidad;
    private Border BordeTotal;
    private Label LblTotal;
    private Button BtnVenta1;
    private Button BtnVenta2;
    private Button BtnVenta3;
    private CollectionView CvCarrito;
    private Grid GridAcciones;
    private MenuButton BtnCobrar;
    private MenuButton BtnDomicilio;
    private MenuButton BtnCliente;
    private Grid CargaOverlay;

    private void InitializeComponent()
    {
        Resources = new ResourceDictionary
        {
            { "Base64ToImage", new ByteArrayToImageSourceConverter() }
        };
        NavigationPage.SetHasNavigationBar(this, false);
        BackgroundColor = Color.FromArgb("#E0E0E0");
        Title = "VentasPage";

        Button BotonIcono(string glyph, string fondo, EventHandler alPulsar)
        {
            var boton = new Button
            {
                Text = glyph,
                FontFamily = "MaterialIcons",
                FontSize = 24,
                TextColor = Colors.White,
                BackgroundColor = Color.FromArgb(fondo),
                WidthRequest = 56,
                HeightRequest = 56,
                CornerRadius = 10
            };
            boton.Clicked += alPulsar;
            return boton;
        }

        Button BotonVenta(string numero, string fondo, double opacidad)
        {
            var boton = new Button
            {
                Text = numero,
                BackgroundColor = Color.FromArgb(fondo),
                HeightRequest = 40,
                CornerRadius = 10,
                FontAttributes = FontAttributes.Bold,
                BorderWidth = 0
            };
            boton.Clicked += OnCambiarVentaClicked;
            boton.CommandParameter = numero;
            boton.Opacity = opacidad;
            return boton;
        }

        MenuButton BotonMenu(string texto, string fondo, string primario, string glyph, EventHandler alTocar, bool visible)
        {
            var boton = new MenuButton
            {
                ButtonText = texto,
                CardBackgroundColor = Color.FromArgb(fondo),
                PrimaryColor = Color.FromArgb(primario),
                IconGlyph = glyph
            };
            boton.Tapped += alTocar;
            boton.HeightRequest = 56;
            boton.VerticalOptions = LayoutOptions.Center;
            boton.IsVisible = visible;
            return boton;
        }

        var raiz = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(new GridLength(120)),
                new RowDefinition(GridLength.Star),
                new RowDefinition(new GridLength(76))
            },
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(300))
            },
            Padding = 0,
            RowSpacing = 1,
            ColumnSpacing = 1,
            BackgroundColor = Color.FromArgb("#E0E0E0"),
            IgnoreSafeArea = true
        };

        // ── Fila de líneas / marcas ──
        var cvLineas = new CollectionView
        {
            SelectionMode = SelectionMode.None,
            HeightRequest = 92,
            Margin = new Thickness(5, 0),
            ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal) { ItemSpacing = 2 },
            ItemTemplate = new DataTemplate(CrearPlantillaLinea)
        };
        cvLineas.SetBinding(ItemsView.ItemsSourceProperty, "Lineas");
        raiz.Add(new ContentView
        {
            BackgroundColor = Color.FromArgb("#E0E0E0"),
            Padding = new Thickness(0, 24, 0, 1),
            Content = cvLineas
        }, 0, 0);

        // ── Grid de productos ──
        var cvProductos = new CollectionView
        {
            SelectionMode = SelectionMode.None,
            ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical)
            {
                Span = 7,
                VerticalItemSpacing = 2,
                HorizontalItemSpacing = 2
            },
            ItemTemplate = new DataTemplate(CrearPlantillaProducto)
        };
        cvProductos.SetBinding(ItemsView.ItemsSourceProperty, "ProductosVisibles");
        raiz.Add(new ContentView
        {
            BackgroundColor = Color.FromArgb("#F5F5F5"),
            Padding = 2,
            Content = cvProductos
        }, 0, 1);

        // ── Barra inferior: escáner y acciones ──
        var barraInferior = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            },
            Padding = new Thickness(5, 3, 5, 12),
            ColumnSpacing = 10
        };

        TxtScanner = new Entry
        {
            Placeholder = "Escanear...",
            FontSize = 18,
            VerticalOptions = LayoutOptions.Center,
            ReturnType = ReturnType.Done,
            ClearButtonVisibility = ClearButtonVisibility.Never,
            BackgroundColor = Colors.Transparent,
            Margin = new Thickness(5, 0, 10, 0)
        };
        TxtScanner.Completed += TxtScanner_Completed;

        var gridScanner = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(140)),
                new ColumnDefinition(GridLength.Star)
            }
        };
        gridScanner.Add(new Image
        {
            Source = "logorenrero.png",
            Aspect = Aspect.AspectFit,
            HeightRequest = 46,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        }, 0, 0);
        gridScanner.Add(TxtScanner, 1, 0);

        barraInferior.Add(new Border
        {
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10) },
            Stroke = new SolidColorBrush(Color.FromArgb("#2196F3")),
            StrokeThickness = 2,
            BackgroundColor = Color.FromArgb("#F5F5F5"),
            Padding = new Thickness(5, 0),
            VerticalOptions = LayoutOptions.Center,
            HeightRequest = 56,
            Content = gridScanner
        }, 0, 0);

        btnHistorial = BotonIcono("\uE889", "#90A4AE", btnHistorial_Clicked);
        btnMovimientos = BotonIcono("\uE850", "#7E57C2", btnMovimientos_Clicked);
        btnAbrirCajon = BotonIcono("\uF729", "#26A69A", btnAbrirCajon_Clicked);
        btnVerPedidos = BotonIcono("\uE551", "#1E88E5", btnVerPedidos_Clicked);
        btnAlternarPublicidad = BotonIcono("\uE04A", "#0284C7", btnAlternarPublicidad_Clicked);
        btnAlternarPublicidad.IsVisible = false;

        var gridBotones = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto)
            },
            ColumnSpacing = 6,
            VerticalOptions = LayoutOptions.Center
        };
        gridBotones.Add(BotonIcono("\uE8B6", "#FFA726", OnBuscarClick), 0, 0);
        gridBotones.Add(btnHistorial, 1, 0);
        gridBotones.Add(btnMovimientos, 2, 0);
        gridBotones.Add(btnAbrirCajon, 3, 0);
        gridBotones.Add(btnVerPedidos, 4, 0);
        gridBotones.Add(btnAlternarPublicidad, 5, 0);
        barraInferior.Add(gridBotones, 1, 0);

        raiz.Add(barraInferior, 0, 2);

        // ── Total y modo de venta ──
        LblTotal = new Label
        {
            Text = "$0.00",
            FontSize = 40,
            FontAttributes = FontAttributes.Bold,
            TextColor = Color.FromArgb("#2E7D32"),
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        };

        BtnVenta1 = BotonVenta("1", "#10B981", 1);
        BtnVenta2 = BotonVenta("2", "#F59E0B", 0.4);
        BtnVenta3 = BotonVenta("3", "#3B82F6", 0.4);

        var gridVentas = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)
            },
            ColumnSpacing = 5,
            Padding = new Thickness(5, 0, 5, 5)
        };
        gridVentas.Add(BtnVenta1, 0, 0);
        gridVentas.Add(BtnVenta2, 1, 0);
        gridVentas.Add(BtnVenta3, 2, 0);

        var gridTotal = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto)
            }
        };
        gridTotal.Add(LblTotal, 0, 0);
        gridTotal.Add(gridVentas, 0, 1);

        BordeTotal = new Border
        {
            StrokeThickness = 0,
            BackgroundColor = Color.FromArgb("#E8F5E9"),
            Padding = new Thickness(0, 24, 0, 0),
            Content = gridTotal
        };
        raiz.Add(BordeTotal, 1, 0);

        // ── Carrito ──
        CvCarrito = new CollectionView
        {
            Margin = new Thickness(5, 0),
            ItemTemplate = new DataTemplate(CrearPlantillaCarrito)
        };
        raiz.Add(new ContentView
        {
            BackgroundColor = Colors.White,
            Padding = 0,
            Content = CvCarrito
        }, 1, 1);

        // ── Acciones de cobro ──
        BtnCobrar = BotonMenu("Cobrar", "#F0FFF4", "#10B981", "\uEF63", OnVenta1Tapped, true);
        BtnDomicilio = BotonMenu("Domicilio", "#EFF6FF", "#3B82F6", "\uE551", OnDomicilioTapped, false);
        BtnCliente = BotonMenu("Cliente", "#F5F3FF", "#A855F7", "\uE7FD", OnClienteTapped, false);

        GridAcciones = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star) },
            ColumnSpacing = 10
        };
        GridAcciones.Add(BtnCobrar, 0, 0);
        GridAcciones.Add(BtnDomicilio, 1, 0);
        GridAcciones.Add(BtnCliente, 2, 0);

        raiz.Add(new ContentView
        {
            BackgroundColor = Colors.White,
            Padding = new Thickness(15, 5, 15, 15),
            Content = GridAcciones
        }, 1, 2);

        // ── Overlay de procesamiento ──
        CargaOverlay = new Grid
        {
            IsVisible = false,
            BackgroundColor = Color.FromArgb("#80000000"),
            ZIndex = 999
        };
        CargaOverlay.GestureRecognizers.Add(new TapGestureRecognizer());
        CargaOverlay.Add(new Frame
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            BackgroundColor = Colors.White,
            Padding = 30,
            CornerRadius = 15,
            HasShadow = true,
            Content = new VerticalStackLayout
            {
                Spacing = 15,
                HorizontalOptions = LayoutOptions.Center,
                Children =
                {
                    new ActivityIndicator
                    {
                        IsRunning = true,
                        Color = Color.FromArgb("#0D9488"),
                        WidthRequest = 50,
                        HeightRequest = 50
                    },
                    new Label
                    {
                        Text = "Procesando e imprimiendo...",
                        FontSize = 16,
                        FontAttributes = FontAttributes.Bold,
                        TextColor = Color.FromArgb("#333333"),
                        HorizontalOptions = LayoutOptions.Center
                    }
                }
            }
        });
        Grid.SetRowSpan(CargaOverlay, 3);
        Grid.SetColumnSpan(CargaOverlay, 2);
        raiz.Add(CargaOverlay, 0, 0);

        // ── Overlay de carga del catálogo ──
        var overlayCatalogo = new LoadingOverlay
        {
            Mensaje = "Cargando catálogo de productos...",
            IconoGlyph = "\uE88E"
        };
        overlayCatalogo.SetBinding(VisualElement.IsVisibleProperty, nameof(IsLoading));
        var recursos = Application.Current?.Resources;
        if (recursos != null && recursos.TryGetValue("Primary", out var primario))
            overlayCatalogo.SetValue(LoadingOverlay.IconoColorProperty, primario);
        overlayCatalogo.ZIndex = 1000;
        Grid.SetRowSpan(overlayCatalogo, 3);
        Grid.SetColumnSpan(overlayCatalogo, 2);
        raiz.Add(overlayCatalogo, 0, 0);

        Content = raiz;
    }

}
