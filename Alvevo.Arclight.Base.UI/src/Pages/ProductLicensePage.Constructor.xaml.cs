/*
 * Builds the license page by loading its compiled XAML, then resolving its view model from the
 * MvvmCross IoC container and making that view model the binding source.
 */
namespace Alvevo.Arclight.Base.UI.Pages
{
    using Alvevo.Arclight.Base.Core.ResourcesFiles;
    using Alvevo.Arclight.Base.Core.ViewModels;
    using Alvevo.Arclight.Base.UI.Behavior;

    using MvvmCross;
    using MvvmCross.Forms.Presenters.Attributes;

    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxContentPagePresentation(WrapInNavigationPage = false, NoHistory = true, Animated = false)]
    public partial class ProductLicensePage : BaseContentPage<ProductLicenseViewModel>
    {
        public ProductLicensePage()
        {
            this.InitializeComponent();
            this.This = this;
            this.ViewModel = Mvx.IoCProvider.Resolve<ProductLicenseViewModel>();
            // Runs after the view model is resolved, so the XAML bindings attach to that instance.
            this.BindingContext = this.ViewModel;
        }
    }
}
