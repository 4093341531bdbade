/*
 * Sets up the MvvmCross application. Initialize first fills the IoC container, by name suffix
 * across two assemblies plus explicit plugin and Xamarin.Essentials mappings. It then runs the
 * steps that resolve from the container: database setup, version tracking, culture from the
 * session and App Center, and registers the custom app start last. The image loader is configured
 * eagerly during registration, while most other services are built on first resolve.
 */
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.SharedLibrary.Services;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.ViewModels;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Reflection;
using Acr.UserDialogs;
using FFImageLoading;
using FFImageLoading.Config;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Humanizer;
using System.Globalization;
using System.Runtime.CompilerServices;
using Badge.Plugin.Abstractions;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;
using Xamarin.Essentials.Implementation;
using Plugin.BLE.Abstractions.Contracts;
using Microsoft.AppCenter;
using Plugin.BLE;
using Plugin.Media;

namespace Alvevo.Arclight.Base.Core
{
    public class App
   : MvxApplication<object>
    {
        public override object Startup(object parameter)
        {
            return base.Startup(parameter);
        }
        public override void Initialize()
        {
            // Must come first, because the database, culture and App Center steps resolve their
            // services from the container.
            RegisterIocContainer();
            InitializeDatabase();
            StartTrackingAppVersion();
            RegisterAppDefaultCulture();
            RegisterAppCenter();

            RegisterCustomAppStart<AppStart>();
        }

        void RegisterAppCenter()
        {
            var appConfig = Mvx.IoCProvider.Resolve<IAppConfigurationService>();
          
            // The key comes from the configuration service; Analytics and Crashes are the App
            // Center modules enabled.
            AppCenter.Start(appConfig.AppCenterKey, typeof(Microsoft.AppCenter.Analytics.Analytics), typeof(Microsoft.AppCenter.Crashes.Crashes));
        }

        void StartTrackingAppVersion()
        {
            // Records the current version and build so later VersionTracking reads can tell first
            // launches from upgrades.
            Xamarin.Essentials.VersionTracking.Track();
        }

        void RegisterIocContainer()
        {
            var x = new List<String>();
            x.Add("Executor");
            x.Add("Service");
            x.Add("Repository");
            x.Add("Manager");
            x.Add("Factory");
            x.Add("Provider");

            foreach (var r in x)
            {
                // Registers every creatable type in the assembly holding DatabaseService whose
                // name ends with the suffix, under each interface it implements, built once on
                // first resolve; for example a FooService implementing IFooService becomes
                // resolvable as IFooService.
                Assembly
                    .GetAssembly(typeof(DatabaseService))
                    .CreatableTypes()
                    .EndingWith(r)
                    .AsInterfaces()
                    .RegisterAsLazySingleton();


                // Same scan over this application's own assembly, with the same suffix rule.
                CreatableTypes()
                  .EndingWith(r)
                  .AsInterfaces()
                  .RegisterAsLazySingleton();
            }

            #region Native Objects

            // Registered through factories, so each plugin's Current or Instance property is read
            // when the interface is first resolved, not here.
            Mvx.IoCProvider.RegisterSingleton<IMedia>(() => CrossMedia.Current);
            Mvx.IoCProvider.RegisterSingleton<IUserDialogs>(() => UserDialogs.Instance);
            Mvx.IoCProvider.RegisterSingleton<IAdapter>(() => Plugin.BLE.CrossBluetoothLE.Current.Adapter);
            Mvx.IoCProvider.RegisterSingleton<IImageService>(() => FFImageLoading.ImageService.Instance);
        
            Mvx.IoCProvider.RegisterSingleton<IBadge>(() => Badge.Plugin.CrossBadge.Current);

            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<Services.IBarcodeScannerService, Services.ZxingBarcodeScannerService>();
            // Follows the plain IImageService registration above, so the configured instance from
            // GetInitializedImageService is the one registered last.
            RegisterFfImageService();
            RegisterXamarinEssentialServices();
            #endregion
        }
        void RegisterXamarinEssentialServices()
        {
            // Maps each Xamarin.Essentials interface to its implementation so it can be resolved
            // like any other service.
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IVersionTracking, VersionTrackingImplementation>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IEmail, EmailImplementation>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IPhoneDialer, PhoneDialerImplementation>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IPreferences, PreferencesImplementation>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IGeolocation, GeolocationImplementation>();

            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IShare, ShareImplementation>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IDeviceDisplay, DeviceDisplayImplementation>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IConnectivity, ConnectivityImplementation>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMainThread, MainThreadImplementation>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IPermissions, PermissionsImplementation>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IFlashlight, FlashlightImplementation>();

            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IDeviceInfo, DeviceInfoImplementation>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IBrowser>(() => new BrowserImplementation());
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IClipboard>(() => new ClipboardImplementation());
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ILauncher>(()=>new LauncherImplementation());

        }


        static void RegisterFfImageService()
        {
            // GetInitializedImageService runs now, so the loader is configured during registration
            // rather than on first resolve.
            var imageService = GetInitializedImageService();
            Mvx.IoCProvider.RegisterSingleton(() => imageService);
        }

        static IImageService GetInitializedImageService()
        {
            var handler = new HttpClient();
            // The disk cache lasts seven days; the memory cache is capped at 256 × 1024 × 1024 =
            // 268,435,456 bytes and cleared on out-of-memory.
            var config = new Configuration
            {
                ClearMemoryCacheOnOutOfMemory = true,
                DiskCacheDuration = TimeSpan.FromDays(7),
                MaxMemoryCacheSize = 256 * 1024 * 1024, //256 MB https://github.com/luberda-molinet/FFImageLoading/wiki/Configuration
                HttpClient = handler
            };
            var imageService = FFImageLoading.ImageService.Instance;
            imageService.Initialize(config);
            return imageService;
        }

        void RegisterAppDefaultCulture()
        {
            // The session's culture name drives formatting and localized resources; a null or
            // unrecognized name makes this constructor throw, ending Initialize before App Center
            // starts.
            var cultureInfo = new CultureInfo(Mvx.IoCProvider.Resolve<ISessionService>().LanguageCulture);
            System.Threading.Thread.CurrentThread.CurrentCulture = cultureInfo;
            System.Threading.Thread.CurrentThread.CurrentUICulture = cultureInfo;
            // Setting the defaults as well makes threads started later use the same culture.
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = cultureInfo;
            System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = cultureInfo;
        }

        /// <summary>
        /// Warning: Never put any reference to database at this class
        /// </summary>
        void InitializeDatabase()
        {
            var databaseService = Mvx.IoCProvider.Resolve<IDatabaseService>();

            //Step1: Local database
            var localAssembly = GetType().Assembly;

            // GetType() gives the runtime type, so a subclass of App in another assembly passes
            // that assembly instead.
            List<Assembly> assemblies = new List<Assembly>
            {
                localAssembly,
            };

            databaseService.Initialize(assemblies);
        }
    }
}
