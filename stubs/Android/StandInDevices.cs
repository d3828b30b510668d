// Stand-in for the devices around the Android tablet: the USB, Bluetooth and BLE scales, the Bluetooth ESC/POS
// printer and the customer's second screen. The host and the tests plug, pair and read them here.
using System.Globalization;
using System.Text;
using Android.Bluetooth;
using Android.Hardware.Usb;
using Android.Runtime;
using Plugin.BLE.StandIn;

namespace Microsoft.Maui
{
    public static class StandInDevices
    {
        /// <summary>Kilograms on the scale pan, as the person at the host sets them; every scale reports this.</summary>
        public static double Weight { get; set; }

        static string Kg(string format) => Weight.ToString(format, CultureInfo.InvariantCulture);

        /// <summary>Plugs a USB serial scale behind the chip of this vendor (0x1A86 QinHeng CH34x, 0x067B Prolific,
        /// 0x0403 FTDI, 0x10C4 Silicon Labs, 0x0483 STM32 CDC-ACM). The app must ask for permission first.</summary>
        public static UsbDevice PlugUsbScale(int vendorId = 0x1A86) => UsbManager.Instance.Attach(vendorId, 0x7523, new UsbScale());

        public static void Unplug(UsbDevice device) => UsbManager.Instance.Detach(device);

        /// <summary>Pairs a Mary3W scale (Bluetooth classic, serial port profile); once linked it streams its weight.</summary>
        public static BluetoothDevice PairMary3W(string name = "Mary3W") => Pair(new BluetoothDevice(name, NextAddress(), new StreamingScale()));

        /// <summary>Pairs a Bluetooth ESC/POS printer that appends the bytes it receives to a file; returns that file's path
        /// (in the app data folder unless given).</summary>
        public static string PairPrinter(string name = "Impresora BT", string? file = null)
        {
            file ??= Path.Combine(StandInEssentials.DataDirectory is "" ? Path.GetTempPath() : StandInEssentials.DataDirectory,
                "impresora-" + string.Concat(name.Select(c => char.IsLetterOrDigit(c) ? c : '_')) + ".bin");
            Pair(new BluetoothDevice(name, NextAddress(), new Printer(file)));
            return file;
        }

        public static void Unpair(string name)
        {
            foreach (var device in BluetoothAdapter.DefaultAdapter!.BondedDevices!.Where(d => d.Name == name))
                BluetoothAdapter.DefaultAdapter.Unbond(device);
        }

        /// <summary>Switches on a BLE scale near the tablet: service FFE0, characteristic FFE1 notifying "+001.250kg".</summary>
        public static Peripheral SwitchOnBleScale(string name = "KUNHONG Scale")
        {
            var weight = new GattCharacteristic(Guid.Parse("0000ffe1-0000-1000-8000-00805f9b34fb"));
            var scale = new Peripheral(name, new GattService(Guid.Parse("0000ffe0-0000-1000-8000-00805f9b34fb"), weight));
            Air.PowerOn(scale);
            _ = Task.Run(async () =>
            {
                while (Air.InRange().Contains(scale))
                {
                    weight.Notify(Encoding.UTF8.GetBytes((Weight < 0 ? "-" : "+") + Math.Abs(Weight).ToString("000.000", CultureInfo.InvariantCulture) + "kg"));
                    await Task.Delay(200);
                }
            });
            return scale;
        }

        public static void SwitchOff(Peripheral scale) => Air.PowerOff(scale);

        /// <summary>Connects the customer's second screen (a presentation display).</summary>
        public static Android.Views.Display ConnectSecondDisplay() => Android.Hardware.Display.DisplayManager.Instance.Connect();

        public static void DisconnectDisplay(Android.Views.Display display) => Android.Hardware.Display.DisplayManager.Instance.Disconnect(display);

        /// <summary>The visible text on the second screen, one line per text view; null when nothing is shown there.</summary>
        public static string? CustomerScreenText()
        {
            var shown = Android.Hardware.Display.DisplayManager.Instance
                .GetDisplays(Android.Hardware.Display.DisplayManager.DisplayCategoryPresentation)
                .Select(d => d.Shown).FirstOrDefault(p => p?.ContentView != null);
            return shown == null ? null : string.Join("\n", shown.ContentView!.Visibility == Android.Views.ViewStates.Visible ? shown.ContentView.VisibleText() : []);
        }

        static int paired;

        static string NextAddress() => $"00:11:22:33:44:{Interlocked.Increment(ref paired):X2}";

        static BluetoothDevice Pair(BluetoothDevice device)
        {
            BluetoothAdapter.DefaultAdapter!.Bond(device);
            return device;
        }

        /// <summary>A serial scale: answers the weight command "P" (CR/LF ignored) with "   1.250 kg\r\n", at 9600 8N1 only.</summary>
        sealed class UsbScale : UsbSerialFunction
        {
            public override void Receive(byte[] data)
            {
                if (Line != (9600, 8, 1f, 'N')) return;
                foreach (var b in data)
                    if (b == (byte)'P') Answer(Encoding.ASCII.GetBytes(Kg("0.000").PadLeft(8) + " kg\r\n"));
            }
        }

        /// <summary>The Mary3W: sends "ST,GS,+  1.250kg\r\n" five times a second while linked; ignores what it gets.</summary>
        sealed class StreamingScale : BluetoothPeer
        {
            internal override Stream Accept(BytePipe toApp)
            {
                _ = Task.Run(async () =>
                {
                    try
                    {
                        while (!toApp.IsClosed)
                        {
                            var frame = "ST,GS," + (Weight < 0 ? "-" : "+") + Math.Abs(Weight).ToString("0.000", CultureInfo.InvariantCulture).PadLeft(7) + "kg\r\n";
                            toApp.Write(Encoding.ASCII.GetBytes(frame));
                            await Task.Delay(200);
                        }
                    }
                    catch (IOException) { }
                });
                return Stream.Null;
            }
        }

        /// <summary>The printer: every byte it receives is appended to its file, as it arrives.</summary>
        sealed class Printer(string file) : BluetoothPeer
        {
            internal override Stream Accept(BytePipe toApp) =>
                new FileStream(file, FileMode.Append, FileAccess.Write, FileShare.ReadWrite, bufferSize: 1);
        }
    }
}
