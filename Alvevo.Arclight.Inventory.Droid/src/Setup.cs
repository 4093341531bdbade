/*
 * MvvmCross setup for the Android app, which registers service types before the base first-chance
 * initialization runs.
 */
using Alvevo.Arclight.Base.Droid;
using MvvmCross;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Forms.Platforms.Android.Presenters;
using MvvmCross.IoC;
using MvvmCross.ViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Inventory.Droid
{
    public class Setup : BaseSetup
    {
        protected override void InitializeFirstChance()
        {
            RegisterIocContainer();
            base.InitializeFirstChance();
        }

        private void RegisterIocContainer()
        {
            // Each creatable type whose name ends in Service is registered under its interfaces as
            // one shared instance, created on first resolve.
            CreatableTypes()
               .EndingWith("Service")
               .AsInterfaces()
               .RegisterAsLazySingleton();
        }
    }
}
