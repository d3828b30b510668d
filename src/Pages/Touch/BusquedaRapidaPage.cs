/*
 * Builds a modal search page in code. A search bar filters the given products by description or
 * code into a single-pick list. Picking a row closes the page and then hands the product to the
 * callback. The filter always runs over the full list passed in, never over the previous result.
 */
using MauiApp6.Models;

namespace MauiApp6.Pages.Touch;

/// <summary>
/// Búsqueda rápida por descripción o código; al tocar un producto se cierra y entrega el producto
/// al callback (que puede abrir otras ventanas encima, como el popup de cantidad).
/// </summary>
public class BusquedaRapidaPage : ContentPage
{
    public BusquedaRapidaPage(List<Producto> productos, Func<Producto, Task> onProducto)
    {
        // A null list is treated as empty, so the filter below never dereferences null.
        productos ??= new List<Producto>();
        var resultados = new CollectionView { SelectionMode = SelectionMode.Single, ItemsSource = productos };
        resultados.ItemTemplate = new DataTemplate(() =>
        {
            var descripcion = new Label { FontAttributes = FontAttributes.Bold, FontSize = 16 };
            descripcion.SetBinding(Label.TextProperty, nameof(Producto.Descripcion));
            var precio = new Label { TextColor = Color.FromArgb("#2E7D32"), HorizontalOptions = LayoutOptions.End };
            precio.SetBinding(Label.TextProperty, new Binding(nameof(Producto.Precio1), stringFormat: "{0:C}"));
            var codigo = new Label { FontSize = 12, TextColor = Colors.Gray };
            codigo.SetBinding(Label.TextProperty, nameof(Producto.Codigo));
            var fila = new Grid { ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) }, Padding = new Thickness(10, 8) };
            fila.Add(new VerticalStackLayout { Children = { descripcion, codigo } }, 0, 0);
            fila.Add(precio, 1, 0);
            return fila;
        });
        // A cleared selection fails the type test and is ignored. The modal is popped before the
        // callback runs, so whatever the callback opens (the quantity popup, for example) appears
        // over the page underneath rather than over this closing one.
        resultados.SelectionChanged += async (s, e) =>
        {
            if (e.CurrentSelection.FirstOrDefault() is not Producto producto) return;
            await Navigation.PopModalAsync();
            await onProducto(producto);
        };

        var buscar = new SearchBar { Placeholder = "Buscar producto o código..." };
        // Each keystroke rebuilds the results from the full list. The text may appear anywhere in
        // Descripcion or Codigo, ignoring case, so "coca" matches "Coca Cola" and code "COCA600".
        // Empty text matches every product with a non-null description or code.
        buscar.TextChanged += (s, e) =>
        {
            string texto = e.NewTextValue ?? "";
            resultados.ItemsSource = productos.Where(p => (p.Descripcion?.Contains(texto, StringComparison.OrdinalIgnoreCase) ?? false)
                                                       || (p.Codigo?.Contains(texto, StringComparison.OrdinalIgnoreCase) ?? false)).ToList();
        };
        var cerrar = new Button { Text = "Cerrar", BackgroundColor = Color.FromArgb("#90A4AE"), TextColor = Colors.White };
        cerrar.Clicked += async (s, e) => await Navigation.PopModalAsync();

        Title = "Búsqueda rápida";
        BackgroundColor = Colors.White;
        var raiz = new Grid { RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star), new RowDefinition(GridLength.Auto) }, Padding = 15, RowSpacing = 10 };
        raiz.Add(buscar, 0, 0);
        raiz.Add(resultados, 0, 1);
        raiz.Add(cerrar, 0, 2);
        Content = raiz;
        // Focus is set once the page is loaded, so the keyboard is ready as soon as the page
        // shows.
        Loaded += (s, e) => buscar.Focus();
    }
}
