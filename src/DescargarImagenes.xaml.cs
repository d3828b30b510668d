/*
 * Runs a one-time, fixed-order sync of catalogue images, inventory images, line data, product
 * data, clients and avatars from a server into the local database, then lets the user move on.
 * Each download method builds its own HttpClient with the stored bearer token, fetches JSON from a
 * URL built from the "UrlServidor" preference, and hands non-empty results to DatabaseService. A
 * shared progress overlay is shown at the start of each step and hidden in that step's finally
 * block. Errors are reported per step without stopping the sequence, and the continue button
 * becomes visible only after all six steps have run, whether or not they succeeded.
 */
using MauiApp6.Services;
using System.Net.Http.Json;
using System.Net.Http.Headers;
using MauiApp6.Models;

namespace MauiApp6;

public partial class DescargarImagenes : ContentPage
{
    /// <summary>
    /// Single database service instance, created in the constructor and used both to read what the
    /// collection view shows and to store every download.
    /// </summary>
    private readonly DatabaseService _databaseService;
    /// <summary>
    /// Guards OnAppearing so the download sequence starts only the first time the page appears, not
    /// again after navigating back to it.
    /// </summary>
    private bool _isDownloaded = false;

    public DescargarImagenes()
    {
        InitializeComponent();
        _databaseService = new DatabaseService();
        // Fills the collection view with the line images already stored locally, before any
        // download has run; the call is not awaited, so the constructor returns immediately.
        CargarDatos();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        if (!_isDownloaded)
        {
            // The flag is set before the first await, so a second OnAppearing arriving during the
            // delay or the downloads sees true and does not start a parallel run.
            _isDownloaded = true;
            // Half-second pause before the first request, giving the page time to appear before
            // the overlay and network work begin.
            await Task.Delay(500);
            await IniciarDescargaAutomatica();
        }
    }



    /// <summary>
    /// Steps run strictly one after another because every step reuses the same progressOverlay;
    /// each catches its own errors, so a failed step shows an alert and the next step still runs.
    /// </summary>
    private async Task IniciarDescargaAutomatica()
    {
        await DescargarLineas();
        await DescargarInventario();
        await DescargarDatosLineas();
        await DescargarDatosInventario();
        await DescargarClientes();
        await DescargarAvatares();

        // Al terminar las 6 descargas, mostramos el botón para continuar
        BtnContinuar.IsVisible = true;
    }

    /// <summary>
    /// Loads line images from the database and binds them; it is async void, so callers cannot
    /// await it and it finishes some time after they continue.
    /// </summary>
    private async void CargarDatos()
    {
        var items = await _databaseService.GetImagenesLineasAsync();
        CatalogoCollectionView.ItemsSource = items;
    }

    /// <summary>
    /// Reads the "AuthToken" preference and, if it is non-empty, adds it as a Bearer Authorization
    /// header; with no token, or if reading it throws, the request is sent without authentication.
    /// </summary>
    private async Task SetupClientHeadersAsync(HttpClient client)
    {
        try
        {
            var token = Preferences.Default.Get("AuthToken", string.Empty);
            if (!string.IsNullOrEmpty(token))
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }
        }
        catch (Exception) { }

