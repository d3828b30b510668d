// Stand-in for the NuGet package UsbSerialForAndroid.Net: the USB-serial drivers the app names, over the Android
// stand-in's USB devices (the line settings and bytes go to what sits behind the chip).
using Android.Hardware.Usb;
using UsbSerialForAndroid.Net.Enums;

namespace UsbSerialForAndroid.Net.Enums
{
    public enum StopBits { One = 1, Two = 2, OnePointFive = 3 }

    public enum Parity { None = 0, Odd = 1, Even = 2, Mark = 3, Space = 4 }
}

namespace UsbSerialForAndroid.Net.Drivers
{
    public abstract class UsbSerialDriver
    {
        protected readonly UsbDevice UsbDevice;

        protected UsbSerialDriver(UsbDevice usbDevice) => UsbDevice = usbDevice;

        public bool Connected { get; private set; }

        /// <summary>The data bits this chip can send; others are refused.</summary>
        protected virtual bool SupportsDataBits(int dataBits) => dataBits is >= 5 and <= 8;

        public void Open(int baudRate = 9600, int dataBits = 8, StopBits stopBits = StopBits.One, Parity parity = Parity.None)
        {
            if (!UsbManager.Instance.DeviceList.ContainsKey(UsbDevice.DeviceName))
                throw new InvalidOperationException("The device is no longer attached");
            if (!UsbManager.Instance.HasPermission(UsbDevice))
                throw new UnauthorizedAccessException("No USB permission for " + UsbDevice.DeviceName);
            if (!SupportsDataBits(dataBits))
                throw new NotSupportedException($"Unsupported data bits: {dataBits}");
            UsbDevice.Function.Line = (baudRate, dataBits, stopBits switch { StopBits.Two => 2f, StopBits.OnePointFive => 1.5f, _ => 1f }, "NOEMS"[(int)parity]);
            Connected = true;
        }

        public void SetDtrEnabled(bool value) => Port().Dtr = value;

        public Task WriteAsync(byte[] buffer)
        {
            Port().Receive(buffer);
            return Task.CompletedTask;
        }

        /// <summary>What the device has sent since the last read; null when nothing came.</summary>
        public Task<byte[]?> ReadAsync() => Task.FromResult(Port().TakeAnswer());

        public void Close()
        {
            Connected = false;
            UsbDevice.Function.Dtr = false;
        }

        UsbSerialFunction Port()
        {
            if (!Connected) throw new InvalidOperationException("Port not open");
            if (!UsbManager.Instance.DeviceList.ContainsKey(UsbDevice.DeviceName)) { Connected = false; throw new IOException("USB device detached"); }
            return UsbDevice.Function;
        }
    }

    /// <summary>CH340/CH341 (vendor 0x1A86).</summary>
    public class QinHengSerialDriver(UsbDevice usbDevice) : UsbSerialDriver(usbDevice) { }

    /// <summary>PL2303 (vendor 0x067B).</summary>
    public class ProlificSerialDriver(UsbDevice usbDevice) : UsbSerialDriver(usbDevice) { }

    /// <summary>FT232 and kin (vendor 0x0403): 7 or 8 data bits only.</summary>
    public class FtdiSerialDriver(UsbDevice usbDevice) : UsbSerialDriver(usbDevice)
    {
        protected override bool SupportsDataBits(int dataBits) => dataBits is 7 or 8;
    }

    /// <summary>CP210x (vendor 0x10C4).</summary>
    public class SiliconLabsSerialDriver(UsbDevice usbDevice) : UsbSerialDriver(usbDevice) { }

    /// <summary>USB CDC ACM (e.g. STM32 virtual COM port, vendor 0x0483).</summary>
    public class CdcAcmSerialDriver(UsbDevice usbDevice) : UsbSerialDriver(usbDevice) { }
}
