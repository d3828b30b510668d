using System.Security.Cryptography;
using MauiApp6.Services;
using MauiApp6.Pages.Configuracion;
using Microsoft.Maui.Devices;

namespace MauiApp6.Registro;

public partial class RegistroPage : ContentPage
{
    /// <summary>
    /// Each page instance creates its own service instance, and that instance is reused for
    /// registration and for the sample catalogue.
    /// </summary>
    private readonly SyncService _syncService;

    public RegistroPage()
    {
        InitializeComponent();
        _syncService = new SyncService();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        EntNombreCliente.Focus();
    }

    private async void OnRegistrarClicked(object sender, EventArgs e)
    {
        // 1. Validación local
        if (string.IsNullOrWhiteSpace(EntNombreCliente.Text) ||
            string.IsNullOrWhiteSpace(EntNombreNegocio.Text) ||
            string.IsNullOrWhiteSpace(EntEmail.Text))
        {
            await DisplayAlert("Faltan datos", "Por favor completa todos los campos para continuar.", "Entendido");
            return;
        }

        // This is only a loose check. "a@b." passes, and the server decides whether the address is
        // valid.
        if (!EntEmail.Text.Contains("@") || !EntEmail.Text.Contains("."))
        {
            await DisplayAlert("Correo inválido", "Ingresa un correo electrónico válido.", "OK");
            return;
        }

        // --- INICIO DEL BLOQUEO VISUAL ---
        // Ocultamos el texto del botón y mostramos el indicador de carga
        BtnRegistrar.ButtonText = "";
        LoadingIndicator.IsVisible = true;
        LoadingIndicator.IsRunning = true;

        // Desactivamos los campos para que no escriban mientras cargamos
        EntNombreCliente.IsEnabled = false;
        EntNombreNegocio.IsEnabled = false;
        EntEmail.IsEnabled = false;

        // 2. Generar la CLAVE ÚNICA y PRIVADA para esta empresa
        // Convertimos el nombre del negocio a mayúsculas
        EntNombreNegocio.Text = EntNombreNegocio.Text.ToUpper();
        // The name was upper-cased above, so the cloud receives the same upper-case text that the
        // key was built from.
        try
        {
            string claveUnicaEmpresa = GenerarClaveEmpresa(EntNombreNegocio.Text);
            string passwordNumerico = GenerarPasswordNumerico();

            // 3. Obtener nombre del dispositivo principal
            string nombreDispositivo = DeviceInfo.Current.Idiom == DeviceIdiom.Tablet || DeviceInfo.Current.Idiom == DeviceIdiom.Phone
                ? DeviceInfo.Current.Name
                : "Simulador";

            // 4. Registrarlo en la nube
            var registro = await _syncService.RegistrarEmpresaNuevaAsync(
                EntNombreCliente.Text,
                EntNombreNegocio.Text,
                EntEmail.Text,
                claveUnicaEmpresa,
                passwordNumerico,
                nombreDispositivo
            );

            // The key and password appear only in this alert. The user must note them before the
            // flow continues.
            if (registro.Exito)
            {
                await DisplayAlert("¡Bienvenido, " + EntNombreCliente.Text + "!",
                              $"Tu cuenta ha sido creada.\n\nClave Empresa: {claveUnicaEmpresa}\nContraseña web: {passwordNumerico}\n\nGuarda estos datos. ¡Es hora de vender!",
                              "¡Vamos!");

                // Preguntamos por la muestra hasta obtener una respuesta
                string accion = null;
                // Dismissing the sheet returns a value other than the two choices, so the question
                // repeats until the user picks one. No cancel button is offered.
                while (accion != "SÍ" && accion != "NO")
                {
                    accion = await DisplayActionSheet("¿Deseas crear el catálogo de muestra (el catálogo de muestra es de una frutería)?", null, null, "SÍ", "NO");
                }
                bool deseaMuestra = (accion == "SÍ");

                // 3. LÓGICA DE MUESTRA
                if (deseaMuestra)
                {
                    // Reanudar carga indefinida (spinner) para la descarga de datos
                    LoadingIndicator.IsVisible = true;
                    LoadingIndicator.IsRunning = true;

                    // This reads the company id from preferences instead of from the registration
                    // result, and it falls back to 0 when the key is absent.
                    int idEmpresa = Preferences.Default.Get("IdEmpresa", 0);

                    // Solicitar la creación del catálogo de muestra para esta cuenta
                    var muestra = await _syncService.CrearCatalogoMuestraAsync(idEmpresa);

                    if (muestra.Exito)
                    {
                        await DisplayAlert("Éxito", "Catálogo de muestra creado correctamente.", "OK");
                    }
                    else
                    {
                        await DisplayAlert("Atención", "Hubo un problema al crear el catálogo: " + muestra.Mensaje, "OK");
                    }
                }

                // 4. NAVEGACIÓN A LA SIGUIENTE PÁGINA:
                await Navigation.PushAsync(new VincularPage(claveUnicaEmpresa));
            }
            else
            {
                // Error lógico del servidor (ej. "Este correo ya existe")
                await DisplayAlert("Atención", registro.Mensaje, "OK");
            }
        }
        catch (Exception ex)
        {
            // The exception is caught here, so the finally block below always restores the button
            // and fields, both on error and after navigating away.
            await DisplayAlert("Error", "No pudimos conectar con el servidor. Intenta de nuevo.", "OK");
            Console.WriteLine(ex.Message);
        }
        finally
        {
            // --- FIN DEL BLOQUEO VISUAL (Ocurre siempre) ---
            BtnRegistrar.ButtonText = "Comenzar a vender";
            LoadingIndicator.IsVisible = false;
            LoadingIndicator.IsRunning = false;

            // Reactivamos los campos
            EntNombreCliente.IsEnabled = true;
            EntNombreNegocio.IsEnabled = true;
            EntEmail.IsEnabled = true;
        }
    }

    private async void OnCancelarClicked(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }

    /// <summary>
    /// The key is three letters from the name plus five hex characters taken from a new Guid.
    /// Non-letters are dropped first, so "7 Mares" becomes "MAR" and a name with no letters gives
    /// "XXX".
    /// </summary>
    private string GenerarClaveEmpresa(string nombreNegocio)
    {
        // Dejamos solo las letras del nombre y lo pasamos a mayúsculas
        string soloLetras = new string(nombreNegocio.Where(char.IsLetter).ToArray()).ToUpper();

        // 1. Extraemos las primeras 3 letras del negocio
        string prefijoNegocio = soloLetras.Length >= 3 ? soloLetras.Substring(0, 3) : soloLetras.PadRight(3, 'X');

        // 2. Extraemos 5 caracteres aleatorios del GUID (sin guiones)
        var uniqueId = Guid.NewGuid().ToString("N").Substring(0, 5).ToUpper();

        // Ejemplo de salida: "ELRA2F8B" (3 letras + 5 caracteres HEX)
        return $"{prefijoNegocio}{uniqueId}";
    }
    /// <summary>
    /// Returns six digits: GetInt32's upper bound is exclusive, so values run from 100000 to 999998
    /// and never start with zero.
    /// </summary>
    private string GenerarPasswordNumerico()
    {
        // Generador de 6 dígitos
        return RandomNumberGenerator.GetInt32(100000, 999999).ToString();
    }
}
