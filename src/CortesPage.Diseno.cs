/*
 * Builds the whole cash-cut screen in code: a header, a date picker with a query button, and a
 * results section. The results section holds six summary cards, a grand-total banner, a movements
 * list and a print button. InitializeComponent creates every control and assigns the fields that
 * the rest of the partial class updates. It also hooks date selection, the query button and the
 * print button to the page's handlers. The results section starts hidden, with totals showing
 * "$0.00" or "0".
 */
using System.Text.Json;
using Microsoft.Maui.Graphics.Platform;
using Microsoft.Maui.Storage;
using MauiApp6.Controls;
using Microsoft.Maui.Devices;
using Color = Microsoft.Maui.Graphics.Color;
using Colors = Microsoft.Maui.Graphics.Colors;
using RoundRectangle = Microsoft.Maui.Controls.Shapes.RoundRectangle;

namespace MauiApp6;

public partial class CortesPage : ContentPage
{
    /// <summary>
    /// These fields are null until InitializeComponent assigns them.
    /// </summary>
    private DatePicker DpFecha;
    private VerticalStackLayout SlResultados;
    private Label LblTotalVentasContado;
    private Label LblTotalVentasCredito;
    private Label LblTotalAbonosCredito;
    private Label LblNumeroNotas;
    private Label LblTotalIngresos;
    private Label LblTotalRetiros;
    private Label LblGranTotal;
    private CollectionView CvMovimientos;
    private MenuButton BtnImprimir;

    private void InitializeComponent()
    {
        NavigationPage.SetHasNavigationBar(this, false);
        BackgroundColor = Color.FromArgb("#F4F6F8");

        // Encabezado
        var headerTitles = new VerticalStackLayout
        {
            Spacing = 0,
            VerticalOptions = LayoutOptions.Center
        };
        headerTitles.Add(new Label
        {
            Text = "Corte de caja",
            FontSize = 18,
            FontAttributes = FontAttributes.Bold,
            TextColor = Colors.White
        });
        headerTitles.Add(new Label
        {
            Text = "Consulta los ingresos del periodo",
            FontSize = 12,
            TextColor = Color.FromArgb("#E0F2FE")
        });

        var headerStack = new HorizontalStackLayout
        {
            Padding = new Thickness(20, 15),
            Spacing = 12,
            VerticalOptions = LayoutOptions.Center
        };
        headerStack.Add(new Label
        {
            Text = "\uEF63",
            FontFamily = "MaterialIcons",
            FontSize = 28,
            TextColor = Colors.White,
            VerticalOptions = LayoutOptions.Center
        });
        headerStack.Add(headerTitles);

        var header = new Border
        {
            BackgroundColor = Color.FromArgb("#3F51B5"),
            StrokeThickness = 0,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(15, 15, 0, 0) },
            Content = headerStack
        };

        // Selección de fecha
        DpFecha = new DatePicker
        {
            Format = "dd MMM yyyy",
            TextColor = Color.FromArgb("#111827"),
            BackgroundColor = Colors.Transparent,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Center
        };
        DpFecha.DateSelected += OnFechaSelected;

