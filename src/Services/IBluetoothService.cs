/*
 * Printing by paired device name: list paired devices, turn image file bytes into printer bytes,
 * and send byte arrays.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MauiApp6.Services
{
    public interface IBluetoothService
    {
        Task PrintBytesAsync(string deviceName, byte[] data);
        IList<string> GetPairedDevices();
        byte[] FormatImageForPrinter(byte[] imageFileBytes);
    }
}
