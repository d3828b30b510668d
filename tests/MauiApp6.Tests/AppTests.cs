/*
 * Drives the app end to end through AppDriver, which taps, types, picks and answers dialogs by
 * their visible text and returns the rendered screen as a string. AbrirAsync builds a fresh
 * install and writes preferences and users before AppDriver.Start, so anything the app reads at
 * start-up must be passed through its parameters. BackendAsync starts an in-process server and
 * points the app at it. Tests then check the screen text, the database and Preferences, which
 * every test shares; the Essentials collection keeps them from running at the same time.
 */
using MauiApp6.Host;
using MauiApp6.Models;
using Microsoft.Maui;
using Microsoft.Maui.Storage;

namespace MauiApp6.Tests;

/// <summary>Start, set-up, login and configuration, through the pages as the host shows them.</summary>
[Collection("Essentials")]
public class AppTests
{
    /// <summary>A fresh install (data folder, database, preferences), the given preferences, then the app started.</summary>
    static async Task<AppDriver> AbrirAsync(params (string clave, object valor)[] preferencias)
    {
        var dir = await Instalacion.NuevaAsync("app");
        foreach (var (clave, valor) in preferencias)
        {
            // Only int and bool values are handled: an int is stored as int and anything else is
            // cast to bool, so passing a string throws InvalidCastException.
            if (valor is int n) Preferences.Default.Set(clave, n); else Preferences.Default.Set(clave, (bool)valor);
        }
        // Two users are seeded, with profiles 1 and 0; the login test relies on their two
        // different passwords.
        await App.Database.ReemplazarTodosAsync(new List<Usuarios>
        {
            new() { Nombre = "Ana", Password = "1234", Perfil = 1 },
            new() { Nombre = "Beto", Password = "0000", Perfil = 0 },
        });
        return AppDriver.Start(dir);
    }

    static async Task<IAsyncDisposable> BackendAsync()
    {
        // Port 0 lets the server choose a free port, and a new temporary data file gives each
        // backend an empty store; the real address is only known from backend.Urls after
        // StartAsync.
        var backend = Backend.Server.Build(["--urls", "http://127.0.0.1:0", "--data", Path.Combine(Directory.CreateTempSubdirectory("backend").FullName, "data.json")]);
        await backend.StartAsync();
        // The tests call this after AbrirAsync, so the app is already running when the server URL
        // preference is written.
        Preferences.Default.Set("UrlServidor", backend.Urls.First() + "/api");
        return backend;
    }

    /// <summary>After the link: the first download, then the configuration, then the menu.</summary>
    static string DescargarYEntrar(AppDriver app)
    {
        // After the link-success alert, the first download may take up to 30 seconds before its
        // Continuar button appears; the configuration page that follows is saved as it is.
        app.WaitFor("-- alert: ¡Conexión exitosa! --");
        app.Answer("Comenzar");
        app.WaitFor("[> Continuar]", 30000);
        app.Tap("Continuar");
        app.Tap("Guardar y continuar");
        return app.Screen();
    }

    [Fact]
    public async Task FirstStartRegistersLinksDownloadsTheCatalogueAndReachesTheMenu()
    {
        var app = await AbrirAsync();
        await using var backend = await BackendAsync();
        Assert.Contains("¡Bienvenido!", app.Screen());

        // Registration fills name, business and email, then the action sheet offering a sample
        // catalogue is answered yes.
        app.Tap("Soy nuevo");
        app.Type("Tu nombre", "Ana");
        app.Type("Nombre de tu negocio", "Abarrotes Ana");
        app.Type("Correo electrónico", "ana@correo.mx");
        app.Tap("Comenzar a vender");
        app.WaitFor("-- alert: ¡Bienvenido, Ana! --");
        app.Answer("¡Vamos!");
        app.WaitFor("-- actionsheet");
        app.Answer("SÍ");
        app.WaitFor("Catálogo de muestra creado correctamente.");
        app.Answer("OK");
        app.Type("Nombre de esta caja", "Caja 1");
        app.Tap("Conectar dispositivo");
        var menu = DescargarYEntrar(app);

        // Get is called with a default of true, so reading false proves that Activado was actually
        // written as false, not merely left unset.
        Assert.NotEmpty(await App.Database.GetProductosAsync());
        Assert.Contains("RenreRo App", menu);
        Assert.Contains("[> Ventas]", menu);
        Assert.DoesNotContain("Visitar portal web", menu);
        Assert.False(Preferences.Default.Get("Activado", true));

        // The licence stays refused: reports are closed and the device does not validate.
        app.Tap("Informes");
        Assert.Contains("Esta sección esta disponible para usuarios activos", app.Screen());
        app.Answer("OK");
        app.Tap("Sincronizar");
        app.Tap("Validar");
        app.WaitFor("Este dispositivo no está autorizado.");
        app.Answer("OK");
        Assert.Contains("[> Sincronizar todo (subir y descargar)] (disabled)", app.Screen());
        // AppDriver refuses taps on disabled buttons with InvalidOperationException, and its
        // message says so.
        Assert.Contains("disabled", Assert.Throws<InvalidOperationException>(() => app.Tap("Sincronizar todo")).Message);
    }

