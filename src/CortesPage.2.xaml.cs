using System.Collections.ObjectModel;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Maui.Graphics.Platform;
using Microsoft.Maui.Storage;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using QuestPDF.Drawing;
using MauiApp6.Controls;
using Microsoft.Maui.Devices;
using Color = Microsoft.Maui.Graphics.Color;
using Colors = Microsoft.Maui.Graphics.Colors;
using RoundRectangle = Microsoft.Maui.Controls.Shapes.RoundRectangle;

namespace MauiApp6;

public partial class CortesPage : ContentPage
{
    private string _backendAddress;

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

    public ObservableCollection<CorteEntry> CorteItems { get; set; } = new();
    public CorteSummary CurrentCorteSummary { get; set; }

    public CortesPage()
    {
        InitializeComponent();

        // The null checks are needed because the controls are created in InitializeComponent; the
        // picker starts on today's date.
        if (DpFecha != null) DpFecha.Date = DateTime.Now;

        if (CvMovimientos != null) CvMovimientos.ItemsSource = CorteItems;

        // The Android emulator reaches the host machine through 10.0.2.2. Other platforms use
        // localhost on the same port.
        _backendAddress = DevicePlatform.Android == DeviceInfo.Current.Platform ? "http://10.0.2.2:5205" : "http://localhost:5205";

        // QuestPDF needs a license type set before a document is generated; this is set once per
        // page instance.
        QuestPDF.Settings.License = QuestPDF.Infrastructure.LicenseType.Community;
    }

    /// <summary>
    /// Builds the whole UI in code. The fields used later (the picker, the labels, the list and the
    /// print button) are assigned here, so it must run before the constructor touches them.
    /// </summary>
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
    /// One summary card: a round icon on the left, then the title over the given value label. The
    /// caller keeps that label so it can update the text later.
    /// </summary>
    private static Border CrearTarjetaResumen(string fondo, string borde, string fondoIcono, string icono, string colorIcono, string titulo, Label valor)
    {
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
        textos.Add(valor);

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

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // The source is reassigned on every appearance so the view is bound to the same CorteItems
        // collection.
        if (CvMovimientos != null)
            CvMovimientos.ItemsSource = CorteItems;

        // The load is started without awaiting; LoadDataFromUrl reports its own errors in an
        // alert.
        _ = CargarMovimientosActualAsync();
    }

    private async Task CargarMovimientosActualAsync()
    {
        // Nothing loads until a branch and user id above zero are set.
        if (CurrentUser.Sucursal <= 0 || CurrentUser.Id <= 0) return;

        // When the full name is blank, it is filled in from the part of the email before '@'. This
        // writes to the shared CurrentUser.
        if (string.IsNullOrWhiteSpace(CurrentUser.NombreCompleto) && !string.IsNullOrWhiteSpace(CurrentUser.Email))
        {
            CurrentUser.NombreCompleto = CurrentUser.Email.Split('@')[0];
        }

        // The current load always uses today's device date, not the picker date, and calls the
        // "actual" endpoint.
        var url = $"{_backendAddress}/api/cortes/unificado/actual?fecha={DateTime.Now:yyyy-MM-dd}&sucursal={CurrentUser.Sucursal}&usuario={CurrentUser.Id}";

        await LoadDataFromUrl(url);
    }

