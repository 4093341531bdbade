// Stand-in for Xamarin.Essentials Connectivity: the device is on the internet unless the setting
// ALVEVO_OFFLINE is 1/true.
using System;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => DeviceStandIn.IsSet("ALVEVO_OFFLINE") ? NetworkAccess.None : NetworkAccess.Internet;
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access) => NetworkAccess = access;

        public NetworkAccess NetworkAccess { get; }
    }
}
