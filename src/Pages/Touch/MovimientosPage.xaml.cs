/*
 * Modal form that records a cash movement of type Ingreso or Retiro. It checks for a chosen type,
 * a positive decimal amount and a non-empty note, then saves a Movimientos record through
 * App.Database. If a printer is configured, it prints a ticket with the 58mm service or the
 * default service, depending on the TamanoPapel preference. It then shows a toast and closes
 * itself. Both button handlers read the shared _isProcessing flag, so neither Cancel nor a second
 * Accept acts while a save is running.
 */
using MauiApp6.Models;
using MauiApp6.Services;
using CommunityToolkit.Maui.Alerts;
using System;
using Microsoft.Maui.Storage;

namespace MauiApp6.Pages.Touch;

public partial class MovimientosPage : ContentPage
{
    private readonly ServicioImpresionTickets _servicioImpresion;
    private readonly ServicioImpresionTickets58mm _servicioImpresion58mm;
    /// <summary>
    /// Set only around the save-and-print block in OnAceptarClicked and cleared in its finally; the
    /// validation returns never touch it.
    /// </summary>
    private bool _isProcessing = false;

    public MovimientosPage()
    {
        InitializeComponent();
        
        // Both printing services come from the app's service container at construction and are
        // used only when a ticket is printed.
        var services = Application.Current!.Handler!.MauiContext!.Services;
        _servicioImpresion = services.GetService<ServicioImpresionTickets>()!;
        _servicioImpresion58mm = services.GetService<ServicioImpresionTickets58mm>()!;
    }

    private async void OnCancelarClicked(object? sender, EventArgs e)
    {
        if (_isProcessing) return;
        await Navigation.PopModalAsync();
    }

    /// <summary>
    /// Shared handler for both radio buttons; amount and notes stay disabled until one type is
    /// checked.
    /// </summary>
    private void OnTipoMovimientoCheckedChanged(object? sender, CheckedChangedEventArgs e)
    {
        bool haySeleccion = RbIngreso.IsChecked || RbRetiro.IsChecked;
        TxtMonto.IsEnabled = haySeleccion;
        TxtObservaciones.IsEnabled = haySeleccion;
    }

    private async void OnAceptarClicked(object? sender, EventArgs e)
    {
        if (_isProcessing) return;

        if (!RbIngreso.IsChecked && !RbRetiro.IsChecked)
        {
            await DisplayAlert("Seleccione tipo", "Por favor seleccione el tipo de movimiento (Ingreso o Retiro).", "Aceptar");
            return;
        }

        string montoStr = TxtMonto.Text?.Trim() ?? "";
        // TryParse follows the current culture, so "12,50" means 12.50 under a comma-decimal
        // culture; empty text, non-numbers, 0 and negatives all get the same alert.
        if (string.IsNullOrEmpty(montoStr) || !decimal.TryParse(montoStr, out decimal monto) || monto <= 0)
        {
            await DisplayAlert("Monto no válido", "Por favor introduce un monto decimal mayor a 0.", "Aceptar");
            return;
        }

        string observaciones = TxtObservaciones.Text?.Trim() ?? "";
        if (string.IsNullOrEmpty(observaciones))
        {
            await DisplayAlert("Observaciones vacías", "Por favor introduce una observación o motivo.", "Aceptar");
            return;
        }

        // One of the two buttons is checked at this point, so anything not Ingreso is Retiro.
        string tipo = RbIngreso.IsChecked ? "Ingreso" : "Retiro";
        var movimiento = new Movimientos
        {
            Tipo = tipo,
            Monto = monto,
            Observaciones = observaciones,
            Corte = false,
            Fecha = DateTime.Now
        };

        try
        {
            // The flag and the disabled buttons are set before the first await, so taps during the
            // save are ignored.
            _isProcessing = true;
            BtnAceptar.IsEnabled = false;
            BtnCancelar.IsEnabled = false;
            BtnAceptar.Text = "Registrando...";

            // 1. Guardar en la base de datos
            await App.Database.SaveMovimientoAsync(movimiento);

            // 2. Imprimir si está configurado
            bool impresoraConectada = Preferences.Default.Get("ImpresoraConectada", false);
            string impresoraGuardada = Preferences.Default.Get("ImpresoraGuardada", string.Empty);

            // A ticket is printed only when a printer is marked connected and one is saved;
            // otherwise the movement is just stored. A print failure leaves it stored, as said.
            if (impresoraConectada && !string.IsNullOrEmpty(impresoraGuardada))
            {
                try
                {
                    // Any value other than exactly "58mm", including the "80mm" default, goes to
                    // the standard service.
                    string tamanoPapel = Preferences.Default.Get("TamanoPapel", "80mm");
                    if (tamanoPapel == "58mm")
                    {
                        await _servicioImpresion58mm.ImprimirMovimientoAsync(impresoraGuardada, movimiento);
                    }
                    else
                    {
                        await _servicioImpresion.ImprimirMovimientoAsync(impresoraGuardada, movimiento);
                    }
                }
                catch (Exception exPrint)
                {
                    await DisplayAlert("Error de Impresión", $"Movimiento registrado, pero no se pudo imprimir el ticket: {exPrint.Message}", "Aceptar");
                }
            }

            // The toast and the modal pop still run after a print error, since that error is
            // caught in the inner block.
            var toast = Toast.Make("Movimiento registrado correctamente", CommunityToolkit.Maui.Core.ToastDuration.Short, 14);
            await toast.Show();

            await Navigation.PopModalAsync();
        }
        catch (Exception ex)
        {
            // Print failures are reported above; this is a failure to save the movement.
            await DisplayAlert("Error", $"No se pudo registrar el movimiento: {ex.Message}", "Aceptar");
        }
        finally
        {
            // Also runs after a successful pop; on failure the form stays open with its entries
            // kept for another attempt.
            _isProcessing = false;
            BtnAceptar.IsEnabled = true;
            BtnCancelar.IsEnabled = true;
            BtnAceptar.Text = "Aceptar";
        }
    }
}
