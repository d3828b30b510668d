/*
 * Builds the sales-history screen in code: a left panel with a date picker and sale list, and a
 * right panel that shows either a placeholder or the selected sale's lines and totals. Everything
 * binds to the page's BindingContext, and HayVentaSeleccionada decides which right-panel view is
 * visible. The re-print button asks for confirmation, reads the printer preferences, then sends
 * the selected sale to a ticket service chosen by paper size.
 */
using Microsoft.Maui.Controls.Shapes;

namespace MauiApp6.Pages.Touch;

public partial class HistorialVentasPage : ContentPage
{
    private Button BtnReimprimir;
    private Button BtnCancelar;

    private void InitializeComponent()
    {
        BackgroundColor = Color.FromArgb("#F5F5F5");
        Title = "HistorialVentasPage";

        // Left panel: date selector and list of sales
        var encabezado = new HorizontalStackLayout
        {
            Padding = new Thickness(15),
            Spacing = 10,
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetRow(encabezado, 0);

        encabezado.Children.Add(new Label
        {
            Text = "\uE916",
            FontFamily = "MaterialIcons",
            FontSize = 26,
            TextColor = Color.FromArgb("#1565C0"),
            VerticalOptions = LayoutOptions.Center
        });

        var fechaPicker = new DatePicker();
        fechaPicker.SetBinding(DatePicker.DateProperty, new Binding("FechaConsulta"));
        fechaPicker.Format = "dddd, dd MMMM yyyy";
        fechaPicker.FontAttributes = FontAttributes.Bold;
        fechaPicker.FontSize = 16;
        fechaPicker.TextColor = Color.FromArgb("#333333");
        fechaPicker.VerticalOptions = LayoutOptions.Center;
        encabezado.Children.Add(fechaPicker);

        var listaVentas = new CollectionView();
        Grid.SetRow(listaVentas, 1);
        listaVentas.SetBinding(ItemsView.ItemsSourceProperty, new Binding("ListaVentas"));
        listaVentas.SelectionMode = SelectionMode.Single;
        listaVentas.SetBinding(SelectableItemsView.SelectionChangedCommandProperty, new Binding("SeleccionarVentaCommand"));
        listaVentas.SetBinding(SelectableItemsView.SelectionChangedCommandParameterProperty, new Binding("SelectedItem", source: RelativeBindingSource.Self));
        listaVentas.ItemTemplate = new DataTemplate(CrearItemVenta);

        var panelIzquierdo = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star)
            }
        };
        panelIzquierdo.Children.Add(encabezado);
        panelIzquierdo.Children.Add(listaVentas);

        var bordeIzquierdo = new Border
        {
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10) },
            BackgroundColor = Colors.White,
            StrokeThickness = 0,
            Content = panelIzquierdo
        };
        Grid.SetColumn(bordeIzquierdo, 0);

        // Right panel: placeholder when nothing is selected
        var sinSeleccion = new VerticalStackLayout
        {
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            Spacing = 10,
            IsVisible = false
        };
        var triggerSinSeleccion = new DataTrigger(typeof(VerticalStackLayout))
        {
            Binding = new Binding("HayVentaSeleccionada"),
            Value = "False"
        };
        triggerSinSeleccion.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
        sinSeleccion.Triggers.Add(triggerSinSeleccion);

        sinSeleccion.Children.Add(new Image
        {
            Source = new FontImageSource
            {
                FontFamily = "MaterialIcons",
                Glyph = "\uE8EF",
                Color = Colors.LightGray,
                Size = 60
            }
        });
        sinSeleccion.Children.Add(new Label
        {
            Text = "Selecciona una venta para ver el detalle",
            TextColor = Colors.Gray
        });

        // Right panel: detail of the selected sale
        var detalle = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto)
            },
            Padding = new Thickness(20)
        };
        detalle.SetBinding(VisualElement.IsVisibleProperty, new Binding("HayVentaSeleccionada"));

        var cabeceraDetalle = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            },
            Margin = new Thickness(0, 0, 0, 10)
        };
        Grid.SetRow(cabeceraDetalle, 0);

        var datosVenta = new VerticalStackLayout();

        var lblId = new Label();
        lblId.SetBinding(Label.TextProperty, new Binding("VentaSeleccionada.Id", stringFormat: "Detalle de Venta #{0}"));
        lblId.FontSize = 22;
        lblId.FontAttributes = FontAttributes.Bold;
        lblId.TextColor = Color.FromArgb("#1565C0");
        datosVenta.Children.Add(lblId);

        var lblCliente = new Label();
        lblCliente.SetBinding(Label.TextProperty, new Binding("VentaSeleccionada.ClienteNombre", stringFormat: "Cliente: {0}"));
        lblCliente.FontSize = 14;
        lblCliente.FontAttributes = FontAttributes.Bold;
        lblCliente.TextColor = Color.FromArgb("#555555");
        datosVenta.Children.Add(lblCliente);

        var lblFecha = new Label();
        lblFecha.SetBinding(Label.TextProperty, new Binding("VentaSeleccionada.Fecha", stringFormat: "Fecha: {0:dd/MM/yyyy HH:mm}"));
        lblFecha.TextColor = Colors.Gray;
        datosVenta.Children.Add(lblFecha);

        cabeceraDetalle.Children.Add(datosVenta);

        var botones = new HorizontalStackLayout
        {
            Spacing = 10,
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(botones, 1);

        BtnReimprimir = new Button { Text = "Re-Imprimir" };
        BtnReimprimir.Clicked += OnReimprimirClicked;
        BtnReimprimir.BackgroundColor = Color.FromArgb("#FFA000");
        BtnReimprimir.TextColor = Colors.White;
        BtnReimprimir.HeightRequest = 40;
        BtnReimprimir.CornerRadius = 5;
        BtnReimprimir.FontAttributes = FontAttributes.Bold;
        botones.Children.Add(BtnReimprimir);

        BtnCancelar = new Button { Text = "Cancelar" };
        BtnCancelar.SetBinding(Button.CommandProperty, new Binding("CancelarVentaCommand"));
        BtnCancelar.SetBinding(VisualElement.IsEnabledProperty, new Binding("PuedoCancelar"));
        BtnCancelar.BackgroundColor = Color.FromArgb("#E53935");
        BtnCancelar.TextColor = Colors.White;
        BtnCancelar.HeightRequest = 40;
        BtnCancelar.CornerRadius = 5;
        BtnCancelar.FontAttributes = FontAttributes.Bold;
        botones.Children.Add(BtnCancelar);

        cabeceraDetalle.Children.Add(botones);
        detalle.Children.Add(cabeceraDetalle);

        var listaDetalles = new CollectionView();
        Grid.SetRow(listaDetalles, 1);
        listaDetalles.SetBinding(ItemsView.ItemsSourceProperty, new Binding("DetallesVentaSeleccionada"));

        var encabezadoDetalles = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(80)),
                new ColumnDefinition(new GridLength(80)),
                new ColumnDefinition(new GridLength(100))
            },
            Padding = new Thickness(0, 0, 0, 10)
        };

        var lblProducto = new Label { Text = "Producto", FontAttributes = FontAttributes.Bold, TextColor = Colors.Gray };
        Grid.SetColumn(lblProducto, 0);
        encabezadoDetalles.Children.Add(lblProducto);

        var lblCantidad = new Label { Text = "Cant.", FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Center, TextColor = Colors.Gray };
        Grid.SetColumn(lblCantidad, 1);
        encabezadoDetalles.Children.Add(lblCantidad);

        var lblPrecio = new Label { Text = "Precio", FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.End, TextColor = Colors.Gray };
        Grid.SetColumn(lblPrecio, 2);
        encabezadoDetalles.Children.Add(lblPrecio);

        var lblTotalColumna = new Label { Text = "Total", FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.End, TextColor = Colors.Gray };
        Grid.SetColumn(lblTotalColumna, 3);
        encabezadoDetalles.Children.Add(lblTotalColumna);

        listaDetalles.Header = encabezadoDetalles;
        listaDetalles.ItemTemplate = new DataTemplate(CrearItemDetalle);
        detalle.Children.Add(listaDetalles);

        // Summary block
        var pie = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            },
            Margin = new Thickness(0, 20, 0, 0)
        };
        Grid.SetRow(pie, 2);

        var resumen = new VerticalStackLayout { Spacing = 5 };
        Grid.SetColumn(resumen, 1);

        // Total
        var filaTotal = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(150)),
                new ColumnDefinition(new GridLength(100))
            }
        };
        filaTotal.Children.Add(new Label
        {
            Text = "TOTAL:",
            FontSize = 18,
            FontAttributes = FontAttributes.Bold,
            HorizontalOptions = LayoutOptions.End
        });
        var lblTotal = new Label();
        Grid.SetColumn(lblTotal, 1);
        lblTotal.SetBinding(Label.TextProperty, new Binding("VentaSeleccionada.Total", stringFormat: "${0:N2}"));
        lblTotal.FontSize = 18;
        lblTotal.FontAttributes = FontAttributes.Bold;
        lblTotal.TextColor = Color.FromArgb("#2E7D32");
        lblTotal.HorizontalOptions = LayoutOptions.End;
        filaTotal.Children.Add(lblTotal);
        resumen.Children.Add(filaTotal);

        // Status
        var filaEstatus = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(150)),
                new ColumnDefinition(new GridLength(100))
            }
        };
        filaEstatus.Children.Add(new Label
        {
            Text = "Estatus:",
            HorizontalOptions = LayoutOptions.End,
            TextColor = Colors.Gray
        });
        var lblEstatus = new Label();
        Grid.SetColumn(lblEstatus, 1);
        lblEstatus.SetBinding(Label.TextProperty, new Binding("VentaSeleccionada.Status"));
        lblEstatus.HorizontalOptions = LayoutOptions.End;
        lblEstatus.TextColor = Colors.Gray;
        lblEstatus.FontAttributes = FontAttributes.Bold;
        var triggerCancelada = new DataTrigger(typeof(Label))
        {
            Binding = new Binding("VentaSeleccionada.Status"),
            Value = "Cancelada"
        };
        triggerCancelada.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.FromArgb("#E53935") });
        lblEstatus.Triggers.Add(triggerCancelada);
        filaEstatus.Children.Add(lblEstatus);
        resumen.Children.Add(filaEstatus);

        // Outstanding balance
        var filaSaldo = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(150)),
                new ColumnDefinition(new GridLength(100))
            }
        };
        filaSaldo.Children.Add(new Label
        {
            Text = "Saldo Pendiente:",
            HorizontalOptions = LayoutOptions.End,
            TextColor = Colors.Gray
        });
        var lblSaldo = new Label();
        Grid.SetColumn(lblSaldo, 1);
        lblSaldo.SetBinding(Label.TextProperty, new Binding("VentaSeleccionada.Saldo", stringFormat: "${0:N2}"));
        lblSaldo.HorizontalOptions = LayoutOptions.End;
        lblSaldo.TextColor = Color.FromArgb("#E65100");
        lblSaldo.FontAttributes = FontAttributes.Bold;
        filaSaldo.Children.Add(lblSaldo);
        resumen.Children.Add(filaSaldo);

        // Synchronization state
        var filaSincronizado = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(150)),
                new ColumnDefinition(new GridLength(100))
            }
        };
        filaSincronizado.Children.Add(new Label
        {
            Text = "Sincronizado:",
            HorizontalOptions = LayoutOptions.End,
            TextColor = Colors.Gray
        });
        var lblSincronizado = new Label
        {
            HorizontalOptions = LayoutOptions.End,
            FontAttributes = FontAttributes.Bold
        };
        Grid.SetColumn(lblSincronizado, 1);
        var triggerSincronizado = new DataTrigger(typeof(Label))
        {
            Binding = new Binding("VentaSeleccionada.Sincronizado"),
            Value = "True"
        };
        triggerSincronizado.Setters.Add(new Setter { Property = Label.TextProperty, Value = "Sí" });
        triggerSincronizado.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.FromArgb("#2E7D32") });
        lblSincronizado.Triggers.Add(triggerSincronizado);
        var triggerNoSincronizado = new DataTrigger(typeof(Label))
        {
            Binding = new Binding("VentaSeleccionada.Sincronizado"),
            Value = "False"
        };
        triggerNoSincronizado.Setters.Add(new Setter { Property = Label.TextProperty, Value = "No" });
        triggerNoSincronizado.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.FromArgb("#E65100") });
        lblSincronizado.Triggers.Add(triggerNoSincronizado);
        filaSincronizado.Children.Add(lblSincronizado);
        resumen.Children.Add(filaSincronizado);

        // Cash closing state
        var filaCorte = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(150)),
                new ColumnDefinition(new GridLength(100))
            }
        };
        filaCorte.Children.Add(new Label
        {
            Text = "Corte de Caja:",
            HorizontalOptions = LayoutOptions.End,
            TextColor = Colors.Gray
        });
        var lblCorte = new Label
        {
            HorizontalOptions = LayoutOptions.End,
            FontAttributes = FontAttributes.Bold
        };
        Grid.SetColumn(lblCorte, 1);
        var triggerCorteRealizado = new DataTrigger(typeof(Label))
        {
            Binding = new Binding("VentaSeleccionada.Corte"),
            Value = "True"
        };
        triggerCorteRealizado.Setters.Add(new Setter { Property = Label.TextProperty, Value = "Realizado" });
        triggerCorteRealizado.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.FromArgb("#3F51B5") });
        lblCorte.Triggers.Add(triggerCorteRealizado);
        var triggerCortePendiente = new DataTrigger(typeof(Label))
        {
            Binding = new Binding("VentaSeleccionada.Corte"),
            Value = "False"
        };
        triggerCortePendiente.Setters.Add(new Setter { Property = Label.TextProperty, Value = "Pendiente" });
        triggerCortePendiente.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.FromArgb("#B0BEC5") });
        lblCorte.Triggers.Add(triggerCortePendiente);
        filaCorte.Children.Add(lblCorte);
        resumen.Children.Add(filaCorte);

        pie.Children.Add(resumen);
        detalle.Children.Add(pie);

        var panelDerecho = new Grid();
        panelDerecho.Children.Add(sinSeleccion);
        panelDerecho.Children.Add(detalle);

        var bordeDerecho = new Border
        {
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10) },
            BackgroundColor = Colors.White,
            StrokeThickness = 0,
            Content = panelDerecho
        };
        Grid.SetColumn(bordeDerecho, 1);

        var raiz = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(350)),
                new ColumnDefinition(GridLength.Star)
            },
            Padding = new Thickness(10),
            ColumnSpacing = 10
        };
        raiz.Children.Add(bordeIzquierdo);
        raiz.Children.Add(bordeDerecho);

        Content = raiz;
    }

    private async void OnReimprimirClicked(object sender, EventArgs e)
    {
        bool confirm = await DisplayAlertAsync(
            "Re-Imprimir",
            "¿Desea re-imprimir el ticket de esta venta?",
            "Sí",
            "No");

        // Como al cobrar: sin impresora activada y elegida no se imprime nada.
        bool usarImpresora = Preferences.Default.Get("ImpresoraConectada", false);
        string printerName = Preferences.Default.Get("ImpresoraGuardada", string.Empty);
        // Declining the prompt, a disabled printer or an empty saved printer name each skip
        // printing without any message.
        if (confirm && usarImpresora && !string.IsNullOrEmpty(printerName))
        {
            try
            {
                var vm = (MauiApp6.ViewModels.HistorialVentasViewModel)BindingContext;
                var venta = vm.VentaSeleccionada;
                var cliente = (await App.Database.GetClientesAsync()).FirstOrDefault(c => c.IdCliente == venta.idCliente);
                var services = Application.Current.Handler.MauiContext.Services;
                // Only "58mm" picks the narrow-ticket service; any other value, including the
                // "80mm" default, uses the standard one.
                var servicio = Preferences.Default.Get("TamanoPapel", "80mm") == "58mm"
                    ? services.GetService<MauiApp6.Services.ServicioImpresionTickets58mm>()
                    : services.GetService<MauiApp6.Services.ServicioImpresionTickets>();
                await servicio.ImprimirTicketAsync(printerName, venta, cliente, vm.DetallesVentaSeleccionada.ToList(), false);
            }
            catch (Exception exPrint)
            {
                await DisplayAlertAsync("Error de Impresión", $"No se pudo imprimir el ticket: {exPrint.Message}", "Aceptar");
            }
        }
    }
}
