/*
 * Code-behind for an hourly sales report page that loads per-hour totals for a chosen date range,
 * shows them as a column chart and a list, and exports them as a shareable PDF. CargarDatos reads
 * the two date pickers, queries App.Database, fills VentasHoras with only the hours that sold
 * something and rebuilds the chart series and X labels from every returned hour. The export path
 * takes a snapshot of VentasHoras, builds a Letter-size PDF with QuestPDF in the cache directory
 * and hands it to the system share sheet. The PDF therefore contains only the hours with sales,
 * while the chart also shows the empty hours.
 */
using Microsoft.Maui.ApplicationModel.DataTransfer;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using System.Collections.ObjectModel;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using MauiApp6.Models;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using IContainer = QuestPDF.Infrastructure.IContainer;

namespace MauiApp6.Pages.Informes
{
    public partial class VentasPorHoraPage : ContentPage
    {
        // Series
        public ISeries[] SeriesHoras { get; set; }

        // Ejes
        public Axis[] XAxesHoras { get; set; }
        /// <summary>
        /// Bound axis arrays; the chart reads them through BindingContext, so changes must be
        /// followed by OnPropertyChanged.
        /// </summary>
        public Axis[] YAxesHoras { get; set; }

        // Colección para la lista detallada
        public ObservableCollection<MauiApp6.Models.VentaPorHoraReporte> VentasHoras { get; set; }
            = new ObservableCollection<MauiApp6.Models.VentaPorHoraReporte>();

        public VentasPorHoraPage()
        {
            // The chart properties are set before BindingContext, so the first binding pass finds
            // non-null series and axes.
            InitializeComponent();

            // Inicializar fechas por defecto
            DtInicio.Date = DateTime.Now;
            DtFin.Date = DateTime.Now;

            // Configurar Gráfica
            ConfigurarGraficas();

            BindingContext = this;
        }

        /// <summary>
        /// The series starts empty, so nothing is drawn until CargarDatos supplies values.
        /// </summary>
        private void ConfigurarGraficas()
        {
            // SERIES (Vacía al inicio)
            SeriesHoras = new ISeries[] { };

            // EJES
            XAxesHoras = new Axis[]
            {
                new Axis { LabelsRotation = 45, TextSize = 10 }
            };

            YAxesHoras = new Axis[]
            {
                new Axis
                {
                    // Y ticks use currency format with no decimals in the current culture, and
                    // MinLimit keeps the axis from going below zero.
                    Labeler = value => value.ToString("C0"),
                    MinLimit = 0
                }
            };
        }

        /// <summary>
        /// Data reloads every time the page appears, using whatever the pickers hold at that
        /// moment.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            CargarDatos();
        }

        private void OnMostrarClicked(object sender, EventArgs e)
        {
            CargarDatos();
        }

