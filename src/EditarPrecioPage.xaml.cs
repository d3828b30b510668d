using MauiApp6.Models;
using CommunityToolkit.Maui.Alerts;

namespace MauiApp6;

public partial class EditarPrecioPage : ContentPage
{
    /// <summary>
    /// Page edits the Producto it was given in place: field writes happen only in OnGuardarClicked
    /// after validation, but ImgSource is changed immediately by the gallery and category handlers,
    /// even if the user later cancels.
    /// </summary>
    private Producto _producto;
    private int? _idImagenSeleccionada; // 👈 Para guardar la llave segura de SQLite
    public EditarPrecioPage(Producto producto)
    {
        InitializeComponent();

        _producto = producto;

        // 👈 Guardamos el ID de imagen asignado o arrancamos en null
        _idImagenSeleccionada = producto.IdImagen;

        TxtCodigo.Text = _producto.Codigo;
        TxtDescripcion.Text = _producto.Descripcion;        
        SwGranel.IsToggled = _producto.esGranel;
        SwStatus.IsToggled = _producto.Status;
        TxtCosto.Text = _producto.Costo.ToString();
        TxtP1.Text = _producto.Precio1.ToString();
        TxtP2.Text = _producto.Precio2.ToString();
        TxtP3.Text = _producto.Precio3.ToString();
        TxtP4.Text = _producto.Precio4.ToString();
        TxtOrden.Text = _producto.Orden.ToString();

        if (_producto.ImgSource != null)
        {
            ImgProducto.Source = _producto.ImgSource;
            LblStatusImagen.Text = "Imagen actual";
            LblStatusImagen.TextColor = Color.FromArgb("#10B981");
        }
    }
    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // OnSizeAllocated can be called with zero or negative sizes before layout; those calls are
        // ignored so the grid is not rearranged with meaningless values.
        if (width > 0 && height > 0)
        {
            // 💻 ESCRITORIO (Windows/Landscape)
            if (width > height)
            {
                // 1. Forzamos a que el contenedor derecho (Switches) se quede dentro de la mitad de la pantalla
                GridInfoBasica.ColumnDefinitions[1].Width = GridLength.Star;
                // Row and column assignments must be reset in both branches, because the other
                // branch leaves them in its own positions on rotation.
                Grid.SetRow(ContenedorCodigo, 0); Grid.SetColumn(ContenedorCodigo, 0);
                Grid.SetRow(ContenedorDesc, 0); Grid.SetColumn(ContenedorDesc, 1);
                Grid.SetRow(ContenedorCat, 1); Grid.SetColumn(ContenedorCat, 0);
                Grid.SetRow(ContenedorSwitches, 1); Grid.SetColumn(ContenedorSwitches, 1); // Protección en escritorio

                StackIdentidad.Orientation = StackOrientation.Horizontal;

                // 3. Costo y P1
                GridCostoP1.ColumnDefinitions[1].Width = GridLength.Star;
                Grid.SetRow(ContenedorCosto, 0); Grid.SetColumn(ContenedorCosto, 0);
                Grid.SetRow(ContenedorP1, 0); Grid.SetColumn(ContenedorP1, 1);

                // 4. P2, P3 y P4
                GridP2P3P4.ColumnDefinitions[1].Width = GridLength.Star;
                GridP2P3P4.ColumnDefinitions[2].Width = GridLength.Star;
                Grid.SetRow(TxtP2, 0); Grid.SetColumn(TxtP2, 0);
                Grid.SetRow(TxtP3, 0); Grid.SetColumn(TxtP3, 1);
                Grid.SetRow(TxtP4, 0); Grid.SetColumn(TxtP4, 2);
            }
            // 📱 CELULAR (Portrait)
            else
            {
                // 1. Forzamos al contenedor derecho a colapsar a 0 para que no haya espacio vacío
                GridInfoBasica.ColumnDefinitions[1].Width = new GridLength(0);
                Grid.SetRow(ContenedorCodigo, 0); Grid.SetColumn(ContenedorCodigo, 0);
                Grid.SetRow(ContenedorDesc, 1); Grid.SetColumn(ContenedorDesc, 0);
                Grid.SetRow(ContenedorCat, 2); Grid.SetColumn(ContenedorCat, 0);
                Grid.SetRow(ContenedorSwitches, 3); Grid.SetColumn(ContenedorSwitches, 0);

                StackIdentidad.Orientation = StackOrientation.Vertical;

                // 3. Costo y P1
                GridCostoP1.ColumnDefinitions[1].Width = new GridLength(0);
                Grid.SetRow(ContenedorCosto, 0); Grid.SetColumn(ContenedorCosto, 0);
                Grid.SetRow(ContenedorP1, 1); Grid.SetColumn(ContenedorP1, 0);

                // 4. P2, P3 y P4 todos a la izquierda apilados
                GridP2P3P4.ColumnDefinitions[1].Width = new GridLength(0);
                GridP2P3P4.ColumnDefinitions[2].Width = new GridLength(0);
                Grid.SetRow(TxtP2, 0); Grid.SetColumn(TxtP2, 0);
                Grid.SetRow(TxtP3, 1); Grid.SetColumn(TxtP3, 0);
                Grid.SetRow(TxtP4, 2); Grid.SetColumn(TxtP4, 0);
            }
        }
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        if (PckLinea.ItemsSource == null) await CargarLineas(); // not again on return from the gallery: it would reset the chosen line

