// Stand-in for Android's Android.Hardware.Usb, Android.Hardware.Display and Android.Bluetooth namespaces: the host's
// USB bus, screens and Bluetooth radio, with the devices the person at the host plugs in, connects or pairs (StandInDevices).
using Android.App;
using Android.Runtime;
using Android.Views;

namespace Android.Hardware.Usb
{
    public sealed class UsbManager : Java.Lang.Object
    {
        internal static UsbManager Instance { get; } = new();

        readonly Dictionary<string, UsbDevice> attached = new();
        int nextAddress = 2;

        public IDictionary<string, UsbDevice> DeviceList { get { lock (attached) return new Dictionary<string, UsbDevice>(attached); } }

        public bool HasPermission(UsbDevice? device) => device?.Granted == true;

        /// <summary>Android asks the person; on this host the person allows. The broadcast then goes out, to no receiver of the app's.</summary>
        public void RequestPermission(UsbDevice? device, PendingIntent? pi)
        {
            if (device != null) device.Granted = true;
        }

        internal UsbDevice Attach(int vendorId, int productId, UsbSerialFunction function)
        {
            lock (attached)
            {
                var device = new UsbDevice($"/dev/bus/usb/001/{nextAddress++:D3}", vendorId, productId, function);
                attached[device.DeviceName] = device;
                return device;
            }
        }

        internal void Detach(UsbDevice device)
        {
            lock (attached) attached.Remove(device.DeviceName);
            device.Function.Close();
        }
    }

    public sealed class UsbDevice : Java.Lang.Object
    {
        internal UsbDevice(string deviceName, int vendorId, int productId, UsbSerialFunction function)
        {
            DeviceName = deviceName; VendorId = vendorId; ProductId = productId; Function = function;
        }

        public string DeviceName { get; }
        public int VendorId { get; }
        public int ProductId { get; }

        internal bool Granted { get; set; }

        /// <summary>What sits behind the USB-serial chip: the device the serial drivers talk to.</summary>
        internal UsbSerialFunction Function { get; }
    }

    /// <summary>The far end of a USB-serial adapter: takes the line settings and the bytes sent, hands back the bytes it answers.</summary>
    internal abstract class UsbSerialFunction
    {
        readonly Queue<byte> answer = new();

        /// <summary>Line coding: baud rate, data bits, stop bits (1, 1.5, 2), parity ('N', 'O', 'E', 'M', 'S').</summary>
        public (int Baud, int DataBits, float StopBits, char Parity) Line { get; set; }

        public bool Dtr { get; set; }

        public abstract void Receive(byte[] data);

        protected void Answer(byte[] data) { lock (answer) foreach (var b in data) answer.Enqueue(b); }

        /// <summary>The bytes waiting in the adapter, or null when none are.</summary>
        public byte[]? TakeAnswer() { lock (answer) { var bytes = answer.ToArray(); answer.Clear(); return bytes.Length > 0 ? bytes : null; } }

        public void Close() { lock (answer) answer.Clear(); }
    }
}

namespace Android.Hardware.Display
{
    public sealed class DisplayManager : Java.Lang.Object
    {
        public const string DisplayCategoryPresentation = "android.hardware.display.category.PRESENTATION";

        internal static DisplayManager Instance { get; } = new();

        readonly List<Android.Views.Display> displays = [new Android.Views.Display(0, false)];

        public Android.Views.Display[] GetDisplays(string? category)
        {
            lock (displays) return displays.Where(d => category != DisplayCategoryPresentation || d.IsPresentation).ToArray();
        }

        internal Android.Views.Display Connect()
        {
            lock (displays)
            {
                var display = new Android.Views.Display(displays.Max(d => d.DisplayId) + 1, true);
                displays.Add(display);
                return display;
            }
        }

        internal void Disconnect(Android.Views.Display display)
        {
            lock (displays) displays.Remove(display);
            display.Shown?.Dismiss();
        }
    }
}

namespace Android.Bluetooth
{
    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        readonly List<BluetoothDevice> bonded = new();

        public static BluetoothAdapter? DefaultAdapter { get; } = new();

        public bool IsDiscovering { get; private set; }

        public bool StartDiscovery() => IsDiscovering = true;

        public bool CancelDiscovery() { IsDiscovering = false; return true; }

        public ICollection<BluetoothDevice>? BondedDevices { get { lock (bonded) return bonded.ToList(); } }

        internal void Bond(BluetoothDevice device) { lock (bonded) bonded.Add(device); }

        internal void Unbond(BluetoothDevice device) { lock (bonded) bonded.Remove(device); }
    }

    public class BluetoothDevice : Java.Lang.Object
    {
        internal BluetoothDevice(string name, string address, BluetoothPeer peer) { Name = name; Address = address; Peer = peer; }

        public string? Name { get; }

        public string Address { get; }

        internal BluetoothPeer Peer { get; }

        public BluetoothSocket? CreateRfcommSocketToServiceRecord(Java.Util.UUID? uuid) => new BluetoothSocket(this, uuid, 0);

        /// <summary>Hidden API (reached through reflection as "createRfcommSocket"): a socket on an RFCOMM channel.</summary>
        BluetoothSocket CreateRfcommSocket(int channel) => new BluetoothSocket(this, null, channel);
    }

    public sealed class BluetoothSocket : Java.Lang.Object
    {
        readonly BluetoothDevice device;
        readonly Java.Util.UUID? uuid;
        readonly int channel;

        internal BluetoothSocket(BluetoothDevice device, Java.Util.UUID? uuid, int channel) { this.device = device; this.uuid = uuid; this.channel = channel; }

        public bool IsConnected { get; private set; }

        public Stream? InputStream { get; private set; }

        public Stream? OutputStream { get; private set; }

        /// <summary>Looks the service up on the device (SDP by UUID, or the channel) and opens the link.</summary>
        public Task ConnectAsync()
        {
            if (!BluetoothAdapter.DefaultAdapter!.BondedDevices!.Contains(device) || !device.Peer.Serves(uuid, channel))
                throw new Java.IO.IOException("read failed, socket might closed or timeout, read ret: -1");
            var toApp = new BytePipe();
            OutputStream = device.Peer.Accept(toApp);
            InputStream = toApp;
            IsConnected = true;
            return Task.CompletedTask;
        }

        public void Close()
        {
            IsConnected = false;
            InputStream?.Close();
            OutputStream?.Close();
        }

        public override void Dispose() => Close();
    }

    /// <summary>A paired device's side of an RFCOMM link.</summary>
    internal abstract class BluetoothPeer
    {
        internal static readonly Java.Util.UUID SerialPort = Java.Util.UUID.FromString("00001101-0000-1000-8000-00805F9B34FB");

        /// <summary>Serial Port Profile: by its UUID, or on RFCOMM channel 1.</summary>
        internal virtual bool Serves(Java.Util.UUID? uuid, int channel) => uuid == null ? channel == 1 : uuid.Equals(SerialPort);

        /// <summary>Starts the device's side; returns where the app's bytes go. toApp is what the device sends.</summary>
        internal abstract Stream Accept(BytePipe toApp);
    }
}

namespace Java.IO
{
    public class IOException(string message) : System.IO.IOException(message) { }
}
