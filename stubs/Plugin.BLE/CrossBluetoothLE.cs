// Stand-in for Plugin.BLE: CrossBluetoothLE.Current and its adapter. Scanning finds the devices named
// in the setting ALVEVO_BLE_DEVICES (names separated by ';'), none by default; none are paired. Each
// device offers one service with one writable characteristic, whose writes are appended to
// <data>/ble/<device name>.bin, so a run can read what was sent (e.g. the printer's ESC/POS bytes).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Xamarin.Essentials;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        static readonly Lazy<IBluetoothLE> implementation = new Lazy<IBluetoothLE>(() => new BleImplementation());

        public static IBluetoothLE Current => implementation.Value;
    }

    public class BleImplementation : IBluetoothLE
    {
        public IAdapter Adapter { get; } = new StandInAdapter();
    }

    public class StandInAdapter : IAdapter
    {
        readonly Dictionary<string, StandInDevice> devices = new Dictionary<string, StandInDevice>(StringComparer.Ordinal);

        public event EventHandler<DeviceEventArgs> DeviceDiscovered;

        public ScanMode ScanMode { get; set; } = ScanMode.LowPower;

        public bool IsScanning { get; private set; }

        /// <summary>Reports every device the setting names; a scan stopped meanwhile reports no more.</summary>
        public Task StartScanningForDevicesAsync(CancellationToken cancellationToken = default)
        {
            // Raises DeviceDiscovered synchronously for each configured name and completes at
            // once, ignoring ScanMode. Plugin.BLE instead scans the radio for its ScanTimeout and
            // reports devices as they advertise.
            IsScanning = true;
            foreach (var device in NearbyDevices())
            {
                if (!IsScanning || cancellationToken.IsCancellationRequested)
                    break;
                DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = device });
            }
            IsScanning = false;
            return Task.CompletedTask;
        }

        public Task StopScanningForDevicesAsync()
        {
            IsScanning = false;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Always empty in this stub, whereas Plugin.BLE returns the devices the system already
        /// knows as connected or paired.
        /// </summary>
        public IReadOnlyList<IDevice> GetSystemConnectedOrPairedDevices() => new IDevice[0];

        public Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default)
        {
            // connectParameters is ignored and the device is marked connected at once.
            cancellationToken.ThrowIfCancellationRequested();
            if (!(device is StandInDevice standIn) || !NearbyDevices().Contains(standIn))
                throw new Abstractions.Exceptions.DeviceConnectionException(device?.Id ?? Guid.Empty, device?.Name, "Device is not in range.");
            standIn.State = DeviceState.Connected;
            DeviceStandIn.Record("BLE.Connect", standIn.Name);
            return Task.CompletedTask;
        }

        IList<StandInDevice> NearbyDevices()
        {
            var names = (DeviceStandIn.Setting("ALVEVO_BLE_DEVICES") ?? string.Empty)
                .Split(';').Select(n => n.Trim()).Where(n => n.Length > 0).Distinct();
            lock (devices)
            {
                return names.Select(name =>
                {
                    if (!devices.TryGetValue(name, out var device))
                        devices[name] = device = new StandInDevice(name);
                    return device;
                }).ToList();
            }
        }
    }

    public class StandInDevice : IDevice
    {
        readonly IReadOnlyList<IService> services;

        public StandInDevice(string name)
        {
            Name = name;
            using (var md5 = MD5.Create())
                Id = new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(name)));
            services = new IService[] { new StandInService(this) };
        }

        public Guid Id { get; }

        public string Name { get; }

        public DeviceState State { get; internal set; } = DeviceState.Disconnected;

        public Task<IReadOnlyList<IService>> GetServicesAsync(CancellationToken cancellationToken = default)
            => Task.FromResult(State == DeviceState.Connected ? services : new IService[0]);

        /// <summary>Where the bytes written to this device are kept.</summary>
        public string OutputPath
        {
            get
            {
                var name = Name;
                foreach (var c in Path.GetInvalidFileNameChars())
                    name = name.Replace(c, '_');
                return Path.Combine(DeviceStandIn.Folder("ble"), name + ".bin");
            }
        }
    }

    public class StandInService : IService
    {
        readonly IReadOnlyList<ICharacteristic> characteristics;

        public StandInService(StandInDevice device) => characteristics = new ICharacteristic[] { new StandInCharacteristic(device) };

        public Task<IReadOnlyList<ICharacteristic>> GetCharacteristicsAsync() => Task.FromResult(characteristics);
    }

    public class StandInCharacteristic : ICharacteristic
    {
        readonly StandInDevice device;

        public StandInCharacteristic(StandInDevice device) => this.device = device;

        public bool CanWrite => true;

        /// <summary>Fails (false) once the device is no longer connected.</summary>
        public Task<bool> WriteAsync(byte[] data, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (device.State != DeviceState.Connected)
                return Task.FromResult(false);
            // Each write to a connected device is appended to a file rather than sent over the
            // air.
            using (var stream = new FileStream(device.OutputPath, FileMode.Append, FileAccess.Write, FileShare.Read))
                stream.Write(data, 0, data.Length);
            return Task.FromResult(true);
        }
    }
}
