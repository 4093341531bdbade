/*
 * Builds in code the view for one delivery address row: a disabled radio button beside company and
 * address labels, with a separator below. Styles and spacing are looked up by key through
 * FindStaticResource, which checks the page's resources first, then the application's, and throws
 * if neither has the key.
 */
using System.Collections.Generic;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class SelectDeliveryAddressPage : BaseContentPage<SelectDeliveryAddressViewModel>
	{
        private View CreateDeliveryAddressItemView()
        {
            var radioButton = new SfRadioButton();
            var companyLabel = new Label();
            var addressLabel = new Label();
            var textLayout = new StackLayout();
            var rowLayout = new StackLayout();
            var separator = new BoxView();
            var root = new StackLayout();

            // A name scope on the root registers the radio button as "radioButton", so it can be
            // found by that name within this row; StyleId gets the same name only when it is still
            // unset.
            var nameScope = new NameScope();
            NameScope.SetNameScope(root, nameScope);
            ((INameScope)nameScope).RegisterName("radioButton", radioButton);
            if (radioButton.StyleId == null)
                radioButton.StyleId = "radioButton";

            root.Orientation = StackOrientation.Vertical;

            rowLayout.Padding = (Thickness)FindStaticResource("SpacingSize");
            rowLayout.Orientation = StackOrientation.Horizontal;

            radioButton.AutomationId = "radioBtnSelectShippingAddress";
            radioButton.SetValue(ToggleButton.PaddingProperty, new Thickness(12, 0));
            // The row starts unchecked, and since the button is disabled, tapping it does not
            // toggle it directly.
            radioButton.SetValue(ToggleButton.IsCheckedProperty, (bool?)false);
            radioButton.IsEnabled = false;
            rowLayout.Children.Add(radioButton);

            textLayout.Orientation = StackOrientation.Vertical;

            companyLabel.FontSize = 14;
            companyLabel.Style = (Style)FindStaticResource("LabelMain");
            // The binding paths name DeliveryAddressItemViewModel properties, and they resolve
            // against whatever BindingContext the row receives.
            companyLabel.SetBinding(Label.TextProperty, nameof(DeliveryAddressItemViewModel.Company));
            textLayout.Children.Add(companyLabel);

            addressLabel.Style = (Style)FindStaticResource("LabelSecondary");
            addressLabel.SetBinding(Label.TextProperty, nameof(DeliveryAddressItemViewModel.FullAddressString));
            textLayout.Children.Add(addressLabel);

            rowLayout.Children.Add(textLayout);
            root.Children.Add(rowLayout);

            separator.Margin = new Thickness(16, 0);
            separator.Style = (Style)FindStaticResource("Separator");
            root.Children.Add(separator);

            return root;
        }

        private object FindStaticResource(string key)
        {
            // When both dictionaries define the key, the page's value wins over the application's.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            // A missing key fails while the row is being built, rather than leaving the view
            // unstyled.
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }
    }
}
