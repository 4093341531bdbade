// Stand-in for Xamarin.Forms.Forms of Xamarin.Forms.Platform.Android (no Android, no rendering):
// Init installs the stand-in platform services so that pages build, bind and navigate.
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        private static readonly object Gate = new object();
        private static readonly List<string> PendingFlags = new List<string>();

        public static bool IsInitialized { get; private set; }

        /// <summary>The context last given to Init.</summary>
        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle) => Init(activity, bundle, null);

        public static void Init(Context activity, Bundle bundle, System.Reflection.Assembly resourceAssembly)
        {
            lock (Gate)
            {
                Context = activity;
                if (activity is global::Android.App.Activity current)
                    FormsHost.CurrentActivity = current;
                if (IsInitialized)
                    return;

                // The idiom is always Phone here, while on Android Init picks Tablet for a wide
                // screen.
                Device.SetIdiom(TargetIdiom.Phone);
                Device.PlatformServices = new StandInPlatformServices();
                Device.Info = new StandInDeviceInfo();
                Device.SetFlags(PendingFlags.ToList());
                DependencyService.Register<ISystemResourcesProvider, StandInSystemResourcesProvider>();
                FormsHost.SubscribeDialogs();
                IsInitialized = true;
            }
        }

        /// <summary>Feature flags (Device.Flags); set before Init, as on Android.</summary>
        public static void SetFlags(params string[] flags)
        {
            lock (Gate)
            {
                PendingFlags.AddRange(flags ?? new string[0]);
                // Unlike Android, a call after Init takes effect instead of throwing, and flags
                // add up instead of being replaced.
                if (IsInitialized)
                    Device.SetFlags(PendingFlags.ToList());
            }
        }
    }
}
