/*
 * Shows sellers loaded from the app database, filters them by name as the search text changes, and
 * closes with either the tapped seller or null on cancel. The full list in _vendedoresLista is the
 * source every filter starts from; filtering only swaps the view's ItemsSource.
 */
namespace MauiApp6;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Maui.Alerts;
using MauiApp6.Models; // 🔥 Para reconocer tu clase Vendedores

public partial class VendedoresPopup : Popup
{
    // Lista interna para poder filtrar
    private List<Vendedores> _vendedoresLista = new();

    public VendedoresPopup()
    {
        InitializeComponent();
        // Not awaited, so the list fills in once the query completes.
        CargarVendedores();
    }

    private async void CargarVendedores()
    {
        try
        {
            _vendedoresLista = await App.Database.GetVendedoresAsync();
            CvVendedores.ItemsSource = _vendedoresLista;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error al cargar vendedores: {ex.Message}");
            await Toast.Make($"Error al cargar vendedores: {ex.Message}").Show();
        }
    }

    private void OnSearchBarTextChanged(object sender, TextChangedEventArgs e)
    {
        // Lowercasing both sides makes the match case-insensitive, e.g. "ana" matches "Ana María".
        var filtro = SbVendedores.Text?.ToLower() ?? "";

        // Whitespace-only text restores the full list.
        if (string.IsNullOrWhiteSpace(filtro))
        {
            CvVendedores.ItemsSource = _vendedoresLista;
            return;
        }

        // Sellers with a null name never match a filter.
        var filtrados = _vendedoresLista
            .Where(v => v.Vendedor != null && v.Vendedor.ToLower().Contains(filtro))
            .ToList();

        CvVendedores.ItemsSource = filtrados;
    }

    private void OnVendedorTapped(object sender, EventArgs e)
    {
        // The tapped Grid's BindingContext is that row's seller; other senders are ignored.
        if (sender is Grid grid && grid.BindingContext is Vendedores vendedorSeleccionado)
        {
            // Cerramos el popup y mandamos el vendedor de vuelta
            Close(vendedorSeleccionado);
        }
    }

    private void OnCancelarClicked(object sender, EventArgs e)
    {
        Close(null); // Cerramos sin mandar nada
    }
}
