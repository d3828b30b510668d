namespace MauiApp6;

/// <summary>
/// Catálogo de imágenes de productos descargado del servidor.
/// </summary>
public partial class CatalogoOnLine : ContentPage
{
    public CatalogoOnLine()
    {
        InitializeComponent();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        CvImagenes.ItemsSource = await App.Database.GetImagenesInventarioAsync();
    }
}
