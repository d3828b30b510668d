using MauiApp6.Pages.Touch.ViewModels;

namespace MauiApp6.Pages.Touch;

public partial class HistorialVentasPage : ContentPage
{
    public HistorialVentasPage()
    {
        InitializeComponent();
        // Replaces the view model created in XAML, so bindings see this instance.
        BindingContext = new HistorialVentasViewModel();
    }
}
