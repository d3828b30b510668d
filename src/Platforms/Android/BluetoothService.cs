/*
 * Android implementation of IBluetoothService. It lists the names of already paired devices and
 * sends a byte buffer to a paired printer chosen by name, over a fresh RFCOMM connection for each
 * job. It also turns an image file into a raster-image command; that method only builds the bytes,
 * which are then sent through PrintBytesAsync.
 */
using Android.Bluetooth;
using Android.Graphics;
using MauiApp6.Services;
using System.Linq;

namespace MauiApp6.Platforms.Android
{
    /// <summary>
    /// Sends ESC/POS bytes to a paired Bluetooth printer over a serial-port RFCOMM socket.
    /// </summary>
    public class BluetoothService : IBluetoothService
    {
        private static readonly Java.Util.UUID SppUuid = Java.Util.UUID.FromString("00001101-0000-1000-8000-00805F9B34FB");

        public IList<string> GetPairedDevices()
        {
            var adapter = BluetoothAdapter.DefaultAdapter;
            // Only bonded devices are listed, by name, skipping blank names. With no adapter or no
            // bonded set, the list is empty, never null.
            return adapter?.BondedDevices?.Select(d => d.Name).Where(n => !string.IsNullOrEmpty(n)).ToList() ?? new List<string>();
        }

        /// <summary>
        /// Opens a socket per job and closes it when the bytes are written.
        /// </summary>
        public async Task PrintBytesAsync(string deviceName, byte[] data)
        {
            var adapter = BluetoothAdapter.DefaultAdapter ?? throw new Exception("Bluetooth no disponible");
            // The printer is matched by exact name among bonded devices, taking the first if two
            // share a name. A missing adapter or printer throws with a Spanish message.
            var device = adapter.BondedDevices?.FirstOrDefault(d => d.Name == deviceName)
                ?? throw new Exception($"La impresora '{deviceName}' no está emparejada");

            // An ongoing discovery scan is stopped first, since discovery slows down a Bluetooth
            // connection.
            if (adapter.IsDiscovering) adapter.CancelDiscovery();

            // The using declaration disposes the socket even if the connect or the write throws.
            using var socket = device.CreateRfcommSocketToServiceRecord(SppUuid)!;
            await socket.ConnectAsync();
            await socket.OutputStream!.WriteAsync(data, 0, data.Length);
            await socket.OutputStream.FlushAsync();
            socket.Close();
        }

        /// <summary>
        /// ESC/POS raster image (GS v 0): one bit per dot, dark opaque pixels printed.
        /// </summary>
        public byte[] FormatImageForPrinter(byte[] imageFileBytes)
        {
            var bitmap = BitmapFactory.DecodeByteArray(imageFileBytes, 0, imageFileBytes.Length)
                ?? throw new ArgumentException("Imagen no válida");
            // Rows are padded to whole bytes: a 10-pixel-wide image needs (10 + 7) / 8 = 2 bytes
            // per row, with the last 6 bits left 0; 384 pixels need 48.
            int widthBytes = (bitmap.Width + 7) / 8;
            // The width in bytes and the height in dots follow the command, each low byte first: a
            // height of 300 is written as 44, 1 (44 + 256).
            var result = new List<byte> { 0x1D, 0x76, 0x30, 0x00, (byte)widthBytes, (byte)(widthBytes >> 8), (byte)bitmap.Height, (byte)(bitmap.Height >> 8) };
            for (int y = 0; y < bitmap.Height; y++)
            {
                for (int xb = 0; xb < widthBytes; xb++)
                {
                    byte bits = 0;
                    for (int bit = 0; bit < 8 && xb * 8 + bit < bitmap.Width; bit++)
                    {
                        int argb = bitmap.GetPixel(xb * 8 + bit, y);
                        // Luminance is the 299/587/114 weighted average of red, green and blue:
                        // pure red gives 255 * 299 / 1000 = 76, dark enough to print, while white
                        // gives 255.
                        int luminance = (((argb >> 16) & 0xFF) * 299 + ((argb >> 8) & 0xFF) * 587 + (argb & 0xFF) * 114) / 1000;
                        // A dot is printed only when the pixel is more than half opaque and darker
                        // than mid-grey, so transparent areas stay blank. The leftmost pixel of
                        // each group of eight goes in the high bit.
                        if (((argb >> 24) & 0xFF) > 127 && luminance < 128) bits |= (byte)(0x80 >> bit);
                    }
                    result.Add(bits);
                }
            }
            return result.ToArray();
        }
    }
}
