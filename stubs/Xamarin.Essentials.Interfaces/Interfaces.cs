// Stand-in for Xamarin.Essentials.Interfaces: the injectable interfaces over Xamarin.Essentials, with
// the members the app calls through them.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials.Interfaces
{
    public interface IPreferences
    {
        bool ContainsKey(string key);
        bool ContainsKey(string key, string sharedName);
        void Remove(string key);
        void Remove(string key, string sharedName);
        void Clear();
        void Clear(string sharedName);

        string Get(string key, string defaultValue);
        bool Get(string key, bool defaultValue);
        int Get(string key, int defaultValue);
        double Get(string key, double defaultValue);
        float Get(string key, float defaultValue);
        long Get(string key, long defaultValue);
        DateTime Get(string key, DateTime defaultValue);

        string Get(string key, string defaultValue, string sharedName);
        bool Get(string key, bool defaultValue, string sharedName);
        int Get(string key, int defaultValue, string sharedName);
        double Get(string key, double defaultValue, string sharedName);
        float Get(string key, float defaultValue, string sharedName);
        long Get(string key, long defaultValue, string sharedName);
        DateTime Get(string key, DateTime defaultValue, string sharedName);

        void Set(string key, string value);
        void Set(string key, bool value);
        void Set(string key, int value);
        void Set(string key, double value);
        void Set(string key, float value);
        void Set(string key, long value);
        void Set(string key, DateTime value);

        void Set(string key, string value, string sharedName);
        void Set(string key, bool value, string sharedName);
        void Set(string key, int value, string sharedName);
        void Set(string key, double value, string sharedName);
        void Set(string key, float value, string sharedName);
        void Set(string key, long value, string sharedName);
        void Set(string key, DateTime value, string sharedName);
    }

    public interface IVersionTracking
    {
        string CurrentVersion { get; }
        bool IsFirstLaunchForCurrentVersion { get; }
    }

    public interface IMainThread
    {
        void BeginInvokeOnMainThread(Action action);
        Task InvokeOnMainThreadAsync(Action action);
        Task<T> InvokeOnMainThreadAsync<T>(Func<T> func);
        Task InvokeOnMainThreadAsync(Func<Task> funcTask);
        Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask);
    }

    public interface IConnectivity
    {
        NetworkAccess NetworkAccess { get; }
    }

    public interface IDeviceInfo
    {
        string Model { get; }
        string Manufacturer { get; }
        string VersionString { get; }
        Version Version { get; }
        DevicePlatform Platform { get; }
        DeviceIdiom Idiom { get; }
    }

    public interface IDeviceDisplay
    {
        DisplayInfo MainDisplayInfo { get; }
    }

    public interface IGeolocation
    {
        Task<Location> GetLocationAsync(GeolocationRequest request);
        Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken);
    }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : Permissions.BasePermission, new();
        Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : Permissions.BasePermission, new();
    }

    public interface IFlashlight
    {
        Task TurnOnAsync();
        Task TurnOffAsync();
    }

    public interface IBrowser
    {
        Task OpenAsync(string uri);
        Task OpenAsync(string uri, BrowserLaunchMode launchMode);
    }

    public interface ILauncher
    {
        Task OpenAsync(string uri);
    }

    public interface IClipboard
    {
        Task SetTextAsync(string text);
    }

    public interface IEmail
    {
        Task ComposeAsync(string subject, string body, params string[] to);
    }

    public interface IPhoneDialer
    {
        void Open(string number);
    }

    public interface IShare
    {
        Task RequestAsync(ShareTextRequest request);
        Task RequestAsync(ShareFileRequest request);
    }
}
