/*
 * Loads a company's consolidated sales-by-product report for a date range, shows it as a list plus
 * two column charts, and exports it to a shareable PDF. CargarDatos is the only writer of
 * VentasAgrupadas, the chart properties and the loaded date range; it runs each time the page
 * appears and each time Mostrar is tapped. The chart properties are plain auto-properties, so
 * every reassignment must be followed by OnPropertyChanged for the bound charts to redraw. The PDF
 * export reads VentasAgrupadas and the stored range rather than the pickers, so it reflects the
 * last successful load.
 */
using LiveChartsCore;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using MauiApp6.Models;
using MauiApp6.Services;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Storage;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using QuestPDF;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;
using System.Collections.ObjectModel;
using System.Linq;
using IContainer = QuestPDF.Infrastructure.IContainer;

namespace MauiApp6.Pages.ConsolidadoInformes;

public partial class ConsolidadoVentasPorProductoPage : ContentPage
{
    private readonly ApiService _apiService = new ApiService();
    /// <summary>
    /// Range of the last successful API call, set even when it returns no rows; the PDF header
    /// prints these so it matches the exported rows.
    /// </summary>
    private DateTime? _inicioCargado, _finCargado;

    public ObservableCollection<VentaPorProductoReporte> VentasAgrupadas { get; set; } = new();
    /// <summary>
    /// Product chart data; the three Productos arrays are replaced whole on each load, never edited
    /// in place.
    /// </summary>
    public ISeries[] SeriesProductos { get; set; }
    public Axis[] XAxesProductos { get; set; }
    public Axis[] YAxesProductos { get; set; }

    /// <summary>
    /// Second chart, fed by totals grouped per line; same replacement rule as the product chart.
    /// </summary>
    public ISeries[] SeriesLineas { get; set; }
    public Axis[] XAxesLineas { get; set; }
    public Axis[] YAxesLineas { get; set; }

    public ConsolidadoVentasPorProductoPage()
    {
        InitializeComponent();

        // Defaults the range to the first day of the current month through today, e.g. opening on
        // the 17th shows the 1st to the 17th.
        DtInicio.Date = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
        DtFin.Date = DateTime.Now;

        // Must run before BindingContext is set so the charts bind to initialized, empty arrays
        // rather than null.
        ConfigurarGraficas();
        BindingContext = this;
    }

    private void ConfigurarGraficas()
    {
        SeriesProductos = new ISeries[]
        {
            new ColumnSeries<double>
            {
                Values = new double[] { },
                Fill = new SolidColorPaint(SKColors.Goldenrod),
                Name = "Piezas",
                MaxBarWidth = 40,
                DataLabelsPaint = new SolidColorPaint(SKColors.DarkSlateGray),
                DataLabelsPosition = LiveChartsCore.Measure.DataLabelsPosition.Top,
                DataLabelsFormatter = point => point.Coordinate.PrimaryValue.ToString("N1")
            }
        };

        XAxesProductos = new Axis[]
        {
            new Axis
            {
                Labels = new string[] { },
                LabelsRotation = 25,
                TextSize = 10
            }
        };

        YAxesProductos = new Axis[]
        {
            new Axis
            {
                Labeler = value => value.ToString("N0"),
                MinLimit = 0
            }
        };

        SeriesLineas = new ISeries[]
        {
            new ColumnSeries<double>
            {
                Values = new double[] { },
                Fill = new SolidColorPaint(SKColors.MediumPurple),
                Name = "Piezas",
                MaxBarWidth = 40,
                DataLabelsPaint = new SolidColorPaint(SKColors.DarkSlateGray),
                DataLabelsPosition = LiveChartsCore.Measure.DataLabelsPosition.Top,
                DataLabelsFormatter = point => point.Coordinate.PrimaryValue.ToString("N1")
            }
        };

        XAxesLineas = new Axis[]
        {
            new Axis
            {
                Labels = new string[] { },
                LabelsRotation = 25,
                TextSize = 10
            }
        };

        YAxesLineas = new Axis[]
        {
            new Axis
            {
                Labeler = value => value.ToString("N0"),
                MinLimit = 0
            }
        };
    }

