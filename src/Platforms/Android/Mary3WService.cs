/*
 * Connects over Bluetooth RFCOMM to the first paired device whose name contains Mary3W, then polls
 * its input stream and raises each received chunk of ASCII text through OnPesoRecibido.
 * IniciarConexion does the connect on a background task and falls back to channel 1 by reflection
 * when the service-record connect fails. LeerDatosAsync runs until it is cancelled or the link
 * drops. DetenerConexion cancels the reader, closes the socket and reports false through
 * OnConexionCambiada.
 */
using MauiApp6.Services;
using Android.Bluetooth;
using Java.Util;
using System.Text;
using System.Linq;

namespace MauiApp6.Platforms.Android
{
    public class Mary3WService : IMary3WService
    {
        private global::Android.Bluetooth.BluetoothSocket? _socket;
        private CancellationTokenSource? _ctsLectura;
        
        public event EventHandler<string>? OnPesoRecibido;
        public event EventHandler<bool>? OnConexionCambiada;
        /// <summary>
        /// Stops a second connect from starting while one is in progress. It is cleared in the
        /// finally block and on the no-device path.
        /// </summary>
        private bool _conectando = false;

        public bool EstaConectada => _socket?.IsConnected ?? false;

        public void IniciarConexion()
        {
            if (EstaConectada || _conectando) return;
            _conectando = true;

            Task.Run(async () => {
                var adapter = global::Android.Bluetooth.BluetoothAdapter.DefaultAdapter;
                // Discovery is cancelled before connecting. Only bonded devices are searched, so
                // the scale must already be paired.
                if (adapter?.IsDiscovering == true) adapter.CancelDiscovery();

                var device = adapter?.BondedDevices.FirstOrDefault(d => 
                    d.Name != null && d.Name.Contains("Mary3W", StringComparison.OrdinalIgnoreCase));

                if (device == null) { _conectando = false; return; }

                try {
                    var uuid = Java.Util.UUID.FromString("00001101-0000-1000-8000-00805F9B34FB");
                    _socket = device.CreateRfcommSocketToServiceRecord(uuid);
                    await _socket!.ConnectAsync();
                    OnConexionCambiada?.Invoke(this, true);
                    _ctsLectura = new CancellationTokenSource();
                    _ = LeerDatosAsync(_ctsLectura.Token);
                } 
                catch {
                    try {
                        // Fallback: closes the failed socket, then opens RFCOMM channel 1 directly
                        // by reflection when the service-record connect fails.
                        _socket?.Close();
                        var method = device.Class.GetMethod("createRfcommSocket", new Java.Lang.Class[] { Java.Lang.Integer.Type });
                        _socket = (global::Android.Bluetooth.BluetoothSocket)method!.Invoke(device, 1)!;
                        await _socket.ConnectAsync();
                        OnConexionCambiada?.Invoke(this, true);
                        _ctsLectura = new CancellationTokenSource();
                        _ = LeerDatosAsync(_ctsLectura.Token);
                    } catch { DetenerConexion(); }
                }
                finally { _conectando = false; }
            });
        }

        /// <summary>
        /// Polls every 150 ms with a data-available check instead of blocking on a read. Each chunk
        /// of up to 1024 bytes is raised as is, so one reading can arrive split across two events.
        /// </summary>
        private async Task LeerDatosAsync(CancellationToken token)
        {
            byte[] buffer = new byte[1024]; 
            while (!token.IsCancellationRequested && EstaConectada)
            {
                try {
                    if (_socket!.InputStream!.IsDataAvailable()) {
                        int bytes = await _socket.InputStream.ReadAsync(buffer, 0, buffer.Length);
                        string data = Encoding.ASCII.GetString(buffer, 0, bytes);
                        OnPesoRecibido?.Invoke(this, data);
                    }
                    await Task.Delay(150, token);
                } catch (TaskCanceledException) { break; }
                catch { break; }
            }
            // The loop ended on its own, through an error or a lost link, so the connection is
            // torn down here. After a cancel coming from DetenerConexion this is skipped, avoiding
            // a second teardown.
            if (!token.IsCancellationRequested) DetenerConexion();
        }

        public void DetenerConexion()
        {
            _ctsLectura?.Cancel();
            try {
                if (_socket != null) {
                    _socket.Close();
                    _socket.Dispose();
                    _socket = null;
                }
            } catch (Exception) { 
            }
            // Raised even when no socket was open.
            OnConexionCambiada?.Invoke(this, false);
        }
    }
}