    [Fact]
    public async Task RegistrationRefusesAnEmptyNameAndABadEmail()
    {
        // The name is left empty first and a malformed address is tried next; each mistake has its
        // own alert.
        var app = await AbrirAsync();
        app.Tap("Soy nuevo");
        app.Type("Nombre de tu negocio", "Abarrotes Ana");
        app.Type("Correo electrónico", "ana@correo.mx");
        app.Tap("Comenzar a vender");
        Assert.Contains("-- alert: Faltan datos --", app.Screen());
        app.Answer("Entendido");
        app.Type("Tu nombre", "Ana");
        app.Type("Correo electrónico", "ana-correo");
        app.Tap("Comenzar a vender");
        Assert.Contains("-- alert: Correo inválido --", app.Screen());
    }

    [Fact]
    public async Task DemoLinksTheSampleBusinessShowsItsPortalAndSyncsOnceActivated()
    {
        var app = await AbrirAsync();
        await using var backend = await BackendAsync();
        app.Tap("Demo");
        app.Answer("Entrar a la prueba");
        // The demo company's code is shown filled in and cannot be edited.
        Assert.Contains("\"FRUTERIA\" (disabled)", app.Screen());
        app.Tap("Conectar dispositivo");
        var menu = DescargarYEntrar(app);

        Assert.Contains("Visitar portal web", menu);
        app.Tap("Visitar portal web");
        app.Answer("Abrir Portal Web");
        // The portal is expected to open with the demo user and password in its query string;
        // Opened.Last() is the most recently launched address.
        Assert.Equal("https://portal-web.example/login?u=FRUTERIA&p=DEMO_PASSWORD", StandInEssentials.Opened.Last());

        // Synchronising needs an activated device: the test activates it itself.
        Preferences.Default.Set("Activado", true);
        app.Tap("Sincronizar");
        app.Tap("Sincronizar todo");
        // A fresh backend expects nothing new from this device, so zero records are reported as
        // sent.
        app.WaitFor("Sincronización terminada: 0 registro(s) enviados.");
        app.Answer("OK");
        app.Tap("Descargar imágenes de la empresa");
        app.WaitFor("Datos de la empresa descargados.");
        Assert.NotEmpty(await App.Database.GetUsuariosAsync());
        // Downloading company images is expected to fill the users too, and to leave exactly one
        // company record with a name.
        Assert.NotEmpty((await App.Database.GetDatosEmpresaAsync()).Single().NombreEmpresa);
    }

    [Fact]
    public async Task ALimitedUserLogsInAndMeetsTheAdminPassword()
    {
        // IdEmpresa marks the company as already linked, and the profiles flag makes the app ask
        // for a user, so the test can pick one straight away.
        var app = await AbrirAsync(("IdEmpresa", 1), ("HabilitarUsuariosPerfiles", true));
        app.Pick("Beto");
        app.Type("Contraseña", "1234");
        app.Tap("Entrar");
        // Each user has their own password: the profile-1 user's password is refused for the
        // profile-0 user.
        Assert.Contains("Contraseña incorrecta.", app.Screen());
        app.Type("Contraseña", "0000");
        app.Tap("Entrar");
        // Logging in as the profile-0 user is expected to store 2 as the logged-in profile.
        Assert.Equal(2, Preferences.Default.Get("UsuarioLogeado_Perfil", 0));

        app.Tap("Configuración");
        app.Type("Contraseña Administrador", "0000");
        app.Tap("Aceptar");
        // The admin prompt rejects the logged-in user's own password and accepts the profile-1
        // user's password.
        Assert.Contains("Contraseña de Administrador incorrecta.", app.Screen());
        app.Type("Contraseña Administrador", "1234");
        app.Tap("Aceptar");
        Assert.Contains("== Configuración ==", app.Screen());
    }

