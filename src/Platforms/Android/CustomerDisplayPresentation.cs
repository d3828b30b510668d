/*
 * Drives a customer-facing screen on a secondary display through an Android Presentation, with the
 * whole view tree built in code during OnCreate. The root FrameLayout holds two layers: a vertical
 * sale layout (header, a weighted middle card, footer) and a full-screen advertising WebView added
 * above it; MostrarPublicidadWeb and MostrarModoVenta switch between them by toggling visibility.
 * Inside the sale layer, the total card and the weighing card share the middle slot.
 * MostrarDetallePesaje shows the weighing card, while ActualizarMonto, MostrarCobro and
 * MostrarBienvenida first call RestaurarVistaVenta to bring the total card back and then rewrite
 * its labels. The view fields stay null until OnCreate runs, and the public methods check them and
 * skip view updates until then.
 */
using Color = Android.Graphics.Color;
using View = Android.Views.View;
using WebView = Android.Webkit.WebView;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using System;
using System.Globalization;
using System.IO;
using Microsoft.Maui.Storage;

namespace MauiApp6.Platforms.Android
{
    /// <summary>
    /// Each view field below is assigned once in OnCreate and later only has its text, colour or
    /// visibility changed by the public methods; no view is ever replaced or removed.
    /// </summary>
    public class CustomerDisplayPresentation : Presentation
    {
        /// <summary>
        /// Parent of both display layers; because it is a FrameLayout, its children overlap, and
        /// the one added last draws on top.
        /// </summary>
        private FrameLayout? _rootContainer;

        // === MODO PUBLICIDAD ===
        private LinearLayout? _layoutModoVenta;
        private WebView? _webView;
        /// <summary>
        /// Last URL handed to LoadUrl, used by MostrarPublicidadWeb to skip reloading the same
        /// page; it is never cleared, so switching to sale mode and back with the same URL keeps
        /// the page that is already loaded.
        /// </summary>
        private string? _currentLoadedUrl;
        /// <summary>
        /// Set only by MostrarPublicidadWeb (true) and MostrarModoVenta (false), so it reports the
        /// last mode requested, even if the views did not exist yet when it was set.
        /// </summary>
        private bool _modoPublicidad = false;

        public bool EstaEnModoPublicidad => _modoPublicidad;

        // === MODO VENTA ===
        private TextView? _lblEmpresa;
        private LinearLayout? _layoutFooter;
        private TextView? _lblPoweredBy;
        private ImageView? _imgFooterLogo;
        
        /// <summary>
        /// Total card; it shares the weighted middle slot with _layoutPesajeProducto, and the code
        /// keeps only one of the two visible at a time.
        /// </summary>
        private LinearLayout? _layoutVentaTotal;
        private TextView? _lblTituloEstado;
        private TextView? _lblGranTotal;
        private TextView? _lblArticulos;
        
        /// <summary>
        /// Payment and change row, nested inside the total card; MostrarCobro makes it visible, and
        /// ActualizarMonto and MostrarBienvenida hide it again.
        /// </summary>
        private LinearLayout? _layoutCambio;
        private TextView? _lblPagoCon;
        private TextView? _lblCambio;
        
        // --- VISTA DE PESAJE ---
        private LinearLayout? _layoutPesajeProducto;
        private ImageView? _imgProducto;
        private TextView? _lblNombreProducto;
        private TextView? _lblPrecioUnitario;
        private TextView? _lblCantidadPesada;
        private TextView? _lblImporteProducto;
        private TextView? _lblEstadoPesaje;

        /// <summary>
        /// Presentation binds the dialog to the given secondary Display; no view is built here,
        /// only in OnCreate.
        /// </summary>
        public CustomerDisplayPresentation(Context? outerContext, Display? display) : base(outerContext, display)
        {
        }

