/*
 * Loads per-product profit rows for a date range from App.Database, sums them into bindable
 * totals, and draws a two-slice pie of cost against profit. CargarDatos runs on each appearance
 * and on the show button. It checks the pickers, records the range it actually queried, then
 * clears and refills the collection, totals and chart. Export copies the loaded rows, renders a
 * Letter-size PDF with QuestPDF into the cache directory, shows a toast and opens the share sheet.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using MauiApp6.Models;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using LiveChartsCore.SkiaSharpView.Painting;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Storage;
using System.Collections.ObjectModel;
using SkiaSharp;
using IContainer = QuestPDF.Infrastructure.IContainer;

namespace MauiApp6.Pages.Informes;

public partial class UtilidadesPage : ContentPage
{
    /// <summary>
    /// Backing fields for the bound totals; each setter raises OnPropertyChanged, so bindings
    /// refresh on every += during accumulation.
    /// </summary>
    private decimal _totalPiezas;
    private decimal _totalImporte;
    private decimal _totalCosto;
    private decimal _totalUtilidad;
    private string _tituloVentaTotal;
    /// <summary>
    /// Null until a query returns; rows exist only after one, so the export header always has a
    /// range to print.
    /// </summary>
    private DateTime? _inicioCargado, _finCargado;

    public ObservableCollection<UtilidadReporte> Utilidades { get; set; } = new();
    /// <summary>
    /// Replaced wholesale rather than mutated, so every assignment is followed by an explicit
    /// OnPropertyChanged for it.
    /// </summary>
    public ISeries[] SeriesPastel { get; set; }

    public decimal TotalPiezas 
    { 
        get => _totalPiezas; 
        set { _totalPiezas = value; OnPropertyChanged(); } 
    }

    public decimal TotalImporte 
    { 
        get => _totalImporte; 
        set { _totalImporte = value; OnPropertyChanged(); } 
    }

    public decimal TotalCosto
    {
        get => _totalCosto;
        set { _totalCosto = value; OnPropertyChanged(); }
    }

    public decimal TotalUtilidad
    {
        get => _totalUtilidad;
        set { _totalUtilidad = value; OnPropertyChanged(); }
    }

    public string TituloVentaTotal 
    { 
        get => _tituloVentaTotal; 
        set { _tituloVentaTotal = value; OnPropertyChanged(); } 
    }

    /// <summary>
    /// Computed with no notification of its own; CargarDatos raises it by name after the collection
    /// changes.
    /// </summary>
    public bool TieneUtilidades => Utilidades.Any();

    public UtilidadesPage()
    {
        InitializeComponent();

        // Default range runs from the first day of the current month through today.
        DtInicio.Date = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
        DtFin.Date = DateTime.Now;

        // Runs before BindingContext is set, so the chart first binds to an empty array instead of
        // null.
        ConfigurarGrafica();
        BindingContext = this;
    }

    private void ConfigurarGrafica()
    {
        SeriesPastel = Array.Empty<ISeries>();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Reloads every time the page is shown, so rows changed on other pages are picked up.
        CargarDatos();
    }

    private void OnMostrarClicked(object sender, EventArgs e)
    {
        CargarDatos();
    }

    private async void CargarDatos()
    {
        // Only a start after the end is rejected; equal dates query a single day.
        if (DtInicio.Date > DtFin.Date)
        {
            await DisplayAlert("Error", "La fecha de inicio no puede ser mayor que la fecha fin.", "OK");
            return;
        }

        // Reads the pickers once, so the query and the stored range use the same pair even if a
        // picker changes during the await.
        var (inicio, fin) = (DtInicio.Date, DtFin.Date);
        var lista = await App.Database.GetUtilidadesPorPeriodoAsync(inicio, fin);
        (_inicioCargado, _finCargado) = (inicio, fin);

        // Reset happens after the query returns, so the previous rows stay visible while it runs.
        Utilidades.Clear();
        TotalPiezas = 0m;
        TotalImporte = 0m;
        TotalCosto = 0m;
        TotalUtilidad = 0m;
        TituloVentaTotal = "Venta Total: $0.00";

        // With no rows the totals stay at zero, the title stays at the zero text and the chart is
        // emptied.
        if (!lista.Any())
        {
            SeriesPastel = Array.Empty<ISeries>();
            OnPropertyChanged(nameof(SeriesPastel));
            OnPropertyChanged(nameof(TieneUtilidades));
            return;
        }

        // Example: two rows with ImporteTotal 100 and 50 leave TotalImporte at 150, and the title
        // shows it formatted as currency in the current culture.
        foreach (var item in lista)
        {
            Utilidades.Add(item);
            TotalPiezas += item.CantidadTotal;
            TotalImporte += item.ImporteTotal;
            TotalCosto += item.CostoTotal;
            TotalUtilidad += item.Utilidad;
        }

        TituloVentaTotal = $"Venta Total: {TotalImporte:C2}";
        // Adding to the collection does not notify TieneUtilidades, so it is raised here after the
        // loop.
        OnPropertyChanged(nameof(TieneUtilidades));

        // Example: TotalCosto 80 and TotalUtilidad 20 give slices of 80% and 20%; the labels use
        // C0, so a cost of 80.40 is shown rounded to whole currency units.
        SeriesPastel = new ISeries[]
        {
            new PieSeries<double>
            {
                // The pie slices are Costo and Utilidad, and together they fill the circle; a loss
                // shows as a zero Utilidad slice.
                Values = new double[] { (double)TotalCosto },
                Name = "Costo Total",
                Fill = new SolidColorPaint(SKColors.IndianRed),
                DataLabelsPaint = new SolidColorPaint(SKColors.White),
                DataLabelsPosition = LiveChartsCore.Measure.PolarLabelsPosition.ChartCenter,
                DataLabelsFormatter = point => $"Costo: {point.Coordinate.PrimaryValue:C0}",
                ToolTipLabelFormatter = point => $"Costo Total: {point.Coordinate.PrimaryValue:C2}"
            },
            new PieSeries<double>
            {
                Values = new double[] { (double)Math.Max(0m, TotalUtilidad) },
                Name = "Utilidad",
                Fill = new SolidColorPaint(SKColors.SeaGreen),
                DataLabelsPaint = new SolidColorPaint(SKColors.White),
                DataLabelsPosition = LiveChartsCore.Measure.PolarLabelsPosition.ChartCenter,
                DataLabelsFormatter = point => $"Utilidad: {point.Coordinate.PrimaryValue:C0}",
                ToolTipLabelFormatter = point => $"Utilidad Neta: {point.Coordinate.PrimaryValue:C2}"
            }
        };
        OnPropertyChanged(nameof(SeriesPastel));
    }

    /// <summary>
    /// Any exception from logo loading, PDF rendering or sharing ends in one error alert with its
    /// message.
    /// </summary>
    private async void OnExportarPDFClicked(object sender, EventArgs e)
    {
        try
        {
            // Checks the rows already loaded, not the current picker values.
            if (Utilidades == null || !Utilidades.Any())
            {
                await DisplayAlert("Atención", "No hay utilidades para exportar con los filtros actuales.", "OK");
                return;
            }

            // Cargar los bytes del logo de la empresa
            byte[] logoBytes = await ObtenerLogoBytes();

            // ToList copies the rows, so a reload during rendering does not change the list being
            // enumerated.
            var rutaPdf = GenerarReportePdf(Utilidades.ToList(), logoBytes);

            // An empty path ends the export without a toast or share sheet.
            if (string.IsNullOrEmpty(rutaPdf))
                return;

            // A toast failure is ignored, so the share sheet still opens.
            try
            {
                var toast = Toast.Make("Reporte generado", ToastDuration.Short, 14);
                await toast.Show();
            }
            catch { }

            await Task.Delay(500);

            await CompartirArchivo(rutaPdf);
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", $"No se pudo generar el reporte: {ex.Message}", "OK");
        }
    }

    /// <summary>
    /// Any failure, such as a missing asset, returns null, and the header then leaves out the
    /// image.
    /// </summary>
    private async Task<byte[]> ObtenerLogoBytes()
    {
        try
        {
            using var stream = await FileSystem.OpenAppPackageFileAsync("renrero.png");
            using var memoryStream = new System.IO.MemoryStream();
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
        // Offers the generated file from the cache directory to the platform share sheet.
        await Share.RequestAsync(new ShareFileRequest
        {
            Title = "Compartir Reporte de Utilidades",
            File = new ShareFile(rutaArchivo)
        });
    }

    private string GenerarReportePdf(List<UtilidadReporte> utilidades, byte[] logoBytes)
    {
        try
        {
            // Set on every export; an exception from setting it is ignored.
            QuestPDF.Settings.License = LicenseType.Community;
        }
        catch { }
        
        // Deshabilitar verificación de glifos de las fuentes
        QuestPDF.Settings.CheckIfAllTextGlyphsAreAvailable = false;

        // Timestamp to the second: exports in different seconds get separate files, and two in the
        // same second write to the same path.
        var fileName = $"Reporte_Utilidades_{DateTime.Now:yyyyMMddHHmmss}.pdf";
        var filePath = Path.Combine(FileSystem.CacheDirectory, fileName);

        // One page definition; QuestPDF flows the table across as many pages as needed and repeats
        // the header and footer on each.
        Document.Create(document =>
        {
            document.Page(page =>
            {
                page.Size(PageSizes.Letter);
                page.Margin(2, Unit.Centimetre);
                page.PageColor("#ffffff");
                page.DefaultTextStyle(x => x.FontSize(10));

                page.Header()
                    .Element(container => ComposeHeader(container, logoBytes));

                page.Content()
                    .Element(container => ComposeContent(container, utilidades));

                page.Footer()
                    .AlignCenter()
                    .Text(x =>
                    {
                        // Footer reads like "2 / 5": the current page, then the total page count.
                        x.CurrentPageNumber();
                        x.Span(" / ");
                        x.TotalPages();
                    });
            });
        }).GeneratePdf(filePath);

        return filePath;
    }

    private void ComposeHeader(IContainer container, byte[] logoBytes)
    {
        container.Row(row =>
        {
            // Title block takes all width left over after the fixed 100-point logo slot.
            row.RelativeItem().Column(column =>
            {
                column.Item().Text("REPORTE DE UTILIDADES POR PERIODO").FontSize(16).Bold().FontColor("#1976d2");
                // The range the rows were loaded for, even if a picker changed since.
                column.Item().PaddingTop(5).Text($"Rango: {_inicioCargado:dd/MM/yyyy} - {_finCargado:dd/MM/yyyy}");
                column.Item().Text($"Fecha de emisión: {DateTime.Now:dd/MM/yyyy HH:mm}");
            });

            // Skips the logo for both a null result and an empty array.
            if (logoBytes != null && logoBytes.Length > 0)
            {
                row.ConstantItem(100).Image(logoBytes);
            }
        });
    }

    private void ComposeContent(IContainer container, List<UtilidadReporte> utilidades)
    {
        container.PaddingVertical(1, Unit.Centimetre).Column(column =>
        {
            column.Item().Table(table =>
            {
                // Widths are relative out of 10.5 units: Producto gets about 29%, Cant. about 14%,
                // and each money column about 19%.
                table.ColumnsDefinition(columns =>
                {
                    columns.RelativeColumn(3);
                    columns.RelativeColumn(1.5f);
                    columns.RelativeColumn(2);
                    columns.RelativeColumn(2);
                    columns.RelativeColumn(2);
                });

                // QuestPDF repeats table header rows on every page the table spans.
                table.Header(header =>
                {
                    header.Cell().Element(CellStyleHeader).Text("Producto").SemiBold();
                    header.Cell().Element(CellStyleHeader).AlignRight().Text("Cant.").SemiBold();
                    header.Cell().Element(CellStyleHeader).AlignRight().Text("Importe").SemiBold();
                    header.Cell().Element(CellStyleHeader).AlignRight().Text("Costo").SemiBold();
                    header.Cell().Element(CellStyleHeader).AlignRight().Text("Utilidad").SemiBold();

                    static IContainer CellStyleHeader(IContainer container)
                    {
                        return container.DefaultTextStyle(x => x.SemiBold()).PaddingVertical(5).BorderBottom(1).BorderColor("#000000");
                    }
                });

                // Each item adds exactly five cells, filling one row; their order must match the
                // column definitions and header.
                foreach (var item in utilidades)
                {
                    table.Cell().Element(CellStyle).Text(item.Descripcion);
                    table.Cell().Element(CellStyle).AlignRight().Text($"{item.CantidadTotal:N2}");
                    table.Cell().Element(CellStyle).AlignRight().Text($"{item.ImporteTotal:C2}");
                    table.Cell().Element(CellStyle).AlignRight().Text($"{item.CostoTotal:C2}");
                    table.Cell().Element(CellStyle).AlignRight().Text($"{item.Utilidad:C2}");

                    static IContainer CellStyle(IContainer container)
                    {
                        return container.BorderBottom(1).BorderColor("#e0e0e0").PaddingVertical(5);
                    }
                }
            });

            // Totals are recomputed from the copied list rather than read from the page
            // properties, so they cover the same rows the table prints.
            var totalPiezas = utilidades.Sum(x => x.CantidadTotal);
            var totalImporte = utilidades.Sum(x => x.ImporteTotal);
            var totalCosto = utilidades.Sum(x => x.CostoTotal);
            var totalUtilidad = utilidades.Sum(x => x.Utilidad);

            column.Item().AlignRight().PaddingTop(15).Text($"Total Piezas: {totalPiezas:N2}").FontSize(11).SemiBold();
            column.Item().AlignRight().Text($"Total Importe: {totalImporte:C2}").FontSize(11).SemiBold().FontColor("#1976d2");
            column.Item().AlignRight().Text($"Total Costo: {totalCosto:C2}").FontSize(11).SemiBold().FontColor("#f44336");
            // Utilidad gets the larger bold line; a negative total prints in the current culture's
            // negative currency format.
            column.Item().AlignRight().Text($"Total Utilidad: {totalUtilidad:C2}").FontSize(13).Bold().FontColor("#388e3c");
        });
    }
}
