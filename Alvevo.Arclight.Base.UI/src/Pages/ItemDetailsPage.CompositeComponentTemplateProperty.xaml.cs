/*
 * Builds the template for a composite component. A factory creates a vertical stack of labels and
 * layouts whose binding paths resolve against each item's binding context, so one template serves
 * every item shown.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class ItemDetailsPage : BaseContentPage<ItemDetailsViewModel>
    {
        /// <summary>
        /// The expression body means each read of this property constructs a new DataTemplate
        /// rather than reusing one instance.
        /// </summary>
        private DataTemplate CompositeComponentTemplate => new DataTemplate(() =>
        {
            var selectionNameLabel = new Label();
            selectionNameLabel.SetBinding(Label.TextProperty, "CompositeComponent.ComponentSelectionName");

            var requirementsMetIndicator = new Label();
            // Uses the same boolean path as the footer below, so both appear and hide together.
            requirementsMetIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsComponentMeetAllRequirements");

            var selectedProductsLabel = new Label();
            selectedProductsLabel.SetBinding(Label.TextProperty, "SelectedComponentProductsString");

            var requirementsList = new StackLayout();
            // BindableLayout creates this layout's children from the bound collection.
            requirementsList.SetBinding(BindableLayout.ItemsSourceProperty, "CompositeComponentRequirements");

            var requirementsMetFooter = new StackLayout();
            requirementsMetFooter.SetBinding(VisualElement.IsVisibleProperty, "IsComponentMeetAllRequirements");

            // The child order here sets the top-to-bottom display order.
            return new StackLayout
            {
                Children =
                {
                    selectionNameLabel,
                    requirementsMetIndicator,
                    selectedProductsLabel,
                    requirementsList,
                    requirementsMetFooter
                }
            };
        });
    }
}
