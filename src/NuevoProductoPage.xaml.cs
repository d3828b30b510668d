/*
 * A form page for creating a product locally. On appearing it fills the line picker from the
 * database in order and appends a "Sin linea" entry with IdLinea -1. An image id comes back from a
 * gallery page through a callback and is held in a field until saving. Saving validates the
 * fields, parses the prices and order, and writes a product with the next negative id from the
 * database. It then returns to the previous page. Whenever the page is resized, it switches
 * between a multi-column landscape layout and a single-column portrait layout.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MauiApp6.Models;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;

namespace MauiApp6
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NuevoProductoPage : ContentPage
    {
        /// <summary>
        /// Holds the IdImagen picked in the gallery, or null when there is none. It is cleared when
        /// the user picks the -1 line, and it is ignored on save for that line.
        /// </summary>
        private int? _idImagenSeleccionada = null;

        public NuevoProductoPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Landscape is any size where width is greater than height. For example, 800x400 uses the
        /// multi-column layout and 400x800 uses the stacked layout. The positive-size guard skips
        /// the calls made before the page has real dimensions.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (width > 0 && height > 0)
            {
                if (width > height)
                {
                    // In landscape, code and description share row 0, category and switches share
                    // row 1, cost and P1 sit side by side, and P2 to P4 spread across three
                    // columns.
                    GridInfoBasica.ColumnDefinitions[1].Width = GridLength.Star;
                    Grid.SetRow(ContenedorCodigo, 0); Grid.SetColumn(ContenedorCodigo, 0);
                    Grid.SetRow(ContenedorDesc, 0); Grid.SetColumn(ContenedorDesc, 1);
                    Grid.SetRow(ContenedorCat, 1); Grid.SetColumn(ContenedorCat, 0);
                    Grid.SetRow(ContenedorSwitches, 1); Grid.SetColumn(ContenedorSwitches, 1);
                    StackIdentidad.Orientation = StackOrientation.Horizontal;
                    GridCostoP1.ColumnDefinitions[1].Width = GridLength.Star;
                    Grid.SetRow(ContenedorCosto, 0); Grid.SetColumn(ContenedorCosto, 0);
                    Grid.SetRow(ContenedorP1, 0); Grid.SetColumn(ContenedorP1, 1);
                    GridP2P3P4.ColumnDefinitions[1].Width = GridLength.Star;
                    GridP2P3P4.ColumnDefinitions[2].Width = GridLength.Star;
                    Grid.SetRow(TxtP2, 0); Grid.SetColumn(TxtP2, 0);
                    Grid.SetRow(TxtP3, 0); Grid.SetColumn(TxtP3, 1);
                    Grid.SetRow(TxtP4, 0); Grid.SetColumn(TxtP4, 2);
                }
                else
                {
                    // In portrait, the extra columns collapse to width 0, so every container moves
                    // to column 0 with its own row. Otherwise content would be left in an
                    // invisible column.
                    GridInfoBasica.ColumnDefinitions[1].Width = new GridLength(0);
                    Grid.SetRow(ContenedorCodigo, 0); Grid.SetColumn(ContenedorCodigo, 0);
                    Grid.SetRow(ContenedorDesc, 1); Grid.SetColumn(ContenedorDesc, 0);
                    Grid.SetRow(ContenedorCat, 2); Grid.SetColumn(ContenedorCat, 0);
                    Grid.SetRow(ContenedorSwitches, 3); Grid.SetColumn(ContenedorSwitches, 0);
                    StackIdentidad.Orientation = StackOrientation.Vertical;
                    GridCostoP1.ColumnDefinitions[1].Width = new GridLength(0);
                    Grid.SetRow(ContenedorCosto, 0); Grid.SetColumn(ContenedorCosto, 0);
                    Grid.SetRow(ContenedorP1, 1); Grid.SetColumn(ContenedorP1, 0);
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
            
            // Forzar el foco en el primer campo con un mini delay para asegurar que la UI lo procese en Android
            Dispatcher.Dispatch(() => 
            {
                TxtCodigo.Focus();
            });
        }

        /// <summary>
        /// If the database returns null, ItemsSource stays null and nothing is selected.
        /// OnAppearing will then try to load the lines again the next time the page shows.
        /// </summary>
        private async Task CargarLineas()
        {
            var lineasDb = await App.Database.GetLineasAsync();
            var lineasOrdenadas = lineasDb?.OrderBy(l => l.Orden).ToList();
            
            if (lineasOrdenadas != null)
            {
                // The entry is appended after sorting, so it always sits last whatever Orden
                // values the real lines have.
                lineasOrdenadas.Add(new Lineas { IdLinea = -1, NombreLinea = "Sin linea" });
            }
            
            PckLinea.ItemsSource = lineasOrdenadas;
            
            // Seleccionar la primera línea por defecto para evitar solicitar seleccionar una
            if (lineasOrdenadas != null && lineasOrdenadas.Count > 0)
            {
                PckLinea.SelectedIndex = 0; // La primera (la de menor orden)
                
                // Habilitar o deshabilitar el botón según la línea seleccionada por defecto
                if (PckLinea.SelectedItem is Lineas lin)
                {
                    // The gallery is only offered for a real line. The -1 entry cannot carry an
                    // image.
                    BtnSeleccionarGaleria.IsEnabled = (lin.IdLinea != -1);
                }
            }
        }

        private async void OnSeleccionarGaleriaClicked(object sender, EventArgs e)
        {
            var page = new GaleriaImagenesPage();
            // The callback is attached before the gallery is pushed, so the gallery can report its
            // choice. A null image leaves any earlier selection in place.
            page.OnImageSelected += (imagen) =>
            {
                if (imagen != null)
                {
                    _idImagenSeleccionada = imagen.IdImagen;
                    ImgProducto.Source = imagen.ImgSource;
                    LblStatusImagen.Text = "Imagen seleccionada";
                    LblStatusImagen.TextColor = Color.FromArgb("#10B981");
                }
            };
            await Navigation.PushAsync(page);
        }

        private async void OnCancelarClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Choosing the -1 line wipes the held image and its preview. Switching between real lines
        /// keeps the current image. Focus moves to the cost field in every case.
        /// </summary>
        private void OnPckLineaSelectedIndexChanged(object sender, EventArgs e)
        {
            if (PckLinea.SelectedItem is Lineas lineaSel)
            {
                // Habilitar o deshabilitar el botón según la línea seleccionada
                BtnSeleccionarGaleria.IsEnabled = (lineaSel.IdLinea != -1);
                
                // Si selecciona "Sin linea" (-1), limpiar la imagen actual si se tenía
                if (lineaSel.IdLinea == -1)
                {
                    _idImagenSeleccionada = null;
                    ImgProducto.Source = null;
                    LblStatusImagen.Text = "Sin imagen asignada";
                    LblStatusImagen.TextColor = Color.FromArgb("#111827");
                }
            }
            
            TxtCosto.Focus();
        }

        /// <summary>
        /// The Completed handlers chain the keyboard's next action through code, description, line,
        /// cost, P1 to P4 and finally order.
        /// </summary>
        private void OnTxtCodigoCompleted(object sender, EventArgs e)
        {
            TxtDescripcion.Focus();
        }

        private void OnTxtDescripcionCompleted(object sender, EventArgs e)
        {
            PckLinea.Focus();
        }

        private void OnTxtCostoCompleted(object sender, EventArgs e)
        {
            TxtP1.Focus();
        }

        private void OnTxtP1Completed(object sender, EventArgs e)
        {
            TxtP2.Focus();
        }

        private void OnTxtP2Completed(object sender, EventArgs e)
        {
            TxtP3.Focus();
        }

        private void OnTxtP3Completed(object sender, EventArgs e)
        {
            TxtP4.Focus();
        }

        private void OnTxtP4Completed(object sender, EventArgs e)
        {
            TxtOrden.Focus();
        }

        /// <summary>
        /// Selecting all text on focus lets typing replace the old value. The selection is
        /// dispatched so it runs after the platform has finished applying focus.
        /// </summary>
        private void OnEntryFocused(object sender, FocusEventArgs e)
        {
            if (sender is Entry entry)
            {
                // Diferimos el seleccionado de cursor al siguiente ciclo de UI para asegurar que se aplique rápido en Android
                Dispatcher.Dispatch(() => 
                {
                    entry.CursorPosition = 0;
                    // A null Text selects length 0, which just leaves the cursor at the start.
                    entry.SelectionLength = entry.Text?.Length ?? 0;
                });
            }
            else if (sender is Controls.EntryConTeclado customEntry)
            {
                Dispatcher.Dispatch(() => 
                {
                    customEntry.SelectAllText();
                });
            }
        }

        /// <summary>
        /// The checks run in a fixed order: required text, a selected line, a confirmation if P1 is
        /// zero, then order of at least 1. Each failing check returns before the database is
        /// touched.
        /// </summary>
        private async void OnGuardarClicked(object sender, EventArgs e)
        {
            // Validaciones
            if (string.IsNullOrWhiteSpace(TxtCodigo.Text) || string.IsNullOrWhiteSpace(TxtDescripcion.Text))
            {
                await DisplayAlert("Atención", "El código y la descripción son obligatorios.", "OK");
                return;
            }

            if (PckLinea.SelectedItem == null)
            {
                await DisplayAlert("Atención", "Debes seleccionar una categoría o línea.", "OK");
                return;
            }

            // This cast holds because the null case returned above and the picker is filled only
            // with Lineas objects.
            var lineaSeleccionada = (Lineas)PckLinea.SelectedItem;

            // Parsear valores numéricos
            decimal.TryParse(TxtCosto.Text, out decimal costo);
            // A failed parse leaves the value at 0, so an empty or non-numeric price is saved as
            // 0. Only P1 gets a warning; cost and P2 to P4 pass silently.
            decimal.TryParse(TxtP1.Text, out decimal p1);
            decimal.TryParse(TxtP2.Text, out decimal p2);
            decimal.TryParse(TxtP3.Text, out decimal p3);
            decimal.TryParse(TxtP4.Text, out decimal p4);
            // An empty or invalid order parses to 0, which the order check below rejects.
            int.TryParse(TxtOrden.Text, out int orden);

            // Confirmar si el precio público es cero
            if (p1 == 0)
            {
                // This prompt comes before the order check, so a user who confirms a zero P1 can
                // still be stopped by an invalid order.
                bool continuar = await DisplayAlert("Advertencia", "No has especificado el precio1, ¿Deseas continuar?", "Si", "No");
                if (!continuar)
                {
                    TxtP1.Focus();
                    return;
                }
            }

            // Validar que el orden sea mayor o igual a 1
            if (orden < 1)
            {
                await DisplayAlert("Atención", "El valor del Orden visual debe ser mayor o igual a 1.", "OK");
                TxtOrden.Focus();
                return;
            }

            // Obtener el contador consecutivo negativo de productos locales
            int locId = await App.Database.GetNextNegativeProductoIdAsync();

            // The description is trimmed, then its first letter is uppercased and the rest
            // lowercased. For example, "  cAFE Molido " becomes "Cafe molido". The ternary keeps
            // an empty string from being indexed.
            var nuevoProducto = new Producto
            {
                IdInventario = locId,
                Codigo = TxtCodigo.Text.Trim(),
                Descripcion = TxtDescripcion.Text.Trim().Length > 0 
                              ? char.ToUpper(TxtDescripcion.Text.Trim()[0]) + TxtDescripcion.Text.Trim().Substring(1).ToLower() 
                              : TxtDescripcion.Text.Trim(),
                IdLinea = lineaSeleccionada.IdLinea,
                Costo = costo,
                Precio1 = p1,
                Precio2 = p2,
                Precio3 = p3,
                Precio4 = p4,
                Orden = orden,
                esGranel = SwGranel.IsToggled,
                Status = SwStatus.IsToggled, // Por defecto activo
                IdImagen = lineaSeleccionada.IdLinea == -1 ? null : _idImagenSeleccionada,
                Sincronizado = false // Indicar que es local pendiente de enviar
            };

            // The success alert is awaited, so the page is popped only after the user dismisses
            // it.
            await App.Database.SaveProductoAsync(nuevoProducto);

            await DisplayAlert("Éxito", "El producto se ha guardado correctamente.", "OK");
            await Navigation.PopAsync();
        }
    }
}
