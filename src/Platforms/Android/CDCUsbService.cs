/*
 * Talks to a USB serial scale on Android by writing the ASCII command "P" and turning the reply
 * bytes into a weight. IniciarConexion picks the first attached device whose vendor ID is in a
 * fixed list and requests permission if needed. AbrirConexion then chooses a driver by vendor ID
 * and opens it at 9600 baud, 8 data bits, one stop bit and no parity. SolicitarPeso reads the
 * weight once, and IniciarLecturaContinua polls it in a loop. All of them share _port, which
 * DetenerConexion clears to stop them. Results and failures come back through events raised from
 * thread-pool tasks, not on the caller's thread.
 */
namespace MauiApp6.Platforms.Android 
{ 
    public class CdcUsbService : MauiApp6.Services.IBasculaCdcService 
    { 
        private readonly global::Android.Hardware.Usb.UsbManager _usbManager; 
        /// <summary>
        /// _port holds one of several driver types as object and is always called through dynamic.
        /// So Open, WriteAsync, ReadAsync and Close are bound by name at run time, and an absent
        /// member fails only when it is called.
        /// </summary>
        private global::Android.Hardware.Usb.UsbDevice _device; private bool _leyendoContinuamente; private object _port; private const string ActionUsbPermission = "com.renrero.USB_PERMISSION"; 

        public event EventHandler<double>? OnPesoRecibido; 
        public event EventHandler<string>? OnError; 
        public event EventHandler<bool>? OnConexionCambiada; 
        public CdcUsbService() 
        { 
            // Needs a current Activity when the service is built, because the USB manager is taken
            // from it.
            _usbManager = (global::Android.Hardware.Usb.UsbManager)global::Microsoft.Maui.ApplicationModel.Platform.CurrentActivity.GetSystemService(global::Android.Content.Context.UsbService); 
        } 
        public void IniciarLecturaContinua()
        {
            // A second call while the loop is running returns at once, so only one polling loop
            // runs.
            if (_leyendoContinuamente) return;
            _leyendoContinuamente = true;
            _ = Task.Run(async () => 
            { 
                // The loop also ends when DetenerConexion clears _port, not only when
                // DetenerLecturaContinua is called; either way the flag is cleared on leaving.
                while (_leyendoContinuamente && _port != null)
                {
                    try 
                    { 
                        byte[] cmd = System.Text.Encoding.ASCII.GetBytes("P");
                        await ((dynamic)_port).WriteAsync(cmd); 
                        // The 100 ms pause gives the scale time to answer before the first read.
                        await Task.Delay(100); 
                        var responseBytes = new List<byte>(); 
                        // Reads at most five times, 50 ms apart. Unlike SolicitarPeso's twenty
                        // tries, each poll gives up quickly and the loop simply asks again.
                        for (int intentos = 0; intentos < 5; intentos++)
                        { 
                            byte[] bytesRecibidos = await ((dynamic)_port).ReadAsync(); 
                            if (bytesRecibidos != null && bytesRecibidos.Length != 0)
                            {
                                foreach (byte b in bytesRecibidos)
                                { 
                                    // Bytes 0x00 and 0xFF are dropped as filler before the reply
                                    // is collected.
                                    if (b == 0x00 || b == 0xFF) continue;
                                    responseBytes.Add(b);
                                }

                                // Reading stops early once byte 0x67 has arrived, since the rest
                                // of the reply is not awaited.
                                if (responseBytes.Contains(0x67)) break;
                            }
                            await Task.Delay(50);
                        }

                        if (responseBytes.Count > 0) 
                        {
                            var strBuilder = new System.Text.StringBuilder();
                            foreach (byte b in responseBytes) 
                            {
                                char c = (char)b;
                                // Only digits, '.' and '-' are kept. For example, the reply
                                // "ST,+012.50" becomes "012.50".
                                if (char.IsDigit(c) || c == '.' || c == '-') strBuilder.Append(c);
                            }
                            string resString = strBuilder.ToString();
                            string decimalSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                            // The scale's '.' is swapped for the current culture's separator so
                            // that double.TryParse reads it. In a culture using ',', "012.50"
                            // becomes "012,50" and parses to 12.5.
                            string finalStr = resString.Replace(".", decimalSeparator);
                            if (double.TryParse(finalStr, out double pesoParsed)) 
                            { 
                                    OnPesoRecibido?.Invoke(this, pesoParsed); 
                            } 
                        }
                        // The 300 ms pause sets the gap between polls.
                        await Task.Delay(300);
                    }
                    catch(Exception ex)
                    {
                        // Any failure ends continuous reading and is reported through OnError.
                        _leyendoContinuamente = false;
                        OnError?.Invoke(this, "Error de lectura CDC: " + ex.Message);
                    }
                }
                _leyendoContinuamente = false;
            }); 
        } 
        public void DetenerLecturaContinua()
        {
            // Only clears the flag, so the loop ends after its current pass, which can take
            // several hundred milliseconds.
            _leyendoContinuamente = false;
        }
        public void IniciarConexion() 
        { 
            try 
            { 
                var deviceList = _usbManager.DeviceList; 
                // Takes the first matching device only, so with several scales attached, which one
                // is chosen depends on DeviceList's order.
                _device = deviceList.Values.FirstOrDefault(d => 
                    d.VendorId == 0x0483 ||     
                    d.VendorId == 1155 ||       
                    d.VendorId == 0x067B ||     
                    d.VendorId == 0x0403 ||     
                    d.VendorId == 0x10C4 ||     
                    d.VendorId == 0x1A86        
                ); 
                if (_device == null)  
                { 
                    OnError?.Invoke(this, "No se encontró ninguna báscula USB compatible conectada.");
                    return; 
                } 
                // Without permission, the method asks for it and returns without opening the port.
                // AbrirConexion must be run once permission is granted.
                if (!_usbManager.HasPermission(_device)) 
                { 
                    // PendingIntentFlags.Immutable is used because newer Android versions require
                    // a mutability flag on pending intents.
                    var permissionIntent = global::Android.App.PendingIntent.GetBroadcast(global::Microsoft.Maui.ApplicationModel.Platform.CurrentActivity, 0, new global::Android.Content.Intent(ActionUsbPermission), global::Android.App.PendingIntentFlags.Immutable); 
                    _usbManager.RequestPermission(_device, permissionIntent);
                    return; 
                } 
                AbrirConexion(); 
            } 
            catch (Exception ex) 
            { 
                OnError?.Invoke(this, "Error al iniciar conexion CDC: " + ex.Message); 
            } 
        }