        /// <summary>
        /// Converts density-independent pixels to physical pixels with the display's density,
        /// truncating the fraction; for example, at density 2.0, 30 dp gives 60 px, and at 1.5, 25
        /// dp gives 37.5, cast to 37.
        /// </summary>
        private int DpToPx(int dp)
        {
            // Without display metrics, the value is returned unscaled, so layouts still build but
            // with sizes equal to the dp numbers.
            if (Context?.Resources?.DisplayMetrics == null) return dp;
            return (int)TypedValue.ApplyDimension(
                ComplexUnitType.Dip, 
                dp, 
                Context.Resources.DisplayMetrics);
        }

        protected override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            
            // ========================================
            // MANTENER ENCENDIDA LA PANTALLA DE PRESENTACIÓN
            // ========================================
            Window?.SetFlags(WindowManagerFlags.KeepScreenOn, WindowManagerFlags.KeepScreenOn);
            // Window background colour, matching the darkest tone used for the image frame, so no
            // default background shows around or behind the layers.
            Window?.SetBackgroundDrawable(new global::Android.Graphics.Drawables.ColorDrawable(Color.ParseColor("#0B132B")));
            
            var context = Context;
            
            // =========================================================
            // CONTENEDOR PRINCIPAL CON FRAMELAYOUT
            // =========================================================
            _rootContainer = new FrameLayout(context!)
            {
                LayoutParameters = new ViewGroup.LayoutParams(
                    ViewGroup.LayoutParams.MatchParent,
                    ViewGroup.LayoutParams.MatchParent)
            };


            // layOut de venta
            _layoutModoVenta = new LinearLayout(context!)
            {
                Orientation = Orientation.Vertical,
                LayoutParameters = new FrameLayout.LayoutParams(
                ViewGroup.LayoutParams.MatchParent,
                    ViewGroup.LayoutParams.MatchParent)
            };
            // Side padding is larger than top and bottom padding; every dimension goes through
            // DpToPx so spacing stays proportional across display densities.
            _layoutModoVenta.SetPadding(DpToPx(30), DpToPx(16), DpToPx(30), DpToPx(16));
            _layoutModoVenta.SetGravity(GravityFlags.CenterHorizontal);


            // --- 1. NOMBRE DE LA EMPRESA ---
            var nombreEmpresa = Preferences.Default.Get("TicketTitulo", "");
            // The ticket-title preference wins; only when it is missing, empty or whitespace does
            // the code read the company preference, which has its own literal default.
            // MostrarBienvenida repeats this lookup so later changes to the preferences reach the
            // screen.
            if (string.IsNullOrWhiteSpace(nombreEmpresa))
            {
                nombreEmpresa = Preferences.Default.Get("EMPRESA", "SAPyMEs POS");
            }

            _lblEmpresa = new TextView(context!)
            {
                Text = nombreEmpresa!.ToUpper(),
                Typeface = Typeface.DefaultBold,
                Gravity = GravityFlags.Center,
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent,ViewGroup.LayoutParams.WrapContent)
            };
            // Sizes in sp scale with the user's font-size setting as well as the display density.
            _lblEmpresa.SetTextSize(ComplexUnitType.Sp, 26);
            _lblEmpresa.SetTextColor(Color.ParseColor("#38BDF8"));
            _layoutModoVenta.AddView(_lblEmpresa);

            // Línea divisora elegante
            View lineaDecor = new View(context!)
            {
                LayoutParameters = new LinearLayout.LayoutParams(
                    ViewGroup.LayoutParams.MatchParent,
                    DpToPx(2))
                {
                    TopMargin = DpToPx(10),
                    BottomMargin = DpToPx(14)
                }
            };
            lineaDecor.SetBackgroundColor(Color.ParseColor("#1E293B"));
            _layoutModoVenta.AddView(lineaDecor);