        /// <summary>
        /// Runs when the page appears and when the show button is pressed.
        /// </summary>
        private async void CargarDatos()
        {
            DateTime inicio = DtInicio.Date.Value;
            DateTime fin = DtFin.Date.Value;

            // A reversed range stops here with an alert and leaves the previous chart and list
            // unchanged.
            if (inicio > fin)
            {
                await DisplayAlert("Error", "La fecha de inicio no puede ser mayor que la fecha fin.", "OK");
                return;
            }

            // Consultar datos
            var datos = await App.Database.GetVentasPorHoraAsync(inicio, fin);

            // Actualizar la lista detallada (SOLO mostramos donde hubo venta)
            VentasHoras.Clear();
            // Rows with a TotalVendido of zero or less stay out of the list, and so also stay out
            // of the PDF, which is built from this collection.
            foreach (var d in datos)
            {
                // Filtramos para no mostrar filas en cero en la lista detallada
                if (d.TotalVendido > 0)
                {
                    VentasHoras.Add(d);
                }
            }

            // Preparar datos para la gráfica
            var valores = datos.Select(x => (double)x.TotalVendido).ToList();
            // D2 pads the hour to two digits, so hour 9 becomes "09:00"; the labels come from the
            // same rows as the values, so each label stays aligned with its bar.
            var etiquetas = datos.Select(x => $"{x.Hora:D2}:00").ToList();

            // Recrear la instancia de la serie
            SeriesHoras = new ISeries[]
            {
                new ColumnSeries<double>
                {
                    // Unlike the list, the chart keeps zero hours, so a bar slot exists for every
                    // hour the query returns.
                    Values = valores,
                    Name = "Ventas",
                    Fill = new SolidColorPaint(SkiaSharp.SKColors.DarkOrange),
                    DataLabelsPaint = new SolidColorPaint(SkiaSharp.SKColors.DarkSlateGray),
                    DataLabelsPosition = LiveChartsCore.Measure.DataLabelsPosition.Top,

                    // Formato de etiqueta en la barra
                    DataLabelsFormatter = point => point.Coordinate.PrimaryValue > 0
                        ? point.Coordinate.PrimaryValue.ToString("C0")
                        : "",

                    // Bordes redondeados
                    Rx = 4,
                    Ry = 4
                }
            };

            // The existing axis object gets new labels in place, while the series array is
            // replaced; both raise change notifications below so the bound chart redraws.
            XAxesHoras[0].Labels = etiquetas;

            OnPropertyChanged(nameof(SeriesHoras));
            OnPropertyChanged(nameof(XAxesHoras));
        }

        // ===== PDF =====

