// Stand-in for MvvmCross (not served here): the Core application (MvxApplication: Initialize,
// CreatableTypes, RegisterAppStart / RegisterCustomAppStart, Startup) and the app start
// (MvxAppStart: Start -> ApplicationStartup -> NavigateToFirstViewModel).
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.IoC;
using MvvmCross.Navigation;

namespace MvvmCross.ViewModels
{
    public interface IMvxApplication
    {
        void Initialize();

        /// <summary>Called once by the app start with its hint; returns the hint for the first navigation.</summary>
        object Startup(object hint);
    }

    public interface IMvxAppStart
    {
        bool IsStarted { get; }

        void Start(object hint = null);

        Task StartAsync(object hint = null);
    }

    public class MvxApplication : IMvxApplication
    {
        public virtual void Initialize()
        {
        }

        object IMvxApplication.Startup(object hint) => StartupCore(hint);

        private protected virtual object StartupCore(object hint) => hint;

        /// <summary>The creatable types of the application's own assembly.</summary>
        protected IEnumerable<Type> CreatableTypes() => GetType().Assembly.CreatableTypes();

        /// <summary>The app start navigates to TViewModel.</summary>
        protected void RegisterAppStart<TViewModel>() where TViewModel : IMvxViewModel
        {
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMvxAppStart, MvxAppStart<TViewModel>>();
        }

        /// <summary>The app start is TAppStart, built through IoC when the app starts.</summary>
        protected void RegisterCustomAppStart<TAppStart>() where TAppStart : class, IMvxAppStart
        {
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMvxAppStart, TAppStart>();
        }
    }

    public class MvxApplication<THint> : MvxApplication
    {
        public virtual THint Startup(THint hint) => hint;

        private protected override object StartupCore(object hint)
        {
            return Startup(hint is THint typed ? typed : default);
        }
    }

    public abstract class MvxAppStart : IMvxAppStart
    {
        private int _started;

        protected MvxAppStart(IMvxApplication application, IMvxNavigationService navigationService)
        {
            Application = application;
            NavigationService = navigationService;
        }

        protected IMvxApplication Application { get; }

        protected IMvxNavigationService NavigationService { get; }

        public bool IsStarted => _started != 0;

        /// <summary>Starts without waiting; a failure is written to the trace.</summary>
        public void Start(object hint = null)
        {
            StartAsync(hint).ContinueWith(t => MvxTrace.Write("App start failed: " + t.Exception?.GetBaseException()),
                TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>Runs once: Startup(hint) on the application, then the first navigation.</summary>
        public async Task StartAsync(object hint = null)
        {
            if (Interlocked.Exchange(ref _started, 1) != 0)
                return;
            var applicationHint = ApplicationStartup(hint);
            await NavigateToFirstViewModel(applicationHint);
        }

        protected virtual object ApplicationStartup(object hint = null)
        {
            return Application?.Startup(hint) ?? hint;
        }

        protected abstract Task NavigateToFirstViewModel(object hint = null);
    }

    public class MvxAppStart<TViewModel> : MvxAppStart where TViewModel : IMvxViewModel
    {
        public MvxAppStart(IMvxApplication application, IMvxNavigationService navigationService)
            : base(application, navigationService)
        {
        }

        protected override Task NavigateToFirstViewModel(object hint = null)
        {
            return NavigationService.Navigate<TViewModel>();
        }
    }
}