    [Fact]
    public async Task WithProfilesOnButNoUsersYetTheLoginLetsThrough()
    {
        // The seeded users are replaced by an empty list after the first start; a second start on
        // the same data must open the menu without a login.
        await AbrirAsync(("IdEmpresa", 1), ("HabilitarUsuariosPerfiles", true));
        await App.Database.ReemplazarTodosAsync(new List<Usuarios>());
        Assert.Contains("[> Configuración]", AppDriver.Start().Screen());
    }

    [Fact]
    public async Task ConfigurationIsWrittenAndReadBack()
    {
        var app = await AbrirAsync(("IdEmpresa", 1));
        // The printer is paired before the configuration page opens, so that PickerImpresora can
        // list it.
        StandInDevices.PairPrinter("Impresora BT");
        app.Tap("Configuración");
        app.Select("PickerBascula", "Rhino");
        app.Tap("SwImpresora");
        app.Select("PickerImpresora", "Impresora BT");
        app.Select("PickerPapel", "58mm");
        app.Type("Título del ticket", "MI TIENDA");
        app.Tap("Guardar y continuar");
        // Saving goes back to the menu, which shows the new ticket title.
        Assert.Contains("MI TIENDA", app.Screen());

        app.Tap("Configuración");
        var config = app.Screen();
        Assert.Contains("Modelo de báscula: Rhino", config);
        Assert.Contains("Impresora: Impresora BT", config);
        Assert.Contains("SwImpresora on", config);
        Assert.Equal("58mm", Preferences.Default.Get("TamanoPapel", ""));
        StandInDevices.Unpair("Impresora BT");

        // Resetting is expected to end the application and clear IdEmpresa; SpinUntil waits up to
        // five seconds, and the assert then reports a timeout.
        app.Tap("Restablecer aplicación");
        app.Answer("Restablecer");
        SpinWait.SpinUntil(() => app.Application.Finished, 5000);
        Assert.True(app.Application.Finished);
        Assert.Equal(0, Preferences.Default.Get("IdEmpresa", 0));
    }

    [Fact]
    public async Task ScaleTestsShowTheWeightOnTheScale()
    {
        var app = await AbrirAsync(("IdEmpresa", 1));
        // A USB scale is plugged in and any Mary3W pairing is removed; the finally block undoes
        // both, so later tests see neither.
        var bascula = StandInDevices.PlugUsbScale();
        StandInDevices.Unpair("Mary3W");
        try
        {
            // SetWeight sets the reading the scales report; 1.25 is expected to appear with three
            // decimals, as 1.250.
            AppDriver.SetWeight(1.25);
            app.Tap("Configuración");
            // With no Mary3W paired the search ends quietly; paired later, a second tap on the same page connects.
            app.Tap("Conectar báscula Mary3W");
            app.WaitFor("Buscando...");
            StandInDevices.PairMary3W();
            app.Tap("Conectar báscula Mary3W");
            app.WaitFor("Conectado");
            app.WaitFor("1.250");

            app.Tap("Prueba de báscula USB");
            // Connect is tapped twice before the Rhino-connected alert is awaited.
            app.Tap("1. CONECTAR BÁSCULA");
            app.Tap("1. CONECTAR BÁSCULA");
            app.WaitFor("Báscula Rhino conectada");
            app.Answer("OK");
            // A negative weight must come through with its sign, shown as -0.500.
            AppDriver.SetWeight(-0.5);
            app.Tap("2. LEER PESO");
            app.WaitFor("-0.500");

            // A page pushed over the CDC and Rhino pages and closed again leaves them showing the scale.
            app.Back();
            // Each pair holds a menu entry and the text its connect alert shows; every page is
            // left with Back before the next one is opened.
            foreach (var (pagina, conectada) in new[] { ("Probar báscula CDC", "(CDC) conectada"), ("Probar báscula Rhino", "Báscula conectada") })
            {
                app.Tap(pagina);
                // A blank page is pushed and popped over the scale page before connecting, and the
                // page must still connect and show the weight afterwards.
                app.Run(() => app.CurrentPage.Navigation.PushAsync(new ContentPage()));
                app.Back();
                app.Tap("Conectar báscula");
                app.WaitFor(conectada);
                app.Answer("OK");
                app.WaitFor("-0.5");
                app.Back();
            }
        }
        finally { StandInDevices.Unplug(bascula); StandInDevices.Unpair("Mary3W"); }
    }
}
