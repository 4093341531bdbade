// Stand-in for MvvmCross.Forms.Platforms.Android (not served here): MvxFormsAndroidSetup - the Forms
// setup (MvvmCross.Forms.Core.MvxFormsSetup does the work) for an Android head; the platform
// project's Setup derives from it and adds its registrations in InitializeFirstChance.
using MvvmCross.Forms.Core;
using MvvmCross.ViewModels;

namespace MvvmCross.Forms.Platforms.Android.Core
{
    public abstract class MvxFormsAndroidSetup<TApp, TFormsApp> : MvxFormsSetup<TApp, TFormsApp>
        where TApp : class, IMvxApplication
        where TFormsApp : Xamarin.Forms.Application
    {
    }
}

namespace MvvmCross.Forms.Platforms.Android.Presenters
{
    // Named in a `using` line of the platform project's Setup; nothing in it is used there.
    internal static class NamespaceAnchor
    {
    }
}
