using Microsoft.Maui.Networking;
using CommunityToolkit.Maui.Views;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Microsoft.Maui.Storage;
using System.Linq;
using MauiApp6.Controls;
using MauiApp6.ViewModels;
using MauiApp6.Services;
using MauiApp6.Models;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Dispatching;


#if ANDROID
using Android.App;
using Android.Content;
using Android.Views.InputMethods;
#endif

namespace MauiApp6;

public partial class VentasPage : ContentPage
{

    // El ViewModel de Touch
    private VentasTouchViewModel _viewModel;

    // 👇 Lógica de Báscula
    private TaskCompletionSource<double>? _tcs;

    // Servicios de báscula e impresión
    private readonly IBasculaService _basculaService;
    private readonly MauiApp6.Services.ServicioImpresionTickets _servicioImpresion;
    private readonly MauiApp6.Services.ServicioImpresionTickets58mm _servicioImpresion58mm;
    private readonly IBluetoothService _bluetoothService;
    private readonly ICustomerDisplayService _customerDisplayService;

    // Lista en vivo del carrito actual
    public ObservableCollection<VentasDetalle> CarritoLista { get; set; }
    private bool _hayCambiosSinGuardar = false;
    private bool _isProcessingCobro = false;
    private int _ventaActiva = 1;
    private ObservableCollection<VentasDetalle>[] _carritosMultiples;

    // --- LÓGICA DEL LECTOR DE CÓDIGOS DE BARRAS ---
    private Microsoft.Maui.Dispatching.IDispatcherTimer? _scannerTimer;

    // Evita procesar varios taps de producto a la vez
    private bool _procesandoTap;

    // 🔥 Guardamos a qué cliente le pertenece cada venta (null = No facturar / No tiene)
    private MauiApp6.Models.Clientes?[] _clientesSeleccionados = new MauiApp6.Models.Clientes?[3];

    public VentasPage(IBasculaService basculaService, TaskCompletionSource<double>? tcs = null)
    {
        InitializeComponent();

        // 👇 Inyectamos el motor de los botones físicos
        AndroidInsetsHelper.AjustarPadding(this);
        // ==========================================

            // 👇 Apagamos el botón del escáner si se configuró como desconectado
        bool escanerConectado = Microsoft.Maui.Storage.Preferences.Default.Get("LectorConectado", false);
        TxtScanner.IsEnabled = escanerConectado;
        // ==========================================
        _carritosMultiples = new ObservableCollection<VentasDetalle>[]
            {
                new ObservableCollection<VentasDetalle>(),
                new ObservableCollection<VentasDetalle>(),
                new ObservableCollection<VentasDetalle>()
            };
        CarritoLista = _carritosMultiples[0];

        var services = Microsoft.Maui.Controls.Application.Current.Handler.MauiContext.Services;
        _servicioImpresion = services.GetService<MauiApp6.Services.ServicioImpresionTickets>();
        _servicioImpresion58mm = services.GetService<MauiApp6.Services.ServicioImpresionTickets58mm>();
        _bluetoothService = services.GetService<MauiApp6.Services.IBluetoothService>();
        _customerDisplayService = services.GetService<MauiApp6.Services.ICustomerDisplayService>();

        _basculaService = basculaService;
        var db = services.GetService<MauiApp6.Services.DatabaseService>();
        _viewModel = new VentasTouchViewModel(db);


            // Aquí notificamos fuera del patrón MVVM a nuestra View, el resultado de la carga inicial
        _viewModel.OnCargaCompleta = (tieneLineas) =>
        {
            Dispatcher.Dispatch(async () =>
            {
                if (!tieneLineas)
                {
                    await DisplayAlert("Aviso", "para poder hacer ventas primero debes tener lineas registradadas, estan se dan de alta en la sección de inventario", "OK");
                    BtnCobrar.IsEnabled = false;
                    if (BtnDomicilio != null) BtnDomicilio.IsEnabled = false;
                    BtnVenta1.IsEnabled = false;
                    BtnVenta2.IsEnabled = false;
                    BtnVenta3.IsEnabled = false;
                }
                else
                {
                    BtnCobrar.IsEnabled = true;
                    if (BtnDomicilio != null) BtnDomicilio.IsEnabled = true;
                    BtnVenta1.IsEnabled = true;
                    BtnVenta2.IsEnabled = true;
                    BtnVenta3.IsEnabled = true;
                }
            });
        };

        this.BindingContext = _viewModel;
        CvCarrito.ItemsSource = CarritoLista;

        _tcs = tcs;

#if ANDROID
    // 👇 EL MOTOR para controlar el teclado nativo de Android
    var handler = TxtScanner.Handler;
    if (handler != null)
    {
        if (handler.PlatformView is Android.Widget.EditText nativeEditText)
        {
            nativeEditText.ShowSoftInputOnFocus = false;
        }
    }
    else
    {
        // Si la pantalla está cargando, esperamos a que el control nativo aparezca y lo silenciamos
        TxtScanner.HandlerChanged += (s, e) => 
        {
            if (TxtScanner.Handler?.PlatformView is Android.Widget.EditText native)
            {
                native.ShowSoftInputOnFocus = false;
            }
        };
    }

    // Me aseguro de atrapar el evento cada vez que carga la vista o se le da foco
    TxtScanner.Loaded += (s, e) => DesactivarTecladoVirtualEnScanner();
    TxtScanner.Focused += (s, e) => DesactivarTecladoVirtualEnScanner();
#endif

        // --- LÓGICA DEL TIMER DEL LECTOR ---
        _scannerTimer = Microsoft.Maui.Controls.Application.Current.Dispatcher.CreateTimer();
        _scannerTimer.Interval = TimeSpan.FromMilliseconds(200); // ⚡ Ajustado a 200ms (escaneos son rapidísimos)
        _scannerTimer.Tick += ScannerTimer_Tick;

        TxtScanner.TextChanged += TxtScanner_TextChanged;
    }

