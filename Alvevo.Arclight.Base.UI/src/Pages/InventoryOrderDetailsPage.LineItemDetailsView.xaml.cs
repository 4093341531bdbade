/*
 * Builds a vertical stack showing a line item's remark and its package items. Every binding
 * resolves against the binding context the returned view inherits, so that context must expose
 * Remark, HasRemark and PackageItems.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Syncfusion.XForms.Buttons;
using Syncfusion.SfPullToRefresh.XForms;
using Syncfusion.XForms.TabView;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class InventoryOrderDetailsPage : BaseContentPage<InventoryOrderDetailsViewModel>
    {
        private View CreateLineItemDetailsView()
        {
            var remarkLabel = new Label();
            remarkLabel.SetBinding(Label.TextProperty, nameof(LineItemViewModel.Remark));

            var remarkContainer = new StackLayout
            {
                Children = { remarkLabel }
            };
            // Binding to "." gives the container its parent's own binding context, so both paths
            // below resolve against the line item.
            remarkContainer.SetBinding(BindableObject.BindingContextProperty, ".");
            // The whole container, label included, is hidden whenever HasRemark is false.
            remarkContainer.SetBinding(VisualElement.IsVisibleProperty, nameof(LineItemViewModel.HasRemark));

            var packageItemsLayout = new StackLayout();
            // Each element of PackageItems becomes a child of this layout.
            packageItemsLayout.SetBinding(BindableLayout.ItemsSourceProperty, nameof(LineItemViewModel.PackageItems));

            return new StackLayout
            {
                Children =
                {
                    remarkContainer,
                    packageItemsLayout
                }
            };
        }
    }
}