        // OnAppearing also runs when returning from the gallery page, so focus moves back to P1
        // each time.
        await Task.Delay(100); // Pequeño delay para asegurar que el layout se ha actualizado
        if (TxtP1.Text != null) { TxtP1.Focus(); }
    }
    private async Task CargarLineas()
    {
        var lineas = await App.Database.GetLineasAsync();

        // 🔥 FORZAR ORDEN: Organizamos la lista por el campo Orden antes de asignarla
        if (lineas != null)
        {
            // The list is sorted before "Sin linea" is appended, so that entry always stays last
            // regardless of its Orden.
            lineas = lineas.OrderBy(l => l.Orden).ToList();

            // Agregamos la opción de Sin línea al final (visualmente)
            lineas.Add(new Lineas { IdLinea = -1, NombreLinea = "Sin linea" });
        }

        PckLinea.ItemsSource = lineas;

        // Preseleccionar la línea actual del producto para que no salga en blanco
        if (lineas != null && lineas.Count > 0)
        {
            var lineaActual = lineas.FirstOrDefault(l => l.IdLinea == _producto.IdLinea);

            if (lineaActual != null)
            {
                PckLinea.SelectedItem = lineaActual;
            }
            else
            {
                // Si no tiene o no coincide, seleccionamos el primer elemento de la lista (ya ordenado)
                PckLinea.SelectedIndex = 0;
            }

            // 👈 Aplicamos el bloqueo del botón inicial de forma segura
            var lineaSeleccionada = PckLinea.SelectedItem as Lineas;
            if (lineaSeleccionada != null)
            {
                BtnSeleccionarGaleria.IsEnabled = lineaSeleccionada.IdLinea != -1;
            }
        }
    }

    private async void OnSeleccionarGaleriaClicked(object sender, EventArgs e)
    {
        var galeriaPage = new GaleriaImagenesPage();

        // The handler writes directly into this page's fields; it only takes effect on save, and
        // only if the selected category is not "Sin linea".
        galeriaPage.OnImageSelected += (imagenSeleccionada) =>
        {
            if (imagenSeleccionada != null)
            {
                // 1. 👈 Guardamos el ID seguro para SQLite (no mandamos la imagen, mandamos el ID)
                _idImagenSeleccionada = imagenSeleccionada.IdImagen;

                // 2. Mostramos la visual sacando el ImageSource calculado de nuestro modelo
                ImgProducto.Source = imagenSeleccionada.ImgSource;
                _producto.ImgSource = imagenSeleccionada.ImgSource; // También actualizamos el producto en memoria para consistencia

                // 3. UI Feedback
                LblStatusImagen.Text = "Imagen seleccionada";
                LblStatusImagen.TextColor = Color.FromArgb("#10B981");
            }
        };

        await Navigation.PushAsync(galeriaPage);
    }
    private async void OnCancelarClicked(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }
    private void OnPckLineaSelectedIndexChanged(object sender, EventArgs e)
    {
        var lineaSeleccionada = PckLinea.SelectedItem as Lineas;

        if (lineaSeleccionada != null)
        {
            // 👈 1. Bloqueamos o desbloqueamos el botón visualmente de forma directa
            BtnSeleccionarGaleria.IsEnabled = lineaSeleccionada.IdLinea != -1;

            if (lineaSeleccionada.IdLinea == -1)
            {
                // Limpiar la imagen de forma directa y segura
                _idImagenSeleccionada = null; // Desvinculamos en memoria
                ImgProducto.Source = null;    // Limpiamos la vista
                _producto.ImgSource = null;   // Limpiamos el modelo temporal

                LblStatusImagen.Text = "Sin imagen asignada";
                LblStatusImagen.TextColor = Color.FromArgb("#111827");
            }
        }
        // Focus jumps to the cost after any category change, including the programmatic selection
        // made while loading lines.
        TxtCosto.Focus();
    }
    private void OnTxtCodigoCompleted(object sender, EventArgs e)
    {
        // El código de barras terminó -> Saltamos a Descripción
        TxtDescripcion.Focus();
    }
    private void OnTxtDescripcionCompleted(object sender, EventArgs e)
    {
        PckLinea.Focus();
    }
    private void OnTxtCostoCompleted(object sender, EventArgs e)
    {
        // Del costo -> Saltamos a P1
        TxtP1.Focus();
    }
    private void OnTxtP1Completed(object sender, EventArgs e)
    {
        // El usuario dio "Enter" en P1 -> Saltamos a P2
        TxtP2.Focus();
    }
    private void OnTxtP2Completed(object sender, EventArgs e)
    {
        // El usuario dio "Enter" en P2 -> Saltamos a P3
        TxtP3.Focus();
    }
    private void OnTxtP3Completed(object sender, EventArgs e)
    {
        // El usuario dio "Enter" en P3 -> Saltamos a P4
        TxtP4.Focus();
    }
    private void OnTxtP4Completed(object sender, EventArgs e)
    {
        TxtOrden.Focus();
    }
    private void OnEntryFocused(object sender, FocusEventArgs e)
    {
        if (sender is Entry entry) // Entries nativos
        {
            // Usamos Dispatcher para asegurar que se ejecute en el hilo principal
            Dispatcher.Dispatch(() =>
            {
                entry.CursorPosition = 0;
                // Text can be null, so the length falls back to 0 (nothing selected).
                entry.SelectionLength = entry.Text?.Length ?? 0;
            });
        }
        else if (sender is Controls.EntryConTeclado customEntry) // Componente personalizado
        {
            Dispatcher.Dispatch(() =>
            {
                // Llamamos al método público del componente
                customEntry.SelectAllText();
            });
        }
    }
    private async void OnGuardarClicked(object sender, EventArgs e)
    {
        // 1. Validaciones básicas
        if (string.IsNullOrWhiteSpace(TxtCodigo.Text) || string.IsNullOrWhiteSpace(TxtDescripcion.Text))
        {
            await DisplayAlert("Atención", "El código y la descripción son obligatorios.", "OK");
            return;
        }

        // Extraemos la categoría seleccionada del Picker y validamos que exista
        if (PckLinea.SelectedItem == null)
        {
            await DisplayAlert("Atención", "Debes seleccionar una categoría o línea.", "OK");
            return;
        }

        // 2. Los precios y el costo se manejan como 'decimal'
        bool parseP1 = decimal.TryParse(TxtP1.Text, out decimal p1);
        bool parseP2 = decimal.TryParse(TxtP2.Text, out decimal p2);
        bool parseP3 = decimal.TryParse(TxtP3.Text, out decimal p3);
        bool parseP4 = decimal.TryParse(TxtP4.Text, out decimal p4);
        bool parseCosto = decimal.TryParse(TxtCosto.Text, out decimal costo);

        // Parseo seguro para el Orden
        bool parseOrden = int.TryParse(TxtOrden.Text, out int orden);

        // Orden is not part of this condition: if its text fails to parse, orden is 0 and the
        // "orden < 1" check below reports it instead of the generic numeric error.
        if (parseP1 && parseP2 && parseP3 && parseP4 && parseCosto)
        {
            // ✅ 1. Validación amigable para el P1
            if (p1 == 0)
            {
                bool seguirSinPrecio = await DisplayAlert("Advertencia", "No has especificado el precio1, ¿Deseas continuar?", "Si", "No");

                if (!seguirSinPrecio)
                {
                    TxtP1.Focus();
                    return; // Cancelamos el guardado
                }
            }
            // Validación amigable para el Orden
            if (orden < 1)
            {
                await DisplayAlert("Atención", "El valor del Orden visual debe ser mayor o igual a 1.", "OK");
                TxtOrden.Focus();
                return;
            }

            // The cast is safe here because SelectedItem was checked for null above and
            // ItemsSource only ever holds Lineas.
            var lineaSeleccionada = (Lineas)PckLinea.SelectedItem;

            _producto.Codigo = TxtCodigo.Text.Trim();
            // Sentence case: "REFRESCO cola" becomes "Refresco cola". The else branch cannot run
            // in practice, since blank text was rejected above, but it keeps Substring(1) from
            // being called on an empty string.
            _producto.Descripcion = TxtDescripcion.Text.Trim().Length > 0
                                    ? char.ToUpper(TxtDescripcion.Text.Trim()[0]) + TxtDescripcion.Text.Trim().Substring(1).ToLower()
                                    : TxtDescripcion.Text.Trim();
            _producto.IdLinea = lineaSeleccionada.IdLinea;
            _producto.esGranel = SwGranel.IsToggled;
            _producto.Status = SwStatus.IsToggled;
            _producto.Precio1 = p1;
            _producto.Precio2 = p2;
            _producto.Precio3 = p3;
            _producto.Precio4 = p4;
            _producto.Costo = costo;

            // Guardamos el valor capturado en el Orden del producto
            _producto.Orden = orden;

            // The -1 "Sin linea" entry never keeps an image: even if _idImagenSeleccionada
            // survived, saving under it stores null, matching the handler that clears the preview.
            _producto.IdImagen = lineaSeleccionada.IdLinea != -1 ? _idImagenSeleccionada : null;
            // Marks the row as changed locally so it is picked up as pending; set on every save,
            // even if nothing was edited.
            _producto.Sincronizado = false;

            // 5. Guardado en SQLite Local
            await App.Database.UpdateProductoAsync(_producto);

            var toast = Toast.Make("✅ Producto actualizado correctamente", CommunityToolkit.Maui.Core.ToastDuration.Short);
            await toast.Show();

            await Navigation.PopAsync();
        }
        else
        {
            await DisplayAlert("Error", "Por favor ingresa valores numéricos válidos en todos los campos de precio y costo.", "OK");
        }
    }
}