    protected override async void OnAppearing()
        {
            base.OnAppearing();
            bool escanerConectado = Microsoft.Maui.Storage.Preferences.Default.Get("LectorConectado", false);
            TxtScanner.IsEnabled = escanerConectado;

            bool tieneImpresora = Microsoft.Maui.Storage.Preferences.Default.Get("ImpresoraConectada", false);
            bool tieneCajon = tieneImpresora && Microsoft.Maui.Storage.Preferences.Default.Get("CajonConectado", false);
            btnAbrirCajon.IsVisible = tieneCajon;
            // ==========================================
            // 👇 MOTOR DINÁMICO: UN SOLO LUGAR PARA VALIDAR SWITCHES 👇
            bool tieneClientes = Microsoft.Maui.Storage.Preferences.Default.Get("Clientes", false);
            bool tienePedidos = Microsoft.Maui.Storage.Preferences.Default.Get("Pedidos", false);

            if (BtnCliente != null) BtnCliente.IsVisible = tieneClientes;
            if (BtnDomicilio != null) BtnDomicilio.IsVisible = tienePedidos;
            if (btnVerPedidos != null) btnVerPedidos.IsVisible = tienePedidos;

            // 🔥 RECALCULAMOS LAS COLUMNAS 7-3 Y 1-1 🔥
            if (GridAcciones != null)
            {
                var defs = new ColumnDefinitionCollection();
                defs.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                int col = 1;
                if (tienePedidos)
                {
                    defs.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    BtnDomicilio.SetValue(Grid.ColumnProperty, col);
                    col++;
                }
                if (tieneClientes)
                {
                    defs.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    BtnCliente.SetValue(Grid.ColumnProperty, col);
                    col++;
                }

                // Aplicamos las proporciones perfectas
                if (col == 1) defs[0].Width = new GridLength(1, GridUnitType.Star);
                else if (col == 2) { defs[0].Width = new GridLength(7, GridUnitType.Star); defs[1].Width = new GridLength(3, GridUnitType.Star); }
                else if (col == 3) { defs[0].Width = new GridLength(6, GridUnitType.Star); defs[1].Width = new GridLength(2, GridUnitType.Star); defs[2].Width = new GridLength(2, GridUnitType.Star); }

                GridAcciones.ColumnDefinitions = defs;
            }
            ActualizarBotonCliente();
            // ==========================================

            // 🔥 Forzamos a la aplicación a girar horizontalmente
#if ANDROID
            if (Microsoft.Maui.ApplicationModel.Platform.CurrentActivity != null)
            {
                Microsoft.Maui.ApplicationModel.Platform.CurrentActivity.RequestedOrientation = Android.Content.PM.ScreenOrientation.Landscape;
            }
#endif

            bool basculaConectada = Preferences.Default.Get("BasculaConectada", false);

            if (basculaConectada)
            {
                bool permitido = await CheckAndRequestBluetoothPermissions();
                if (permitido)
                {
                    string basculaGuardada = Preferences.Default.Get("BasculaGuardada", "Mary3W");
                    if (basculaGuardada != "Rhino" && basculaGuardada != "Mary3W" && basculaGuardada != "CdcUsb")
                    {
                        await _basculaService.ConectarAsync(basculaGuardada);
                    }
                }
            }

            // =========================================================================
            // 👇 LÓGICA DE PANTALLA SECUNDARIA (LIMPIA) 👇
            // =========================================================================
            // Verificamos si el switch de hardware está prendido Y si el botón de publicidad está habilitado
            bool hasSecondary = Microsoft.Maui.Storage.Preferences.Default.Get("PantallaSecundaria", false)
                                && Microsoft.Maui.Storage.Preferences.Default.Get("ActivarPantallaSecundaria", false);
            bool hasPublicidad = Microsoft.Maui.Storage.Preferences.Default.Get("MostrarUrlPublicidad", false);

            if (btnAlternarPublicidad != null)
            {
                // El botón flotante solo aparece si hay pantalla Y si la URL está marcada como "Visible"
                btnAlternarPublicidad.IsVisible = hasSecondary && hasPublicidad;
                
                // Configuramos los colores y el ícono según el modo actual
                if (_customerDisplayService != null && _customerDisplayService.EstaEnModoPublicidad)
                {
                    btnAlternarPublicidad.BackgroundColor = Microsoft.Maui.Graphics.Color.FromArgb("#10B981"); // Verde
                    btnAlternarPublicidad.Text = "\uE8CC"; // Icono Receipt
                }
                else
                {
                    btnAlternarPublicidad.BackgroundColor = Microsoft.Maui.Graphics.Color.FromArgb("#0284C7"); // Azul
                    btnAlternarPublicidad.Text = "\uE04A"; // Icono Desktop
                }
            }

            // Si hay pantalla activa, forzamos que se muestre la pantalla del cliente
            if (hasSecondary)
            {
                _customerDisplayService?.MostrarPantallaCliente();
                CalcularTotal();
            }
            // =========================================================================

            FocusScanner();
        }


