// Stand-in for MvvmCross.Forms.Platforms.Android (not served here): the splash activity (initializes
// Xamarin.Forms and the setup - once per process - then RunAppStartAsync) and the AppCompat activity
// that shows the setup's Forms application (LoadApplication of that one app) and runs the app start.
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using AndroidX.AppCompat.App;
using MvvmCross.Core;
using MvvmCross.Forms.Core;
using MvvmCross.Forms.Platforms.Android.Core;
using MvvmCross.ViewModels;
using Xamarin.Forms.Platform.Android;

namespace MvvmCross.Forms.Platforms.Android.Views
{
    public abstract class MvxFormsSplashScreenActivity<TSetup, TApp, TFormsApp> : AppCompatActivity
        where TSetup : MvxFormsAndroidSetup<TApp, TFormsApp>, new()
        where TApp : class, IMvxApplication
        where TFormsApp : Xamarin.Forms.Application
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Xamarin.Forms.Forms.Init(this, bundle);
            MvxSetup.EnsureInitialized<TSetup>();
            RunAppStartAsync(bundle).ContinueWith(t => Console.Error.WriteLine("[mvx] App start failed: " + t.Exception?.GetBaseException()),
                TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>After the setup: runs the app start (the first navigation).</summary>
        protected virtual Task RunAppStartAsync(Bundle bundle)
        {
            return MvxSetup.Instance.StartAsync();
        }
    }

    public class MvxFormsAppCompatActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            var setup = EnsureSetup();
            Xamarin.Forms.Forms.Init(this, bundle);
            LoadApplication(((IMvxFormsSetup)setup).FormsApplication);
            RunAppStart(bundle);
        }

        /// <summary>Runs the app start once (later activities find it started).</summary>
        protected virtual void RunAppStart(Bundle bundle)
        {
            if (Mvx.IoCProvider.TryResolve(out IMvxAppStart appStart) && !appStart.IsStarted)
                appStart.Start(GetAppStartHint(bundle));
        }

        /// <summary>The hint handed to the app start; none by default.</summary>
        protected virtual object GetAppStartHint(object hint = null) => null;

        /// <summary>The setup of the process; without a splash first, the one Setup type of this activity's assembly.</summary>
        private MvxSetup EnsureSetup()
        {
            if (MvxSetup.Instance != null)
                return MvxSetup.EnsureInitialized(MvxSetup.Instance.GetType());
            var setupType = GetType().Assembly.GetTypes()
                .FirstOrDefault(t => typeof(MvxSetup).IsAssignableFrom(t) && typeof(IMvxFormsSetup).IsAssignableFrom(t)
                                     && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                ?? throw new InvalidOperationException("No setup: start from the splash activity or add a Setup class to " + GetType().Assembly.GetName().Name);
            return MvxSetup.EnsureInitialized(setupType);
        }
    }
}
