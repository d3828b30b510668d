// Stand-in for the NuGet package Plugin.BLE: the adapter and GATT members BasculaBleService calls, over the
// peripherals the host puts in range (Plugin.BLE.StandIn.Air).
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.StandIn;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        public static IBluetoothLE Current { get; } = new BluetoothLE();
    }

    sealed class BluetoothLE : IBluetoothLE
    {
        public IAdapter Adapter { get; } = new Adapter();
    }

    sealed class Adapter : IAdapter
    {
        public event EventHandler<DeviceEventArgs>? DeviceDiscovered;
        public event EventHandler<DeviceErrorEventArgs>? DeviceConnectionLost;

        public bool IsScanning { get; private set; }

        public Adapter() => Air.PoweredOff += device =>
        {
            if (device.State != DeviceState.Connected) return;
            device.Drop();
            DeviceConnectionLost?.Invoke(this, new DeviceErrorEventArgs { Device = device, ErrorMessage = "Connection lost" });
        };

        /// <summary>Reports each advertising peripheral in range once, until stopped.</summary>
        public Task StartScanningForDevicesAsync(Func<IDevice, bool>? deviceFilter = null, CancellationToken cancellationToken = default)
        {
            // Discovery runs synchronously inside this call, over the peripherals in range at that
            // moment, and the returned task is already complete; Plugin.BLE instead keeps scanning
            // for the adapter's ScanTimeout and raises DeviceDiscovered as advertisements arrive.
            IsScanning = true;
            foreach (var device in Air.InRange())
            {
                if (!IsScanning || cancellationToken.IsCancellationRequested) break;
                if (deviceFilter == null || deviceFilter(device)) DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = device });
            }
            IsScanning = false;
            return Task.CompletedTask;
        }

        public Task StopScanningForDevicesAsync()
        {
            IsScanning = false;
            return Task.CompletedTask;
        }

        public Task ConnectToDeviceAsync(IDevice device, CancellationToken cancellationToken = default)
        {
            // An unreachable device throws a plain Exception here, where Plugin.BLE throws
            // DeviceConnectionException.
            if (device is not Peripheral peripheral || !Air.InRange().Contains(peripheral))
                throw new Exception("Device not reachable: " + device.Name);
            peripheral.State = DeviceState.Connected;
            return Task.CompletedTask;
        }

        public Task DisconnectDeviceAsync(IDevice device)
        {
            (device as Peripheral)?.Drop();
            // No event is raised for this deliberate disconnect here, while Plugin.BLE's adapter
            // reports it through its DeviceDisconnected event.
            return Task.CompletedTask;
        }
    }
}

namespace Plugin.BLE.Abstractions
{
    public enum DeviceState { Disconnected, Connecting, Connected, Limited }
}

namespace Plugin.BLE.Abstractions.Contracts
{
    public interface IBluetoothLE
    {
        IAdapter Adapter { get; }
    }

    public interface IAdapter
    {
        event EventHandler<DeviceEventArgs> DeviceDiscovered;
        event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;
        bool IsScanning { get; }
        Task StartScanningForDevicesAsync(Func<IDevice, bool>? deviceFilter = null, CancellationToken cancellationToken = default);
        Task StopScanningForDevicesAsync();
        Task ConnectToDeviceAsync(IDevice device, CancellationToken cancellationToken = default);
        Task DisconnectDeviceAsync(IDevice device);
    }

    public interface IDevice
    {
        Guid Id { get; }
        string Name { get; }
        DeviceState State { get; }
        Task<IService?> GetServiceAsync(Guid id, CancellationToken cancellationToken = default);
    }

    public interface IService
    {
        Guid Id { get; }
        Task<ICharacteristic?> GetCharacteristicAsync(Guid id);
    }

    public interface ICharacteristic
    {
        Guid Id { get; }
        byte[] Value { get; }
        event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;
        Task StartUpdatesAsync(CancellationToken cancellationToken = default);
        Task StopUpdatesAsync(CancellationToken cancellationToken = default);
    }
}

namespace Plugin.BLE.Abstractions.EventArgs
{
    public class DeviceEventArgs : System.EventArgs
    {
        public IDevice Device { get; set; } = null!;
    }

    public class DeviceErrorEventArgs : DeviceEventArgs
    {
        public string? ErrorMessage { get; set; }
    }

    public class CharacteristicUpdatedEventArgs(ICharacteristic characteristic) : System.EventArgs
    {
        public ICharacteristic Characteristic { get; } = characteristic;
    }
}

namespace Plugin.BLE.StandIn
{
    /// <summary>The radio space around the host: the BLE peripherals switched on nearby.</summary>
    public static class Air
    {
        static readonly List<Peripheral> inRange = new();

        internal static event Action<Peripheral>? PoweredOff;

        public static IReadOnlyList<Peripheral> InRange() { lock (inRange) return inRange.ToList(); }

        public static void PowerOn(Peripheral peripheral) { lock (inRange) inRange.Add(peripheral); }

        public static void PowerOff(Peripheral peripheral)
        {
            lock (inRange) inRange.Remove(peripheral);
            PoweredOff?.Invoke(peripheral);
        }
    }

    public sealed class Peripheral(string name, params GattService[] services) : IDevice
    {
        public Guid Id { get; } = Guid.NewGuid();

        public string Name { get; } = name;

        public DeviceState State { get; internal set; } = DeviceState.Disconnected;

        /// <summary>GATT service discovery; works only while connected.</summary>
        public Task<IService?> GetServiceAsync(Guid id, CancellationToken cancellationToken = default)
        {
            if (State != DeviceState.Connected) throw new InvalidOperationException("Device not connected");
            return Task.FromResult<IService?>(services.FirstOrDefault(s => s.Id == id));
        }

        internal void Drop()
        {
            State = DeviceState.Disconnected;
            foreach (var c in services.SelectMany(s => s.Characteristics)) c.Notifying = false;
        }
    }

    public sealed class GattService(Guid id, params GattCharacteristic[] characteristics) : IService
    {
        public Guid Id { get; } = id;

        internal GattCharacteristic[] Characteristics { get; } = characteristics;

        public Task<ICharacteristic?> GetCharacteristicAsync(Guid id) =>
            Task.FromResult<ICharacteristic?>(Characteristics.FirstOrDefault(c => c.Id == id));
    }

    /// <summary>A characteristic the peripheral notifies: Notify reaches the subscriber while updates are on.</summary>
    public sealed class GattCharacteristic(Guid id) : ICharacteristic
    {
        public Guid Id { get; } = id;

        public byte[] Value { get; private set; } = [];

        public event EventHandler<CharacteristicUpdatedEventArgs>? ValueUpdated;

        public bool Notifying { get; internal set; }

        public Task StartUpdatesAsync(CancellationToken cancellationToken = default) { Notifying = true; return Task.CompletedTask; }

        public Task StopUpdatesAsync(CancellationToken cancellationToken = default) { Notifying = false; return Task.CompletedTask; }

        /// <summary>The peripheral's side: sets the value and notifies the subscriber, if there is one.</summary>
        public void Notify(byte[] value)
        {
            Value = value;
            if (Notifying) ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs(this));
        }
    }
}