    private void FocusScanner()
    {
        if (TxtScanner != null && TxtScanner.IsEnabled)
        {
            Dispatcher.DispatchDelayed(TimeSpan.FromMilliseconds(150), () =>
            {
                TxtScanner.Focus();
                TxtScanner.CursorPosition = 0;
                // Apagamos el teclado virtual si quedó prendido
                DesactivarTecladoVirtualEnScanner();
            });
        }
    }

    private void DesactivarTecladoVirtualEnScanner()
{
#if ANDROID
    if (TxtScanner.Handler?.PlatformView is Android.Widget.EditText nativeEditText)
    {
        // Ocultamos foco y teclado
        nativeEditText.ShowSoftInputOnFocus = false;
        var context = Android.App.Application.Context;
        var inputMethodManager = (Android.Views.InputMethods.InputMethodManager?)context.GetSystemService(Android.Content.Context.InputMethodService);
        var activity = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity;
        var token = nativeEditText.WindowToken ?? activity?.CurrentFocus?.WindowToken;
        if (inputMethodManager != null && token != null)
        {
            inputMethodManager.HideSoftInputFromWindow(token, Android.Views.InputMethods.HideSoftInputFlags.None);
        }
    }
#endif
}

    private async Task<bool> CheckAndRequestBluetoothPermissions()
    {
        // Si no es Android, asumimos que el SO maneja BLE nativamente
        if (DeviceInfo.Platform != DevicePlatform.Android)
            return true;

        // En Android 12+ (API 31), la ubicación ya no es obligatoria para BLE si 
        // usaste la bandera "neverForLocation".
        var statusBluetooth = await Permissions.CheckStatusAsync<global::Bascula.BluetoothLEPermissions>();
        if (statusBluetooth != PermissionStatus.Granted)
        {
            statusBluetooth = await Permissions.RequestAsync<global::Bascula.BluetoothLEPermissions>();
        }

        return statusBluetooth == PermissionStatus.Granted;
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        _customerDisplayService?.OcultarPantallaCliente();

        // 🔥 Devolvemos la libertad de giro a la app (Sensor normal)
#if ANDROID
        if (Microsoft.Maui.ApplicationModel.Platform.CurrentActivity != null)
        {
            Microsoft.Maui.ApplicationModel.Platform.CurrentActivity.RequestedOrientation = Android.Content.PM.ScreenOrientation.Unspecified;
        }
#endif
    }

