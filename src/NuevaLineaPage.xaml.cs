/*
 * Creates a new line record from a form with a name, an order and an icon. The icon is chosen on a
 * gallery page, pushed with a callback that stores the image id and preview in this page's state.
 * Saving requires a non-blank name and that stored id, and it builds the record with an id fetched
 * from the database. The record is marked unsynchronized, saved, and then the page closes.
 */
using MauiApp6.Controls;
using MauiApp6.Models;
using MauiApp6.Services;

namespace MauiApp6;

public partial class NuevaLineaPage : ContentPage
{
    /// <summary>
    /// Stays null until the gallery callback sets it, and saving is refused while it is null.
    /// </summary>
    private int? _idImagenSeleccionada = null;

    public NuevaLineaPage()
    {
        InitializeComponent();
    }
    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // Zero-size allocations are skipped so that the grid is only rearranged once the page has
        // real dimensions.
        if (width > 0 && height > 0)
        {
            // Lógica: En modo horizontal busca mantener los items en una sola fila; en modo vertical deja el icono y los textos arriba y pasa el botón a una segunda fila.
            if (width > height)
            {
                GridIcono.ColumnDefinitions[1].Width = GridLength.Star;
                GridIcono.ColumnDefinitions[2].Width = GridLength.Auto;
                Grid.SetColumn(ContenedorTextosIcono, 1);
                Grid.SetRow(ContenedorTextosIcono, 0);
                Grid.SetColumnSpan(ContenedorTextosIcono, 1);
                Grid.SetColumn(BtnAbrirGaleria, 2);
                Grid.SetRow(BtnAbrirGaleria, 0);
                Grid.SetColumnSpan(BtnAbrirGaleria, 1);
            }
            else
            {
                GridIcono.ColumnDefinitions[1].Width = GridLength.Star;
                // In portrait, column 2 collapses to zero width and the button moves to row 1,
                // spanning all three columns.
                GridIcono.ColumnDefinitions[2].Width = new GridLength(0);
                Grid.SetColumn(ContenedorTextosIcono, 1);
                Grid.SetRow(ContenedorTextosIcono, 0);
                Grid.SetColumnSpan(ContenedorTextosIcono, 1);
                Grid.SetColumn(BtnAbrirGaleria, 0);
                Grid.SetRow(BtnAbrirGaleria, 1);
                Grid.SetColumnSpan(BtnAbrirGaleria, 3);
            }
        }
    }
    private async void OnAbrirGaleriaClicked(object? sender, EventArgs e)
    {
        var galeriaPage = new GaleriaLineasPage();

        // The handler is attached before the push, and a null selection leaves any earlier choice
        // in place.
        galeriaPage.OnIconSelectedAction += (imagen) =>
        {
            if (imagen != null)
            {
                _idImagenSeleccionada = imagen.IdImagenLinea;
                ImgIcono.Source = imagen.ImgSource;

                LblStatusIcono.Text = "Icono seleccionado";
                LblStatusIcono.TextColor = Color.FromArgb("#10B981");
            }
        };

        await Navigation.PushAsync(galeriaPage);
    }

    private async void OnCancelarClicked(object? sender, EventArgs e) => await Navigation.PopAsync();

    private async void OnGuardarClicked(object? sender, EventArgs e)
    {
        if (string.IsNullOrWhiteSpace(TxtNombre.Text))
        {
            await DisplayAlert("Atención", "El nombre de la categoría es obligatorio.", "OK");
            return;
        }

        if (_idImagenSeleccionada == null)
        {
            await DisplayAlert("Atención", "Por favor, selecciona un icono representativo.", "OK");
            return;
        }

        int idGenerado = await App.Database.GetNextNegativeLineaIdAsync();

        int ordenNum = 1;
        // Empty or non-numeric text falls back to 1, so "abc" gives 1, while "-3" parses and is
        // kept.
        if (!int.TryParse(TxtOrden.Text, out ordenNum))
            ordenNum = 1;

        // The name is trimmed, then its first character is upper-cased and the rest lower-cased,
        // so "  vINOS " becomes "Vinos". The blank check above ensures there is at least one
        // character.
        var nuevaLinea = new Lineas
        {
            IdLinea = idGenerado,
            NombreLinea = char.ToUpper(TxtNombre.Text.Trim()[0]) + TxtNombre.Text.Trim().Substring(1).ToLower(),
            Orden = ordenNum,
            IdImagenLinea = _idImagenSeleccionada,
            Sincronizado = false
        };

        await App.Database.SaveLineaAsync(nuevaLinea);

        await DisplayAlert("Éxito", "La nueva categoría se ha guardado correctamente.", "OK");

        // The page closes only after the success alert is dismissed.
        await Navigation.PopAsync();
    }
}
