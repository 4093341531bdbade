/*
 * Sets up a Xamarin.Forms page for editing a shipping address by binding its XAML controls to
 * properties of ShippingAddressViewModel in code. Each binding is a property-name path resolved
 * against the page's BindingContext, and nameof makes a renamed view-model property a compile
 * error.
 */
using Alvevo.Callalor.Base.Core.Resources;
using Alvevo.Callalor.Base.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Callalor.Base.UI.Pages
{
    [XamlFilePath("Pages/ShippingAddressPage.xaml")]
    public partial class ShippingAddressPage : BaseContentPage<ShippingAddressViewModel>
    {
        public ShippingAddressPage()
        {
            // Must run first: it creates the named controls from the XAML, which are null until
            // then.
            InitializeComponent();

            this.SetBinding(TitleProperty, nameof(ViewModel.Title));
            this.SetBinding(IsPopupVisibleProperty, nameof(ViewModel.IsPopupVisible));
            // The delete label is set once from resources, not bound.
            DeleteAddressButton.Text = AppResource.Delete;
            // The delete button is shown only when the view model allows deleting addresses.
            DeleteAddressButton.SetBinding(IsVisibleProperty, nameof(ViewModel.IsUserAllowedToDeleteShippingAddresses));
            DeleteAddressButton.SetBinding(Button.CommandProperty, nameof(ViewModel.DeleteAddressCommand));

            TxtbxLabel.SetBinding(Entry.TextProperty, nameof(ViewModel.Label));
            TxtbxFirstName.SetBinding(Entry.TextProperty, nameof(ViewModel.FirstName));
            TxtbxLastName.SetBinding(Entry.TextProperty, nameof(ViewModel.LastName));
            RegionPicker.SetBinding(Picker.ItemsSourceProperty, nameof(ViewModel.Regions));
            // Only the region picker's enabled state follows IsEditable.
            RegionPicker.SetBinding(IsEnabledProperty, nameof(ViewModel.IsEditable));
            RegionPicker.SetBinding(Picker.SelectedItemProperty, nameof(ViewModel.SelectedRegion));
            RegionPicker.SetBinding(Picker.SelectedItemProperty, nameof(ViewModel.SelectedRegion));
            RegionPicker.SetBinding(IsEnabledProperty, nameof(ViewModel.IsEditable));
            TxtbxPhone.SetBinding(Entry.TextProperty, nameof(ViewModel.PhoneNumber));
            TxtbxEmail.SetBinding(Entry.TextProperty, nameof(ViewModel.Email));
            TxtbxAddress1.SetBinding(Entry.TextProperty, nameof(ViewModel.StreetAddressLine1));
            TxtbxAddress2.SetBinding(Entry.TextProperty, nameof(ViewModel.StreetAddressLine2));
            // The country and state pickers have no IsEnabled binding, so they stay enabled
            // whatever IsEditable is.
            CountryPicker.SetBinding(Picker.ItemsSourceProperty, nameof(ViewModel.Countries));
            CountryPicker.SetBinding(Picker.SelectedItemProperty, nameof(ViewModel.SelectedCountry));
            StatePicker.SetBinding(Picker.ItemsSourceProperty, nameof(ViewModel.States));
            StatePicker.SetBinding(Picker.SelectedItemProperty, nameof(ViewModel.SelectedState));
            TxtbxCity.SetBinding(Entry.TextProperty, nameof(ViewModel.City));
            TxtbxPostalCode.SetBinding(Entry.TextProperty, nameof(ViewModel.Postcode));
            // Both the caption and the command come from the view model, so this one button always
            // runs SaveAddressCommand.
            BtnAction.SetBinding(Button.TextProperty, nameof(ViewModel.ActionButtonLabel));
            BtnAction.SetBinding(Button.CommandProperty, nameof(ViewModel.SaveAddressCommand));
        }
    }
}
