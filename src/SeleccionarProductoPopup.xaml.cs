/*
 * Loads products from the app's database into a list, filters them locally as the search text
 * changes, and closes with the tapped product as its result, or null on cancel.
 */
using CommunityToolkit.Maui.Views;
using MauiApp6.Models;

namespace MauiApp6
{
    public partial class SeleccionarProductoPopup : Popup
    {
        // Lista maestra para filtrar en local
        private List<Producto> _productosLista;

        public SeleccionarProductoPopup()
        {
            InitializeComponent();
            // Not awaited, so the constructor returns before loading ends and the list stays null
            // until then.
            CargarProductos();
        }

        private async void CargarProductos()
        {
            // Obtenemos los productos de SQLite y guardamos en la lista maestra
            _productosLista = await App.Database.GetProductosAsync();
            CvProductos.ItemsSource = _productosLista;
        }

        private void OnSearchBarTextChanged(object sender, TextChangedEventArgs e)
        {
            // Lowercasing both sides makes the match case-insensitive, and a null field counts as
            // no match.
            string filtro = SbProductos.Text?.ToLower() ?? "";

            // Clearing the search restores the full list, which may still be null if loading
            // hasn't finished.
            if (string.IsNullOrWhiteSpace(filtro))
            {
                CvProductos.ItemsSource = _productosLista;
                return;
            }

            if (_productosLista == null)
                return;

            // Busca por descripción o código
            var filtrados = _productosLista.Where(p =>
                (p.Descripcion?.ToLower().Contains(filtro) ?? false) ||
                (p.Codigo?.ToLower().Contains(filtro) ?? false)
            ).ToList();

            CvProductos.ItemsSource = filtrados;
        }

        private void OnProductoTapped(object sender, EventArgs e)
        {
            if (sender is Grid gridPadre && gridPadre.BindingContext is Producto productoSeleccionado)
            {
                // The popup's result is the product bound to the tapped row.
                this.Close(productoSeleccionado);
            }
        }

        private void OnCancelarClicked(object sender, EventArgs e)
        {
            this.Close(null);
        }
    }
}
