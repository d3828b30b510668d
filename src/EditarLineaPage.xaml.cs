/*
 * Edits an existing Lineas record. The constructor copies its name, order and current icon into
 * the controls. The gallery button opens a GaleriaLineasPage whose callback swaps the chosen icon
 * id and preview. Save validates the input, normalizes the name, writes the values back onto
 * _linea, clears Sincronizado, stores it through App.Database and pops the page.
 * _idImagenSeleccionada is the state shared by the constructor, the gallery callback and save, and
 * OnSizeAllocated rearranges the icon card by orientation.
 */
using MauiApp6.Models;
using Microsoft.Maui.Layouts;

namespace MauiApp6;

public partial class EditarLineaPage : ContentPage
{
    /// <summary>
    /// Starts as the line's own icon id and is replaced only by a non-null gallery pick; save
    /// refuses while it is null.
    /// </summary>
    private int? _idImagenSeleccionada;
    private Lineas _linea; // 1. Se guarda la línea que se va a editar

    // 2. El constructor recibe el objeto de la lista
    public EditarLineaPage(Lineas linea)
    {
        InitializeComponent();

        _linea = linea;

        // Cargar datos en los controles
        TxtNombre.Text = _linea.NombreLinea;
        TxtOrden.Text = _linea.Orden.ToString();

        // Cargar la imagen actual
        _idImagenSeleccionada = _linea.IdImagenLinea;
        // With no ImgSource the status label keeps its XAML text, even if an icon id is already
        // set.
        if (_linea.ImgSource != null)
        {
            ImgIcono.Source = _linea.ImgSource;
            LblStatusIcono.Text = "Icono actual";
            LblStatusIcono.TextColor = Color.FromArgb("#10B981");
        }
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        // Skips layout passes that report a zero size.
        if (width > 0 && height > 0)
        {
            // Wider than tall counts as landscape, e.g. 800x400 puts the gallery button in column
            // 2 beside the texts.
            if (width > height)
            {
                // --- Horizontal: Texto y Galería en una misma fila ---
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
                // --- Vertical: Apilamos todo para que quepa estéticamente ---
                GridIcono.ColumnDefinitions[1].Width = GridLength.Star;
                // Collapsing column 2 to zero width frees the button to sit alone in row 1 across
                // all three columns.
                GridIcono.ColumnDefinitions[2].Width = new GridLength(0); // Ocultamos la tercera columna

                Grid.SetColumn(ContenedorTextosIcono, 1);
                Grid.SetRow(ContenedorTextosIcono, 0);
                Grid.SetColumnSpan(ContenedorTextosIcono, 1);

                Grid.SetColumn(BtnAbrirGaleria, 0);
                Grid.SetRow(BtnAbrirGaleria, 1);
                Grid.SetColumnSpan(BtnAbrirGaleria, 3); // Botón ocupa toda la tarjeta abajo
            }
        }
    }

    private async void OnAbrirGaleriaClicked(object sender, EventArgs e)
    {
        var galeriaPage = new GaleriaLineasPage();
        // Subscribed before the push so the gallery can report its pick; a null pick leaves the
        // current icon as it was.
        galeriaPage.OnIconSelectedAction += (imagenSeleccionada) =>
        {
            if (imagenSeleccionada != null)
            {
                _idImagenSeleccionada = imagenSeleccionada.IdImagenLinea;
                ImgIcono.Source = imagenSeleccionada.ImgSource;
                LblStatusIcono.Text = "Icono seleccionado";
                LblStatusIcono.TextColor = Color.FromArgb("#10B981");
            }
        };
        await Navigation.PushAsync(galeriaPage);
    }

    private async void OnCancelarClicked(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }

    private async void OnGuardarClicked(object sender, EventArgs e)
    {
        if (string.IsNullOrWhiteSpace(TxtNombre.Text))
        {
            await DisplayAlert("Atención", "El nombre de la categoría es obligatorio.", "OK");
            return;
        }

        // Also catches a line that had no icon when loaded and got none from the gallery.
        if (_idImagenSeleccionada == null)
        {
            await DisplayAlert("Atención", "Por favor, selecciona un icono representativo.", "OK");
            return;
        }

        // Uppercases the first letter and lowercases the rest, e.g. "  rED line " becomes "Red
        // line"; the whitespace check above ensures the trimmed text has a first character.
        _linea.NombreLinea = char.ToUpper(TxtNombre.Text.Trim()[0]) +
                             TxtNombre.Text.Trim().Substring(1).ToLower();

        // Empty or non-numeric text falls back to 1, e.g. "abc" gives 1.
        _linea.Orden = int.TryParse(TxtOrden.Text, out int ord) ? ord : 1;
        _linea.IdImagenLinea = _idImagenSeleccionada;
        // Marks the edited record as not synchronized before it is saved.
        _linea.Sincronizado = false;

        await App.Database.SaveLineaAsync(_linea);

        await DisplayAlert("Éxito", "La categoría se ha actualizado correctamente.", "OK");
        await Navigation.PopAsync();
    }
}