            // --- 2. CONTENEDOR DE ESTADO (Ocupa el espacio disponible) ---
            _layoutVentaTotal = new LinearLayout(context!)
            {
                Orientation = Orientation.Vertical,
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent,0,1f)
            };
            // Children are centred both ways inside the card, so the title, total and item count
            // sit in the middle of whatever height the weight gives it.
            _layoutVentaTotal.SetGravity(GravityFlags.Center);
            
            // Fondo con borde redondo
            var bg = new global::Android.Graphics.Drawables.GradientDrawable();
            bg.SetColor(Color.ParseColor("#111C38"));
            bg.SetCornerRadius(DpToPx(24));
            bg.SetStroke(DpToPx(2), Color.ParseColor("#1E293B"));
            _layoutVentaTotal.Background = bg;
            _layoutVentaTotal.SetPadding(DpToPx(30), DpToPx(20), DpToPx(30), DpToPx(20));

            // The initial texts here and in the other labels are placeholders; the update methods
            // overwrite them.
            _lblTituloEstado = new TextView(context!)
            {
                Text = "TOTAL A PAGAR",
                Typeface = Typeface.DefaultBold,
                Gravity = GravityFlags.Center,
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
            };
            _lblTituloEstado.SetTextSize(ComplexUnitType.Sp, 26);
            _lblTituloEstado.SetTextColor(Color.ParseColor("#94A3B8"));
            _layoutVentaTotal.AddView(_lblTituloEstado);

            _lblGranTotal = new TextView(context!)
            {
                Text = "$0.00",
                Typeface = Typeface.DefaultBold,
                Gravity = GravityFlags.Center,
                LayoutParameters = new LinearLayout.LayoutParams(
                    ViewGroup.LayoutParams.WrapContent,
                    ViewGroup.LayoutParams.WrapContent)
                {
                    TopMargin = DpToPx(10),
                    BottomMargin = DpToPx(10)
                }
            };
            // The grand total uses the largest text on the screen; a long amount may wrap because
            // the label width is WrapContent inside a padded card.
            _lblGranTotal.SetTextSize(ComplexUnitType.Sp, 90);
            _lblGranTotal.SetTextColor(Color.ParseColor("#22C55E"));
            _layoutVentaTotal.AddView(_lblGranTotal);

            _lblArticulos = new TextView(context!)
            {
                Text = "0 artículos",
                Gravity = GravityFlags.Center,
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
            };
            _lblArticulos.SetTextSize(ComplexUnitType.Sp, 22);
            _lblArticulos.SetTextColor(Color.ParseColor("#64748B"));
            _layoutVentaTotal.AddView(_lblArticulos);

            // Area de Pago y Cambio
            _layoutCambio = new LinearLayout(context!)
            {
                Orientation = Orientation.Horizontal,
                Visibility = ViewStates.Gone,
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
                {
                    TopMargin = DpToPx(16)
                }
            };
            // Created as Gone, so it takes no space in the card until MostrarCobro makes it
            // visible.
            _layoutCambio.SetGravity(GravityFlags.Center);

            _lblPagoCon = new TextView(context!)
            {
                Text = "Pago: $0.00",
                Typeface = Typeface.DefaultBold,
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
                {
                    RightMargin = DpToPx(35)
                }
            };
            _lblPagoCon.SetTextSize(ComplexUnitType.Sp, 24);
            _lblPagoCon.SetTextColor(Color.ParseColor("#E2E8F0"));

            _lblCambio = new TextView(context!)
            {
                Text = "Cambio: $0.00",
                Typeface = Typeface.DefaultBold,
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
            };
            _lblCambio.SetTextSize(ComplexUnitType.Sp, 30);
            _lblCambio.SetTextColor(Color.ParseColor("#FBBF24")); // Dorado llamativo

            _layoutCambio.AddView(_lblPagoCon);
            _layoutCambio.AddView(_lblCambio);
            // The payment row is added last inside the total card, below the item count.
            _layoutVentaTotal.AddView(_layoutCambio);

            _layoutModoVenta.AddView(_layoutVentaTotal);

            // --- 2B. CONTENEDOR DE PESAJE DE PRODUCTO (Oculto por defecto) ---
            _layoutPesajeProducto = new LinearLayout(context!)
            {
                Orientation = Orientation.Vertical,
                Visibility = ViewStates.Gone,
                LayoutParameters = new LinearLayout.LayoutParams(
                    ViewGroup.LayoutParams.MatchParent,
                    0,
                    1f)
            };
            // Same height 0 and weight 1 as the total card; since Gone children are left out of
            // LinearLayout measurement, whichever of the two cards is visible takes all the height
            // between the header and the footer.
            _layoutPesajeProducto.SetGravity(GravityFlags.Center);
            
            // Fondo elegante tipo tarjeta
            var bgProducto = new global::Android.Graphics.Drawables.GradientDrawable();
            bgProducto.SetColor(Color.ParseColor("#111C38"));
            bgProducto.SetCornerRadius(DpToPx(24));
            bgProducto.SetStroke(DpToPx(3), Color.ParseColor("#0284C7"));
            _layoutPesajeProducto.Background = bgProducto;
            _layoutPesajeProducto.SetPadding(DpToPx(35), DpToPx(20), DpToPx(35), DpToPx(20));

            // Imagen del producto
            var layoutHorizontalProducto = new LinearLayout(context!)
            {
                Orientation = Orientation.Horizontal,
                LayoutParameters = new LinearLayout.LayoutParams(
                    ViewGroup.LayoutParams.MatchParent,
                    0,           // indica que debe crecer dinámicamente
                    1f)          // peso de expansión
            };
            // The inner row also has height 0 and weight 1, so it fills the weighing card except
            // for the status line added below it.
            layoutHorizontalProducto.SetGravity(GravityFlags.CenterVertical);

            // Fixed 100 dp square; FitCenter scales any decoded bitmap to fit inside it while
            // keeping its aspect ratio.
            _imgProducto = new ImageView(context!)
            {
                LayoutParameters = new LinearLayout.LayoutParams(DpToPx(100), DpToPx(100))
                {
                    RightMargin = DpToPx(30)
                }
            };
            _imgProducto.SetScaleType(ImageView.ScaleType.FitCenter);
            
            // Fondo oscuro con borde para la imagen
            var bgImagen = new global::Android.Graphics.Drawables.GradientDrawable();
            bgImagen.SetColor(Color.ParseColor("#0B132B"));
            bgImagen.SetCornerRadius(DpToPx(16));
            bgImagen.SetStroke(DpToPx(1), Color.ParseColor("#1E293B"));
            _imgProducto.Background = bgImagen;
            _imgProducto.SetPadding(DpToPx(8), DpToPx(8), DpToPx(8), DpToPx(8));

            layoutHorizontalProducto.AddView(_imgProducto);

            // Info del producto
            var layoutTextoProducto = new LinearLayout(context!)
            {
                Orientation = Orientation.Vertical,
                LayoutParameters = new LinearLayout.LayoutParams(
                    0,
                    ViewGroup.LayoutParams.WrapContent,
                    1f)
            };
            // Width 0 with weight 1 lets the text column take all row width left after the image
            // and its right margin.
            layoutTextoProducto.SetGravity(GravityFlags.CenterVertical);

            _lblNombreProducto = new TextView(context!)
            {
                Text = "PRODUCTO",
                Typeface = Typeface.DefaultBold,
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
            };
            _lblNombreProducto.SetTextSize(ComplexUnitType.Sp, 36);
            _lblNombreProducto.SetTextColor(Color.ParseColor("#FFFFFF"));
            layoutTextoProducto.AddView(_lblNombreProducto);

            _lblPrecioUnitario = new TextView(context!)
            {
                Text = "Precio: $0.00",
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
                {
                    TopMargin = DpToPx(6)
                }
            };
            _lblPrecioUnitario.SetTextSize(ComplexUnitType.Sp, 24);
            _lblPrecioUnitario.SetTextColor(Color.ParseColor("#94A3B8"));
            layoutTextoProducto.AddView(_lblPrecioUnitario);

            _lblCantidadPesada = new TextView(context!)
            {
                Text = "0.000 kg",
                Typeface = Typeface.DefaultBold,
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
                {
                    TopMargin = DpToPx(8)
                }
            };
            // The measured quantity uses the largest text in this card, bigger than the line total
            // below it.
            _lblCantidadPesada.SetTextSize(ComplexUnitType.Sp, 54);
            _lblCantidadPesada.SetTextColor(Color.ParseColor("#FBBF24")); // Amarillo para peso
            layoutTextoProducto.AddView(_lblCantidadPesada);

            _lblImporteProducto = new TextView(context!)
            {
                Text = "TOTAL: $0.00",
                Typeface = Typeface.DefaultBold,
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
                {
                    TopMargin = DpToPx(6)
                }
            };
            _lblImporteProducto.SetTextSize(ComplexUnitType.Sp, 44);
            _lblImporteProducto.SetTextColor(Color.ParseColor("#22C55E"));
            layoutTextoProducto.AddView(_lblImporteProducto);

            layoutHorizontalProducto.AddView(layoutTextoProducto);
            _layoutPesajeProducto.AddView(layoutHorizontalProducto);

            // Estado del pesaje
            _lblEstadoPesaje = new TextView(context!)
            {
                Text = "Coloque el producto en la báscula...",
                Gravity = GravityFlags.Center,
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
                {
                    TopMargin = DpToPx(4)
                }
            };
            // Status line for the weighing step; MostrarDetallePesaje rewrites it depending on
            // bulk mode and quantity.
            _lblEstadoPesaje.SetTextSize(ComplexUnitType.Sp, 16);
            _lblEstadoPesaje.SetTextColor(Color.ParseColor("#64748B"));
            _layoutPesajeProducto.AddView(_lblEstadoPesaje);

            _layoutModoVenta.AddView(_layoutPesajeProducto);

            // --- 3. FOOTER DE POWERED BY SAPyMEs (Con Logo Transparente PNG) ---
            _layoutFooter = new LinearLayout(context!)
            {
                Orientation = Orientation.Vertical,
                LayoutParameters = new LinearLayout.LayoutParams(
                    ViewGroup.LayoutParams.MatchParent,
                    ViewGroup.LayoutParams.WrapContent)
                {
                    TopMargin = DpToPx(10)
                }
            };
            // The footer is WrapContent, so it keeps its natural height at the bottom, below the
            // weighted middle card.
            _layoutFooter.SetGravity(GravityFlags.Center);

            _lblPoweredBy = new TextView(context!)
            {
                Text = "Powered by",
                Gravity = GravityFlags.Center,
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
            };
            _lblPoweredBy.SetTextSize(ComplexUnitType.Sp, 12);
            _lblPoweredBy.SetTextColor(Color.ParseColor("#64748B"));
            _layoutFooter.AddView(_lblPoweredBy);

            // Logo SAPyMEs Real (Usando Drawable nativo logosapymes)
            _imgFooterLogo = new ImageView(context!)
            {
                LayoutParameters = new LinearLayout.LayoutParams(
                    ViewGroup.LayoutParams.WrapContent,
                    DpToPx(26))
                {
                    TopMargin = DpToPx(2)
                }
            };
            // With a fixed height of 26 dp and a width of WrapContent, adjusting bounds lets the
            // width follow the drawable's aspect ratio.
            _imgFooterLogo.SetAdjustViewBounds(true);
            _imgFooterLogo.SetScaleType(ImageView.ScaleType.FitCenter);
            
            // Intentar cargar el logotipo desde los recursos si existe
            try {
                // GetIdentifier returns 0 when no drawable has that name, and the catch swallows
                // any lookup failure; in both cases the ImageView is still added, only empty.
                var resourceId = context?.Resources?.GetIdentifier("logosapymes", "drawable", context.PackageName) ?? 0;
                if (resourceId != 0)
                {
                    _imgFooterLogo.SetImageResource(resourceId);
                }
            } catch {}
            _layoutFooter.AddView(_imgFooterLogo);

            _layoutModoVenta.AddView(_layoutFooter);

            // The sale layer is added before the WebView, so the WebView draws above it whenever
            // both are visible.
            _rootContainer.AddView(_layoutModoVenta);

            // =========================================================
            // VISTA DE PUBLICIDAD (WebView)
            // =========================================================
            _webView = new WebView(context!)
            {
                LayoutParameters = new FrameLayout.LayoutParams(
                    ViewGroup.LayoutParams.MatchParent,
                    ViewGroup.LayoutParams.MatchParent),
                Visibility = ViewStates.Gone
            };
            // JavaScript, DOM storage and the two viewport settings let web content run and scale
            // to the screen width; media autoplay is allowed because no one touches a customer
            // display to start playback.
            _webView.Settings.JavaScriptEnabled = true;
            _webView.Settings.DomStorageEnabled = true;
            _webView.Settings.LoadWithOverviewMode = true;
            _webView.Settings.UseWideViewPort = true;
            _webView.Settings.MediaPlaybackRequiresUserGesture = false; // Permite reproducción automática de medios
            // A plain WebViewClient makes link navigation load inside this WebView instead of
            // handing the URL to another app.
            _webView.SetWebViewClient(new WebViewClient());

            _rootContainer.AddView(_webView);

            // Until this call the presentation has no content; the public methods only touch the
            // fields assigned above.
            SetContentView(_rootContainer);
        }

        /// <summary>
        /// Muestra vista de pesaje de producto con imagen, nombre, precio y cantidad.
        /// </summary>
        public void MostrarDetallePesaje(string descripcion, decimal precio, decimal cantidad, decimal subtotal, bool esGranel, string? imagePath)
        {
            // Both cards are needed to swap them; before OnCreate the call returns without any
            // change.
            if (_layoutPesajeProducto == null || _layoutVentaTotal == null) return;

            // Ocultar vista de total
            _layoutVentaTotal.Visibility = ViewStates.Gone;
            // Hiding the total card and showing this one hands the weighted middle slot to the
            // weighing card.
            _layoutPesajeProducto.Visibility = ViewStates.Visible;

            // Nombre del producto
            if (_lblNombreProducto != null)
                _lblNombreProducto.Text = descripcion.ToUpper();

            // Precio unitario
            string unidad = esGranel ? "kg" : "pza";
            // Money uses the es-MX currency format, e.g. 89.5 becomes "$89.50", followed by "/ kg"
            // for bulk items or "/ pza" otherwise.
            if (_lblPrecioUnitario != null)
                _lblPrecioUnitario.Text = $"Precio: {precio.ToString("C2", new CultureInfo("es-MX"))} / {unidad}";

            // Cantidad pesada
            if (_lblCantidadPesada != null)
            {
                // Bulk quantities always show three decimals (1.2 gives "1.200 kg"). Counted
                // quantities drop trailing zeros (3.50 gives "3.5"), and only a value equal to 1
                // uses the singular word. This formatting follows the current culture, not es-MX.
                _lblCantidadPesada.Text = esGranel
                    ? $"{cantidad:0.000} kg"
                    : $"{cantidad:0.##} {(cantidad == 1 ? "pieza" : "piezas")}";
            }

            // Importe total
            if (_lblImporteProducto != null)
                _lblImporteProducto.Text = $"TOTAL: {subtotal.ToString("C2", new CultureInfo("es-MX"))}";

            // Estado del pesaje
            if (_lblEstadoPesaje != null)
            {
                if (esGranel)
                {
                    // For bulk items, a positive quantity is taken as a finished scale reading;
                    // zero or negative keeps the prompt to place the item.
                    _lblEstadoPesaje.Text = cantidad > 0
                        ? "✓ Peso obtenido de báscula"
                        : "Coloque el producto en la báscula...";
                }
                else
                {
                    _lblEstadoPesaje.Text = "Cantidad capturada";
                }
            }

            // Cargar imagen del producto
            if (_imgProducto != null)
            {
                // A missing, blank or nonexistent path hides the image, so no picture from an
                // earlier product stays on screen.
                if (!string.IsNullOrWhiteSpace(imagePath) && File.Exists(imagePath))
                {
                    try
                    {
                        // DecodeFile returns null when the file cannot be decoded as an image;
                        // that case and any exception also hide the image.
                        var bitmap = BitmapFactory.DecodeFile(imagePath);
                        if (bitmap != null)
                        {
                            _imgProducto.SetImageBitmap(bitmap);
                            _imgProducto.Visibility = ViewStates.Visible;
                        }
                        else
                        {
                            _imgProducto.Visibility = ViewStates.Gone;
                        }
                    }
                    catch
                    {
                        _imgProducto.Visibility = ViewStates.Gone;
                    }
                }
                else
                {
                    _imgProducto.Visibility = ViewStates.Gone;
                }
            }
        }

        /// <summary>
        /// Restaura la vista de total acumulado.
        /// </summary>
        public void RestaurarVistaVenta()
        {
            // Counterpart of MostrarDetallePesaje: it swaps the two middle cards back, leaving the
            // labels as they are.
            if (_layoutPesajeProducto != null)
                _layoutPesajeProducto.Visibility = ViewStates.Gone;
            if (_layoutVentaTotal != null)
                _layoutVentaTotal.Visibility = ViewStates.Visible;
        }

        public void ActualizarMonto(decimal total, int totalArticulos)
        {
            // The swap happens before the null check, so the total card comes back even if the
            // labels below are not available.
            RestaurarVistaVenta(); // Asegurar que se muestra la vista de total

            if (_lblGranTotal == null) return;

            string totalStr = total.ToString("C2", new CultureInfo("es-MX"));
            // Singular only for exactly one item: 1 gives "1 artículo", 3 gives "3 artículos".
            string articulosStr = totalArticulos == 1 ? "1 artículo" : $"{totalArticulos} artículos";

            // Retornar al estado estándar en modo venta
            _lblTituloEstado?.SetText("TOTAL A PAGAR", TextView.BufferType.Normal);
            // The title text and colour are reset here because MostrarCobro and MostrarBienvenida
            // change both.
            _lblTituloEstado?.SetTextColor(Color.ParseColor("#94A3B8"));

            _lblGranTotal.SetText(totalStr, TextView.BufferType.Normal);
            _lblGranTotal.SetTextColor(Color.ParseColor("#22C55E"));

            if (_lblArticulos != null)
            {
                _lblArticulos.Text = articulosStr;
                // A zero or negative count hides the line instead of showing "0 artículos".
                _lblArticulos.Visibility = totalArticulos > 0 ? ViewStates.Visible : ViewStates.Gone;
            }

            // Hides any payment row left from a previous MostrarCobro.
            if (_layoutCambio != null)
                _layoutCambio.Visibility = ViewStates.Gone;
        }

        public void MostrarCobro(decimal total, decimal pagoCon, decimal cambio)
        {
            RestaurarVistaVenta(); // Asegurar que se muestra la vista de total

            if (_lblGranTotal == null) return;

            // Same title label as in the total view; only its text and colour change to mark the
            // completed sale.
            _lblTituloEstado?.SetText("¡VENTA COMPLETADA!", TextView.BufferType.Normal);
            _lblTituloEstado?.SetTextColor(Color.ParseColor("#38BDF8"));

            _lblGranTotal.SetText(total.ToString("C2", new CultureInfo("es-MX")), TextView.BufferType.Normal);
            _lblGranTotal.SetTextColor(Color.ParseColor("#FFFFFF"));

            // The item count is hidden so the payment row sits right below the total.
            if (_lblArticulos != null) _lblArticulos.Visibility = ViewStates.Gone;

            // The row becomes visible only if all three views exist; the amounts are shown as
            // given, and nothing here computes change from the total.
            if (_layoutCambio != null && _lblPagoCon != null && _lblCambio != null)
            {
                _lblPagoCon.Text = $"Pagó con: {pagoCon.ToString("C2", new CultureInfo("es-MX"))}";
                _lblCambio.Text = $"Su Cambio: {cambio.ToString("C2", new CultureInfo("es-MX"))}";
                _layoutCambio.Visibility = ViewStates.Visible;
            }
        }

        public void MostrarBienvenida()
        {
            // The greeting reuses the total card with a zero amount instead of a separate layout.
            RestaurarVistaVenta(); // Asegurar que se muestra la vista de total

            if (_lblGranTotal == null) return;

            // Actualizar nombre empresarial dinámico
            var nombreEmpresa = Preferences.Default.Get("TicketTitulo", "");
            // Same fallback as in OnCreate, read again so a changed title reaches the header
            // without rebuilding the presentation.
            if (string.IsNullOrWhiteSpace(nombreEmpresa))
            {
                nombreEmpresa = Preferences.Default.Get("EMPRESA", "SAPyMEs POS");
            }
            // ToUpper uses the current culture here as in OnCreate.
            _lblEmpresa?.SetText(nombreEmpresa.ToUpper(), TextView.BufferType.Normal);

            _lblTituloEstado?.SetText("BIENVENIDO", TextView.BufferType.Normal);
            _lblTituloEstado?.SetTextColor(Color.ParseColor("#38BDF8"));
            
            // A literal string, not formatted through es-MX like the other amounts.
            _lblGranTotal.SetText("$0.00", TextView.BufferType.Normal);
            _lblGranTotal.SetTextColor(Color.ParseColor("#22C55E"));

            if (_lblArticulos != null)
            {
                _lblArticulos.Text = "¡Es un placer atenderle!";
                _lblArticulos.Visibility = ViewStates.Visible;
            }

            if (_layoutCambio != null)
                _layoutCambio.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Oculta la vista de venta y muestra la publicidad web, cargando la URL solo si cambió.
        /// </summary>
        public void MostrarPublicidadWeb(string url)
        {
            // The flag changes even when the views are not built yet.
            _modoPublicidad = true;
            if (_layoutModoVenta != null)
            {
                _layoutModoVenta.Visibility = ViewStates.Gone;
            }
            if (_webView != null)
            {
                _webView.Visibility = ViewStates.Visible;
                // Loads only when the URL is non-blank and differs from the last one loaded; a
                // blank URL just reveals whatever page the WebView already has.
                if (!string.IsNullOrWhiteSpace(url) && _currentLoadedUrl != url)
                {
                    _currentLoadedUrl = url;
                    // The URL is recorded before the load starts, so a repeated call with the same
                    // URL does not reload a page that failed or is still loading.
                    _webView.LoadUrl(url);
                }
            }
        }

        /// <summary>
        /// Oculta el WebView y muestra los materiales gráficos locales nativos en Android.
        /// </summary>
        public void MostrarModoVenta()
        {
            // Only visibility changes; the WebView keeps its page, so returning to advertising
            // with the same URL shows it without reloading.
            _modoPublicidad = false;
            if (_webView != null)
            {
                _webView.Visibility = ViewStates.Gone;
            }
            if (_layoutModoVenta != null)
            {
                _layoutModoVenta.Visibility = ViewStates.Visible;
            }
        }

        protected override void OnStop()
        {
            base.OnStop();
            try
            {
                // Exceptions from Destroy are swallowed so stopping the presentation does not
                // throw.
                _webView?.Destroy();
            }
            catch {}
        }
    }
}
