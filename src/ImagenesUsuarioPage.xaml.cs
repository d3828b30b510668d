/*
 * Shows only the inventory images whose Categoria equals the company key, reloading them on every
 * appearance. A picked photo is read whole into bytes, stored with the next unused negative id,
 * and then the list is reloaded.
 */
using MauiApp6.Models;

namespace MauiApp6;

/// <summary>
/// The user's own photos: stored as ImagenesInventario under the company key (Preferences EMPRESA), so
/// GaleriaImagenesPage shows them as "PROPIAS". Local photos get negative ids, like local products.
/// </summary>
public partial class ImagenesUsuarioPage : ContentPage
{
    /// <summary>
    /// Read and trimmed on every access; an unset key gives an empty string.
    /// </summary>
    private static string Empresa => Preferences.Default.Get("EMPRESA", "").Trim();

    public ImagenesUsuarioPage()
    {
        InitializeComponent();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await CargarFotos();
    }

    private async Task CargarFotos()
    {
        var imagenes = await App.Database.GetImagenesInventarioAsync();
        CvFotos.ItemsSource = imagenes.Where(i => i.Categoria == Empresa).ToList();
    }

    private async void btnAgregarFoto_Clicked(object sender, EventArgs e)
    {
        try
        {
            var foto = await MediaPicker.Default.PickPhotoAsync();
            // Cancelling the picker returns null, and then nothing is stored.
            if (foto == null) return;

            var imagenes = await App.Database.GetImagenesInventarioAsync();
            var nueva = new ImagenesInventario
            {
                IdImagen = Math.Min(imagenes.Select(i => i.IdImagen).DefaultIfEmpty(0).Min(), 0) - 1,
                DatosImagen = await File.ReadAllBytesAsync(foto.FullPath),
                Descripcion = Path.GetFileNameWithoutExtension(foto.FileName),
                Categoria = Empresa
            };
            await App.Database.InsertAllImagenesInventarioAsync(new List<ImagenesInventario> { nueva });
            await CargarFotos();
        }
        catch (Exception ex)
        {
            // Any failure while picking, reading or inserting the photo ends up here as an alert.
            await DisplayAlert("Error", "No se pudo agregar la foto: " + ex.Message, "OK");
        }
    }
}
