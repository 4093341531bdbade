/*
 * Builds a zero-spacing vertical stack that creates one child per entry in the bound PackageItems
 * collection, using CreatePackageItemTemplate for each.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentTransferItemView : ContentView
    {
        private StackLayout CreatePackageItemsLayout()
        {
            var packageItemsLayout = new StackLayout
            {
                Spacing = 0
            };
            // The path resolves against the inherited BindingContext; nameof only supplies the
            // property name string.
            packageItemsLayout.SetBinding(BindableLayout.ItemsSourceProperty, nameof(LineItemViewModel.PackageItems));
            BindableLayout.SetItemTemplate(packageItemsLayout, new DataTemplate(CreatePackageItemTemplate));
            return packageItemsLayout;
        }
    }
}