        /// <summary>
        /// Expects _device to be set already by IniciarConexion. Any error, including a null
        /// device, is reported through OnError.
        /// </summary>
        public void AbrirConexion() 
        { 
            try 
            { 
                // Vendor IDs outside the explicit checks, such as 0x1A86, fall through to the
                // QinHeng driver.
                if (_device.VendorId == 0x067B) _port = new UsbSerialForAndroid.Net.Drivers.ProlificSerialDriver(_device); 
                else if (_device.VendorId == 0x0403) _port = new UsbSerialForAndroid.Net.Drivers.FtdiSerialDriver(_device); 
                else if (_device.VendorId == 0x10C4) _port = new UsbSerialForAndroid.Net.Drivers.SiliconLabsSerialDriver(_device); 
                else if (_device.VendorId == 0x0483 || _device.VendorId == 1155) { _port = new UsbSerialForAndroid.Net.Drivers.CdcAcmSerialDriver(_device); } 
                else { _port = new UsbSerialForAndroid.Net.Drivers.QinHengSerialDriver(_device); } 
                ((dynamic)_port).Open(9600, 8, UsbSerialForAndroid.Net.Enums.StopBits.One, UsbSerialForAndroid.Net.Enums.Parity.None); 
                ((dynamic)_port).SetDtrEnabled(true); 
                OnConexionCambiada?.Invoke(this, true); 
            } 
            catch (Exception e) 
            { 
                OnError?.Invoke(this, "Error de puerto al conectar CDC: " + e.Message); 
            } 
        } 
        /// <summary>
        /// _port is cleared before the close is started, so pending loops and later SolicitarPeso
        /// calls stop seeing a port straight away. The port itself is closed on a background task.
        /// </summary>
        public void DetenerConexion() 
        { 
            var puerto = _port; 
            _port = null; 
            if (puerto != null) 
            { 
                _ = Task.Run(() => 
                { 
                    try 
                    { 
                        ((dynamic)puerto).Close(); 
                    } 
                    catch (Exception ex) { OnError?.Invoke(this, "Error al cerrar CDC: " + ex.Message); } 
                    // The disconnect event is raised even when Close fails, after its error.
                    OnConexionCambiada?.Invoke(this, false); 
                }); 
            } 
        } 
        public void SolicitarPeso() 
        { 
            // Returns silently when no port is open; no event is raised.
            if (_port == null) return; 
            _ = Task.Run(async () => 
            { 
                try 
                { 
                    byte[] cmd = System.Text.Encoding.ASCII.GetBytes("P"); 
                    // Uses the same request and reply handling as the continuous loop, but reads
                    // only once.
                    await ((dynamic)_port).WriteAsync(cmd); 
                    // Waits 150 ms before reading, longer than the loop's 100 ms, because this is
                    // a single request.
                    await Task.Delay(150);

                    var responseBytes = new List<byte>();
                    // Up to twenty reads, 50 ms apart, give a one-off request about a second to
                    // finish.
                    for (int intento = 0; intento < 20; intento++)
                    {
                        byte[]? buffer = await ((dynamic)_port).ReadAsync();
                        if (buffer != null && buffer.Length != 0)
                        {
                            foreach (byte b in buffer)
                            {
                                if (b == 0x00 || b == 0xFF) continue;
                                responseBytes.Add(b);
                            }

                            if (responseBytes.Contains(0x67))
                                break;
                        }

                        await Task.Delay(50);
                    }

                    if (responseBytes.Count > 0) 
                    { 
                        var strBuilder = new System.Text.StringBuilder(); 
                        foreach (byte b in responseBytes) 
                        {
                            char c = (char)b;
                            if (char.IsDigit(c) || c == '.' || c == '-') strBuilder.Append(c);
                        }
                        
                        string textoFiltrado = strBuilder.ToString(); 
                        string separadorRegional = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                        string textoConvertido = textoFiltrado.Replace(".", separadorRegional); 
                        
                        // If the filtered text doesn't parse, for example because it is empty or
                        // holds two minus signs, nothing is raised and no error is reported.
                        if (double.TryParse(textoConvertido, out double pesoParsed)) 
                        { 
                            OnPesoRecibido?.Invoke(this, pesoParsed); 
                        }
                    }
                } 
                catch (Exception ex) { OnError?.Invoke(this, "Error al leer peso CDC: " + ex.Message); } 
            }); 
        } 
    } 
} 
