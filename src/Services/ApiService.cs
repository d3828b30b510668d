/*
 * Wraps the point-of-sale backend's HTTP API for device validation, consolidated company reports
 * and an AI chat query, and all calls share one HttpClient. Each public method first calls
 * SetupClientHeadersAsync, so the bearer token stored in preferences at that moment is attached.
 * It then builds an absolute URL from the current server-URL preference and reads the JSON body.
 * Failures never reach callers as exceptions: report methods return null, validation returns
 * false, the chat method returns an error text, and exception messages are written to the console.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using MauiApp6.Models;
using Microsoft.Maui.Storage;
using System.Net.Http.Headers;
using System.Text.Json;

namespace MauiApp6.Services;

public class ApiService
{
    private readonly HttpClient _httpClient;
    /// <summary>
    /// Read from preferences on every access, so a changed server URL applies to the next request;
    /// the fallback is used only when no value is stored.
    /// </summary>
    private static string BaseUrl => Preferences.Default.Get("UrlServidor", "https://pos-backend.example/api");

    public ApiService()
    {
        _httpClient = new HttpClient();
        // BaseAddress keeps the URL from construction time, but every request passes an absolute
        // URI built from BaseUrl, which HttpClient uses as given.
        _httpClient.BaseAddress = new Uri(BaseUrl);
        // A request exceeding 15 seconds is cancelled with an exception, which each method's catch
        // turns into its failure value.
        _httpClient.Timeout = TimeSpan.FromSeconds(15);
    }

    /// <summary>
    /// Replaces or clears the Authorization header on the shared client, so a token removed from
    /// preferences stops being sent; it does no asynchronous work.
    /// </summary>
    private async Task SetupClientHeadersAsync()
    {
        try
        {
            string token = Preferences.Default.Get("AuthToken", string.Empty);
            _httpClient.DefaultRequestHeaders.Authorization =
                !string.IsNullOrEmpty(token) ? new AuthenticationHeaderValue("Bearer", token) : null;
        }
        catch (Exception ex)
        {
            System.Console.WriteLine("Error al configurar cabeceras JWT en ApiService: " + ex.Message);
        }
        await Task.CompletedTask;
    }

    /// <summary>
    /// Returns true only for a success status whose body has Activo set; an inactive device, a
    /// missing body, an error status and an unreachable server all yield false, so callers cannot
    /// tell them apart.
    /// </summary>
    public async Task<bool> ValidarDispositivoAsync(string idDispositivo)
    {
        try
        {
            await SetupClientHeadersAsync();
            var response = await _httpClient.GetAsync($"{BaseUrl}/dispositivos/validar/{idDispositivo}");

            if (response.IsSuccessStatusCode)
            {
                var resultado = await response.Content.ReadFromJsonAsync<ValidacionDispositivoResponse>();
                return resultado?.Activo ?? false;
            }
            return false;
        }
        catch (Exception ex)
        {
            System.Console.WriteLine("Error de conexión: " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Null means either a non-success status or an exception, and callers must check it before
    /// using the result; the report methods below follow the same rule.
    /// </summary>
    public async Task<DashboardData> GetConsolidadoDashboardAsync(int idEmpresa)
    {
        try
        {
            await SetupClientHeadersAsync();
            var response = await _httpClient.GetAsync($"{BaseUrl}/Consolidado/Dashboard/{idEmpresa}");
            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadFromJsonAsync<DashboardData>();
            }
            return null;
        }
        catch (Exception ex)
        {
            System.Console.WriteLine("Error al obtener dashboard consolidado: " + ex.Message);
            return null;
        }
    }

    public async Task<List<UtilidadReporte>> GetConsolidadoUtilidadesAsync(int idEmpresa, DateTime inicio, DateTime fin)
    {
        try
        {
            await SetupClientHeadersAsync();
            // Dates go out as yyyy-MM-dd, so any time of day in inicio or fin is dropped and only
            // the calendar day reaches the server.
            var response = await _httpClient.GetAsync($"{BaseUrl}/Consolidado/Utilidades/{idEmpresa}?inicio={inicio:yyyy-MM-dd}&fin={fin:yyyy-MM-dd}");
            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadFromJsonAsync<List<UtilidadReporte>>();
            }
            return null;
        }
        catch (Exception ex)
        {
            System.Console.WriteLine("Error al obtener utilidades consolidadas: " + ex.Message);
            return null;
        }
    }

    public async Task<List<VentaPorHoraReporte>> GetConsolidadoVentasPorHoraAsync(int idEmpresa, DateTime inicio, DateTime fin)
    {
        try
        {
            await SetupClientHeadersAsync();
            var response = await _httpClient.GetAsync($"{BaseUrl}/Consolidado/VentasPorHora/{idEmpresa}?inicio={inicio:yyyy-MM-dd}&fin={fin:yyyy-MM-dd}");
            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadFromJsonAsync<List<VentaPorHoraReporte>>();
            }
            return null;
        }
        catch (Exception ex)
        {
            System.Console.WriteLine("Error al obtener ventas por hora consolidadas: " + ex.Message);
            return null;
        }
    }

    public async Task<List<VentaPorProductoReporte>> GetConsolidadoVentasPorProductoAsync(int idEmpresa, DateTime inicio, DateTime fin)
    {
        try
        {
            await SetupClientHeadersAsync();
            var response = await _httpClient.GetAsync($"{BaseUrl}/Consolidado/VentasPorProducto/{idEmpresa}?inicio={inicio:yyyy-MM-dd}&fin={fin:yyyy-MM-dd}");
            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadFromJsonAsync<List<VentaPorProductoReporte>>();
            }
            return null;
        }
        catch (Exception ex)
        {
            System.Console.WriteLine("Error al obtener ventas por producto consolidadas: " + ex.Message);
            return null;
        }
    }

    public async Task<List<ConsolidadoVentaDiariaDTO>> GetConsolidadoVentasPorPeriodoAsync(int idEmpresa, DateTime inicio, DateTime fin)
    {
        try
        {
            await SetupClientHeadersAsync();
            var response = await _httpClient.GetAsync($"{BaseUrl}/Consolidado/VentasPorPeriodo/{idEmpresa}?inicio={inicio:yyyy-MM-dd}&fin={fin:yyyy-MM-dd}");
            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadFromJsonAsync<List<ConsolidadoVentaDiariaDTO>>();
            }
            return null;
        }
        catch (Exception ex)
        {
            System.Console.WriteLine("Error al obtener ventas por periodo consolidadas: " + ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Never returns null. A success yields the Response field or a fixed notice, an error status
    /// yields the status code and raw body, and an exception yields its message, all as text of the
    /// same type as a real answer.
    /// </summary>
    public async Task<string> PreguntarIAAsync(string prompt)
    {
        try
        {
            await SetupClientHeadersAsync();

            var requestPayload = new { prompt = prompt };

            var response = await _httpClient.PostAsJsonAsync($"{BaseUrl}/ChatIA", requestPayload);
            if (response.IsSuccessStatusCode)
            {
                var respuesta = await response.Content.ReadFromJsonAsync<ChatIAResponse>();
                return respuesta?.Response ?? "No se recibió respuesta de la IA.";
            }
            else
            {
                var errorText = await response.Content.ReadAsStringAsync();
                return $"Error en la consulta ({response.StatusCode}): {errorText}";
            }
        }
        catch (Exception ex)
        {
            System.Console.WriteLine("Error al consultar IA: " + ex.Message);
            return $"Error de conexión con el asistente: {ex.Message}";
        }
    }
}

/// <summary>
/// One row of the period sales report: a date and its summed sales total.
/// </summary>
public class ConsolidadoVentaDiariaDTO
{
    public DateTime Fecha { get; set; }
    public decimal TotalVenta { get; set; }
}

public class ChatIAResponse
{
    /// <summary>
    /// Filled from the JSON body; System.Net.Http.Json uses web defaults, so the property name
    /// match ignores case.
    /// </summary>
    public string Response { get; set; } = string.Empty;
}
