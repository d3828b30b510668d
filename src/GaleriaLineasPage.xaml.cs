/*
 * Reloads every line icon each time the page appears, narrows the list as the user types, and on a
 * pick hands the icon to the OnIconSelectedAction subscriber before returning to the previous
 * page.
 */
using MauiApp6.Models;

namespace MauiApp6;

public partial class GaleriaLineasPage : ContentPage
{
    public event Action<ImagenLinea>? OnIconSelectedAction;

    /// <summary>
    /// The full list is kept so that each search filters from it rather than from the results of
    /// the previous search.
    /// </summary>
    private List<ImagenLinea> _allIconos = new();

    public GaleriaLineasPage()
    {
        InitializeComponent();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        _allIconos = await App.Database.GetImagenesLineasAsync();
        CvIconos.ItemsSource = _allIconos;
    }

    private void OnSearchTextChanged(object sender, TextChangedEventArgs e)
    {
        // Up to four words are used, and every one must appear in the description, ignoring case:
        // "pan dulce" matches "Pan Dulce Grande". An empty search shows everything, and icons with
        // no description drop out once a word is typed.
        var palabras = (e.NewTextValue ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries).Take(4).ToList();
        CvIconos.ItemsSource = _allIconos.Where(i => palabras.All(p => i.Descripcion != null && i.Descripcion.Contains(p, StringComparison.OrdinalIgnoreCase))).ToList();
    }

    private async void OnIconoSelected(object sender, SelectionChangedEventArgs e)
    {
        if (e.CurrentSelection.FirstOrDefault() is ImagenLinea seleccionado)
        {
            // Clearing the selection lets the same icon be chosen again later. The
            // SelectionChanged this triggers has an empty selection, so the pattern check skips
            // it.
            CvIconos.SelectedItem = null;
            OnIconSelectedAction?.Invoke(seleccionado);
            await Navigation.PopAsync();
        }
    }
}