    // =======================================================
    // 👇 CARRITOS MULTIPLES
    // =======================================================

    private void OnCambiarVentaClicked(object sender, EventArgs e)
    {
        var btn = sender as Button;
        int parsedId = int.Parse(btn.CommandParameter.ToString());
        if (_ventaActiva == parsedId) return;

        _ventaActiva = parsedId;
        CarritoLista = _carritosMultiples[_ventaActiva - 1];
        CvCarrito.ItemsSource = CarritoLista;
        CalcularTotal();

        // Activar estado visual
        BtnVenta1.Opacity = _ventaActiva == 1 ? 1.0 : 0.4;
        BtnVenta2.Opacity = _ventaActiva == 2 ? 1.0 : 0.4;
        BtnVenta3.Opacity = _ventaActiva == 3 ? 1.0 : 0.4;

        // CAMBIO DE TEMA DINÁMICO EN LA TOTAL CARD
        switch (_ventaActiva)
        {
            case 1: // --- VENTA 1: VERDES ---
                BtnCobrar.PrimaryColor = Microsoft.Maui.Graphics.Color.FromArgb("#10B981");
                BtnCobrar.CardBackgroundColor = Microsoft.Maui.Graphics.Color.FromArgb("#F0FFF4");
                LblTotal.TextColor = Microsoft.Maui.Graphics.Color.FromArgb("#10B981");
                BordeTotal.Background = Microsoft.Maui.Graphics.Color.FromArgb("#F0FFF4");
                break;
                
            case 2: // --- VENTA 2: AMARILLOS ---
                BtnCobrar.PrimaryColor = Microsoft.Maui.Graphics.Color.FromArgb("#F59E0B");
                BtnCobrar.CardBackgroundColor = Microsoft.Maui.Graphics.Color.FromArgb("#FFFBEB");
                LblTotal.TextColor = Microsoft.Maui.Graphics.Color.FromArgb("#F59E0B");
                BordeTotal.Background = Microsoft.Maui.Graphics.Color.FromArgb("#FFFBEB");
                break;

            case 3: // --- VENTA 3: AZUL ---
                BtnCobrar.PrimaryColor = Microsoft.Maui.Graphics.Color.FromArgb("#3B82F6");
                BtnCobrar.CardBackgroundColor = Microsoft.Maui.Graphics.Color.FromArgb("#EFF6FF");
                LblTotal.TextColor = Microsoft.Maui.Graphics.Color.FromArgb("#3B82F6");
                BordeTotal.Background = Microsoft.Maui.Graphics.Color.FromArgb("#EFF6FF");
                break;
        }
        // =========================================================

        // 🔥 Actualizamos el botón al cambiar de pestaña
        ActualizarBotonCliente();

        FocusScanner();
    }


    // =======================================================
    // 👇 AGREGAR AL CARRITO CON PRECIO ELEGIDO 👇
    // =======================================================
    private async void OnProductoTapped(object sender, EventArgs e)
    {
        var card = sender as MauiApp6.Controls.ProductCard;
        var producto = card?.BindingContext as MauiApp6.Models.Producto;

        await ProcesarProductoSeleccionado(producto);
    }

