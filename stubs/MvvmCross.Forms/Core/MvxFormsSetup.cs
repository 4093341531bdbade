// Stand-in for MvvmCross.Forms (not served here): the platform-neutral Forms setup - the Core app
// TApp, the Forms app TFormsApp (created once, on first use, after the Core app's Initialize so that
// its constructor can resolve services; Xamarin.Forms must be initialized by then), the page presenter
// over TFormsApp's assembly, and main-thread work through Xamarin.Forms.Device.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using MvvmCross.Base;
using MvvmCross.Core;
using MvvmCross.Forms.Presenters;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using Xamarin.Forms;

namespace MvvmCross.Forms.Core
{
    /// <summary>What a platform activity needs of the Forms setup, whatever its app types.</summary>
    public interface IMvxFormsSetup
    {
        Application FormsApplication { get; }
    }

    public abstract class MvxFormsSetup<TApp, TFormsApp> : MvxSetup, IMvxFormsSetup
        where TApp : class, IMvxApplication
        where TFormsApp : Application
    {
        private readonly object _formsGate = new object();
        private TFormsApp _formsApplication;

        /// <summary>The Forms application, created on first use and then always this one.</summary>
        public TFormsApp FormsApplication
        {
            get
            {
                lock (_formsGate)
                    return _formsApplication ?? (_formsApplication = CreateFormsApplication());
            }
        }

        Application IMvxFormsSetup.FormsApplication => FormsApplication;

        protected override IMvxApplication CreateApp() => (IMvxApplication)Mvx.IoCProvider.IoCConstruct(typeof(TApp));

        protected virtual TFormsApp CreateFormsApplication() => (TFormsApp)Mvx.IoCProvider.IoCConstruct(typeof(TFormsApp));

        /// <summary>Where the pages are: the Forms application's assembly.</summary>
        protected virtual IEnumerable<Assembly> GetViewAssemblies() => new[] { typeof(TFormsApp).Assembly };

        protected override IMvxViewPresenter CreateViewPresenter() => new MvxFormsPagePresenter(() => FormsApplication, GetViewAssemblies());

        protected override IMvxMainThreadAsyncDispatcher CreateMainThreadDispatcher() => new MvxFormsMainThreadDispatcher();
    }

    /// <summary>Main-thread work through Xamarin.Forms.Device (at once when already there or before Forms is initialized).</summary>
    public class MvxFormsMainThreadDispatcher : IMvxMainThreadAsyncDispatcher
    {
        public bool IsOnMainThread => Device.PlatformServices == null || !Device.IsInvokeRequired;

        public Task ExecuteOnMainThreadAsync(Action action, bool maskExceptions = true)
        {
            Action run = () =>
            {
                try
                {
                    action();
                }
                catch (Exception e) when (maskExceptions)
                {
                    Console.Error.WriteLine("[mvx] Exception masked on the main thread: " + e);
                }
            };
            if (IsOnMainThread)
            {
                try
                {
                    run();
                    return Task.CompletedTask;
                }
                catch (Exception e)
                {
                    return Task.FromException(e);
                }
            }
            return Device.InvokeOnMainThreadAsync(run);
        }
    }
}
