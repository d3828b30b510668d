/*
 * Offers one-shot weight readings from a USB serial scale. The first attached device with vendor
 * id 0x1A86 is opened through QinHengSerialDriver at 9600 baud, 8N1, with DTR on. SolicitarPeso
 * sends the ASCII command P plus CRLF and raises the parsed weight through OnPesoRecibido. Each
 * constructed instance stores itself in the static Instance, so Instance holds the most recently
 * built one. Failures are reported through OnError instead of being thrown.
 */
using Android.App;
using Android.Content;
using Android.Hardware.Usb;
using Microsoft.Maui.ApplicationModel;
using System.Linq;
using System.Text;
using UsbSerialForAndroid.Net.Drivers;
using UsbSerialForAndroid.Net.Enums;

namespace MauiApp6.Platforms.Android
{
    public class UsbScaleService
    {
        private readonly UsbManager _usbManager;
        private UsbDevice _device;
        private QinHengSerialDriver? _port;
        private const string ActionUsbPermission = "com.renrero.USB_PERMISSION";

        /// <summary>
        /// Overwritten by every constructor call, and null until the first instance exists.
        /// </summary>
        public static UsbScaleService Instance { get; private set; }
        
        // Nota: OnPesoRecibido recibe 'double'
        public event EventHandler<double>? OnPesoRecibido;
        public event EventHandler<string>? OnError;
        public event EventHandler<bool>? OnConexionCambiada;

        public UsbScaleService()
        {
            // Needs a current activity at construction. The same activity is later used as the
            // context for the permission request.
            _usbManager = (UsbManager)Platform.CurrentActivity.GetSystemService(Context.UsbService);
            Instance = this;
        }

        /// <summary>
        /// Unlike RhinoUsbService, this opens a new driver even if one is already connected, closing
        /// the old one first.
        /// </summary>
        public void IniciarConexion()
        {
            var deviceList = _usbManager.DeviceList;
            // Takes the first device with this vendor id and ignores any others.
            _device = deviceList.Values.FirstOrDefault(d => d.VendorId == 0x1A86);

            if (_device == null) 
            {
                OnError?.Invoke(this, "No se encontró la báscula físicamente conectada.");
                return;
            }

            // Without permission, the request is sent and the method returns. The port opens only
            // when IniciarConexion or AbrirConexion runs again after the grant.
            if (!_usbManager.HasPermission(_device))
            {
                var intent = new Intent(ActionUsbPermission);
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
                if (_port != null && _port.Connected) _port.Close();
                _port = new QinHengSerialDriver(_device);
                _port.Open(9600, 8, StopBits.One, Parity.None);
                _port.SetDtrEnabled(true);
                OnConexionCambiada?.Invoke(this, true);
            }
            catch (Exception ex)
            {
                OnError?.Invoke(this, "Error de librería: " + ex.Message);
            }
        }

        public void SolicitarPeso()
        {
            // Returns silently when no port is open, without raising OnError.
            if (_port == null || !_port.Connected) return;
            
            Task.Run(async () => 
            {
                try 
                {
                    byte[] command = Encoding.ASCII.GetBytes("P\r\n");
                    await _port.WriteAsync(command);
                    
                    await Task.Delay(150);

                    List<byte> bytesRecolectados = new List<byte>();
                    // Up to 20 reads, 50 ms apart, after the 150 ms wait. Collection stops at the
                    // first 'g' seen.
                    for (int i = 0; i < 20; i++) 
                    {
                        byte[] read = await _port.ReadAsync();
                        if (read != null && read.Length > 0)
                        {
                            // 1. Filtramos inmediatamente los caracteres espurios (0x00, 0xFF)
                            foreach (byte b in read) 
                            {
                                if (b != 0 && b != 0xFF) bytesRecolectados.Add(b);
                            }
                            
                            // 2. Si ya tenemos la 'g' de gramos, nos salimos del bucle y no esperamos más
                            if (bytesRecolectados.Contains((byte)'g')) break; 
                        }
                        await Task.Delay(50);
                    }

                    if (bytesRecolectados.Count == 0) return; // Si no llegó nada válido, salimos

                    StringBuilder sbNumerico = new StringBuilder();
                    
                    foreach (byte b in bytesRecolectados)
                    {
                        // Solo extraemos los caracteres numéricos, el punto y el signo
                        if ((b >= '0' && b <= '9') || b == '.' || b == '-') 
                            sbNumerico.Append((char)b);
                    }
                    
                    string peso = sbNumerico.ToString();
                    string sep = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                    // Dot becomes the culture's separator so TryParse can read it. With a comma
                    // culture, "0.500" becomes "0,500", that is 0.5.
                    peso = peso.Replace(".", sep);

                    // 3. Parseamos el peso y lo notificamos
                    if (double.TryParse(peso, out double kgFinal))
                    {
                        // Raised on the thread-pool thread running this task, so handlers that
                        // touch the UI must marshal to it themselves.
                        OnPesoRecibido?.Invoke(this, kgFinal);
                    }
                } 
                catch (Exception ex) 
                { OnError?.Invoke(this, "Error de lectura: " + ex.Message); }
            });
        }
    }
}
