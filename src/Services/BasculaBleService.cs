/*
 * Connects to a Bluetooth LE scale found by name, subscribes to its weight notifications and
 * reports each reading in kilograms through PesoRecibido, with progress and errors sent as text
 * through EstadoCambiado. ConectarAsync scans until a device name matches, connects, then calls
 * IniciarLecturaAsync, which needs _dispositivoConectado to be set already. The connection-lost
 * handler and DesconectarAsync both clear the shared device state, and a lost connection also
 * publishes a zero weight.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace MauiApp6.Services;

public class BasculaBleService : IBasculaService
{
    private readonly IAdapter _adapter;
    private IDevice _dispositivoConectado;
    private ICharacteristic _caracteristicaActiva;

    public event EventHandler<decimal> PesoRecibido;
    public event EventHandler<string> EstadoCambiado;

    /// <summary>
    /// Holding a device reference is not enough; the adapter must also report it as Connected.
    /// </summary>
    public bool EstaConectada => _dispositivoConectado != null && _dispositivoConectado.State == DeviceState.Connected;

    public BasculaBleService()
    {
        _adapter = CrossBluetoothLE.Current.Adapter;
        _adapter.DeviceConnectionLost += OnDeviceConnectionLost;
    }

    private void OnDeviceConnectionLost(object sender, DeviceErrorEventArgs e)
    {
        // Losses of any other device are ignored, so only the scale tracked here resets state.
        if (_dispositivoConectado != null && e.Device.Id == _dispositivoConectado.Id)
        {
            _dispositivoConectado = null;
            _caracteristicaActiva = null;
            EstadoCambiado?.Invoke(this, "Error: Báscula apagada o fuera de rango.");
            PesoRecibido?.Invoke(this, 0m);
        }
    }

    public async Task ConectarAsync(string nombreModelo)
    {
        // Returns early without scanning, so a second call while connected does not start another
        // search.
        if (EstaConectada)
        {
            EstadoCambiado?.Invoke(this, "Estado: Ya conectado a la báscula.");
            return;
        }

        EstadoCambiado?.Invoke(this, "Estado: Buscando " + nombreModelo + "...");

        EventHandler<DeviceEventArgs> onDeviceDiscovered = null;
        // Declared before assignment so the lambda can unsubscribe itself. The first advertised
        // name containing nombreModelo, ignoring case, wins, and the scan stops so no other device
        // is taken.
        onDeviceDiscovered = async (s, args) =>
        {
            if (!string.IsNullOrEmpty(args.Device.Name) && args.Device.Name.Contains(nombreModelo, StringComparison.OrdinalIgnoreCase))
            {
                _adapter.DeviceDiscovered -= onDeviceDiscovered;
                await _adapter.StopScanningForDevicesAsync();

                EstadoCambiado?.Invoke(this, "Estado: Conectando a " + args.Device.Name + "...");
                try
                {
                    await _adapter.ConnectToDeviceAsync(args.Device);
                    // Set only after the connection succeeds; on failure the field stays null and
                    // EstaConectada stays false.
                    _dispositivoConectado = args.Device;
                    EstadoCambiado?.Invoke(this, "Estado: ¡Conectado! Leyendo peso...");
                    await IniciarLecturaAsync(nombreModelo);
                }
                catch (Exception ex)
                {
                    EstadoCambiado?.Invoke(this, "Error de conexión: " + ex.Message);
                }
            }
        };

        _adapter.DeviceDiscovered += onDeviceDiscovered;
        await _adapter.StartScanningForDevicesAsync();
        // The scan has ended; a handler that found no match is not left for the next scan.
        _adapter.DeviceDiscovered -= onDeviceDiscovered;
    }

    private async Task IniciarLecturaAsync(string modelo)
    {
        try
        {
            Guid serviceUuid = Guid.Empty;
            Guid charUuid = Guid.Empty;

            string upperModel = modelo.ToUpper();

            // Model detection is a case-insensitive substring check on the name passed to
            // ConectarAsync.
            if (upperModel.Contains("KUNHONG"))
            {
                serviceUuid = Guid.Parse("0000ffe0-0000-1000-8000-00805f9b34fb");
                charUuid = Guid.Parse("0000ffe1-0000-1000-8000-00805f9b34fb");
            }
            else if (upperModel.Contains("MARY3W"))
            {
            }

            var service = await _dispositivoConectado.GetServiceAsync(serviceUuid);
            _caracteristicaActiva = await service.GetCharacteristicAsync(charUuid);

            if (_caracteristicaActiva != null)
            {
                _caracteristicaActiva.ValueUpdated += (s, args) =>
                {
                    var bytesRecibidos = args.Characteristic.Value;
                    string textoCrudo = Encoding.UTF8.GetString(bytesRecibidos);

                    // Takes the first number in the text, with a dot as decimal separator. For
                    // example, "ST,+1.250kg" parses as 1.250 and is kept as kilograms, while
                    // "850g" has no kg and becomes 0.85.
                    var match = Regex.Match(textoCrudo, @"[-+]?\d*\.?\d+");
                    if (match.Success && decimal.TryParse(match.Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out decimal pesoLeido))
                    {
                        decimal kilos = 0m;
                        if (textoCrudo.ToLower().Contains("kg"))
                        {
                            kilos = pesoLeido;
                        }
                        else
                        {
                            // Any reading without kg in its text is treated as grams.
                            kilos = pesoLeido / 1000m;
                        }

                        PesoRecibido?.Invoke(this, kilos);
                    }
                };

                // Notifications start only after the handler is attached, so no reading arrives
                // before a handler exists.
                await _caracteristicaActiva.StartUpdatesAsync();
            }
        }
        catch (Exception ex)
        {
            EstadoCambiado?.Invoke(this, "Error al configurar notificaciones: " + ex.Message);
        }
    }

    public async Task DesconectarAsync()
    {
        if (_caracteristicaActiva != null)
        {
            // Failures while stopping notifications or disconnecting are swallowed, so the device
            // field is still cleared and the Desconectado state is always reported.
            try { await _caracteristicaActiva.StopUpdatesAsync(); } catch { }
        }
        if (_dispositivoConectado != null)
        {
            try { await _adapter.DisconnectDeviceAsync(_dispositivoConectado); } catch { }
            _dispositivoConectado = null;
        }
        EstadoCambiado?.Invoke(this, "Estado: Desconectado.");
    }
}
