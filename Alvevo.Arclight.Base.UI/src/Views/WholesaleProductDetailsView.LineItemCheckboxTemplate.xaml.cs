/*
 * Builds the template that renders each wholesale line item as a checkbox, whose checked state is
 * bound to the item's IsSelected and whose text is bound to its AttributeOption. The checkbox
 * style is looked up by key, first in the view's own resources and then in the application's
 * resources.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.UI.Resources;

using Syncfusion.XForms.Buttons;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views
{
    public partial class WholesaleProductDetailsView : BaseContentView<WholesaleProductDetailsItemViewModel>
    {
        private DataTemplate CreateLineItemCheckboxTemplate()
        {
            // The factory runs once for each checkbox the template creates, so each one gets its
            // own bindings and its own StateChanged subscription.
            return new DataTemplate(() =>
            {
                var checkBox = new SfCheckBox();
                checkBox.SetBinding(ToggleButton.IsCheckedProperty, nameof(WholesaleLineItemViewModel.IsSelected));
                checkBox.StateChanged += CheckboxLineItemStateChanged;
                checkBox.Style = FindStyle("CheckboxSKU");
                checkBox.SetBinding(ToggleButton.TextProperty, nameof(WholesaleLineItemViewModel.AttributeOption));
                return checkBox;
            });
        }

        private Style FindStyle(string key)
        {
            // Checking the view's resources first lets a local "CheckboxSKU" override an
            // application-wide one. If the key holds a value that is not a Style, `as` returns
            // null.
            if (Resources != null && Resources.TryGetValue(key, out var localStyle))
                return localStyle as Style;

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appStyle))
                return appStyle as Style;

            // This is reached when neither dictionary holds the key.
            return null;
        }
    }
}