        await Task.CompletedTask;
    }

    private async Task DescargarLineas()
    {
        try
        {
            progressOverlay.Mensaje = "Descargando líneas...";
            progressOverlay.MostrarAnimacion = true;
            progressOverlay.MostrarProgreso = false;
            progressOverlay.IsVisible = true;

            using var client = new HttpClient();
            await SetupClientHeadersAsync(client);
            // The base URL comes from the "UrlServidor" preference, falling back to the built-in
            // default when it was never set; every step builds its URL the same way.
            string url = $"{Preferences.Default.Get("UrlServidor", "https://backend.example/api")}/lineas/catalogo";
            var response = await client.GetAsync(url);

            if (response.IsSuccessStatusCode)
            {
                var listado = await response.Content.ReadFromJsonAsync<List<ImagenLinea>>();

                // A null or empty response leaves the local table untouched, so an empty server
                // answer never wipes previously downloaded lines.
                if (listado != null && listado.Count > 0)
                {
                    // Cambiamos mensaje a Guardando
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        progressOverlay.Mensaje = "Guardando líneas...";
                    });

                    // Line images are a full replacement: every stored line image is deleted and
                    // the new list inserted, then the collection view is reloaded from the
                    // database.
                    await _databaseService.BorrarImagenesLineasAsync();
                    await _databaseService.InsertAllImagenesLineasAsync(listado);

                    CargarDatos();
                }
            }
            else
            {
                // A non-success status only produces an alert; the method returns normally and the
                // sequence moves on to the next step.
                await DisplayAlert("Error", $"Error en la descarga: {response.StatusCode}", "OK");
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", "Error al procesar los datos: " + ex.Message, "OK");
        }
        finally
        {
            // Runs on success, error and empty result alike, so the overlay never stays visible
            // after a step ends.
            progressOverlay.IsVisible = false;
        }


    }

    /// <summary>
    /// Replaces the collection view's items with inventory images, so after a successful inventory
    /// step the view shows those rather than the line images.
    /// </summary>
    private async void CargarDatosInventario()
    {
        var items = await _databaseService.GetImagenesInventarioAsync();
        CatalogoCollectionView.ItemsSource = items;
    }

    private async Task DescargarInventario()
    {
        try
        {
            progressOverlay.Mensaje = "Descargando inventario...";
            progressOverlay.MostrarAnimacion = true;
            progressOverlay.MostrarProgreso = false;
            progressOverlay.IsVisible = true;

            // Inventory images are incremental: the highest stored id is sent in the URL so only
            // newer records are requested; for example, a local maximum of 120 requests
            // /Inventario/Imagenes/120, and the results are added without deleting anything.
            int lastId = await _databaseService.GetMaxIdImagenInventarioAsync();
            using var client = new HttpClient();
            await SetupClientHeadersAsync(client);
            string url = $"{Preferences.Default.Get("UrlServidor", "https://backend.example/api")}/Inventario/Imagenes/{lastId}";
            var response = await client.GetAsync(url);

            if (response.IsSuccessStatusCode)
            {
                var listado = await response.Content.ReadFromJsonAsync<List<ImagenesInventario>>();

                if (listado != null && listado.Count > 0)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        progressOverlay.Mensaje = "Guardando inventario...";
                    });

                    await _databaseService.InsertAllImagenesInventarioAsync(listado);
                    CargarDatosInventario();
                }
            }
            else
            {
                await DisplayAlert("Error", $"Error en la descarga: {response.StatusCode}", "OK");
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", "Error al procesar los datos: " + ex.Message, "OK");
        }
        finally
        {
            progressOverlay.IsVisible = false;
        }
    }

    private async Task DescargarDatosLineas()
    {
        try
        {
            progressOverlay.Mensaje = "Descargando datos de líneas...";
            progressOverlay.MostrarAnimacion = true;
            progressOverlay.MostrarProgreso = false;
            progressOverlay.IsVisible = true;

            // The company id defaults to 0 when the "IdEmpresa" preference is missing, and that 0
            // is then sent in the URL.
            int idEmpresa = Preferences.Default.Get("IdEmpresa", 0);
            using var client = new HttpClient();
            await SetupClientHeadersAsync(client);
            string url = $"{Preferences.Default.Get("UrlServidor", "https://backend.example/api")}/Lineas/SincronizarLight/{idEmpresa}";
            var response = await client.GetAsync(url);

            if (response.IsSuccessStatusCode)
            {
                var listado = await response.Content.ReadFromJsonAsync<List<Lineas>>();

                if (listado != null && listado.Count > 0)
                {
                    // Unlike line images, nothing is deleted first; the list goes straight to the
                    // insert, and the overlay keeps its downloading message because no saving
                    // message is set here.
                    await _databaseService.InsertAllLineasAsync(listado);
                }
            }
            else
            {
                await DisplayAlert("Error", $"Error en la descarga de datos de líneas: {response.StatusCode}", "OK");
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", "Error al procesar los datos de líneas: " + ex.Message, "OK");
        }
        finally
        {
            progressOverlay.IsVisible = false;
        }
    }

    private async Task DescargarDatosInventario()
    {
        try
        {
            progressOverlay.Mensaje = "Descargando datos de inventario...";
            progressOverlay.MostrarAnimacion = true;
            progressOverlay.MostrarProgreso = false;
            progressOverlay.IsVisible = true;

            int idEmpresa = Preferences.Default.Get("IdEmpresa", 0);
            using var client = new HttpClient();
            await SetupClientHeadersAsync(client);
            string url = $"{Preferences.Default.Get("UrlServidor", "https://backend.example/api")}/Inventario/SincronizarLight/{idEmpresa}";
            var response = await client.GetAsync(url);

            if (response.IsSuccessStatusCode)
            {
                var listado = await response.Content.ReadFromJsonAsync<List<Producto>>();

                if (listado != null && listado.Count > 0)
                {
                    await _databaseService.InsertAllProductosAsync(listado);
                }
            }
            else
            {
                await DisplayAlert("Error", $"Error en la descarga de datos de inventario: {response.StatusCode}", "OK");
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", "Error al procesar los datos de inventario: " + ex.Message, "OK");
        }
        finally
        {
            progressOverlay.IsVisible = false;
        }
    }

    private async Task DescargarClientes()
    {
        try
        {
            progressOverlay.Mensaje = "Descargando clientes...";
            progressOverlay.MostrarAnimacion = true;
            progressOverlay.MostrarProgreso = false;
            progressOverlay.IsVisible = true;

            int idEmpresa = Preferences.Default.Get("IdEmpresa", 0);
            using var client = new HttpClient();
            await SetupClientHeadersAsync(client);
            // Clients come from the Asociados endpoint, filtered by the same company id as the two
            // sync steps before it.
            string url = $"{Preferences.Default.Get("UrlServidor", "https://backend.example/api")}/Asociados/Sincronizar/{idEmpresa}";
            var response = await client.GetAsync(url);

            if (response.IsSuccessStatusCode)
            {
                var listado = await response.Content.ReadFromJsonAsync<List<Clientes>>();

                if (listado != null && listado.Count > 0)
                {
                    await _databaseService.InsertAllClientesAsync(listado);
                }
            }
            else
            {
                await DisplayAlert("Error", $"Error en la descarga de clientes: {response.StatusCode}", "OK");
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", "Error al procesar los datos de clientes: " + ex.Message, "OK");
        }
        finally
        {
            progressOverlay.IsVisible = false;
        }
    }

    private async Task DescargarAvatares()
    {
        try
        {
            progressOverlay.Mensaje = "Descargando avatares...";
            progressOverlay.MostrarAnimacion = true;
            progressOverlay.MostrarProgreso = false;
            progressOverlay.IsVisible = true;

            // Avatars follow the same incremental scheme as inventory images, requesting only
            // records after the highest locally stored avatar id.
            int lastId = await _databaseService.GetMaxIdAvatarAsync();
            using var client = new HttpClient();
            await SetupClientHeadersAsync(client);
            string url = $"{Preferences.Default.Get("UrlServidor", "https://backend.example/api")}/Avatares/Nuevos/{lastId}";
            var response = await client.GetAsync(url);

            if (response.IsSuccessStatusCode)
            {
                var listado = await response.Content.ReadFromJsonAsync<List<Avatar>>();

                if (listado != null && listado.Count > 0)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        progressOverlay.Mensaje = "Guardando avatares...";
                    });

                    // Avatars are saved but the collection view is not reloaded, so it keeps
                    // showing whatever the inventory step last bound.
                    await _databaseService.InsertAllAvataresAsync(listado);
                }
            }
            else
            {
                await DisplayAlert("Error", $"Error en la descarga de avatares: {response.StatusCode}", "OK");
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", "Error al procesar los avatares: " + ex.Message, "OK");
        }
        finally
        {
            progressOverlay.IsVisible = false;
        }
    }

    /// <summary>
    /// Records in preferences that the user is arriving from this page, then replaces the whole
    /// navigation stack with a new root page instead of pushing onto the current one.
    /// </summary>
    private void OnContinuarFinalClicked(object sender, EventArgs e)
    {
        Preferences.Default.Set("VieneDeDescargarImagenes", true);

        // Resolves ConfiguracionPage from the app's dependency container through this page's
        // handler; if the handler or its context is null, or the page is not registered, the
        // result is null.
        var configPage = Handler?.MauiContext?.Services.GetService<ConfiguracionPage>();

        // Si podemos obtener ConfiguracionPage
        if (configPage != null)
        {
            Application.Current.MainPage = new NavigationPage(configPage);
        }
        else
        {
            // Fallback si por alguna razón no está inyectada
            bool habilitarPerfiles = Preferences.Default.Get("HabilitarUsuariosPerfiles", false);
            // Without ConfiguracionPage, the "HabilitarUsuariosPerfiles" preference decides the
            // root: the user selection page when true, MainPage when false or unset.
            if (habilitarPerfiles)
            {
                Application.Current.MainPage = new NavigationPage(new SeleccionUsuarioPage());
            }
            else
            {
                Application.Current.MainPage = new NavigationPage(new MainPage());
            }
        }
    }
}
