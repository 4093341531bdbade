// Stand-in for Xamarin.Essentials.Interfaces: the *Implementation classes, each passing straight
// through to the static Xamarin.Essentials stand-in.
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials.Interfaces;

namespace Xamarin.Essentials.Implementation
{
    /// <summary>
    /// Classes that each implement an Essentials interface by forwarding every member, with the
    /// same arguments, to the matching static class, so code written against the interfaces reaches
    /// the same static calls.
    /// </summary>
    public class PreferencesImplementation : IPreferences
    {
        public bool ContainsKey(string key) => Preferences.ContainsKey(key);
        public bool ContainsKey(string key, string sharedName) => Preferences.ContainsKey(key, sharedName);
        public void Remove(string key) => Preferences.Remove(key);
        public void Remove(string key, string sharedName) => Preferences.Remove(key, sharedName);
        public void Clear() => Preferences.Clear();
        public void Clear(string sharedName) => Preferences.Clear(sharedName);

        public string Get(string key, string defaultValue) => Preferences.Get(key, defaultValue);
        public bool Get(string key, bool defaultValue) => Preferences.Get(key, defaultValue);
        public int Get(string key, int defaultValue) => Preferences.Get(key, defaultValue);
        public double Get(string key, double defaultValue) => Preferences.Get(key, defaultValue);
        public float Get(string key, float defaultValue) => Preferences.Get(key, defaultValue);
        public long Get(string key, long defaultValue) => Preferences.Get(key, defaultValue);
        public DateTime Get(string key, DateTime defaultValue) => Preferences.Get(key, defaultValue);

        public string Get(string key, string defaultValue, string sharedName) => Preferences.Get(key, defaultValue, sharedName);
        public bool Get(string key, bool defaultValue, string sharedName) => Preferences.Get(key, defaultValue, sharedName);
        public int Get(string key, int defaultValue, string sharedName) => Preferences.Get(key, defaultValue, sharedName);
        public double Get(string key, double defaultValue, string sharedName) => Preferences.Get(key, defaultValue, sharedName);
        public float Get(string key, float defaultValue, string sharedName) => Preferences.Get(key, defaultValue, sharedName);
        public long Get(string key, long defaultValue, string sharedName) => Preferences.Get(key, defaultValue, sharedName);
        public DateTime Get(string key, DateTime defaultValue, string sharedName) => Preferences.Get(key, defaultValue, sharedName);

        public void Set(string key, string value) => Preferences.Set(key, value);
        public void Set(string key, bool value) => Preferences.Set(key, value);
        public void Set(string key, int value) => Preferences.Set(key, value);
        public void Set(string key, double value) => Preferences.Set(key, value);
        public void Set(string key, float value) => Preferences.Set(key, value);
        public void Set(string key, long value) => Preferences.Set(key, value);
        public void Set(string key, DateTime value) => Preferences.Set(key, value);

        public void Set(string key, string value, string sharedName) => Preferences.Set(key, value, sharedName);
        public void Set(string key, bool value, string sharedName) => Preferences.Set(key, value, sharedName);
        public void Set(string key, int value, string sharedName) => Preferences.Set(key, value, sharedName);
        public void Set(string key, double value, string sharedName) => Preferences.Set(key, value, sharedName);
        public void Set(string key, float value, string sharedName) => Preferences.Set(key, value, sharedName);
        public void Set(string key, long value, string sharedName) => Preferences.Set(key, value, sharedName);
        public void Set(string key, DateTime value, string sharedName) => Preferences.Set(key, value, sharedName);
    }

    public class VersionTrackingImplementation : IVersionTracking
    {
        public string CurrentVersion => VersionTracking.CurrentVersion;
        public bool IsFirstLaunchForCurrentVersion => VersionTracking.IsFirstLaunchForCurrentVersion;
    }

    public class MainThreadImplementation : IMainThread
    {
        public void BeginInvokeOnMainThread(Action action) => MainThread.BeginInvokeOnMainThread(action);
        public Task InvokeOnMainThreadAsync(Action action) => MainThread.InvokeOnMainThreadAsync(action);
        public Task<T> InvokeOnMainThreadAsync<T>(Func<T> func) => MainThread.InvokeOnMainThreadAsync(func);
        public Task InvokeOnMainThreadAsync(Func<Task> funcTask) => MainThread.InvokeOnMainThreadAsync(funcTask);
        public Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask) => MainThread.InvokeOnMainThreadAsync(funcTask);
    }

    public class ConnectivityImplementation : IConnectivity
    {
        public NetworkAccess NetworkAccess => Connectivity.NetworkAccess;
    }

    public class DeviceInfoImplementation : IDeviceInfo
    {
        public string Model => DeviceInfo.Model;
        public string Manufacturer => DeviceInfo.Manufacturer;
        public string VersionString => DeviceInfo.VersionString;
        public Version Version => DeviceInfo.Version;
        public DevicePlatform Platform => DeviceInfo.Platform;
        public DeviceIdiom Idiom => DeviceInfo.Idiom;
    }

    public class DeviceDisplayImplementation : IDeviceDisplay
    {
        public DisplayInfo MainDisplayInfo => DeviceDisplay.MainDisplayInfo;
    }

    public class GeolocationImplementation : IGeolocation
    {
        public Task<Location> GetLocationAsync(GeolocationRequest request) => Geolocation.GetLocationAsync(request);
        public Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) => Geolocation.GetLocationAsync(request, cancelToken);
    }

    public class PermissionsImplementation : IPermissions
    {
        public Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : Permissions.BasePermission, new()
            => Permissions.CheckStatusAsync<TPermission>();

        public Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : Permissions.BasePermission, new()
            => Permissions.RequestAsync<TPermission>();
    }

    public class FlashlightImplementation : IFlashlight
    {
        public Task TurnOnAsync() => Flashlight.TurnOnAsync();
        public Task TurnOffAsync() => Flashlight.TurnOffAsync();
    }

    public class BrowserImplementation : IBrowser
    {
        public Task OpenAsync(string uri) => Browser.OpenAsync(uri);
        public Task OpenAsync(string uri, BrowserLaunchMode launchMode) => Browser.OpenAsync(uri, launchMode);
    }

    public class LauncherImplementation : ILauncher
    {
        public Task OpenAsync(string uri) => Launcher.OpenAsync(uri);
    }

    public class ClipboardImplementation : IClipboard
    {
        public Task SetTextAsync(string text) => Clipboard.SetTextAsync(text);
    }

    public class EmailImplementation : IEmail
    {
        public Task ComposeAsync(string subject, string body, params string[] to) => Email.ComposeAsync(subject, body, to);
    }

    public class PhoneDialerImplementation : IPhoneDialer
    {
        public void Open(string number) => PhoneDialer.Open(number);
    }

    public class ShareImplementation : IShare
    {
        public Task RequestAsync(ShareTextRequest request) => Share.RequestAsync(request);
        public Task RequestAsync(ShareFileRequest request) => Share.RequestAsync(request);
    }
}
