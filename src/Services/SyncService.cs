/*
 * Handles three kinds of exchange with the back-end. Registering a company or linking this device
 * stores the returned session in Preferences. Pending local rows are uploaded in an order that
 * lets server ids replace temporary ones before dependent tables go up. Users, sellers and company
 * data are downloaded and replace the local tables. Every request other than registration and
 * linking goes through Enviar, which adds the saved bearer token; reads go through LeerAsync,
 * which throws on a failed status.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using MauiApp6.Models;
using Microsoft.Maui.Storage;

namespace MauiApp6.Services;

/// <summary>
/// Registration, device linking and the upload/download sync with the back-end (base address: Preference
/// "UrlServidor"). Connection errors are not caught: the pages catch them and show "No pudimos conectar".
/// </summary>
public class SyncService
{
    /// <summary>
    /// Read on every call, so a changed "UrlServidor" applies to the next request.
    /// </summary>
    private static string BaseUrl => Preferences.Default.Get("UrlServidor", "https://backend.example/api");
    /// <summary>
    /// Preference keys for the module flags, in the same order in which GuardarSesion receives the
    /// booleans.
    /// </summary>
    private static readonly string[] Modulos = { "Clientes", "Credito", "Inventario", "Pedidos", "Vendedores", "PantallaSecundaria" };
    private readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromSeconds(30) };
    private DatabaseService _db => App.Database;

    public async Task<(bool Exito, string Mensaje)> RegistrarEmpresaNuevaAsync(string nombreCliente, string nombreNegocio, string email, string clave, string password, string nombreDispositivo)
    {
        var response = await _httpClient.PostAsJsonAsync($"{BaseUrl}/Registro/App", new RegistroAppRequest
        {
            NombreCliente = nombreCliente, NombreNegocio = nombreNegocio, Email = email, ClaveEmpresa = clave, Password = password, AndroidId = nombreDispositivo
        });
        // Registration is posted directly, without a token. A failed status does not throw; the
        // server's body text becomes the message.
        if (!response.IsSuccessStatusCode) return (false, await response.Content.ReadAsStringAsync());
        var r = await response.Content.ReadFromJsonAsync<RegistroAppResponse>();
        GuardarSesion(r.IdEmpresa, r.IdDispositivo, r.Token, r.Clientes, r.Credito, r.Inventario, r.Pedidos, r.Vendedores, r.PantallaSecundaria);
        return (true, r.Mensaje);
    }

    public async Task<(bool Exito, string Mensaje)> CrearCatalogoMuestraAsync(int idEmpresa)
    {
        // Success or failure is returned here rather than thrown, and the body text is the message
        // either way. The token is the one that registration saved.
        var response = await Enviar(HttpMethod.Post, $"Registro/CatalogoMuestra/{idEmpresa}", null);
        return (response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
    }

    public async Task<(bool exito, string mensaje)> VincularDispositivoAsync(string clave, string idDispositivo, string alias)
    {
        var response = await _httpClient.PostAsJsonAsync($"{BaseUrl}/Dispositivos/Vincular", new VincularRequest { ClaveEmpresa = clave, AndroidId = idDispositivo, AliasCaja = alias });
        if (!response.IsSuccessStatusCode) return (false, await response.Content.ReadAsStringAsync());
        var v = await response.Content.ReadFromJsonAsync<Validar>();
        GuardarSesion(v.IdEmpresa, v.IdDispositivo, v.Token, v.Clientes, v.Credito, v.Inventario, v.Pedidos, v.Vendedores, v.PantallaSecundaria);
        // The licence stays as the server answers it.
        Preferences.Default.Set("Activado", v.Activo);
        return (true, "Dispositivo vinculado");
    }

    private static void GuardarSesion(int idEmpresa, int idDispositivo, string token, params bool[] modulos)
    {
        Preferences.Default.Set("IdEmpresa", idEmpresa);
        Preferences.Default.Set("IdDispositivo", idDispositivo);
        Preferences.Default.Set("AuthToken", token);
        // The booleans are matched to Modulos by position: the first is saved under "Clientes" and
        // the sixth under "PantallaSecundaria". Both callers pass all six in that order.
        for (int i = 0; i < Modulos.Length; i++) Preferences.Default.Set(Modulos[i], modulos[i]);
    }

    /// <summary>
    /// Uploads every pending row (Sincronizado == false). Lines, products and customers created here carry
    /// temporary negative ids: the server's map re-keys them, and the rows pointing at them, before the next
    /// table goes up. Returns the number of rows uploaded; an unsuccessful answer throws.
    /// </summary>
    public async Task<int> SubirPendientesAsync()
    {
        int total = 0;
        var lineas = await _db.GetPendientesAsync<Lineas>();
        // Each tuple names a table and column that hold the temporary id. Lines go first so
        // products are re-keyed to the real IdLinea before products are sent, and products and
        // customers go before the sales, details and payments that reference them.
        total += await SubirCatalogoAsync(lineas, "Lineas/Subir", l => l.IdLinea, ("Producto", "IdLinea"));
        var productos = await _db.GetPendientesAsync<Producto>();
        total += await SubirCatalogoAsync(productos, "Inventario/Subir", p => p.IdInventario, ("VentasDetalle", "ProductoId"), ("DocumentosDetalle", "idInventario"));
        var clientes = await _db.GetPendientesAsync<Clientes>();
        total += await SubirCatalogoAsync(clientes, "Asociados/Subir", c => c.IdCliente, ("Ventas", "idCliente"), ("Abonos", "idCliente"));

        // Deleted products are sent as one list, and the local list is cleared only after a
        // successful status, because EnsureSuccessStatusCode throws otherwise.
        var eliminados = await _db.GetProductosEliminadosAsync();
        if (eliminados.Count > 0)
        {
            (await Enviar(HttpMethod.Post, "Inventario/Eliminados", eliminados)).EnsureSuccessStatusCode();
            await _db.BorrarProductosEliminadosAsync();
        }

        var ventas = await _db.GetPendientesAsync<Ventas>();
        var pedidos = new List<VentaRequest>();
        foreach (var v in ventas) pedidos.Add(new VentaRequest { Venta = v, Detalles = await _db.GetDetallesByVentasIdAsync(v.Id) });
        total += await SubirRegistrosAsync<Ventas>(pedidos, "Ventas/Subir", ventas.Select(v => v.Id));
        var abonos = await _db.GetPendientesAsync<Abonos>();
        total += await SubirRegistrosAsync<Abonos>(abonos, "Abonos/Subir", abonos.Select(a => a.Id));
        var cortes = await _db.GetPendientesAsync<Cortes>();
        total += await SubirRegistrosAsync<Cortes>(cortes, "Cortes/Subir", cortes.Select(c => c.IdCorte));
        var documentos = await _db.GetPendientesAsync<Documentos>();
        var conDetalles = new List<object>();
        // Documents are sent as anonymous objects, so the JSON property names are documento and
        // detalles as written here.
        foreach (var d in documentos) conDetalles.Add(new { documento = d, detalles = await _db.GetDocumentosDetalleAsync(d.idDocumento) });
        total += await SubirRegistrosAsync<Documentos>(conDetalles, "Documentos/Subir", documentos.Select(d => d.idDocumento));
        return total;
    }

    private async Task<int> SubirCatalogoAsync<T>(List<T> filas, string ruta, Func<T, int> id, params (string, string)[] referencias) where T : new()
    {
        if (filas.Count == 0) return 0;
        // The server answers with a map from temporary to real ids. AplicarMapeoAsync rewrites the
        // rows and the listed references before they are marked.
        var mapa = await LeerAsync<List<SyncMapeoResponse>>(await Enviar(HttpMethod.Post, ruta, filas));
        await _db.AplicarMapeoAsync<T>(mapa, referencias);
        // The in-memory rows still carry their old ids, so each one is looked up in the map. A row
        // sent as -3 and mapped to 57 is marked as 57, while a row with id 12 and no entry is
        // marked as 12.
        await _db.MarcarSincronizadosAsync<T>(filas.Select(f => mapa.FirstOrDefault(m => m.IdTemporal == id(f))?.IdReal ?? id(f)));
        return filas.Count;
    }

    // Sales, payments, closings and documents keep their local ids; the server keeps its own map.
    private async Task<int> SubirRegistrosAsync<T>(System.Collections.IList filas, string ruta, IEnumerable<int> ids) where T : new()
    {
        if (filas.Count == 0) return 0;
        (await Enviar(HttpMethod.Post, ruta, filas)).EnsureSuccessStatusCode();
        // T only picks the table whose rows are marked. The count returned is the number of items
        // sent: one per sale or document, whatever the number of its details.
        await _db.MarcarSincronizadosAsync<T>(ids);
        return filas.Count;
    }

    /// <summary>The company's users replace the local ones (PasswordAdminPopup and the login read them).</summary>
    public async Task DescargarUsuariosAsync() =>
        await _db.ReemplazarTodosAsync(await LeerAsync<List<Usuarios>>(await Enviar(HttpMethod.Get, $"Usuarios/Sincronizar/{Preferences.Default.Get("IdEmpresa", 0)}", null)));

    /// <summary>
    /// Replaces the sellers in the same way as users. With no saved session, the company id in the
    /// path is 0.
    /// </summary>
    public async Task DescargarVendedoresAsync() =>
        await _db.ReemplazarTodosAsync(await LeerAsync<List<Vendedores>>(await Enviar(HttpMethod.Get, $"Vendedores/Sincronizar/{Preferences.Default.Get("IdEmpresa", 0)}", null)));

    /// <summary>Company name, e-mail and logos (MainPage, the price list and the customer display read them).</summary>
    public async Task DescargarEmpresaAsync() =>
        await _db.ReemplazarTodosAsync(new List<Empresa> { await LeerAsync<Empresa>(await Enviar(HttpMethod.Get, $"Empresa/Sincronizar/{Preferences.Default.Get("IdEmpresa", 0)}", null)) });

    private async Task<HttpResponseMessage> Enviar(HttpMethod metodo, string ruta, object cuerpo)
    {
        var request = new HttpRequestMessage(metodo, $"{BaseUrl}/{ruta}");
        string token = Preferences.Default.Get("AuthToken", string.Empty);
        if (!string.IsNullOrEmpty(token)) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        // Serializing with the runtime type keeps every property of the anonymous and list bodies.
        // A null body sends no content.
        if (cuerpo != null) request.Content = JsonContent.Create(cuerpo, cuerpo.GetType());
        return await _httpClient.SendAsync(request);
    }

    /// <summary>
    /// Throws HttpRequestException on a failed status before reading, so a download never replaces
    /// local data with an error answer.
    /// </summary>
    private static async Task<T> LeerAsync<T>(HttpResponseMessage response) =>
        await response.EnsureSuccessStatusCode().Content.ReadFromJsonAsync<T>();
}
