/*
 * Builds the sales page's layout in code: a three-row, two-column grid with product lines,
 * products and a scanner bar on the left, and the total, cart and checkout buttons on the right,
 * plus two full-page overlays. The fields keep controls that the page's other methods change.
 */
using MauiApp6.Models;
using Microsoft.Maui.Controls.Shapes;
using CommunityToolkit.Maui.Converters;

using MauiApp6.Services;
using MauiApp6.Controls;
using MauiApp6.ViewModels;

namespace MauiApp6;

public partial class VentasPage : ContentPage
{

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

    /// <summary>
    /// Both overlays span all three rows and both columns. The catalog overlay's ZIndex of 1000
    /// puts it above the processing overlay at 999.
    /// </summary>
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
        BtnCobrar = BotonMenu("Cobrar", "#F0FFF4", "#10B981", "\uEF63", OnCobrarTapped, true);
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
        overlayCatalogo.SetBinding(VisualElement.IsVisibleProperty, nameof(VentasTouchViewModel.IsLoading));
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
