/*
 * Builds the item-entry dialog: a button per distinct positive price, a quantity or weight field,
 * a live amount and Aceptar/Cancelar. Every change of price or text goes through Actualizar, which
 * refreshes the amount label and mirrors the same data on the customer display when that service
 * exists. For bulk items, and only if the BasculaConectada preference is on, the constructor hooks
 * the saved scale so that each reading is written into the quantity field, which in turn fires
 * Actualizar. Cerrar is the single exit: it unhooks whatever scale was hooked, restores the
 * customer display and closes with the result.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using CommunityToolkit.Maui.Views;
using MauiApp6.Models;
using MauiApp6.Services;

namespace MauiApp6;

/// <summary>
/// Cantidad (o peso en vivo de la báscula para productos a granel) y uno de los cuatro precios.
/// Cierra con CantidadPrecioResult, o null al cancelar.
/// </summary>
public class CantidadPopup : Popup
{
    /// <summary>
    /// The BLE scale service; it is only subscribed in the default case of ConectarBascula.
    /// </summary>
    private readonly IBasculaService _bascula;
    private readonly ICustomerDisplayService _pantallaCliente;
    private readonly string _descripcion;
    private readonly bool _esGranel;
    private readonly string? _rutaImagen;
    private readonly Entry _txtCantidad;
    private readonly Label _lblImporte;
    private decimal _precio;
    /// <summary>
    /// These three stay null unless ConectarBascula picked that scale, so Cerrar stops only the one
    /// that was started.
    /// </summary>
    private IBasculaRhinoService? _rhino;
    private IBasculaCdcService? _cdc;
    private IMary3WService? _mary3W;

    public CantidadPopup(IBasculaService bascula, string descripcion, bool esGranel, decimal precio1, decimal precio2, decimal precio3, decimal precio4, string? rutaImagen)
    {
        _bascula = bascula;
        _descripcion = descripcion;
        _esGranel = esGranel;
        _rutaImagen = rutaImagen;
        // The selection starts on the first price, matching the button highlighted further down.
        _precio = precio1;
        var services = Application.Current?.Handler?.MauiContext?.Services;
        // May be null when no customer display is registered; every use goes through ?.
        _pantallaCliente = services?.GetService<ICustomerDisplayService>();
        CanBeDismissedByTappingOutsideOfPopup = false;
        Color = Colors.Transparent;

        var precios = new HorizontalStackLayout { Spacing = 6, HorizontalOptions = LayoutOptions.Center };
        // Zero prices are dropped and duplicates merged. With prices 10, 12, 10 and 0 the dialog
        // shows two buttons, 10 and 12.
        foreach (var precio in new[] { precio1, precio2, precio3, precio4 }.Where(p => p > 0).Distinct())
        {
            var boton = new Button { Text = precio.ToString("C"), BackgroundColor = Color.FromArgb("#E0E0E0"), TextColor = Colors.Black };
            boton.Clicked += (s, e) =>
            {
                _precio = precio;
                // Recolours every price button so that only the one just tapped is green.
                foreach (var b in precios.Children.OfType<Button>()) b.BackgroundColor = Color.FromArgb(b == boton ? "#10B981" : "#E0E0E0");
                Actualizar();
            };
            if (precio == precio1) boton.BackgroundColor = Color.FromArgb("#10B981");
            precios.Add(boton);
        }

        // A normal item starts at quantity 1; a bulk item starts empty until the scale or the user
        // fills in a weight.
        _txtCantidad = new Entry { Text = esGranel ? "" : "1", Placeholder = esGranel ? "Peso (kg)" : "Cantidad", Keyboard = Keyboard.Numeric, FontSize = 24, HorizontalTextAlignment = TextAlignment.Center };
        _txtCantidad.TextChanged += (s, e) => Actualizar();
        _lblImporte = new Label { FontSize = 20, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Center, TextColor = Color.FromArgb("#2E7D32") };

        var aceptar = new Button { Text = "Aceptar", BackgroundColor = Color.FromArgb("#10B981"), TextColor = Colors.White };
        aceptar.Clicked += (s, e) => Cerrar(new CantidadPrecioResult { Cantidad = LeerCantidad(), Precio = _precio });
        var cancelar = new Button { Text = "Cancelar", BackgroundColor = Color.FromArgb("#E53935"), TextColor = Colors.White };
        cancelar.Clicked += (s, e) => Cerrar(null);
        var botones = new Grid { ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star) }, ColumnSpacing = 10 };
        botones.Add(cancelar, 0, 0);
        botones.Add(aceptar, 1, 0);

        var contenido = new VerticalStackLayout { Spacing = 12 };
        if (rutaImagen != null) contenido.Add(new Image { Source = ImageSource.FromFile(rutaImagen), HeightRequest = 120 });
        contenido.Add(new Label { Text = descripcion, FontSize = 20, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Center });
        contenido.Add(precios);
        contenido.Add(new Label { Text = esGranel ? "Peso en la báscula (kg)" : "Cantidad", HorizontalOptions = LayoutOptions.Center, TextColor = Colors.Gray });
        contenido.Add(_txtCantidad);
        contenido.Add(_lblImporte);
        contenido.Add(botones);
        Content = new Border { BackgroundColor = Colors.White, Padding = 20, WidthRequest = 420, StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 15 }, Content = contenido };

        // A bulk item with the scale switched off is typed in by hand.
        if (esGranel && Preferences.Default.Get("BasculaConectada", false)) ConectarBascula(services);
        // The first call fills the amount and the customer display before any input arrives.
        Actualizar();
    }

    /// <summary>
    /// Parses with the invariant culture, so '.' is the decimal point and a comma counts as a
    /// thousands separator ("1,5" reads as 15). Unparsable or empty text gives 0, which Aceptar
    /// still returns.
    /// </summary>
    private decimal LeerCantidad() =>
        decimal.TryParse(_txtCantidad.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out var cantidad) ? cantidad : 0;

    private void Actualizar()
    {
        decimal cantidad = LeerCantidad();
        _lblImporte.Text = (cantidad * _precio).ToString("C");
        _pantallaCliente?.MostrarDetalleProducto(_descripcion, _precio, cantidad, cantidad * _precio, _esGranel, _rutaImagen);
    }

    /// <summary>
    /// Readings can arrive off the UI thread, so the write is marshalled. At most three decimals
    /// are kept (0.5 becomes "0.5"), and the text reads back through LeerCantidad because both use
    /// the invariant culture.
    /// </summary>
    private void PonerPeso(decimal kg) =>
        MainThread.BeginInvokeOnMainThread(() => _txtCantidad.Text = kg.ToString("0.###", CultureInfo.InvariantCulture));

    private void OnPesoBle(object? sender, decimal kg) => PonerPeso(kg);
    private void OnPesoUsb(object? sender, double kg) => PonerPeso((decimal)kg);
    private void OnPesoMary3W(object? sender, string datos)
    {
        // Takes the first run of digits, with an optional decimal part, from the raw text: "ST
        // 1.250kg" gives "1.250", which is 1.25 kg. Text with no digits changes nothing, and a
        // minus sign is not captured.
        string peso = Regex.Match(datos, @"\d+(\.\d+)?").Value;
        if (!string.IsNullOrEmpty(peso)) PonerPeso(decimal.Parse(peso, CultureInfo.InvariantCulture));
    }
    /// <summary>
    /// Continuous reading starts only after the device reports that it is connected.
    /// </summary>
    private void OnConexionRhino(object? sender, bool conectada) { if (conectada) _rhino?.IniciarLecturaContinua(); }
    private void OnConexionCdc(object? sender, bool conectada) { if (conectada) _cdc?.IniciarLecturaContinua(); }

    // VentasPage sólo conecta las básculas BLE; las USB (Rhino, CdcUsb) y la Mary3W se conectan aquí.
    private void ConectarBascula(IServiceProvider? services)
    {
        // If no scale has been saved, Mary3W is used.
        switch (Preferences.Default.Get("BasculaGuardada", "Mary3W"))
        {
            case "Rhino":
                _rhino = services?.GetService<IBasculaRhinoService>();
                // If the service is not registered, the method returns without subscribing
                // anything, and the field stays null.
                if (_rhino == null) return;
                _rhino.OnPesoRecibido += OnPesoUsb;
                _rhino.OnConexionCambiada += OnConexionRhino;
                _rhino.IniciarConexion();
                break;
            case "CdcUsb":
                _cdc = services?.GetService<IBasculaCdcService>();
                if (_cdc == null) return;
                _cdc.OnPesoRecibido += OnPesoUsb;
                _cdc.OnConexionCambiada += OnConexionCdc;
                _cdc.IniciarConexion();
                break;
            case "Mary3W":
                _mary3W = services?.GetService<IMary3WService>();
                if (_mary3W == null) return;
                _mary3W.OnPesoRecibido += OnPesoMary3W;
                _mary3W.IniciarConexion();
                break;
            default:
                // Any other saved value falls back to the BLE service passed to the constructor.
                if (_bascula != null) _bascula.PesoRecibido += OnPesoBle;
                break;
        }
    }

    private void Cerrar(CantidadPrecioResult? resultado)
    {
        // Removing a handler that was never added does nothing, so this is harmless when a USB or
        // Mary3W scale was in use.
        if (_bascula != null) _bascula.PesoRecibido -= OnPesoBle;
        if (_rhino != null) { _rhino.OnPesoRecibido -= OnPesoUsb; _rhino.OnConexionCambiada -= OnConexionRhino; _rhino.DetenerLecturaContinua(); }
        if (_cdc != null) { _cdc.OnPesoRecibido -= OnPesoUsb; _cdc.OnConexionCambiada -= OnConexionCdc; _cdc.DetenerLecturaContinua(); }
        if (_mary3W != null) { _mary3W.OnPesoRecibido -= OnPesoMary3W; _mary3W.DetenerConexion(); }
        // The customer display goes back to the sale view before the popup hands its result to the
        // caller.
        _pantallaCliente?.RestaurarPantallaVenta();
        Close(resultado);
    }
}
