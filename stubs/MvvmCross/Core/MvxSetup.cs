// Stand-in for MvvmCross (not served here): the platform-neutral setup. Initialize runs once per
// process: IoC container, main-thread dispatcher, messenger, view-model loader, presenter and
// navigation service; then InitializeFirstChance (the platform's registrations), the Core app
// (created once, registered as IMvxApplication, Initialize - which registers the app start), and
// InitializeLastChance. StartAsync then runs the registered IMvxAppStart.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross.Base;
using MvvmCross.Exceptions;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Core
{
    public abstract class MvxSetup
    {
        private static readonly object InstanceGate = new object();
        private readonly object _gate = new object();

        /// <summary>The setup of this process (the first one created through EnsureInitialized).</summary>
        public static MvxSetup Instance { get; private set; }

        /// <summary>Creates the setup of this type once per process and initializes it; later calls return that one.</summary>
        public static MvxSetup EnsureInitialized(Type setupType)
        {
            MvxSetup setup;
            lock (InstanceGate)
            {
                if (Instance == null)
                    Instance = (MvxSetup)Activator.CreateInstance(setupType);
                setup = Instance;
            }
            setup.Initialize();
            return setup;
        }

        public static TSetup EnsureInitialized<TSetup>() where TSetup : MvxSetup, new()
        {
            return (TSetup)EnsureInitialized(typeof(TSetup));
        }

        public bool IsInitialized { get; private set; }

        /// <summary>The Core application, created once by Initialize.</summary>
        public IMvxApplication Application { get; private set; }

        public void Initialize()
        {
            lock (_gate)
            {
                if (IsInitialized)
                    return;
                var ioc = Mvx.IoCProvider;
                ioc.RegisterSingleton<IMvxIoCProvider>(ioc);
                ioc.RegisterSingleton<IMvxMainThreadAsyncDispatcher>(CreateMainThreadDispatcher());
                ioc.LazyConstructAndRegisterSingleton<IMvxMessenger, MvxMessengerHub>();
                var loader = new MvxDefaultViewModelLoader();
                ioc.RegisterSingleton<IMvxViewModelLoader>(loader);
                var presenter = CreateViewPresenter();
                ioc.RegisterSingleton<IMvxViewPresenter>(presenter);
                ioc.RegisterSingleton<IMvxNavigationService>(new MvxNavigationService(presenter, loader));

                InitializeFirstChance();

                Application = CreateApp();
                ioc.RegisterSingleton<IMvxApplication>(Application);
                Application.Initialize();

                InitializeLastChance();
                IsInitialized = true;
            }
        }

        /// <summary>Runs the app start the Core app registered (once; later calls do nothing).</summary>
        public Task StartAsync(object hint = null)
        {
            if (!Mvx.IoCProvider.TryResolve(out IMvxAppStart appStart))
                throw new MvxException("No app start registered: call RegisterAppStart or RegisterCustomAppStart in the App's Initialize");
            return appStart.StartAsync(hint);
        }

        /// <summary>Before the Core app is created: the platform's own registrations.</summary>
        protected virtual void InitializeFirstChance()
        {
        }

        /// <summary>After the Core app's Initialize.</summary>
        protected virtual void InitializeLastChance()
        {
        }

        protected abstract IMvxApplication CreateApp();

        protected abstract IMvxViewPresenter CreateViewPresenter();

        protected virtual IMvxMainThreadAsyncDispatcher CreateMainThreadDispatcher() => new MvxMainThreadAsyncDispatcher();

        /// <summary>The creatable types of the setup's own (the platform project's) assembly.</summary>
        protected IEnumerable<Type> CreatableTypes() => GetType().Assembly.CreatableTypes();
    }
}
