// Stand-in for Xamarin.Essentials Launcher, Browser, Map, Share, Email, PhoneDialer, Clipboard and
// Flashlight: the device's apps are not here, so each request is recorded (DeviceStandIn.Requests and
// <data>/device-requests.log) and answered as done.
using System;
using System.Drawing;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task OpenAsync(string uri)
        {
            DeviceStandIn.Record("Launcher.Open", uri);
            return Task.CompletedTask;
        }

        public static Task OpenAsync(Uri uri) => OpenAsync(uri?.ToString());
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred = 0,
        External = 1
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri) => OpenAsync(uri, BrowserLaunchMode.SystemPreferred);

        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            DeviceStandIn.Record("Browser.Open", launchMode + " " + uri);
            return Task.CompletedTask;
        }
    }

    public class MapLaunchOptions
    {
        public string Name { get; set; }
    }

    public static class Map
    {
        public static Task OpenAsync(Location location, MapLaunchOptions options)
        {
            DeviceStandIn.Record("Map.Open", $"{location?.Latitude},{location?.Longitude} {options?.Name}");
            return Task.CompletedTask;
        }
    }

    public abstract class ShareRequestBase
    {
        public string Title { get; set; }

        public Rectangle PresentationSourceBounds { get; set; } = Rectangle.Empty;
    }

    public class ShareTextRequest : ShareRequestBase
    {
        public string Text { get; set; }
    }

    public class ShareFile
    {
        public ShareFile(string fullPath) => FullPath = fullPath;

        public string FullPath { get; }
    }

    public class ShareFileRequest : ShareRequestBase
    {
        public ShareFile File { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            DeviceStandIn.Record("Share.Text", $"[{request?.Title}] {request?.Text}");
            return Task.CompletedTask;
        }

        public static Task RequestAsync(ShareFileRequest request)
        {
            DeviceStandIn.Record("Share.File", $"[{request?.Title}] {request?.File?.FullPath}");
            return Task.CompletedTask;
        }
    }

    public static class Email
    {
        public static Task ComposeAsync(string subject, string body, params string[] to)
        {
            DeviceStandIn.Record("Email.Compose", $"to={string.Join(",", to ?? new string[0])} subject={subject} body={body}");
            return Task.CompletedTask;
        }
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
                throw new ArgumentNullException(nameof(number));
            DeviceStandIn.Record("PhoneDialer.Open", number);
        }
    }

    public static class Clipboard
    {
        public static string Text { get; private set; }

        public static Task SetTextAsync(string text)
        {
            // The text lives only in this static property within this process, not on any system
            // clipboard, so other apps never see it.
            Text = text;
            DeviceStandIn.Record("Clipboard.SetText", text);
            return Task.CompletedTask;
        }
    }

    public static class Flashlight
    {
        public static bool IsOn { get; private set; }

        public static Task TurnOnAsync()
        {
            IsOn = true;
            DeviceStandIn.Record("Flashlight", "on");
            return Task.CompletedTask;
        }

        public static Task TurnOffAsync()
        {
            IsOn = false;
            DeviceStandIn.Record("Flashlight", "off");
            return Task.CompletedTask;
        }
    }
}
