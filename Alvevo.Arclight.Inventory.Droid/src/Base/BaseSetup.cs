using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Droid.Services;
using Alvevo.SharedLibrary.Services;
using MvvmCross;
using MvvmCross.Forms.Platforms.Android.Core;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Droid
{
    /// <summary>
    /// Android setup shared by the apps: the Core app, the shared Forms app, and the Android
    /// implementations of the Core interfaces. An app's Setup registers its own services first and
    /// then calls base.InitializeFirstChance(); what it registered is kept.
    /// </summary>
    public class BaseSetup : MvxFormsAndroidSetup<Core.App, UI.App>
    {
        protected override void InitializeFirstChance()
        {
            RegisterIocContainer();
            RegisterDependencyServices();
            base.InitializeFirstChance();
        }

        /// <summary>
        /// Services the view models take in their constructors. The barcode scanner subscriber is one
        /// instance, fed by the main activity's key input.
        /// </summary>
        private void RegisterIocContainer()
        {
            RegisterIfMissing<IDeviceService, DeviceService>();
            RegisterIfMissing<IAppStoreService, AppStoreService>();
            RegisterIfMissing<IExternalBarcodeScannerSubscriber, ExternalBarcodeScannerSubscriber>();
        }

        /// <summary>
        /// Services the shared code reaches through DependencyService.Get.
        /// </summary>
        private void RegisterDependencyServices()
        {
            DependencyService.Register<IFcmGetTokenService, FcmGetTokenService>();
            DependencyService.Register<IBluetoothConnectPermissionService, BluetoothConnectPermissionService>();
            DependencyService.Register<IGpsDependencyService, GpsDependencyService>();
            DependencyService.Register<IDownloadPath, DownloadPath>();
            DependencyService.Register<IExport, Export>();
            DependencyService.Register<Core.MOLPayExtension, MOLPayExtensionService>();
        }

        private static void RegisterIfMissing<TInterface, TImplementation>()
            where TInterface : class
            where TImplementation : class, TInterface
        {
            if (!Mvx.IoCProvider.CanResolve<TInterface>())
            {
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<TInterface, TImplementation>();
            }
        }
    }
}
