/*
 * Links this device to a company key through SyncService and then moves the app into image
 * download. The constructor fills in the device ID and, when a key is passed in, locks the key
 * field. The demo flag then decides whether Cancel is shown and whether the hardware back button
 * is blocked. The Connect handler checks the input, locks the form while the sync call runs, and
 * unlocks it in a finally block whatever the outcome.
 */
using MauiApp6.Services;

namespace MauiApp6.Pages.Configuracion;

public partial class VincularPage : ContentPage
{
    private readonly SyncService _syncService;
    /// <summary>
    /// Set to true only when a key arrives without the demo flag, and it makes the back-button
    /// override swallow the press.
    /// </summary>
    private bool _vieneDeRegistro = false;
    private bool _esDemo = false;
    /// <summary>
    /// Kept so the finally block of the Connect handler can tell whether the key field may be
    /// enabled again.
    /// </summary>
    private readonly string _claveInicial;

    public VincularPage(string claveEmpresa = null, bool esDemo = false)
    {
        InitializeComponent();
        _syncService = new SyncService();
        _esDemo = esDemo;
        _claveInicial = claveEmpresa;

        EntIdDispositivo.Text = ConfiguracionPage.ObtenerIdDispositivo();

        if (!string.IsNullOrEmpty(claveEmpresa))
        {
            EntClaveEmpresa.Text = claveEmpresa;
            
            // SIEMPRE bloqueamos el campo si ya tenemos la clave (Empleados, Demos y Registros)
            EntClaveEmpresa.IsEnabled = false;

            if (_esDemo)
            {
                // Es Demo/Empleado
                EntAliasDispositivo.Text = "Caja Demo";
                _vieneDeRegistro = false;
                BtnCancelar.IsVisible = true; 
            }
            else
            {
                // Viene de Registro
                _vieneDeRegistro = true;
                BtnCancelar.IsVisible = false; 
            }
        }
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Focuses the first field the user can still edit.
        if (EntClaveEmpresa.IsEnabled) EntClaveEmpresa.Focus();
        else EntAliasDispositivo.Focus();
    }

    /// <summary>
    /// Returning true tells the platform the press was handled, so the page stays open.
    /// </summary>
    protected override bool OnBackButtonPressed() => _vieneDeRegistro ? true : base.OnBackButtonPressed();

    private async void OnVincularClicked(object sender, EventArgs e)
    {
        // The key is trimmed and upper-cased before checks, so " ab12cd34 " becomes "AB12CD34",
        // which passes the 8-character rule.
        string clave = EntClaveEmpresa.Text?.Trim().ToUpper();
        string alias = EntAliasDispositivo.Text?.Trim();

        if (string.IsNullOrWhiteSpace(clave)) { await DisplayAlert("Faltan datos", "Por favor ingresa la Clave de Empresa.", "Entendido"); return; }
        if (string.IsNullOrWhiteSpace(alias)) { await DisplayAlert("Faltan datos", "Por favor ingresa un nombre para esta caja.", "Entendido"); return; }
        if (clave.Length != 8) { await DisplayAlert("Clave inválida", "La clave de empresa debe tener exactamente 8 caracteres.", "OK"); return; }

        // The button text is cleared while the spinner runs, and both inputs are locked so they
        // can't change during the call.
        BtnVincular.ButtonText = "";
        LoadingIndicator.IsVisible = true;
        LoadingIndicator.IsRunning = true;
        EntClaveEmpresa.IsEnabled = false;
        EntAliasDispositivo.IsEnabled = false;

        try
        {
            var (exito, mensaje) = await _syncService.VincularDispositivoAsync(clave, EntIdDispositivo.Text, alias);

            if (exito)
            {
                await DisplayAlert("¡Conexión exitosa!", "Este dispositivo ha sido vinculado correctamente. Los catálogos están listos.", "Comenzar");
                // The key and alias are saved only after success. The main page is then replaced
                // by a new navigation stack, so this page can't be reached with Back.
                Preferences.Default.Set("EMPRESA", clave);
                Preferences.Default.Set("ALIAS", alias);
                Application.Current.MainPage = new NavigationPage(new DescargarImagenes());
            }
            else
            {
                await DisplayAlert("Error", "La clave de empresa no existe o es incorrecta. Verifica e intenta de nuevo.", "OK");
            }
        }
        catch (Exception ex)
        {
            // Any exception raised inside the try lands here, and its message goes only to the
            // console.
            await DisplayAlert("Error de Conexión", "No pudimos conectar con el servidor. Intenta de nuevo.", "OK");
            Console.WriteLine(ex.Message);
        }
        finally
        {
            BtnVincular.ButtonText = "Conectar dispositivo";
            LoadingIndicator.IsVisible = false;
            LoadingIndicator.IsRunning = false;
            
            // Si vino con su clave, NUNCA reactivamos el EntClaveEmpresa
            if (string.IsNullOrEmpty(_claveInicial)) EntClaveEmpresa.IsEnabled = true;
                
            EntAliasDispositivo.IsEnabled = true;
        }
    }

    /// <summary>
    /// Removes this page from the navigation stack it was pushed onto.
    /// </summary>
    private async void OnCancelarClicked(object sender, EventArgs e) => await Navigation.PopAsync();
}
