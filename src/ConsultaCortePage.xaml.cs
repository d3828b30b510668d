/*
 * Shows one stored cash-register closing (Cortes) as read-only and lets it be reprinted. The
 * constructor builds the whole UI in code through InitializeComponent, then fills the header and
 * summary labels from the closing's stored values. OnAppearing loads that closing's movements from
 * App.Database into _movimientos, which both feeds the list and goes to the ticket service on
 * reprint. The reprint path reads the printer name, connection flag and paper size from
 * Preferences and resolves the matching print service from the handler's service provider.
 */
using System.Diagnostics.CodeAnalysis;
using MauiApp6.Controls;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using MauiApp6.Models;
using MauiApp6.Services;

namespace MauiApp6;

public partial class ConsultaCortePage : ContentPage
{
    private readonly Cortes _corte;
    /// <summary>
    /// Starts empty, so a reprint tapped before OnAppearing finishes loading sends an empty list
    /// instead of null.
    /// </summary>
    private List<Movimientos> _movimientos = new();
    private Label LblTitulo, LblSubtitulo, LblTotalVentasContado, LblTotalVentasCredito, LblTotalAbonosCredito, LblNumeroNotas, LblTotalIngresos, LblTotalRetiros, LblGranTotal;
    private CollectionView CvMovimientos;
    private MenuButton BtnReimprimir;

    public ConsultaCortePage(Cortes corte)
    {
        InitializeComponent();
        // Must run after InitializeComponent, which creates CvMovimientos, and it replaces the
        // inline three-label template built there with MovimientoTemplate's.
        CvMovimientos.ItemTemplate = new DataTemplate(() => new MovimientoTemplate().LoadDataTemplate());
        _corte = corte;
        LblTitulo.Text = $"Corte del {corte.DiaCorte:dd/MM/yyyy}";
        LblSubtitulo.Text = $"Realizado el {corte.FechaHora:dd/MM/yyyy HH:mm}";
        LblTotalVentasContado.Text = corte.TotalVentasContado.ToString("C");
        LblTotalVentasCredito.Text = corte.TotalVentasCredito.ToString("C");
        LblTotalAbonosCredito.Text = corte.TotalAbonosCredito.ToString("C");
        LblNumeroNotas.Text = corte.NumeroNotas.ToString();
        LblTotalIngresos.Text = corte.TotalIngresos.ToString("C");
        LblTotalRetiros.Text = corte.TotalRetiros.ToString("C");
        LblGranTotal.Text = corte.GranTotal.ToString("C");
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Runs on every appearance, so returning to the page queries this IdCorte's movements
        // again.
        CvMovimientos.ItemsSource = _movimientos = await App.Database.GetMovimientosPorCorteAsync(_corte.IdCorte);
    }

    private async void OnBackTapped(object? sender, TappedEventArgs e) => await Navigation.PopAsync();

    // The closing is printed again with its stored totals, on the printer and paper size CortesPage uses.
    private async void OnReimprimirClicked(object? sender, EventArgs e)
    {
        string printerName = Preferences.Default.Get("ImpresoraGuardada", string.Empty);
        if (!Preferences.Default.Get("ImpresoraConectada", false) || string.IsNullOrEmpty(printerName))
        {
            await DisplayAlert("Aviso", "No hay una impresora conectada.", "OK");
            return;
        }
        try
        {
            // Bluetooth connect permission is requested only when the OS major version is 12 or
            // later, and earlier versions go straight to printing.
            if (DeviceInfo.Version.Major >= 12 && await Permissions.RequestAsync<BluetoothConnectPermission>() != PermissionStatus.Granted)
            {
                await DisplayAlert("Permiso Denegado", "Se requiere permiso de Bluetooth para imprimir el corte.", "OK");
                return;
            }
            // Any stored size other than "58mm", including the "80mm" default, selects
            // ServicioImpresionTickets.
            var servicio = Preferences.Default.Get("TamanoPapel", "80mm") == "58mm"
                ? Handler.MauiContext.Services.GetService<ServicioImpresionTickets58mm>()
                : Handler.MauiContext.Services.GetService<ServicioImpresionTickets>();
            await servicio.ImprimirCorteAsync(printerName, _corte.DiaCorte, _corte.TotalVentas, _corte.NumeroNotas, _corte.TotalIngresos,
                _corte.TotalRetiros, _corte.GranTotal, _movimientos, _corte.TotalAbonos, _corte.TotalVentasContado, _corte.TotalVentasCredito, _corte.TotalAbonosCredito);
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error de Impresión", "No se pudo reimprimir el corte: " + ex.Message, "Aceptar");
        }
    }

