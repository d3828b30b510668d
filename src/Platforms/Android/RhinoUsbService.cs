/*
 * Reads weights from a USB serial scale through the QinHengSerialDriver, picking the first
 * attached device with vendor id 0x1A86. IniciarConexion finds the device and either requests USB
 * permission or calls AbrirConexion, which opens the port at 9600 baud, 8N1, with DTR on. Nothing
 * in this class reacts to the permission grant itself. Continuous and one-shot reading both send
 * the ASCII command P plus CRLF and collect reply bytes until a 'g' arrives. They keep only
 * digits, dots and minus signs and raise the parsed double through OnPesoRecibido. Failures are
 * reported through OnError, not thrown.
 */
using Android.App;
using Android.Content;
using Android.Hardware.Usb;
using MauiApp6.Services;
using UsbSerialForAndroid.Net.Drivers;
using UsbSerialForAndroid.Net.Enums;
using Microsoft.Maui.ApplicationModel;
using System.Linq;
using System.Text;

namespace MauiApp6.Platforms.Android
{
    public class RhinoUsbService : IBasculaRhinoService
    {
        private readonly UsbManager _usbManager;
        private UsbDevice _device;
        private QinHengSerialDriver? _port;
        private const string ActionUsbPermission = "com.renrero.USB_PERMISSION";
        public event EventHandler<double>? OnPesoRecibido;
        public event EventHandler<string>? OnError;
        public event EventHandler<bool>? OnConexionCambiada;

        public RhinoUsbService()
        {
            // Requires a current activity when the service is constructed. The manager is kept for
            // the lifetime of the service.
            _usbManager = (UsbManager)Platform.CurrentActivity.GetSystemService(Context.UsbService);
        }

        /// <summary>
        /// Set by IniciarLecturaContinua and cleared to stop it. The loop checks it once per cycle,
        /// so a stop takes effect after the cycle in progress.
        /// </summary>
        private bool _leyendoContinuamente = false;

        /// <summary>
        /// Loops while the port stays connected; any exception ends continuous reading, is raised
        /// through OnError, and reading must be started again by hand.
        /// </summary>
        public void IniciarLecturaContinua()
        {
            if (_leyendoContinuamente) return;
            _leyendoContinuamente = true;

            Task.Run(async () => 
            {
                // If the port is not open yet the loop exits at once; the flag is cleared on
                // leaving, so a later call starts again.
                while (_leyendoContinuamente && _port != null && _port.Connected)
                {
                    try 
                    {
                        byte[] command = Encoding.ASCII.GetBytes("P\r\n");
                        await _port.WriteAsync(command);

                        // Gives the scale 100 ms to start answering before the first read.
                        await Task.Delay(100);

                        List<byte> bytesRecolectados = new List<byte>();
                        // At most five reads, 50 ms apart. Bytes 0x00 and 0xFF are dropped, and a
                        // 'g' ends collection early.
                        for (int i = 0; i < 5; i++) 
                        {
                            byte[] read = await _port.ReadAsync();
                            if (read != null && read.Length > 0)
                            {
                                foreach (byte b in read) if (b != 0 && b != 0xFF) bytesRecolectados.Add(b);
                                if (bytesRecolectados.Contains((byte)'g')) break; 
                            }
                            await Task.Delay(50);
                        }

                        if (bytesRecolectados.Count > 0)
                        {
                            StringBuilder sbNumerico = new StringBuilder();
                            foreach (byte b in bytesRecolectados)
                            {
                                // Keeps only digits, dots and the sign, so units are lost: "-1.250
                                // kg" becomes "-1.250", i.e. -1.25.
                                if ((b >= '0' && b <= '9') || b == '.' || b == '-') sbNumerico.Append((char)b);
                            }
                            
                            string peso = sbNumerico.ToString();
                            // TryParse uses the current culture, so the dot is swapped for that
                            // culture's separator. With a comma culture, "1.250" becomes "1,250"
                            // and parses as 1.25.
                            string sep = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                            peso = peso.Replace(".", sep);

                            // Text that fails to parse, such as an empty string or "1.2.3", is
                            // skipped without raising OnError.
                            if (double.TryParse(peso, out double kgFinal))
                            {
                                OnPesoRecibido?.Invoke(this, kgFinal);
                            }
                        }
                        
                        // This 300 ms pause, plus the 100 ms wait and the read delays, sets the
                        // polling rate of the loop.
                        await Task.Delay(300); 
                    }
                    catch (Exception ex) 
                    {
                        // Clearing the flag here is what makes the loop condition fail after an
                        // error.
                        _leyendoContinuamente = false;
                        OnError?.Invoke(this, "Error de lectura: " + ex.Message);
                    }
                }
                _leyendoContinuamente = false;
            });
        }

