using Alvevo.Arclight.Base.Core.Services;
using Alvevo.SharedLibrary.ExtensionMethods;
using MvvmCross;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Polly;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.Hardware
{
    public class BleThermalPrinter : IPrinter
    {

        /// <summary>
        /// Print data is written to the printer characteristic in blocks of at most this many
        /// bytes, so one job becomes several writes.
        /// </summary>
        private const int ByteArrayBlockSize = 400;

        private readonly IAdapter _adapter;
        private readonly IMainThread _mainThread;
        private readonly IPermissionService _permission;

        public BleThermalPrinter(IAdapter adapter, IMainThread mainThread, IPermissionService permission)
        {
            _adapter = adapter;
            _mainThread = mainThread;
            _permission = permission;
        }

        /// <summary>
        /// If a device was found advertising one of these (case insensitive) as its name prefix, we will assume it is a printer.
        /// </summary>
        private IList<string> SupportedHardwareNamePrefixes => new List<string>
        {
            "RPP300",
            "Printer001",
            "printer001",
            "Printer_lq_"
        };

        /// <summary>
        /// If a connection is successfully made, this will be the device we successfully connected to.
        /// </summary>
        private IDevice ConnectedPrinter { get; set; }

        /// <summary>
        /// A device that was picked earlier but has since dropped its link does not count as
        /// connected, so the next print reconnects.
        /// </summary>
        public bool IsConnected => ConnectedPrinter != null && ConnectedPrinter.State == DeviceState.Connected;

        public async Task<bool> EnsurePermissionsAsync() => await _permission.EnsurePermissionsAsync<Permissions.LocationWhenInUse>();
        
        /// <summary>
        /// On Android the paired or system-connected devices are tried first; a scan of up to about
        /// ten seconds runs only when that fails or on other platforms.
        /// </summary>
        public async Task<bool> TryConnectAsync()
        {
            var isConnected = IsConnected;

            if(!isConnected && Device.RuntimePlatform == Device.Android)
            {
                isConnected = await TryConnectWithPairedBleDevicesAsync();
            }

            if (!isConnected)
            {
                isConnected = await TryConnectWithNearbyBleDevicesAsync();
            }

            return isConnected;
        }

        /// <summary>
        /// Scan for nearby devices, and if a nearby device seemed like a printer, attempt to connect to it.
        /// </summary>
        private async Task<bool> TryConnectWithNearbyBleDevicesAsync()
        {
            var isConnected = false;

            // Discovery events may arrive after the wait loop below has ended, so the handler can
            // still set the flag until it is detached.
            EventHandler<DeviceEventArgs> onDeviceDiscovered = async (s, a) => isConnected = await TryConnectToDeviceAsync(a.Device);
            _adapter.DeviceDiscovered += onDeviceDiscovered;

            // start balanced scan
            _adapter.ScanMode = ScanMode.Balanced;

            // start scan
            await _adapter.StartScanningForDevicesAsync();

            var startWaitTime = DateTime.Now;
            var timeOut = TimeSpan.FromSeconds(10);

            // Polls every 100 ms and gives up after ten seconds even if a connection attempt is
            // still running.
            while (!isConnected)
            {
                if (DateTime.Now - startWaitTime > timeOut)
                    break;

                await Task.Delay(100);
            }

            // stop scan
            await _adapter.StopScanningForDevicesAsync();
            // The handler is detached so later scans do not trigger connection attempts from this
            // call.
            _adapter.DeviceDiscovered -= onDeviceDiscovered;

            return isConnected;
        }

        /// <summary>
        /// Look for a Bluetooth device that's already paired or connected to the system.
        /// </summary>
        private async Task<bool> TryConnectWithPairedBleDevicesAsync()
        {
            var isConnected = false;

            var devices = _adapter.GetSystemConnectedOrPairedDevices();

            foreach (var device in devices)
            {
                if (IsDevicePossiblySupported(device))
                {
                    isConnected = await TryConnectToDeviceAsync(device);
                    if (isConnected)
                        break;
                }
            }

            return isConnected;
        }

        /// <summary>
        /// Determine if the given device seems to be a possibly supported device by means of analysing its name.
        /// </summary>
        private bool IsDevicePossiblySupported(IDevice device)
            => SupportedHardwareNamePrefixes.Any(h => device.Name?.StartsWith(h, StringComparison.OrdinalIgnoreCase) ?? false);

        /// <summary>
        /// Only devices whose name starts with a known prefix are tried. The device is stored as
        /// the printer before the connection succeeds, so a failed attempt still leaves it set.
        /// </summary>
        private async Task<bool> TryConnectToDeviceAsync(IDevice device)
        {
            var isConnected = false;

            if (IsDevicePossiblySupported(device))
            {
                ConnectedPrinter = device;

                // Scanning is stopped before connecting, so the adapter is not scanning and
                // connecting at the same time.
                await _adapter.StopScanningForDevicesAsync();

                // Up to ten attempts in total, each cut off after one second, so a single device
                // can take about ten seconds.
                var retry = Policy
                    .Handle<Plugin.BLE.Abstractions.Exceptions.DeviceConnectionException>()
                    .Or<TaskCanceledException>()
                    .RetryAsync(9);

                try
                {
                    await retry.ExecuteAsync(async () =>
                    {
                        var parameters = new ConnectParameters(forceBleTransport: true);

                        var tokenSource = new CancellationTokenSource();

                        // Time out connection after 1000 ms
                        tokenSource.CancelAfter(1000);

                        await _adapter.ConnectToDeviceAsync(ConnectedPrinter, parameters, tokenSource.Token);

                        isConnected = true;
                    });
                }
                catch (Plugin.BLE.Abstractions.Exceptions.DeviceConnectionException)
                {
                    //this app is highly likely already connected to this printer
                    //try printing instead of connecting
                }
                catch (TaskCanceledException)
                {
                    //this app is highly likely already connecting to this printer
                    //try printing instead of connecting
                }
            }

            return isConnected;
        }

        /// <summary>
        /// Writes to the first writable characteristic found on any service; if none is writable,
        /// nothing is sent and false is returned.
        /// </summary>
        public async Task<bool> PrintAsync(byte[] bytes)
        {
            var isConnected = await TryConnectAsync();
            if (!isConnected)
            {
                return false;
            }
            var services = await ConnectedPrinter.GetServicesAsync();
            foreach (var service in services)
            {
                var characteristics = await service.GetCharacteristicsAsync();
                foreach (var characteristic in characteristics)
                {
                    if (characteristic.CanWrite)
                    {
                        // The blocks are written in order on the main thread. Any exception during
                        // the writes is reported as false rather than thrown.
                        return await _mainThread.InvokeOnMainThreadAsync(async () =>
                        {
                            try
                            {
                                var success = true;
                                var subBytes = bytes.Split(ByteArrayBlockSize);
                                foreach (var subByte in subBytes)
                                {
                                    // Every block is still sent after a failed one, but a single
                                    // failure makes the whole result false.
                                    success &= await characteristic.WriteAsync(subByte);
                                }
                                return success;
                            }
                            catch
                            {
                                return false;
                            }
                        });
                    }
                }
            }
            return false;
        }
    }
}