    // Método central que atiende la petición del Grid o del Scanner
    private async Task ProcesarProductoSeleccionado(MauiApp6.Models.Producto producto)
    {
        if (producto == null) return;
        
        // Evitar múltiples taps
        if (_procesandoTap) return;
        _procesandoTap = true;

        try
        {
            // Leer agresivamente la caché progresiva
            string rutaImagenCache = null;
            if (producto.IdImagen.HasValue)
            {
                string cacheDir = Microsoft.Maui.Storage.FileSystem.CacheDirectory;
                string pathCache = Path.Combine(cacheDir, $"prod_img_{producto.IdImagen.Value}.png");
                if (File.Exists(pathCache)) rutaImagenCache = pathCache;
            }

            var popup = new CantidadPopup(_basculaService, producto.Descripcion, producto.esGranel, producto.Precio1, producto.Precio2, producto.Precio3, producto.Precio4, rutaImagenCache);
            var checkResult = await this.ShowPopupAsync(popup);

            if (checkResult is CantidadPrecioResult resultado && resultado.Cantidad > 0)
            {
                AgregarAlCarrito(producto, resultado.Cantidad, resultado.Precio);
            }
        }
        finally
        {
            _procesandoTap = false;
            FocusScanner();
        }
    }

    private void AgregarAlCarrito(MauiApp6.Models.Producto producto, decimal cantidad, decimal precioUnitario)
    {
        // Si el método por defecto se llama con precio 0, tomamos Precio 1
        decimal precioFinal = precioUnitario > 0 ? precioUnitario : producto.Precio1;

        // Buscamos si ya existe EXACTAMENTE el mismo producto CON EL MISMO PRECIO en la lista
        var existente = CarritoLista.FirstOrDefault(d => d.ProductoId == producto.IdInventario && d.Precio == precioFinal);

        if (existente != null)
        {
            // Si existe, simplemente sumamos la cantidad
            existente.Cantidad += cantidad;
        }
        else
        {
            // Si no, creamos la fila sumando todos los costos operativos que hará la DB
            var nuevoItem = new VentasDetalle
            {
                ProductoId = producto.IdInventario,
                Descripcion = producto.Descripcion,
                Cantidad = cantidad,
                Precio = precioFinal,
                Devolucion = 0,
                Costo = producto.Costo,
                EsGranel = producto.esGranel
            };

            CarritoLista.Add(nuevoItem);
        }

        _hayCambiosSinGuardar = true;
        CalcularTotal();

        // 👇 --- ¡AQUÍ ESTÁ LA MAGIA DEL SCROLL! --- 👇
        // Esto obliga a la app a bajar la barra justo al último producto que entró
        if (CarritoLista.Count > 0)
        {
            Dispatcher.Dispatch(() =>
            {
                var ultimoItem = CarritoLista.Last();
                CvCarrito.ScrollTo(ultimoItem, null, Microsoft.Maui.Controls.ScrollToPosition.End, true);
            });
        }
        // 👆 -------------------------------------- 👆
    }

                // ==========================================
        // MÉTODOS AUXILIARES PARA LA PANTALLA Y TOTALES
        // ==========================================
        private void CalcularTotal()
        {
            decimal total = CarritoLista.Sum(x => x.ImporteTotal);
            int cantidadTotalArticulos = (int)CarritoLista.Sum(x => x.Cantidad);
            
            LblTotal.Text = total.ToString("C");
            
            // 👇 ENVIAMOS EL ESTADO A LA PANTALLA DEL CLIENTE
            _customerDisplayService?.ActualizarTotal(total, cantidadTotalArticulos);
        }

        // =======================================================
        // 👇 CONTROLES DE CARRITO (+ / -)
        // =======================================================
        private void OnDecrementarClicked(object sender, EventArgs e)
        {
            var btn = sender as ImageButton;
            var item = btn?.CommandParameter as VentasDetalle;

            if (item != null)
            {
                if (item.Cantidad > 1)
                    item.Cantidad--;
                else
                    CarritoLista.Remove(item);

                _hayCambiosSinGuardar = true;
                CalcularTotal();
            }
        }

