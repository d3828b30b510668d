/*
 * Loads the line records and their images from the app database each time the page appears, gives
 * each record an image source, and shows the records sorted in the collection view. An image
 * linked by id is tried first, and the record's own Base64 text is the fallback. The add and
 * swipe-edit actions push the create and edit pages, and returning from them re-runs the load.
 */
using MauiApp6.Models;
using Microsoft.Maui.Controls.Shapes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Controls;

namespace MauiApp6;

public partial class LineasPage : ContentPage
{
    private List<Lineas> _allLineas = new List<Lineas>();

    public LineasPage()
    {
        InitializeComponent();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Both the navigation bar and the back button are hidden, so the page's own back button is
        // the way out.
        Shell.SetNavBarIsVisible(this, false);
        Shell.SetBackButtonBehavior(this, new BackButtonBehavior
        {
            IsEnabled = false,
            IsVisible = false
        });
        await CargarLineas();
    }

    private async Task CargarLineas()
    {
        var lista = await App.Database.GetLineasAsync();
        var imagenes = await App.Database.GetImagenesLineasAsync();
        // Two stored images with the same id would make ToDictionary throw.
        var imagenesPorId = imagenes.ToDictionary(img => img.IdImagenLinea, img => img.DatosImagen);

        foreach (var item in lista)
        {
            if (item.IdImagenLinea.HasValue && imagenesPorId.TryGetValue(item.IdImagenLinea.Value, out var imgData))
            {
                // An empty linked image leaves the item without a picture and skips the Base64
                // fallback too.
                if (imgData is null || imgData.Length == 0)
                    continue;

                // The factory builds a fresh stream over the same bytes each time the image is
                // read.
                item.ImgSource = ImageSource.FromStream(() => new MemoryStream(imgData));
                continue;
            }

            if (!string.IsNullOrEmpty(item.ImagenBase64))
            {
                try
                {
                    var bytes = Convert.FromBase64String(item.ImagenBase64);
                    item.ImgSource = ImageSource.FromStream(() => new MemoryStream(bytes));
                }
                catch { /* imagen corrupta - ignorar */ }
            }
        }

        // Ties on Orden are broken by name, so Orden 1 "B" and Orden 1 "A" show "A" first.
        _allLineas = lista.OrderBy(l => l.Orden).ThenBy(l => l.NombreLinea).ToList();
        CvLineas.ItemsSource = _allLineas;
    }


    private async void btnRegresar_Clicked(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }

    private async void btnNuevaLinea_Clicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new NuevaLineaPage());
    }

    private void OnLineaTapped(object sender, TappedEventArgs e)
    {
    }

    private async void OnEditLineaInvoked(object sender, EventArgs e)
    {
        var swipeItem = sender as SwipeItem;
        // The swipe item's CommandParameter must carry the Lineas row; otherwise nothing opens.
        if (swipeItem?.CommandParameter is Lineas linea)
        {
            await Navigation.PushAsync(new EditarLineaPage(linea));
        }
    }

}
