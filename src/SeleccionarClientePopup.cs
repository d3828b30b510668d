/*
 * Popup that loads every customer from the local database, lists each one's name and balance, and
 * filters by name as the user types. Tapping a row closes the popup with that customer; Cancelar
 * closes it with null.
 */
using CommunityToolkit.Maui.Views;
using MauiApp6.Models;

namespace MauiApp6;

/// <summary>
/// Lista de clientes con búsqueda por nombre; cierra con el Clientes elegido, o null al cancelar.
/// </summary>
public class SeleccionarClientePopup : Popup
{
    private List<Clientes> _clientes = new();
    private readonly CollectionView _cvClientes;

    public SeleccionarClientePopup()
    {
        Color = Colors.Transparent;
        var buscar = new SearchBar { Placeholder = "Buscar cliente..." };
        // The filter runs over the loaded list as a case-insensitive substring match on Nombre, so
        // "ana" matches "Mariana". Customers without a name drop out even when the box is empty.
        // The lambda only runs after _cvClientes is assigned below.
        buscar.TextChanged += (s, e) => _cvClientes.ItemsSource = _clientes.Where(c => c.Nombre != null && c.Nombre.Contains(e.NewTextValue ?? "", StringComparison.OrdinalIgnoreCase)).ToList();
        _cvClientes = new CollectionView { HeightRequest = 300, ItemTemplate = new DataTemplate(CrearFila) };
        var cancelar = new Button { Text = "Cancelar", BackgroundColor = Color.FromArgb("#E53935"), TextColor = Colors.White };
        cancelar.Clicked += (s, e) => Close(null);

        Content = new Border
        {
            BackgroundColor = Colors.White, Padding = 20, WidthRequest = 420,
            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 15 },
            Content = new VerticalStackLayout
            {
                Spacing = 10,
                Children = { new Label { Text = "Seleccionar Cliente", FontSize = 20, FontAttributes = FontAttributes.Bold }, buscar, _cvClientes, cancelar }
            }
        };
        // Loading starts without being awaited, so the list stays empty, and searches find
        // nothing, until the query returns.
        CargarClientes();
    }

    private async void CargarClientes()
    {
        _clientes = await App.Database.GetClientesAsync();
        _cvClientes.ItemsSource = _clientes;
    }

    private object CrearFila()
    {
        var nombre = new Label { FontAttributes = FontAttributes.Bold };
        nombre.SetBinding(Label.TextProperty, nameof(Clientes.Nombre));
        var saldo = new Label { FontSize = 12, TextColor = Colors.Gray };
        saldo.SetBinding(Label.TextProperty, new Binding(nameof(Clientes.Saldo), stringFormat: "Saldo: {0:C}"));
        var fila = new VerticalStackLayout { Padding = new Thickness(5, 8), Children = { nombre, saldo } };
        var tap = new TapGestureRecognizer();
        // Each row's BindingContext is the Clientes it shows, so the tap closes the popup with
        // that row's customer.
        tap.Tapped += (s, e) => { if (fila.BindingContext is Clientes cliente) Close(cliente); };
        fila.GestureRecognizers.Add(tap);
        return fila;
    }
}