        private void OnIncrementarClicked(object sender, EventArgs e)
        {
            var btn = sender as ImageButton;
            var item = btn?.CommandParameter as VentasDetalle;

            if (item != null)
            {
                item.Cantidad++;
                _hayCambiosSinGuardar = true;
                CalcularTotal();
            }
        }

        // =======================================================
        // 👇 ELIMINAR PRODUCTO (SWIPE)
        // =======================================================
        private async void OnEliminarProductoInvoked(object sender, EventArgs e)
        {
            var swipeItem = sender as SwipeItem;
            var itemAEliminar = swipeItem?.CommandParameter as VentasDetalle;

            if (itemAEliminar != null)
            {
                bool confirmar = await DisplayAlert("Eliminar",
                    $"¿Deseas quitar '{itemAEliminar.Descripcion}' del carrito?",
                    "Sí, quitar", "Cancelar");

                if (confirmar)
                {
                    CarritoLista.Remove(itemAEliminar);
                    _hayCambiosSinGuardar = true;
                    CalcularTotal();
                }
            }
        }

        // =======================================================
        // 👇 MODIFICAR ITEM ESPECÍFICO DEL CARRITO (SWIPE)
        // =======================================================
        private async void OnModificarProductoInvoked(object sender, EventArgs e)
        {
            var swipeItem = sender as SwipeItem;
            var itemAModificar = swipeItem?.CommandParameter as VentasDetalle; 

            if (itemAModificar != null)
            {
                var producto = await App.Database.GetProductoByIdAsync(itemAModificar.ProductoId);
                if (producto == null) return;

                // 👇 Leer agresivamente la caché progresiva
                string rutaImagenCache = null;
                if (producto.IdImagen.HasValue)
                {
                    string cacheDir = Microsoft.Maui.Storage.FileSystem.CacheDirectory;
                    string pathCache = Path.Combine(cacheDir, $"prod_img_{producto.IdImagen.Value}.png");
                    if (File.Exists(pathCache)) rutaImagenCache = pathCache;
                }
                
                var popup = new CantidadPopup(_basculaService, producto.Descripcion, producto.esGranel, producto.Precio1, producto.Precio2, producto.Precio3, producto.Precio4, rutaImagenCache);
            
            var result = await this.ShowPopupAsync(popup);
            
            if (result is CantidadPrecioResult resultado && resultado.Cantidad > 0)
            {
                // 🔥 ¡Actualizamos el item específico!
                itemAModificar.Cantidad = resultado.Cantidad;
                itemAModificar.Precio = resultado.Precio > 0 ? resultado.Precio : itemAModificar.Precio;

                _hayCambiosSinGuardar = true;

                // Forzamos a que la lista refresque su valor y recalcule importe
                var idx = CarritoLista.IndexOf(itemAModificar);
                // Una fila nueva: Precio no avisa su cambio y el mismo objeto en su lugar no vuelve a enlazar la fila
                if (idx >= 0) CarritoLista[idx] = new VentasDetalle { ProductoId = itemAModificar.ProductoId, Descripcion = itemAModificar.Descripcion, Cantidad = itemAModificar.Cantidad, Precio = itemAModificar.Precio, Costo = itemAModificar.Costo, EsGranel = itemAModificar.EsGranel };
                
                CalcularTotal();
            }
            
            FocusScanner();
        }
    }

    // =======================================================
    // 👇 LECTOR DE CÓDIGOS DE BARRAS (CON TIMER TIPO BÁSCULA) 👇
    // =======================================================

    private void TxtScanner_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (string.IsNullOrEmpty(e.NewTextValue)) return;

        // REINICIO: Cada vez que entra una letra, borramos todo lo que el cronómetro estaba
        // contando y volvemos a darle 200ms exactos. 
        // Así te da tiempo absoluto de teclear códigos largos MANUALMENTE sin que salte antes de tiempo.
        _scannerTimer.Stop();
        _scannerTimer.Start();
    }
}