        var fechaBorder = new Border
        {
            Stroke = new SolidColorBrush(Color.FromArgb("#E5E7EB")),
            StrokeThickness = 1,
            BackgroundColor = Color.FromArgb("#F9FAFB"),
            Padding = new Thickness(10, 0),
            HeightRequest = 40,
            VerticalOptions = LayoutOptions.Center,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(8) },
            Content = DpFecha
        };

        var btnConsultas = new Button
        {
            Text = "Consultas Corte",
            BackgroundColor = Color.FromArgb("#3F51B5"),
            TextColor = Colors.White,
            HeightRequest = 40,
            CornerRadius = 8,
            Padding = new Thickness(15, 0),
            FontAttributes = FontAttributes.Bold,
            FontSize = 14,
            VerticalOptions = LayoutOptions.Center
        };
        btnConsultas.Clicked += OnConsultasCorteClicked;

        var fechaGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            },
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto)
            },
            RowSpacing = 6,
            ColumnSpacing = 15
        };
        fechaGrid.Add(new Label
        {
            Text = "Fecha de elaboración",
            FontSize = 14,
            FontAttributes = FontAttributes.Bold,
            TextColor = Color.FromArgb("#4B5563"),
            VerticalOptions = LayoutOptions.Center
        }, 0, 0);
        fechaGrid.Add(fechaBorder, 0, 1);
        fechaGrid.Add(btnConsultas, 1, 1);

        // Resultados
        LblTotalVentasContado = CrearLabelValor("$0.00");
        LblTotalVentasCredito = CrearLabelValor("$0.00");
        LblTotalAbonosCredito = CrearLabelValor("$0.00");
        LblNumeroNotas = CrearLabelValor("0");
        LblTotalIngresos = CrearLabelValor("$0.00");
        LblTotalRetiros = CrearLabelValor("$0.00");

        SlResultados = new VerticalStackLayout
        {
            IsVisible = false,
            Spacing = 15
        };
        SlResultados.Add(new BoxView
        {
            HeightRequest = 1,
            Color = Color.FromArgb("#E5E7EB"),
            Margin = new Thickness(0, 5)
        });
        SlResultados.Add(new Label
        {
            Text = "Resumen de operaciones",
            FontSize = 14,
            FontAttributes = FontAttributes.Bold,
            TextColor = Color.FromArgb("#4B5563")
        });
        SlResultados.Add(CrearTarjetaResumen("#F0F9FF", "#E0F2FE", "#BAE6FD", "\uE8CC", "#0284C7", "Ventas de contado (Efectivo)", LblTotalVentasContado));
        SlResultados.Add(CrearTarjetaResumen("#FFFBEB", "#FEF3C7", "#FDE68A", "\uF041", "#D97706", "Ventas a crédito", LblTotalVentasCredito));
        SlResultados.Add(CrearTarjetaResumen("#FDF4FF", "#F5E6FA", "#F3D5FA", "\uE145", "#A21CAF", "Abonos a crédito (+)", LblTotalAbonosCredito));
        SlResultados.Add(CrearTarjetaResumen("#ECFDF5", "#D1FAE5", "#A7F3D0", "\uE24A", "#059669", "Número de notas", LblNumeroNotas));
        SlResultados.Add(CrearTarjetaResumen("#ECFDF5", "#D1FAE5", "#A7F3D0", "\uE145", "#059669", "Total ingresos (+)", LblTotalIngresos));
        SlResultados.Add(CrearTarjetaResumen("#FEF2F2", "#FEE2E2", "#FECACA", "\uE15B", "#DC2626", "Total retiros (-)", LblTotalRetiros));

        // Gran total
        LblGranTotal = new Label
        {
            Text = "$0.00",
            FontSize = 36,
            FontAttributes = FontAttributes.Bold,
            TextColor = Colors.White,
            HorizontalOptions = LayoutOptions.Center
        };

        var granTotalStack = new VerticalStackLayout
        {
            Spacing = 5,
            HorizontalOptions = LayoutOptions.Center
        };
        granTotalStack.Add(new Label
        {
            Text = "GRAN TOTAL EN CAJA",
            FontSize = 13,
            TextColor = Color.FromArgb("#E0F2FE"),
            FontAttributes = FontAttributes.Bold,
            HorizontalOptions = LayoutOptions.Center
        });
        granTotalStack.Add(LblGranTotal);

        SlResultados.Add(new Border
        {
            BackgroundColor = Color.FromArgb("#3F51B5"),
            StrokeThickness = 0,
            Padding = new Thickness(20),
            Margin = new Thickness(0, 10, 0, 0),
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(15) },
            Shadow = new Shadow
            {
                Brush = new SolidColorBrush(Color.FromArgb("#3F51B5")),
                Offset = new Point(0, 4),
                Opacity = 0.3f,
                Radius = 8
            },
            Content = granTotalStack
        });

        // Detalle de movimientos
        var encabezadoTabla = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(100)),
                new ColumnDefinition(new GridLength(100)),
                new ColumnDefinition(GridLength.Star)
            },
            Padding = new Thickness(10, 5),
            BackgroundColor = Color.FromArgb("#F3F4F6")
        };
        encabezadoTabla.Add(CrearLabelEncabezado("Tipo"), 0);
        encabezadoTabla.Add(CrearLabelEncabezado("Monto"), 1);
        encabezadoTabla.Add(CrearLabelEncabezado("Observaciones"), 2);

        CvMovimientos = new CollectionView
        {
            HeightRequest = 180,
            ItemTemplate = new DataTemplate(() => new MovimientoTemplate().LoadDataTemplate()),
            EmptyView = new Label
            {
                Text = "No hay movimientos de caja pendientes",
                HorizontalTextAlignment = Microsoft.Maui.TextAlignment.Center,
                TextColor = Colors.Gray,
                Margin = new Thickness(0, 30)
            }
        };

        var tablaStack = new VerticalStackLayout { Spacing = 10 };
        tablaStack.Add(encabezadoTabla);
        tablaStack.Add(CvMovimientos);

        var movimientosStack = new VerticalStackLayout
        {
            Spacing = 10,
            Margin = new Thickness(0, 15, 0, 0)
        };
        movimientosStack.Add(new Label
        {
            Text = "Detalle de movimientos de caja",
            FontSize = 14,
            FontAttributes = FontAttributes.Bold,
            TextColor = Color.FromArgb("#4B5563")
        });
        movimientosStack.Add(new Border
        {
            Stroke = new SolidColorBrush(Color.FromArgb("#E5E7EB")),
            StrokeThickness = 1,
            BackgroundColor = Colors.White,
            Padding = new Thickness(10),
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(12) },
            Content = tablaStack
        });
        SlResultados.Add(movimientosStack);

        // Botón de impresión
        BtnImprimir = new MenuButton
        {
            Margin = new Thickness(0, 10, 0, 0)
        };
        BtnImprimir.SetValue(MenuButton.ButtonTextProperty, "Realizar e imprimir corte");
        BtnImprimir.SetValue(MenuButton.CardBackgroundColorProperty, Color.FromArgb("#E8EAF6"));
        BtnImprimir.SetValue(MenuButton.PrimaryColorProperty, Color.FromArgb("#3F51B5"));
        BtnImprimir.SetValue(MenuButton.IconGlyphProperty, "\uE24A");
        BtnImprimir.Tapped += OnPrintCorteClicked;
        SlResultados.Add(BtnImprimir);

        var contenido = new VerticalStackLayout
        {
            Padding = new Thickness(20, 25, 20, 25),
            Spacing = 25,
            BackgroundColor = Colors.White
        };
        contenido.Add(fechaGrid);
        contenido.Add(SlResultados);

        var mainGrid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star)
            }
        };
        mainGrid.Add(header, 0, 0);
        mainGrid.Add(new ScrollView { Content = contenido }, 0, 1);

        Content = new Border
        {
            BackgroundColor = Colors.White,
            StrokeThickness = 0,
            Margin = new Thickness(15, 10),
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(15) },
            Shadow = new Shadow
            {
                Brush = Brush.Black,
                Offset = new Point(0, 4),
                Radius = 10,
                Opacity = 0.08f
            },
            Content = mainGrid
        };
    }

    /// <summary>
    /// Shared bold style for the six summary value labels; the caller passes the initial text.
    /// </summary>
    private static Label CrearLabelValor(string texto) => new Label
    {
        Text = texto,
        FontSize = 20,
        FontAttributes = FontAttributes.Bold,
        TextColor = Color.FromArgb("#111827")
    };

    private static Label CrearLabelEncabezado(string texto) => new Label
    {
        Text = texto,
        FontAttributes = FontAttributes.Bold,
        FontSize = 12,
        TextColor = Color.FromArgb("#374151")
    };

    /// <summary>
    /// Color.FromArgb parses the hex strings, which are, in order, the card fill, card border,
    /// icon-circle fill and glyph colour.
    /// </summary>
    private static Border CrearTarjetaResumen(string fondo, string borde, string fondoIcono, string icono, string colorIcono, string titulo, Label valor)
    {
        // The corner radius of 23 is half the 46 size, so the icon background is a circle.
        var iconoBorder = new Border
        {
            BackgroundColor = Color.FromArgb(fondoIcono),
            WidthRequest = 46,
            HeightRequest = 46,
            StrokeThickness = 0,
            VerticalOptions = LayoutOptions.Center,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(23) },
            Content = new Label
            {
                Text = icono,
                FontFamily = "MaterialIcons",
                FontSize = 22,
                TextColor = Color.FromArgb(colorIcono),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            }
        };

        var textos = new VerticalStackLayout
        {
            Margin = new Thickness(15, 0, 0, 0),
            VerticalOptions = LayoutOptions.Center
        };
        textos.Add(new Label
        {
            Text = titulo,
            FontSize = 12,
            FontAttributes = FontAttributes.Bold,
            TextColor = Color.FromArgb("#6B7280")
        });
        // The label is added itself, not a copy, so text later set through its field shows in this
        // card; a view can have only one parent.
        textos.Add(valor);

        // The Auto column sizes to the icon; the Star column gives the remaining width to the
        // texts.
        var grid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star)
            }
        };
        grid.Add(iconoBorder, 0);
        grid.Add(textos, 1);

        return new Border
        {
            BackgroundColor = Color.FromArgb(fondo),
            Stroke = new SolidColorBrush(Color.FromArgb(borde)),
            StrokeThickness = 1,
            Padding = new Thickness(15),
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(12) },
            Content = grid
        };
    }
}