    /// <summary>
    /// Tells nullable analysis that InitializeComponent assigns all these fields, so the
    /// constructor uses them without warnings.
    /// </summary>
    [MemberNotNull(nameof(LblTitulo), nameof(LblSubtitulo), nameof(LblTotalVentasContado), nameof(LblTotalVentasCredito), nameof(LblTotalAbonosCredito), nameof(LblNumeroNotas), nameof(LblTotalIngresos), nameof(LblTotalRetiros), nameof(LblGranTotal), nameof(CvMovimientos), nameof(BtnReimprimir))]
    private void InitializeComponent()
    {
        NavigationPage.SetHasNavigationBar(this, false);
        BackgroundColor = Color.FromArgb("#F4F6F8");

        // Header
        var backIcon = new Label
        {
            Text = "\uE5C4",
            FontFamily = "MaterialIcons",
            FontSize = 26,
            TextColor = Colors.White,
            VerticalOptions = LayoutOptions.Center
        };
        var backTap = new TapGestureRecognizer();
        backTap.Tapped += OnBackTapped;
        backIcon.GestureRecognizers.Add(backTap);
        Grid.SetColumn(backIcon, 0);

        LblTitulo = new Label
        {
            Text = "Detalle de corte",
            FontSize = 18,
            FontAttributes = FontAttributes.Bold,
            TextColor = Colors.White
        };
        LblSubtitulo = new Label
        {
            Text = "Resumen de arqueo",
            FontSize = 12,
            TextColor = Color.FromArgb("#E0F2FE")
        };
        var titleStack = new VerticalStackLayout
        {
            Spacing = 0,
            VerticalOptions = LayoutOptions.Center,
            Children = { LblTitulo, LblSubtitulo }
        };
        Grid.SetColumn(titleStack, 1);

        var headerGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star)
            },
            Padding = new Thickness(20, 15),
            ColumnSpacing = 12,
            VerticalOptions = LayoutOptions.Center,
            Children = { backIcon, titleStack }
        };

        var headerBorder = new Border
        {
            BackgroundColor = Color.FromArgb("#3F51B5"),
            StrokeThickness = 0,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(15, 15, 0, 0) },
            Content = headerGrid
        };
        Grid.SetRow(headerBorder, 0);

        // Summary cards
        Label CreateValueLabel(string text) => new Label
        {
            Text = text,
            FontSize = 20,
            FontAttributes = FontAttributes.Bold,
            TextColor = Color.FromArgb("#111827")
        };

        Border CreateSummaryCard(string background, string stroke, string iconBackground, string glyph, string iconColor, string caption, Label valueLabel)
        {
            var iconBorder = new Border
            {
                BackgroundColor = Color.FromArgb(iconBackground),
                WidthRequest = 46,
                HeightRequest = 46,
                StrokeThickness = 0,
                VerticalOptions = LayoutOptions.Center,
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(23) },
                Content = new Label
                {
                    Text = glyph,
                    FontFamily = "MaterialIcons",
                    FontSize = 22,
                    TextColor = Color.FromArgb(iconColor),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                }
            };
            Grid.SetColumn(iconBorder, 0);

            var textStack = new VerticalStackLayout
            {
                Margin = new Thickness(15, 0, 0, 0),
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    new Label
                    {
                        Text = caption,
                        FontSize = 12,
                        FontAttributes = FontAttributes.Bold,
                        TextColor = Color.FromArgb("#6B7280")
                    },
                    valueLabel
                }
            };
            Grid.SetColumn(textStack, 1);

            return new Border
            {
                BackgroundColor = Color.FromArgb(background),
                Stroke = new SolidColorBrush(Color.FromArgb(stroke)),
                StrokeThickness = 1,
                Padding = new Thickness(15),
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(12) },
                Content = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition(GridLength.Auto),
                        new ColumnDefinition(GridLength.Star)
                    },
                    Children = { iconBorder, textStack }
                }
            };
        }

        var sectionTitle = new Label
        {
            Text = "Resumen de operaciones",
            FontSize = 14,
            FontAttributes = FontAttributes.Bold,
            TextColor = Color.FromArgb("#4B5563")
        };

        LblTotalVentasContado = CreateValueLabel("$0.00");
        var cashSalesCard = CreateSummaryCard("#F0F9FF", "#E0F2FE", "#BAE6FD", "\uE8CC", "#0284C7", "Ventas de contado (Efectivo)", LblTotalVentasContado);

        LblTotalVentasCredito = CreateValueLabel("$0.00");
        var creditSalesCard = CreateSummaryCard("#FFFBEB", "#FEF3C7", "#FDE68A", "\uF041", "#D97706", "Ventas a crédito", LblTotalVentasCredito);

        LblTotalAbonosCredito = CreateValueLabel("$0.00");
        var creditPaymentsCard = CreateSummaryCard("#FDF4FF", "#F5E6FA", "#F3D5FA", "\uE145", "#A21CAF", "Abonos a crédito (+)", LblTotalAbonosCredito);

        LblNumeroNotas = CreateValueLabel("0");
        var ticketCountCard = CreateSummaryCard("#ECFDF5", "#D1FAE5", "#A7F3D0", "\uE24A", "#059669", "Número de notas", LblNumeroNotas);

        LblTotalIngresos = CreateValueLabel("$0.00");
        var incomeCard = CreateSummaryCard("#ECFDF5", "#D1FAE5", "#A7F3D0", "\uE145", "#059669", "Total ingresos (+)", LblTotalIngresos);

        LblTotalRetiros = CreateValueLabel("$0.00");
        var withdrawalsCard = CreateSummaryCard("#FEF2F2", "#FEE2E2", "#FECACA", "\uE15B", "#DC2626", "Total retiros (-)", LblTotalRetiros);

        // Grand total
        LblGranTotal = new Label
        {
            Text = "$0.00",
            FontSize = 36,
            FontAttributes = FontAttributes.Bold,
            TextColor = Colors.White,
            HorizontalOptions = LayoutOptions.Center
        };
        var grandTotalBorder = new Border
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
                Radius = 8f
            },
            Content = new VerticalStackLayout
            {
                Spacing = 5,
                HorizontalOptions = LayoutOptions.Center,
                Children =
                {
                    new Label
                    {
                        Text = "GRAN TOTAL EN CAJA",
                        FontSize = 13,
                        TextColor = Color.FromArgb("#E0F2FE"),
                        FontAttributes = FontAttributes.Bold,
                        HorizontalOptions = LayoutOptions.Center
                    },
                    LblGranTotal
                }
            }
        };

        // Movements
        Label CreateColumnHeader(string text, int column)
        {
            var header = new Label
            {
                Text = text,
                FontAttributes = FontAttributes.Bold,
                FontSize = 12,
                TextColor = Color.FromArgb("#374151")
            };
            Grid.SetColumn(header, column);
            return header;
        }

        var movementsHeader = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(100)),
                new ColumnDefinition(new GridLength(100)),
                new ColumnDefinition(GridLength.Star)
            },
            Padding = new Thickness(10, 5),
            BackgroundColor = Color.FromArgb("#F3F4F6"),
            Children =
            {
                CreateColumnHeader("Tipo", 0),
                CreateColumnHeader("Monto", 1),
                CreateColumnHeader("Observaciones", 2)
            }
        };

        CvMovimientos = new CollectionView
        {
            HeightRequest = 180,
            ItemTemplate = new DataTemplate(() =>
            {
                var tipoLabel = new Label();
                Grid.SetColumn(tipoLabel, 0);
                tipoLabel.SetBinding(Label.TextProperty, new Binding("Tipo"));

                var montoLabel = new Label();
                Grid.SetColumn(montoLabel, 1);
                montoLabel.SetBinding(Label.TextProperty, new Binding("Monto"));

                var observacionesLabel = new Label();
                Grid.SetColumn(observacionesLabel, 2);
                observacionesLabel.SetBinding(Label.TextProperty, new Binding("Observaciones"));

                return new Grid { Children = { tipoLabel, montoLabel, observacionesLabel } };
            }),
            EmptyView = new Label
            {
                Text = "No hubo movimientos registrados en este corte",
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Colors.Gray,
                Margin = new Thickness(0, 30)
            }
        };

        var movementsBorder = new Border
        {
            Stroke = new SolidColorBrush(Color.FromArgb("#E5E7EB")),
            StrokeThickness = 1,
            BackgroundColor = Colors.White,
            Padding = new Thickness(10),
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(12, 12, 12, 12) },
            Content = new VerticalStackLayout
            {
                Spacing = 10,
                Children = { movementsHeader, CvMovimientos }
            }
        };

        var movementsStack = new VerticalStackLayout
        {
            Spacing = 10,
            Margin = new Thickness(0, 15, 0, 0),
            Children =
            {
                new Label
                {
                    Text = "Detalle de movimientos de caja",
                    FontSize = 14,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.FromArgb("#4B5563")
                },
                movementsBorder
            }
        };

        // Reprint button
        BtnReimprimir = new MenuButton();
        BtnReimprimir.SetValue(MenuButton.ButtonTextProperty, "Reimprimir corte");
        BtnReimprimir.SetValue(MenuButton.CardBackgroundColorProperty, Color.FromArgb("#E8EAF6"));
        BtnReimprimir.SetValue(MenuButton.PrimaryColorProperty, Color.FromArgb("#3F51B5"));
        BtnReimprimir.SetValue(MenuButton.IconGlyphProperty, "\uE24A");
        BtnReimprimir.Tapped += OnReimprimirClicked;
        BtnReimprimir.Margin = new Thickness(0, 10, 0, 0);

        var contentStack = new VerticalStackLayout
        {
            Spacing = 15,
            Children =
            {
                sectionTitle,
                cashSalesCard,
                creditSalesCard,
                creditPaymentsCard,
                ticketCountCard,
                incomeCard,
                withdrawalsCard,
                grandTotalBorder,
                movementsStack,
                BtnReimprimir
            }
        };

        var mainStack = new VerticalStackLayout
        {
            Padding = new Thickness(20, 25, 20, 25),
            Spacing = 25,
            BackgroundColor = Colors.White,
            Children = { contentStack }
        };

        var scrollView = new ScrollView { Content = mainStack };
        Grid.SetRow(scrollView, 1);

        var rootGrid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star)
            },
            Children = { headerBorder, scrollView }
        };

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
                Radius = 10f,
                Opacity = 0.08f
            },
            Content = rootGrid
        };
    }
}