        private async void OnExportarPDFClicked(object sender, EventArgs e)
        {
            try
            {
                // An empty list means no hour in the range had a positive total, so no PDF is
                // produced.
                if (VentasHoras == null || !VentasHoras.Any())
                {
                    await DisplayAlert("Atención", "No hay ventas por hora para exportar con los filtros actuales.", "OK");
                    return;
                }

                // The logo can come back null, and the header then leaves it out, so a missing
                // image does not block the report.
                var logoBytes = await ObtenerLogoBytes();
                // ToList copies the rows, so a reload during generation does not change what is
                // written.
                var ventasLista = VentasHoras.ToList();

                var rutaPdf = GenerarReportePdf(ventasLista, logoBytes);

                if (string.IsNullOrEmpty(rutaPdf))
                {
                    return;
                }

                // A toast failure is swallowed so sharing still goes ahead.
                try
                {
                    await Toast.Make("Reporte generado", ToastDuration.Short, 14).Show();
                }
                catch
                {
                }

                await Task.Delay(500);

                await CompartirArchivo(rutaPdf);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "No se pudo generar el reporte: " + ex.Message, "OK");
            }
        }

        private async Task<byte[]> ObtenerLogoBytes()
        {
            try
            {
                // Any failure to open or read the packaged image ends in the catch and yields
                // null.
                using var stream = await FileSystem.OpenAppPackageFileAsync("renrero.png");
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
            // The share sheet receives the path of the file written to the cache directory.
            await Share.RequestAsync(new ShareFileRequest
            {
                Title = "Compartir Reporte de Ventas por Hora",
                File = new ShareFile(rutaArchivo)
            });
        }

        /// <summary>
        /// Returns the written file path, or throws if generation fails, which the caller's catch
        /// reports.
        /// </summary>
        private string GenerarReportePdf(List<VentaPorHoraReporte> ventas, byte[] logoBytes)
        {
            // Setting the license can throw, and that is ignored so generation continues.
            try { QuestPDF.Settings.License = LicenseType.Community; }
            catch { }

            // Turns off QuestPDF's check that fonts contain every glyph, so text with unsupported
            // characters does not raise an exception.
            QuestPDF.Settings.CheckIfAllTextGlyphsAreAvailable = false;

            // The timestamp has one-second resolution, so two exports within the same second write
            // to the same path.
            string fileName = $"Reporte_Ventas_Hora_{DateTime.Now:yyyyMMddHHmmss}.pdf";
            string filePath = Path.Combine(FileSystem.CacheDirectory, fileName);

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

                    page.Footer()
                        .AlignCenter()
                        .Text(x =>
                        {
                            // Renders as, for example, "2 / 3" on the second of three pages.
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
                row.RelativeItem().Column(column =>
                {
                    column.Item().Text("REPORTE DE VENTAS POR HORA")
                        .FontSize(16).Bold().FontColor("#1976d2");

                    // The range is read from the pickers when the PDF is built, not from the
                    // values used by the last load.
                    column.Item().PaddingTop(5)
                        .Text($"Rango: {DtInicio.Date:dd/MM/yyyy} - {DtFin.Date:dd/MM/yyyy}");

                    column.Item().Text($"Fecha de emisión: {DateTime.Now:dd/MM/yyyy HH:mm}");
                });

                if (logoBytes != null && logoBytes.Length > 0)
                {
                    // The logo occupies a fixed 100-point column to the right, and the text column
                    // takes the remaining width.
                    row.ConstantItem(100).Image(logoBytes);
                }
            });
        }

        private void ComposeContent(IContainer container, List<VentaPorHoraReporte> ventas)
        {
            container.PaddingVertical(1, Unit.Centimetre)
                .Column(column =>
                {
                    column.Item().Table(table =>
                    {
                        // Columnas: Hora, Tickets, Total
                        table.ColumnsDefinition(columns =>
                        {
                            // Relative weights 4:3:3 give the columns 40%, 30% and 30% of the
                            // content width.
                            columns.RelativeColumn(4); // Hora
                            columns.RelativeColumn(3); // Tickets
                            columns.RelativeColumn(3); // Total
                        });

                        // CONFIGURACIÓN DE ESTILOS DE TABLA
                        static IContainer CellStyle(IContainer container)
                        {
                            // Header cell style: semibold text and a black bottom rule;
                            // DataCellStyle below uses a light grey rule for the data rows.
                            return container
                                .DefaultTextStyle(x => x.SemiBold())
                                .PaddingVertical(5)
                                .BorderBottom(1)
                                .BorderColor("#000000"); // Negras para el encabezado
                        }

                        static IContainer DataCellStyle(IContainer container)
                        {
                            return container
                                .BorderBottom(1)
                                .BorderColor("#e0e0e0") // Grises para los datos
                                .PaddingVertical(5);
                        }

                        // ENCABEZADOS
                        table.Header(header =>
                        {
                            // QuestPDF repeats table header cells at the top of each page the
                            // table spans.
                            header.Cell().Element(CellStyle).Text("Hora").SemiBold();
                            header.Cell().Element(CellStyle).AlignCenter().Text("Tickets").SemiBold();
                            header.Cell().Element(CellStyle).AlignRight().Text("Total Vendido").SemiBold();
                        });

                        // FILAS
                        foreach (var item in ventas)
                        {
                            // Cells fill left to right in the order of the column definitions, so
                            // each row adds three cells in that same order.
                            table.Cell().Element(DataCellStyle).Text(item.RangoHora);

                            // Centrado para tickets
                            table.Cell().Element(DataCellStyle).AlignCenter().Text($"{item.Tickets}");

                            // Alineado a la derecha para dinero
                            table.Cell().Element(DataCellStyle).AlignRight().Text($"{item.TotalVendido:C2}");
                        }
                    });

                    // TOTALES
                    var totalTickets = ventas.Sum(x => x.Tickets);
                    // Totals cover only the exported rows, so rows of 3 tickets/120 and 2
                    // tickets/80 give 5 tickets and 200.00 in currency format.
                    var totalMonto = ventas.Sum(x => x.TotalVendido);

                    column.Item().PaddingTop(15).AlignRight().Text($"Total Tickets: {totalTickets}")
                        .FontSize(11).SemiBold();

                    column.Item().AlignRight().Text($"Total Vendido: {totalMonto:C2}")
                        .FontSize(13).Bold().FontColor("#388e3c");
                });
        }
    }
}