    /// <summary>
    /// Reloads on every appearance, so returning from the share sheet or another page refetches the
    /// data.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await CargarDatos();
    }

    private async void OnMostrarClicked(object sender, EventArgs e)
    {
        await CargarDatos();
    }

    private async Task CargarDatos()
    {
        // Rejects inverted ranges before any network call; equal dates pass and load a single day.
        if (DtInicio.Date > DtFin.Date)
        {
            await DisplayAlert("Error", "La fecha de inicio no puede ser mayor que la fecha fin.", "OK");
            return;
        }

        // A missing preference reads as 0, which is treated as having no company selected.
        int idEmpresa = Preferences.Default.Get("IdEmpresa", 0);

        if (idEmpresa == 0)
        {
            await DisplayAlert("Error", "No se encontró el ID de la empresa.", "OK");
            return;
        }

        LoadingControl.Mensaje = "Cargando ventas por producto...";
        LoadingControl.IsVisible = true;

        try
        {
            // Captures both picker values once so the API call and the stored range use the same
            // dates even if a picker changes during the await.
            var (inicio, fin) = (DtInicio.Date, DtFin.Date);
            var ventas = await _apiService.GetConsolidadoVentasPorProductoAsync(
                idEmpresa,
                inicio.Value,
                fin.Value);
            (_inicioCargado, _finCargado) = (inicio, fin);

            // Cleared before the empty check so an empty result also empties the list and blocks
            // PDF export.
            VentasAgrupadas.Clear();

            if (ventas == null || !ventas.Any())
            {
                // The empty-result charts are rebuilt with only values, colour and name, and the X
                // axes without rotation or text size; the Y axes are not touched.
                SeriesProductos = new ISeries[]
                {
                    new ColumnSeries<double>
                    {
                        Values = new double[] { },
                        Fill = new SolidColorPaint(SKColors.Goldenrod),
                        Name = "Piezas"
                    }
                };

                XAxesProductos = new Axis[]
                {
                    new Axis
                    {
                        Labels = new string[] { }
                    }
                };

                SeriesLineas = new ISeries[]
                {
                    new ColumnSeries<double>
                    {
                        Values = new double[] { },
                        Fill = new SolidColorPaint(SKColors.MediumPurple),
                        Name = "Piezas"
                    }
                };

                XAxesLineas = new Axis[]
                {
                    new Axis
                    {
                        Labels = new string[] { }
                    }
                };

                // Without these notifications the charts would keep drawing the previous result.
                OnPropertyChanged(nameof(SeriesProductos));
                OnPropertyChanged(nameof(XAxesProductos));
                OnPropertyChanged(nameof(SeriesLineas));
                OnPropertyChanged(nameof(XAxesLineas));
                return;
            }

            foreach (var item in ventas)
            {
                VentasAgrupadas.Add(item);
            }

            // --- Gráfica de Top 10 Productos por Piezas ---
            var top10Productos = ventas.Take(10).ToList();

            // CantidadTotal is cast to double because the chart series is typed as double.
            var valoresProductos = top10Productos
                .Select(x => (double)x.CantidadTotal)
                .ToList();

            // Labels are shortened so rotated axis text stays readable; the full description is
            // still in the list and the PDF.
            var etiquetasProductos = top10Productos
                .Select(x => AcortarTexto(x.Descripcion))
                .ToList();

            SeriesProductos = new ISeries[]
            {
                new ColumnSeries<double>
                {
                    Values = valoresProductos,
                    Fill = new SolidColorPaint(SKColors.Goldenrod),
                    Name = "Piezas",
                    MaxBarWidth = 40,
                    DataLabelsPaint = new SolidColorPaint(SKColors.DarkSlateGray),
                    DataLabelsPosition = LiveChartsCore.Measure.DataLabelsPosition.Top,
                    DataLabelsFormatter = point => point.Coordinate.PrimaryValue.ToString("N1")
                }
            };

            XAxesProductos = new Axis[]
            {
                new Axis
                {
                    Labels = etiquetasProductos,
                    LabelsRotation = 25,
                    TextSize = 10
                }
            };

            // --- Gráfica de Ventas por Línea ---
            var ventasPorLinea = ventas
                .GroupBy(x => x.LineaDescripcion)
                .Select(g => new
                {
                    Linea = g.Key,
                    Total = g.Sum(x => x.CantidadTotal)
                })
                .OrderByDescending(x => x.Total)
                .ToList();

            var valoresLineas = ventasPorLinea
                .Select(x => (double)x.Total)
                .ToList();

            var etiquetasLineas = ventasPorLinea
                .Select(x => AcortarTexto(x.Linea))
                .ToList();

            SeriesLineas = new ISeries[]
            {
                new ColumnSeries<double>
                {
                    Values = valoresLineas,
                    Fill = new SolidColorPaint(SKColors.MediumPurple),
                    Name = "Piezas",
                    MaxBarWidth = 40,
                    DataLabelsPaint = new SolidColorPaint(SKColors.DarkSlateGray),
                    DataLabelsPosition = LiveChartsCore.Measure.DataLabelsPosition.Top,
                    DataLabelsFormatter = point => point.Coordinate.PrimaryValue.ToString("N1")
                }
            };

            XAxesLineas = new Axis[]
            {
                new Axis
                {
                    Labels = etiquetasLineas,
                    LabelsRotation = 25,
                    TextSize = 10
                }
            };

            // Same four properties as the empty branch; the Y axes were never replaced, so they
            // need no notification.
            OnPropertyChanged(nameof(SeriesProductos));
            OnPropertyChanged(nameof(XAxesProductos));
            OnPropertyChanged(nameof(SeriesLineas));
            OnPropertyChanged(nameof(XAxesLineas));
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", $"Error al cargar ventas por producto: {ex.Message}", "OK");
        }
        finally
        {
            // Keeps the loading overlay up briefly so very fast responses do not make it flicker;
            // it is hidden whether the load succeeded or failed.
            await Task.Delay(150);
            LoadingControl.IsVisible = false;
        }
    }

    /// <summary>
    /// Texts longer than 12 characters keep their first 10 plus "..", so a 15-character name
    /// becomes a 12-character label; a text of exactly 12 is left as is, and null or empty gives an
    /// empty label.
    /// </summary>
    private string AcortarTexto(string texto)
    {
        if (string.IsNullOrEmpty(texto)) return "";
        return texto.Length > 12 ? texto.Substring(0, 10) + ".." : texto;
    }

    private async void OnExportarPDFClicked(object sender, EventArgs e)
    {
        try
        {
            // Checks the loaded rows, not the pickers, so changing dates without tapping Mostrar
            // still exports the earlier result.
            if (VentasAgrupadas == null || !VentasAgrupadas.Any())
            {
                await DisplayAlert("Atención", "No hay ventas para exportar con los filtros actuales.", "OK");
                return;
            }

            var logoBytes = await ObtenerLogoBytes();

            // Passes a snapshot list so a reload that clears VentasAgrupadas during export cannot
            // change the rows being written.
            string? rutaPdf = GenerarReportePdf(VentasAgrupadas.ToList(), logoBytes);

            if (string.IsNullOrEmpty(rutaPdf))
                return;

            // The toast is optional feedback; any failure in it is swallowed so sharing still
            // happens.
            try
            {
                var toast = Toast.Make("Reporte generado", ToastDuration.Short, 14);
                await toast.Show();
            }
            catch
            {
            }

            // Gives the toast time to appear before the share sheet opens over the page.
            await Task.Delay(500);
            await CompartirArchivo(rutaPdf);
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", $"No se pudo generar el reporte: {ex.Message}", "OK");
        }
    }

    /// <summary>
    /// Reads the packaged logo into memory; any failure returns null and the header is drawn
    /// without an image.
    /// </summary>
    private async Task<byte[]?> ObtenerLogoBytes()
    {
        try
        {
            using var stream = await FileSystem.OpenAppPackageFileAsync("sapymes.png");
            using var memoryStream = new MemoryStream();
            await stream.CopyToAsync(memoryStream);
            return memoryStream.ToArray();
        }
        catch
        {
            return null;
        }
    }

    private async Task CompartirArchivo(string rutaArchivo)
    {
        // Hands the cached PDF to the platform share sheet; errors here reach the caller's catch
        // and show an alert.
        await Share.RequestAsync(new ShareFileRequest
        {
            Title = "Compartir Reporte Consolidado de Ventas",
            File = new ShareFile(rutaArchivo)
        });
    }

    private string? GenerarReportePdf(List<VentaPorProductoReporte> ventas, byte[]? logoBytes)
    {
        try
        {
            // Set on every export; an exception from it is ignored so generation is still
            // attempted.
            QuestPDF.Settings.License = LicenseType.Community;
        }
        catch
        {
        }

        // Turns off the glyph check so text with characters missing from the font does not abort
        // generation.
        QuestPDF.Settings.CheckIfAllTextGlyphsAreAvailable = false;

        // The timestamp to the second keeps file names distinct between exports; files go to the
        // app cache directory.
        string nombreArchivo = $"Reporte_Consolidado_Ventas_Producto_{DateTime.Now:yyyyMMddHHmmss}.pdf";
        string rutaArchivo = Path.Combine(FileSystem.CacheDirectory, nombreArchivo);

        // Generation runs synchronously on the calling thread; exceptions propagate to
        // OnExportarPDFClicked, which shows them in an alert.
        Document.Create(document =>
        {
            document.Page(page =>
            {
                page.Size(PageSizes.Letter);
                page.Margin(2, Unit.Centimetre);
                page.PageColor("#ffffff");
                page.DefaultTextStyle(x => x.FontSize(10));

                page.Header().Element(container => ComposeHeader(container, logoBytes));
                page.Content().Element(container => ComposeContent(container, ventas));

                // The footer prints "current / total", e.g. "2 / 3", on every page.
                page.Footer()
                    .AlignCenter()
                    .Text(x =>
                    {
                        x.CurrentPageNumber();
                        x.Span(" / ");
                        x.TotalPages();
                    });
            });
        }).GeneratePdf(rutaArchivo);

        return rutaArchivo;
    }

    private void ComposeHeader(IContainer container, byte[]? logoBytes)
    {
        // The title block takes the remaining width and the logo, when present, a fixed 100-point
        // column on the right.
        container.Row(row =>
        {
            row.RelativeItem().Column(column =>
            {
                column.Item().Text("REPORTE CONSOLIDADO DE VENTAS POR PRODUCTO")
                    .FontSize(16)
                    .Bold()
                    .FontColor("#1976d2");

                // The range the rows were loaded for, even if a picker changed since.
                column.Item().PaddingTop(5).Text($"Rango: {_inicioCargado:dd/MM/yyyy} - {_finCargado:dd/MM/yyyy}");
                column.Item().Text($"Fecha de emisión: {DateTime.Now:dd/MM/yyyy HH:mm}");
            });

            // An empty array is treated like a missing logo, so no image element is added.
            if (logoBytes != null && logoBytes.Length > 0)
            {
                row.ConstantItem(100).Image(logoBytes);
            }
        });
    }

    private void ComposeContent(IContainer container, List<VentaPorProductoReporte> ventas)
    {
        container.PaddingVertical(1, Unit.Centimetre).Column(column =>
        {
            column.Item().Table(table =>
            {
                table.ColumnsDefinition(columns =>
                {
                    // A 7:3 ratio gives the description 70% and the quantity 30% of the table
                    // width.
                    columns.RelativeColumn(7);
                    columns.RelativeColumn(3);
                });

                // QuestPDF repeats table headers on each page, so long reports keep their column
                // titles.
                table.Header(header =>
                {
                    header.Cell().Element(container =>
                        container.DefaultTextStyle(x => x.SemiBold())
                            .PaddingVertical(5)
                            .BorderBottom(1)
                            .BorderColor("#000000"))
                        .Text("Producto")
                        .SemiBold();

                    header.Cell().Element(container =>
                        container.DefaultTextStyle(x => x.SemiBold())
                            .PaddingVertical(5)
                            .BorderBottom(1)
                            .BorderColor("#000000"))
                        .AlignRight()
                        .Text("Piezas/Cant.")
                        .SemiBold();
                });

                // Every loaded row is written, in the same order as the list, unlike the chart,
                // which stops at ten.
                foreach (var item in ventas)
                {
                    table.Cell().Element(container =>
                        container.BorderBottom(1)
                            .BorderColor("#e0e0e0")
                            .PaddingVertical(5))
                        .Text(item.Descripcion);

                    table.Cell().Element(container =>
                        container.BorderBottom(1)
                            .BorderColor("#e0e0e0")
                            .PaddingVertical(5))
                        .AlignRight()
                        .Text($"{item.CantidadTotal:N2}");
                }
            });

            // The sum covers every exported row, not only the ten shown in the chart. For example,
            // rows of 2.5, 4 and 1.25 give 7.75.
            decimal sumaTotalGeneral = ventas.Sum(x => x.CantidadTotal);

            column.Item().AlignRight().PaddingTop(15).Text($"Suma Total Piezas: {sumaTotalGeneral:N2}")
                .FontSize(12)
                .Bold()
                .FontColor("#ef6c00");
        });
    }
}