    private async Task LoadDataFromUrl(string url)
    {
        try
        {
            // Each request creates and disposes its own client, with a 30-second timeout instead
            // of the default.
            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
            // Network, timeout and JSON errors all end in the catch block and are shown as an
            // alert with the exception message.
            var result = await client.GetFromJsonAsync<CorteDataWrapper>(url);

            // The list is cleared before the summary check, so a response without a summary leaves
            // the list empty while the previous totals and labels remain on screen.
            CorteItems.Clear();

            var summary = result?.Summary;
            var movimientos = result?.Movimientos;

            // With no summary, CurrentCorteSummary keeps its earlier value (or stays null), and
            // the print button still refers to that earlier data.
            if (summary != null)
            {
                decimal efectivoTotal = 0, transTier3 = 0, transTravies = 0, totalCreditoValor = 0, abonos = 0;
                int cantidad = 0;
                decimal retirosFinal = 0;

                foreach (var item in summary.items ?? new List<MovimientosCorteDto>())
                {
                    // Items flagged RequiereFactura are dropped entirely, so they add neither to
                    // the note count nor to any payment total.
                    if (item.RequiereFactura) continue;

                    cantidad += item.cantidad;
                    // formaPago is matched by exact string, so a value that differs in case or
                    // spacing from these four is counted in cantidad but in no amount total.
                    if (item.formaPago == "Efectivo") efectivoTotal += item.totalRecibido;
                    else if (item.formaPago == "Transferencia Tier 3") transTier3 += item.totalRecibido;
                    else if (item.formaPago == "Transferencia Travies") transTravies += item.totalRecibido;
                    else if (item.formaPago == "Credito")
                    {
                        // Only "Credito" rows are split: notes containing "ABONO" or "Abono" count
                        // as payments on credit, every other credit row counts as a credit sale. A
                        // note in any other casing falls into credit sales.
                        if (item.notas?.Contains("ABONO") == true || item.notas?.Contains("Abono") == true) // Ajusté para capturar ambas variantes
                        {
                            abonos += item.totalRecibido;
                        }
                        else
                        {
                            totalCreditoValor += item.totalRecibido;
                        }
                    }
                }

                // Variables para el cálculo del desglose
                decimal retSal = 0;
                decimal retBilletes = 0;
                decimal retMonedas = 0;

                foreach (var mov in movimientos ?? new List<CorteEntry>())
                {
                    // => INGRESO
                    if (mov.tipo == 1) continue;

                    // 🚀 INTERCEPTOR SILENCIOSO: Si es el comprobante que trae el desglose, lo capturamos y no lo mostramos
                    if (mov.tipo == 2 && mov.Observaciones == "Desglose de Cierre Turno" && mov.monto == 0)
                    {
                        if (mov.id == 1) retSal = mov.total_efectivo_ingresado;
                        if (mov.id == 2) retBilletes = mov.total_efectivo_ingresado;
                        if (mov.id == 3) retMonedas = mov.total_efectivo_ingresado;

                        continue; // Lo saltamos de la lista visible
                    }

                    // A withdrawal counts its monto when positive; a zero monto falls back to
                    // total_efectivo_ingresado. A negative monto adds nothing but the row is still
                    // listed.
                    if (mov.tipo == 3)
                    {
                        if (mov.monto > 0) retirosFinal += mov.monto;
                        else if (mov.monto == 0 && mov.total_efectivo_ingresado > 0) retirosFinal += mov.total_efectivo_ingresado;
                    }

                    CorteItems.Add(mov);
                }

                // NonBilledCount takes the note count. PersonalCount and BilledCount start at
                // zero, and printing overwrites PersonalCount.
                CurrentCorteSummary = new CorteSummary
                {
                    TotalVentasCredito = totalCreditoValor,
                    TotalVentasContado = efectivoTotal,
                    AbonosCredito = abonos,
                    TotalIngresos = summary.totalIngresos,
                    TotalTraspasosTier3 = transTier3,
                    TotalRetiros = retirosFinal,
                    Fecha = summary.fecha,
                    PersonalCount = 0,
                    BilledCount = 0,
                    NonBilledCount = cantidad,
                    SucursalId = summary.sucursalId ?? 0,
                    RetirosSalida = retSal,
                    RetirosBilletes = retBilletes,
                    RetirosMonedas = retMonedas
                };

                if (SlResultados != null) SlResultados.IsVisible = true;
                if (LblTotalVentasContado != null) LblTotalVentasContado.Text = $"${efectivoTotal:N2}";
                if (LblTotalVentasCredito != null) LblTotalVentasCredito.Text = $"${totalCreditoValor:N2}";
                if (LblTotalAbonosCredito != null) LblTotalAbonosCredito.Text = $"${abonos:N2}";
                if (LblTotalIngresos != null) LblTotalIngresos.Text = $"${summary.totalIngresos:N2}";
                if (LblTotalRetiros != null) LblTotalRetiros.Text = $"${retirosFinal:N2}";
                if (LblNumeroNotas != null) LblNumeroNotas.Text = $"{cantidad}";
                // The on-screen grand total is cash sales + "Transferencia Tier 3" + deposits −
                // withdrawals. Credit payments and "Transferencia Travies" are not included.
                // Example: 1,000 cash, 200 Tier 3, 50 deposits, 100 withdrawals gives $1,150.00.
                if (LblGranTotal != null) LblGranTotal.Text = $"${((efectivoTotal + transTier3 + summary.totalIngresos) - retirosFinal):N2}";
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error de Red / Servidor", ex.Message, "OK");
        }
    }

    private async void OnConsultasCorteClicked(object? sender, EventArgs e)
    {
        if (DpFecha == null) return;

        var fecha = DpFecha.Date.ToString("yyyy-MM-dd");
        // The manual query uses the picker date with the plain "unificado" endpoint and the same
        // branch and user.
        var url = $"{_backendAddress}/api/cortes/unificado?fecha={fecha}&sucursal={CurrentUser.Sucursal}&usuario={CurrentUser.Id}";

        await LoadDataFromUrl(url);
    }

    private async void OnPrintCorteClicked(object? sender, EventArgs e)
    {
        // Printing needs a loaded summary; it is set only after a response that includes a
        // summary.
        if (CurrentCorteSummary == null)
        {
            await DisplayAlert("Aviso", "Primero presiona 'Buscar' para cargar los datos del corte.", "OK");
            return;
        }

        // The logo is copied into memory because the image call takes a byte array. The app
        // package must contain logo_jc.png or this throws before any PDF is made.
        using var logoStream = await FileSystem.OpenAppPackageFileAsync("logo_jc.png");
        using var logoMemory = new MemoryStream();
        await logoStream.CopyToAsync(logoMemory);
        var logoBytes = logoMemory.ToArray();

        // Fecha is not nullable in the DTO, so "N/A" only appears if the summary is built some
        // other way.
        var fechaTexto = CurrentCorteSummary.Fecha?.ToString("dd MMM yyyy") ?? "N/A";
        // PersonalCount becomes the number of listed withdrawals (tipo 3) at print time, and the
        // receipt prints it as the cancelled-invoice count.
        CurrentCorteSummary.PersonalCount = CorteItems.Count(x => x.tipo == 3);

        var document = Document.Create(container =>
        {
            container.Page(page =>
            {
                page.Size(PageSizes.A5);
                page.Margin(20);

                page.Header().Row(row =>
                {
                    row.RelativeColumn(2).Column(col =>
                    {
                        col.Item().Text("FERRETERÍA OBVATO").FontSize(14).SemiBold().FontColor(QuestPDF.Helpers.Colors.Red.Medium);
                        col.Item().Text("Comprobante de Corte").FontSize(16).SemiBold();
                    });

                    row.ConstantColumn(80).Image(logoBytes).FitWidth();
                });

                page.Content().PaddingVertical(10).Column(col =>
                {
                    col.Item().Text($"Fecha: {fechaTexto}").FontSize(12);
                    col.Item().Text("Elaboró: Administracion").FontSize(10).FontColor(QuestPDF.Helpers.Colors.Grey.Darken1);
                    col.Item().LineHorizontal(1).LineColor(QuestPDF.Helpers.Colors.Grey.Lighten2);

                    col.Item().PaddingTop(10).Row(row =>
                    {
                        row.RelativeColumn().Text("Ventas de contado / Efectivo:");
                        row.RelativeColumn().AlignRight().Text(CurrentCorteSummary.TotalVentasContado.ToString("N2"));
                    });
                    col.Item().Row(row =>
                    {
                        row.RelativeColumn().Text("Ventas a crédito:");
                        row.RelativeColumn().AlignRight().Text(CurrentCorteSummary.TotalVentasCredito.ToString("N2"));
                    });
                    col.Item().Row(row =>
                    {
                        row.RelativeColumn().Text("Abonos a crédito (+):");
                        row.RelativeColumn().AlignRight().Text(CurrentCorteSummary.AbonosCredito.ToString("N2"));
                    });

                    col.Item().Row(row =>
                    {
                        row.RelativeColumn().Text("Ingresos en Caja (+):");
                        row.RelativeColumn().AlignRight().Text(CurrentCorteSummary.TotalIngresos.ToString("N2"));
                    });

                    col.Item().Row(row =>
                    {
                        row.RelativeColumn().Text("Retiros de Caja (-):").FontColor(QuestPDF.Helpers.Colors.Red.Medium);
                        row.RelativeColumn().AlignRight().Text(CurrentCorteSummary.TotalRetiros.ToString("N2")).FontColor(QuestPDF.Helpers.Colors.Red.Medium);
                    });

                    col.Item().PaddingTop(5).LineHorizontal(1).LineColor(QuestPDF.Helpers.Colors.Grey.Lighten2);

                    col.Item().Row(row =>
                    {
                        row.RelativeColumn().AlignCenter().Text("Total en EFECTIVO (Cajón):");
                        // The printed drawer total is cash sales + credit payments + deposits −
                        // withdrawals, with no transfer amount. Example: 1,000 + 300 + 50 − 100 =
                        // 1,350.00.
                        row.RelativeColumn().AlignCenter().Text(((CurrentCorteSummary.TotalVentasContado + CurrentCorteSummary.AbonosCredito + CurrentCorteSummary.TotalIngresos) - CurrentCorteSummary.TotalRetiros).ToString("N2"));
                    });

                    col.Item().Row(row =>
                    {
                        row.RelativeColumn().AlignCenter().Text("TOTAL EN SUCURSAL (Efectivo + Bancos):");
                        // The branch total adds the Tier 3 transfers to the drawer total, so
                        // 1,350.00 plus 200 gives 1,550.00. It is printed in white.
                        row.RelativeColumn().AlignCenter().Text((((CurrentCorteSummary.TotalVentasContado + CurrentCorteSummary.AbonosCredito + CurrentCorteSummary.TotalIngresos) - CurrentCorteSummary.TotalRetiros) + CurrentCorteSummary.TotalTraspasosTier3).ToString("N2")).FontColor(QuestPDF.Helpers.Colors.White);
                    });

                    col.Item().Row(row =>
                    {
                        row.RelativeColumn().Text("Total facturas canceladas");
                        row.RelativeColumn().AlignRight().Text(CurrentCorteSummary.PersonalCount.ToString());
                    });
                    col.Item().PaddingTop(10).Text("Los T3 se ven separados del resumen de efectivo.");
                    col.Item().PaddingTop(20).LineHorizontal(1).LineColor(QuestPDF.Helpers.Colors.Grey.Lighten1);
                    col.Item().PaddingTop(5).Text("Firma de corte de caja:").FontSize(10);
                });

                page.Footer().AlignCenter().Text("Generado con Ferretería OBVATO App");
            });
        });

        // CajaUsada is never set from the response, so it stays empty and the file name gets only
        // an empty segment. Spaces are replaced to keep the name in one piece.
        var safeCaja = CurrentCorteSummary.CajaUsada?.Replace(" ", "_") ?? "Caja";
        var fileName = $"Corte_{safeCaja}_{CurrentCorteSummary.Fecha:yyyyMMdd}.pdf";
        // The PDF goes to the cache directory. A second print for the same date overwrites the
        // earlier file.
        var path = Path.Combine(FileSystem.CacheDirectory, fileName);

        using (FileStream stream = File.Create(path))
        {
            document.GeneratePdf(stream);
        }

        // The file is opened with whatever viewer the platform offers; no copy is kept elsewhere.
        await Launcher.Default.OpenAsync(new OpenFileRequest
        {
            File = new ReadOnlyFile(path)
        });
    }

    private async void OnVerDetalleClicked(object? sender, EventArgs e)
    {
        // Only deposit entries (tipo 1) open the detail modal. The button's binding context must
        // be a CorteEntry.
        if (sender is Button btn && btn.BindingContext is CorteEntry entry && entry.tipo == 1)
        {
            await Navigation.PushModalAsync(new TransferDetailModal { BindingContext = entry });
        }
    }

    private async void OnConfirmarClicked(object? sender, EventArgs e)
    {
        try
        {
            using var client = new HttpClient();
            var url = $"{_backendAddress}/api/cortes/cerrar";
            // Only the picker date is sent. The branch and user are not part of the close request.
            var payload = new { fecha = DpFecha.Date.ToString("yyyy-MM-dd") };

            var response = await client.PostAsJsonAsync(url, payload);

            if (response.IsSuccessStatusCode)
            {
                await DisplayAlert("Éxito", "El corte de caja ha sido cerrado correctamente.", "OK");
                // The modal is popped in both the success and failure branches without awaiting.
                Navigation.PopModalAsync();
            }
            else
            {
                var err = await response.Content.ReadAsStringAsync();
                // Any non-success status is shown as possibly "already closed" together with the
                // server's response body.
                await DisplayAlert("Aviso", $"El corte ya existía o hubo un error: {err}", "OK");
                Navigation.PopModalAsync();
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error de Conexión", ex.Message, "OK");
        }
    }

    private async void OnCambioFechaClicked(object? sender, EventArgs e)
    {
        if (DpFecha == null) return;
        // The prompt text is sent as the date unchanged, with venta fixed at 0. A blank entry or
        // cancel sends nothing.
        var newDate = await DisplayPromptAsync("Cambiar Fecha", "ID de la venta / Fecha nueva:", initialValue: DpFecha.Date.ToString("yyyy-MM-dd"));

        if (!string.IsNullOrEmpty(newDate))
        {
            try
            {
                using var client = new HttpClient();
                var url = $"{_backendAddress}/api/ventas/changedatev2";
                var payload = new { fecha = newDate, venta = 0 };

                var response = await client.PostAsJsonAsync(url, payload);

                if (response.IsSuccessStatusCode)
                {
                    await DisplayAlert("Éxito", "Fecha de referencia modificada satisfactoriamente.", "OK");
                }
                else
                {
                    await DisplayAlert("Error", "No se pudo cambiar la fecha.", "OK");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error de Red", ex.Message, "OK");
            }
        }
    }

    public class CorteDataWrapper
    {
        public CorteSummaryDto? Summary { get; set; }
        public List<CorteEntry>? Movimientos { get; set; }
    }

    public class CorteSummaryDto
    {
        public List<MovimientosCorteDto>? items { get; set; }
        public decimal totalIngresos { get; set; }
        public DateTime fecha { get; set; }
        public int? sucursalId { get; set; }
    }

    public class MovimientosCorteDto
    {
        public int cantidad { get; set; }
        public string? formaPago { get; set; }
        public decimal totalRecibido { get; set; }
        public bool RequiereFactura { get; set; }
        public string? cajaUsada { get; set; }
        public string? notas { get; set; }
    }

    public class CorteEntry
    {
        /// <summary>
        /// id doubles as the slot number (1–3) for the hidden cash-breakdown row.
        /// </summary>
        public int id { get; set; } // 👈 TIENE QUE SER ESTA BANDERA
        public decimal total_efectivo_ingresado { get; set; }
        public decimal total_tarjeta { get; set; }
        public decimal total_transferencia { get; set; }
        public decimal total_credito { get; set; }
        public decimal? total_vale { get; set; }
        public decimal retirosEfectivo { get; set; }
        public decimal retirosDollares { get; set; }

        public int tipo { get; set; }
        public Evidencia? evidencia { get; set; }
        public decimal pagado { get; set; }
        public string VentaId { get; set; } = "";
        public string TransferenciaId { get; set; } = "";
        public decimal Total { get; set; }
        public DateTime Fecha { get; set; }
        public string Descripcion { get; set; } = "";
        public string Observaciones { get; set; } = "";
        public string CodigoCliente { get; set; } = "";
        public string Cliente { get; set; } = "";
        public string Empleado { get; set; } = "";

        public string NumeroVenta => string.IsNullOrWhiteSpace(VentaId) ? "" : $"Venta: #{VentaId}";

        /// <summary>
        /// A transfer id of "0" is treated the same as no transfer.
        /// </summary>
        public string NumeroTransferencia => string.IsNullOrWhiteSpace(TransferenciaId) || TransferenciaId == "0" ? "" : $"Transfer: #{TransferenciaId}";

        public decimal monto { get; set; }
    }

    public class CorteSummary
    {
        public string CajaUsada { get; set; } = "";
        public string QuienRealizo { get; set; } = "";
        public string SucursalNombre { get; set; } = "";
        public int SucursalId { get; set; }
        public decimal GranTotal { get; set; }
        public decimal TotalVentasCredito { get; set; }
        public decimal TotalVentasContado { get; set; }
        public decimal TotalIngresos { get; set; }
        public decimal TotalTraspasosTier3 { get; set; }
        public decimal TotalRetiros { get; set; }
        public decimal AbonosCredito { get; set; }
        public DateTime? Fecha { get; set; }
        public int PersonalCount { get; set; }
        public int BilledCount { get; set; }
        public int NonBilledCount { get; set; }

        public decimal RetirosSalida { get; set; }
        public decimal RetirosBilletes { get; set; }
        public decimal RetirosMonedas { get; set; }
    }
}