        /// <summary>
        /// Only clears the flag. The port stays open, and the loop exits at its next check.
        /// </summary>
        public void DetenerLecturaContinua()
        {
            _leyendoContinuamente = false;
        }

        public void IniciarConexion()
        {
            // Already open: reports connected again without reopening the port.
            if (_port != null && _port.Connected) 
            {
                OnConexionCambiada?.Invoke(this, true);
                return;
            }

            var deviceList = _usbManager.DeviceList;
            // Takes the first device with this vendor id and ignores any others.
            _device = deviceList.Values.FirstOrDefault(d => d.VendorId == 0x1A86);

            if (_device == null) 
            {
                OnError?.Invoke(this, "No se encontró la báscula físicamente conectada.");
                return;
            }

            // Without permission, the system request is sent and the method returns. The port
            // opens only on a later call that finds permission granted.
            if (!_usbManager.HasPermission(_device))
            {
                var intent = new Intent(ActionUsbPermission);
                // Usamos PendingIntentFlags.Immutable para SDK 31+
                var permissionIntent = PendingIntent.GetBroadcast(Platform.CurrentActivity, 0, intent, PendingIntentFlags.Immutable);
                _usbManager.RequestPermission(_device, permissionIntent);
                return;
            }

            AbrirConexion();
        }

        public void AbrirConexion()
        {
            try
            {
                // Uses the _device found by IniciarConexion, with 9600 baud, 8 data bits, one stop
                // bit and no parity. DTR is raised after opening.
                _port = new QinHengSerialDriver(_device);
                _port.Open(9600, 8, StopBits.One, Parity.None);
                _port.SetDtrEnabled(true);
                OnConexionCambiada?.Invoke(this, true);
            }
            catch (Exception ex)
            {
                // Si la librería falla al crear el chip, lo veremos aquí
                OnError?.Invoke(this, "Error de librería: " + ex.Message);
            }
        }

        public void DetenerConexion()
        {
            // The field is cleared at once, so the reading loops see the port as gone. Closing and
            // the false notification happen on a background task.
            var puertoRef = _port;
            _port = null;
            if (puertoRef != null)
            {
                Task.Run(() => {
                    try {
                        if (puertoRef.Connected) puertoRef.Close();
                    } catch (Exception ex) { OnError?.Invoke(this, "Error al cerrar: " + ex.Message); }
                    // Raised only when there was a port to close, and raised after the close
                    // attempt even if that attempt failed.
                    OnConexionCambiada?.Invoke(this, false);
                });
            }
        }

        /// <summary>
        /// One-shot read: up to 20 reads after the command, each weight parsed like continuous
        /// reading; a failing write or read is raised through OnError.
        /// </summary>
        public void SolicitarPeso()
        {
            if (_port == null || !_port.Connected) return;
            
            Task.Run(async () => 
            {
                try 
                {
                    byte[] command = Encoding.ASCII.GetBytes("P\r\n");
                    await _port.WriteAsync(command);
                    
                    // Waits 150 ms, longer than the continuous loop's 100 ms. It then allows up to
                    // 20 reads, about one second of 50 ms pauses plus read time.
                    await Task.Delay(150);

                    List<byte> bytesRecolectados = new List<byte>();
                    for (int i = 0; i < 20; i++) 
                    {
                        byte[] read = await _port.ReadAsync();
                        if (read != null && read.Length > 0)
                        {
                            // Filtramos los bytes inválidos (0 y 255) antes de añadir
                            foreach (byte b in read) 
                            {
                                if (b != 0 && b != 0xFF) bytesRecolectados.Add(b);
                            }
                            
                            if (bytesRecolectados.Contains((byte)'g')) break; 
                        }
                        await Task.Delay(50);
                    }

                    if (bytesRecolectados.Count > 0)
                    {
                        StringBuilder sbNumerico = new StringBuilder();
                        foreach (byte b in bytesRecolectados)
                        {
                            // Solo extraemos los caracteres numéricos, el punto y el signo
                            if ((b >= '0' && b <= '9') || b == '.' || b == '-') 
                                sbNumerico.Append((char)b);
                        }
                        
                        string peso = sbNumerico.ToString();
                        string sep = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                        peso = peso.Replace(".", sep);

                        // Same parsing as the continuous loop. A value that does not parse raises
                        // nothing.
                        if (double.TryParse(peso, out double kgFinal))
                        {
                            OnPesoRecibido?.Invoke(this, kgFinal);
                        }
                    }
                } 
                catch (Exception ex) 
                { OnError?.Invoke(this, "Error de lectura: " + ex.Message); }
            });
        }
    }
}
