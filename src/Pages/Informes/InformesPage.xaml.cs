namespace MauiApp6.Pages.Informes;

/// <summary>
/// The reports hub MainPage opens behind its activation and admin checks.
/// </summary>
public partial class InformesPage : ContentPage
{
    public InformesPage()
    {
        InitializeComponent();
    }

    private async void OnUtilidadesClicked(object sender, EventArgs e) => await Navigation.PushAsync(new UtilidadesPage());

    private async void OnVentasPorHoraClicked(object sender, EventArgs e) => await Navigation.PushAsync(new VentasPorHoraPage());

    private async void OnVentasPorProductoClicked(object sender, EventArgs e) =>
        await Navigation.PushAsync(new ConsolidadoInformes.ConsolidadoVentasPorProductoPage());
}
