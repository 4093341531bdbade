/*
 * Builds the create-or-update trip page entirely in code. Each control is a field created with the
 * page, and the constructor binds each one by property name to the view model, then nests the
 * controls into layouts. The bindings name view model members through nameof, so renaming those
 * members breaks the build instead of silently breaking a binding. The values still resolve
 * against whatever BindingContext the page has at run time. The popup holds the title, the dismiss
 * button, the search row and the driver combobox, so its single visibility binding hides or shows
 * all four together.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Syncfusion.XForms.ComboBox;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class CreateOrUpdateTripPage : BaseContentPage<CreateOrUpdateTripViewModel>
    {
        /// <summary>
        /// These fields are readonly and created with the page, so each control exists before the
        /// constructor binds or places it.
        /// </summary>
        private readonly Label SearchLabel = new Label();
        private readonly Button MenuButton = new Button { Text = "..." };
        private readonly ContentView MenuFlyout = new ContentView();
        private readonly ContentView Popup = new ContentView();
        private readonly Label TitleLabel = new Label();
        private readonly Button ShowPopupButton = new Button();
        private readonly Label DriverSelectedMessageLabel = new Label();
        private readonly Button SelectDateButton = new Button();
        private readonly Button CalendarOrDateButton = new Button();
        private readonly Button SubmitButton = new Button();
        private readonly Button DismissPopupButton = new Button();
        private readonly Button ClearButton = new Button();
        private readonly SfComboBox DriverCombobox = new SfComboBox();

        public CreateOrUpdateTripPage()
        {
            This = this;
            // SearchEntry is created here, before its binding and before searchRow uses it;
            // otherwise both would see a null entry.
            SearchEntry = new Entry();

            // Title feeds both this header label and TitleLabel inside the popup.
            SearchLabel.SetBinding(Label.TextProperty, nameof(CreateOrUpdateTripViewModel.Title));
            MenuButton.SetBinding(Button.CommandProperty, nameof(CreateOrUpdateTripViewModel.ShowMenuCommand));
            MenuFlyout.SetBinding(IsVisibleProperty, nameof(CreateOrUpdateTripViewModel.IsMenuVisible));
            Popup.SetBinding(IsVisibleProperty, nameof(CreateOrUpdateTripViewModel.IsPopupVisible));
            TitleLabel.SetBinding(Label.TextProperty, nameof(CreateOrUpdateTripViewModel.Title));
            ShowPopupButton.SetBinding(Button.CommandProperty, nameof(CreateOrUpdateTripViewModel.ShowPopupCommand));
            DriverSelectedMessageLabel.SetBinding(Label.TextProperty, nameof(CreateOrUpdateTripViewModel.SelectedDriverMessage));
            SelectDateButton.SetBinding(Button.CommandProperty, nameof(CreateOrUpdateTripViewModel.SelectDateCommand));
            CalendarOrDateButton.SetBinding(Button.TextProperty, nameof(CreateOrUpdateTripViewModel.DateString));
            SubmitButton.SetBinding(Button.CommandProperty, nameof(CreateOrUpdateTripViewModel.SubmitCommand));
            DismissPopupButton.SetBinding(Button.CommandProperty, nameof(CreateOrUpdateTripViewModel.DismissPopupCommand));
            // ClearButton gets two bindings, one for visibility and one for its command. They
            // target separate properties, so neither replaces the other.
            ClearButton.SetBinding(IsVisibleProperty, nameof(CreateOrUpdateTripViewModel.IsClearButtonVisible));
            ClearButton.SetBinding(Button.CommandProperty, nameof(CreateOrUpdateTripViewModel.ClearCommand));
            SearchEntry.SetBinding(Entry.TextProperty, nameof(CreateOrUpdateTripViewModel.SearchText));
            DriverCombobox.SetBinding(SfComboBox.DataSourceProperty, nameof(CreateOrUpdateTripViewModel.FilteredDriverItems));
            DriverCombobox.SetBinding(SfComboBox.SelectedItemProperty, nameof(CreateOrUpdateTripViewModel.SelectedDriver));

            var header = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { SearchLabel, MenuButton }
            };

            var searchRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { SearchEntry, ClearButton }
            };
            // FillAndExpand lets the entry take the row's spare width, which leaves the clear
            // button at the end of the row.
            SearchEntry.HorizontalOptions = LayoutOptions.FillAndExpand;

            Popup.Content = new StackLayout
            {
                Children = { TitleLabel, DismissPopupButton, searchRow, DriverCombobox }
            };

            // The outer stack is vertical, so Popup appears as the last item below the other
            // controls, not over them.
            Content = new StackLayout
            {
                Children =
                {
                    header,
                    MenuFlyout,
                    ShowPopupButton,
                    DriverSelectedMessageLabel,
                    SelectDateButton,
                    CalendarOrDateButton,
                    SubmitButton,
                    Popup
                }
            };
        }
    }
}
