/*
 * Lets the user build a warehouse entry or exit document. It loads every product as a detail row,
 * filters the visible list by search text, keeps a running grand total, and saves the rows whose
 * quantity is above zero as a document with the next folio. Unsaved captures survive leaving the
 * page through a static dictionary keyed by Tipo: the loading step reads it back, and the back and
 * save paths write or clear it. The _isProcessing flag blocks back navigation and repeated saves
 * while a save is running. After a save, a ticket can be printed through a service chosen by paper
 * size.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using MauiApp6.Models;
using MauiApp6.Services; // Requerido para los servicios de impresión directa
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace MauiApp6.Pages.Almacen;

public partial class NuevoDocumento : ContentPage
{
    /// <summary>
    /// Holds every product row. _detallesVisibles only references a subset of these same objects,
    /// so edits made in the list land here, and the totals, draft and save all read from this list.
    /// </summary>
    private List<DocumentosDetalle> _todosLosDetalles;
    private ObservableCollection<DocumentosDetalle> _detallesVisibles;
    /// <summary>
    /// Set only while OnGuardarClicked runs. While it is true, both back paths do nothing and a
    /// second save returns at once.
    /// </summary>
    private bool _isProcessing;
    public string Tipo { get; set; }

    // Memoria estática en RAM de la aplicación para mantener el borrador activo entre cambios de pestañas
    private static readonly Dictionary<string, DocumentoBorrador> _borradores = new Dictionary<string, DocumentoBorrador>();

    // Modelo interno ligero para almacenar el progreso capturado temporalmente
    private class DocumentoBorrador
    {
        public string Observaciones { get; set; } = string.Empty;
        /// <summary>
        /// Keyed by idInventario, each value stores the quantity and cost typed for that product.
        /// </summary>
        public Dictionary<int, (decimal Cantidad, decimal Costo)> ItemsCapturados { get; set; } = new Dictionary<int, (decimal, decimal)>();
    }

    public NuevoDocumento(string tipo)
    {
        InitializeComponent();
        Tipo = tipo;
        BindingContext = this;

        // The collection view is bound to an empty collection first, and FiltrarProductos fills it
        // once the products arrive.
        _todosLosDetalles = new List<DocumentosDetalle>();
        _detallesVisibles = new ObservableCollection<DocumentosDetalle>();
        CvDetalles.ItemsSource = _detallesVisibles;

        // Any Tipo other than "Entrada" is shown, and later saved, as an exit.
        if (Tipo == "Entrada")
            LblTitulo.Text = "Nueva entrada de almacén";
        else
            LblTitulo.Text = "Nueva salida de almacén";

        // Runs as async void, so the constructor returns before products load and the list stays
        // empty until then.
        CargarTodosLosProductos();
    }

    /// <summary>
    /// Builds one row per product, starting at quantity 0 with the product's stored cost. If a
    /// draft for Tipo has that product, its values are used instead. Example: a draft holding
    /// product 7 as (3, 12.5) makes that row start at quantity 3 and cost 12.5.
    /// </summary>
    private async void CargarTodosLosProductos()
    {
        try
        {
            var productos = await App.Database.GetProductosAsync();

            // Revisar si existe un borrador guardado para este tipo
            _borradores.TryGetValue(Tipo, out var borrador);

            _todosLosDetalles = productos.Select(prod =>
            {
                decimal cantidadInicial = 0;
                decimal costoInicial = prod.Costo;

                // Si hay borrador, recuperar los valores previamente ingresados
                if (borrador != null && borrador.ItemsCapturados.TryGetValue(prod.IdInventario, out var datosCapturados))
                {
                    cantidadInicial = datosCapturados.Cantidad;
                    costoInicial = datosCapturados.Costo;
                }

                var det = new DocumentosDetalle
                {
                    idInventario = prod.IdInventario,
                    Descripcion = prod.Descripcion,
                    Cantidad = cantidadInicial,
                    Costo = costoInicial
                };

                // Each row recalculates the grand total when its quantity, cost or total changes,
                // so the label follows typing without any extra call.
                det.PropertyChanged += (s, ev) =>
                {
                    if (ev.PropertyName == nameof(DocumentosDetalle.TotalCosto) ||
                        ev.PropertyName == nameof(DocumentosDetalle.Cantidad) ||
                        ev.PropertyName == nameof(DocumentosDetalle.Costo))
                    {
                        CalcularGranTotal();
                    }
                };

                return det;
            }).ToList();

            // Restaurar observaciones si existían en el borrador
            if (borrador != null && !string.IsNullOrEmpty(borrador.Observaciones))
            {
                TxtObservaciones.Text = borrador.Observaciones;
            }

            // Must run after _todosLosDetalles is replaced; until then the visible collection
            // still reflects the earlier empty list.
            FiltrarProductos();
            CalcularGranTotal();

            // Notificar con un Toast que se recuperó el borrador activo
            if (borrador != null && borrador.ItemsCapturados.Any(x => x.Value.Cantidad > 0))
            {
                try
                {
                    var toastBorrador = Toast.Make("Borrador recuperado", ToastDuration.Short, 14);
                    await toastBorrador.Show();
                }
                catch { }
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", "No se pudieron cargar los productos: " + ex.Message, "Aceptar");
        }
    }

    // Intercepta el botón físico de regreso
    protected override bool OnBackButtonPressed()
    {
        // Returning true consumes the back press, so the page stays open during a save.
        if (_isProcessing) return true;

        // Only quantities count as active capture. With none, any draft for this Tipo is dropped,
        // even one holding observations, and the system closes the page normally.
        bool tieneCapturaActiva = _todosLosDetalles != null && _todosLosDetalles.Any(d => d.Cantidad > 0);

        if (!tieneCapturaActiva)
        {
            _borradores.Remove(Tipo);
            return base.OnBackButtonPressed(); // Deja que el sistema operativo cierre normalmente si está vacío
        }

        // Si tiene información capturada, evita que el SO mate la página y abrimos la popup interactiva
        Dispatcher.Dispatch(async () => await ManejarRegresoAsync());
        return true;
    }

    private async void OnRegresarClicked(object sender, EventArgs e)
    {
        await ManejarRegresoAsync();
    }

    /// <summary>
    /// Shared by the on-screen back button and the hardware back path. Choosing "Cancelar" or
    /// dismissing the sheet matches neither branch, so the page stays open and nothing changes.
    /// </summary>
    private async System.Threading.Tasks.Task ManejarRegresoAsync()
    {
        if (_isProcessing) return;

        bool tieneCapturaActiva = _todosLosDetalles != null && _todosLosDetalles.Any(d => d.Cantidad > 0);

        if (!tieneCapturaActiva)
        {
            _borradores.Remove(Tipo);
            await Navigation.PopAsync();
            return;
        }

        string respuesta = await DisplayActionSheet(
            "Tienes cantidades capturadas",
            "Cancelar",
            "Descartar y salir",
            "Conservar y salir");

        if (respuesta == "Conservar y salir")
        {
            GuardarBorradorEnMemoria();
            try
            {
                var toast = Toast.Make("Captura conservada", ToastDuration.Short, 14);
                await toast.Show();
            }
            catch { }
            await Navigation.PopAsync();
        }
        else if (respuesta == "Descartar y salir")
        {
            _borradores.Remove(Tipo);
            await Navigation.PopAsync();
        }
    }

    /// <summary>
    /// Rebuilds the draft for Tipo from scratch, keeping only rows with quantity above zero plus
    /// the observations text. Rows whose cost was edited but whose quantity is zero are not kept.
    /// If neither rows nor observations remain, the entry is removed.
    /// </summary>
    private void GuardarBorradorEnMemoria()
    {
        if (_todosLosDetalles == null) return;

        // Guardar solo los renglones que realmente tienen algún dato digitado
        var itemsConCaptura = _todosLosDetalles
            .Where(d => d.Cantidad > 0)
            .ToDictionary(d => d.idInventario, d => (d.Cantidad, d.Costo));

        if (itemsConCaptura.Count > 0 || !string.IsNullOrWhiteSpace(TxtObservaciones?.Text))
        {
            _borradores[Tipo] = new DocumentoBorrador
            {
                Observaciones = TxtObservaciones?.Text ?? string.Empty,
                ItemsCapturados = itemsConCaptura
            };
        }
        else
        {
            _borradores.Remove(Tipo);
        }
    }

    private void OnSearchBarTextChanged(object sender, TextChangedEventArgs e)
    {
        FiltrarProductos();
    }

    private void FiltrarProductos()
    {
        // Both sides are lowercased for a case-insensitive substring match; "tor" matches
        // "Tornillo". Rows with a null description never match, and a blank filter shows every
        // row.
        string filtro = SbProductos.Text?.ToLower() ?? "";
        // Refills the same collection instead of replacing ItemsSource, so the view's binding
        // stays intact.
        _detallesVisibles.Clear();

        var resultados = string.IsNullOrWhiteSpace(filtro)
            ? _todosLosDetalles
            : _todosLosDetalles.Where(d => (d.Descripcion?.ToLower().Contains(filtro) ?? false));

        foreach (var item in resultados)
        {
            _detallesVisibles.Add(item);
        }
    }

    private void OnItemValueChanged(object sender, TextChangedEventArgs e)
    {
        CalcularGranTotal();
    }

    private void CalcularGranTotal()
    {
        // Sums all rows, not only the visible ones, so filtering never changes the total. It shows
        // 0 before the list exists and uses the current culture's currency format.
        decimal total = _todosLosDetalles?.Sum(d => d.TotalCosto) ?? 0;
        LblGranTotal.Text = total.ToString("C");
    }

    private async void OnGuardarClicked(object sender, EventArgs e)
    {
        if (_isProcessing) return;

        // Zero and negative quantities are both left out of the document.
        var detallesAGuardar = _todosLosDetalles.Where(d => d.Cantidad > 0).ToList();

        if (detallesAGuardar.Count == 0)
        {
            await DisplayAlert("Atención", "Debes ingresar una cantidad mayor a 0 en al menos un producto.", "Aceptar");
            return;
        }

        if (detallesAGuardar.Any(d => d.Costo < 0))
        {
            await DisplayAlert("Atención", "Los costos de los productos capturados deben ser no negativos.", "Aceptar");
            return;
        }

        try
        {
            _isProcessing = true;
            BtnGuardar.IsEnabled = false;
            BtnGuardar.Text = "Guardando...";

            // "Entrada" gives type 5 with series ENT; any other Tipo gives 6 with SAL. The folio
            // is requested for that type.
            int idTipo = Tipo == "Entrada" ? 5 : 6;
            string serie = Tipo == "Entrada" ? "ENT" : "SAL";

            int nextFolio = await App.Database.GetNextFolioAsync(idTipo);
            decimal total = detallesAGuardar.Sum(d => d.TotalCosto);

            Documentos doc = new Documentos
            {
                idTipo = idTipo,
                Fecha = DateTime.Now,
                Total = total,
                Serie = serie,
                Folio = nextFolio,
                Observaciones = TxtObservaciones.Text,
                Status = "A"
            };

            // Guardar en la tabla de Documentos
            await App.Database.SaveDocumentosAsync(doc, detallesAGuardar);

            // El documento se guardó exitosamente -> Limpiar borrador de memoria
            _borradores.Remove(Tipo);

            // ==========================================
            // VALIDACIÓN DE IMPRESIÓN DIRECTA
            // ==========================================
            bool estaConectada = Microsoft.Maui.Storage.Preferences.Default.Get("ImpresoraConectada", false);

            // Printing is offered only when the stored preference says a printer is connected.
            // Print errors are handled inside ImprimirTicketDocumentoAsync, so the success message
            // and navigation still follow.
            if (estaConectada)
            {
                bool imprimir = await DisplayAlert("Imprimir Ticket", "¿Desea imprimir el ticket de este documento?", "Sí", "No");
                if (imprimir)
                {
                    await ImprimirTicketDocumentoAsync(doc, detallesAGuardar);
                }
            }

            await DisplayAlert("Éxito", $"Movimiento guardado con éxito.\nFolio: {serie}-{nextFolio}", "Aceptar");
            await Navigation.PopAsync();
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", "No se pudo guardar el documento: " + ex.Message, "Aceptar");
        }
        finally
        {
            // Runs after success too, restoring the button even though the page has already been
            // popped.
            _isProcessing = false;
            BtnGuardar.IsEnabled = true;
            BtnGuardar.Text = "Guardar documento";
        }
    }

    // Obtiene el servicio de impresión según el tamaño de papel configurado
    private async Task ImprimirTicketDocumentoAsync(Documentos doc, List<DocumentosDetalle> detalles)
    {
        try
        {
            // A saved printer name is required. Paper size defaults to "80mm", and any value other
            // than "58mm" uses the 80mm service.
            string nombreImpresora = Microsoft.Maui.Storage.Preferences.Default.Get("ImpresoraGuardada", string.Empty);

            if (string.IsNullOrEmpty(nombreImpresora))
            {
                await DisplayAlert("Impresora", "No hay una impresora configurada en las preferencias.", "Aceptar");
                return;
            }

            string tamano = Microsoft.Maui.Storage.Preferences.Default.Get("TamanoPapel", "80mm");

            if (tamano == "58mm")
            {
                // The service is looked up in this page's handler context first, and in the main
                // page's context when this page has no handler.
                var servicio58mm = this.Handler?.MauiContext?.Services.GetService<ServicioImpresionTickets58mm>()
                                ?? Application.Current?.MainPage?.Handler?.MauiContext?.Services.GetService<ServicioImpresionTickets58mm>();

                if (servicio58mm != null)
                {
                    await servicio58mm.ImprimirDocumentoAlmacenAsync(nombreImpresora, doc, detalles);
                }
                else
                {
                    await DisplayAlert("Error", "No se pudo obtener el servicio de impresión de 58mm.", "Aceptar");
                }
            }
            else
            {
                var servicio80mm = this.Handler?.MauiContext?.Services.GetService<ServicioImpresionTickets>()
                                ?? Application.Current?.MainPage?.Handler?.MauiContext?.Services.GetService<ServicioImpresionTickets>();

                if (servicio80mm != null)
                {
                    await servicio80mm.ImprimirDocumentoAlmacenAsync(nombreImpresora, doc, detalles);
                }
                else
                {
                    await DisplayAlert("Error", "No se pudo obtener el servicio de impresión de 80mm.", "Aceptar");
                }
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error de impresión", $"No se pudo imprimir el ticket: {ex.Message}", "Aceptar");
        }
    }

    /// <summary>
    /// Selects the whole text on focus so that typing replaces the value. It is dispatched so the
    /// selection is applied after the entry finishes handling focus.
    /// </summary>
    private void OnEntryFocused(object sender, FocusEventArgs e)
    {
        var entry = sender as Entry;
        if (entry != null)
        {
            Dispatcher.Dispatch(() =>
            {
                if (!string.IsNullOrEmpty(entry.Text))
                {
                    entry.CursorPosition = 0;
                    entry.SelectionLength = entry.Text.Length;
                }
            });
        }
    }

    /// <summary>
    /// Moves focus from the quantity entry to the cost entry of the same row. It walks from the
    /// Entry up to its Border and then to the Grid, and picks the first Border in column 2. If the
    /// row layout differs from this shape, nothing happens.
    /// </summary>
    private void OnCantidadCompleted(object sender, EventArgs e)
    {
        if (sender is Entry currentEntry)
        {
            if (currentEntry.Parent is Border currentBorder && currentBorder.Parent is Grid currentGrid)
            {
                var costoBorder = currentGrid.Children
                                    .OfType<Border>()
                                    .FirstOrDefault(c => Grid.GetColumn(c) == 2);

                if (costoBorder != null && costoBorder.Content is Entry nextEntry)
                {
                    nextEntry.Focus();
                }
            }
        }
    }
}
