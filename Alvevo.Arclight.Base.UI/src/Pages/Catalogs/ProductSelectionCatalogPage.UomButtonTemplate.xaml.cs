/*
 * Builds the unit-of-measure buttons for the product selection catalog page in code instead of
 * XAML. Each item becomes a rounded SfButton that shows the item's Name. Tapping it runs the page
 * view model's SelectVariationCommand with the item as parameter. Colors and font come from page
 * resources first, then application resources. A trigger turns the button gray while the item is
 * not selected.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Catalogs;
using MvvmCross.Forms.Presenters.Attributes;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages.Catalogs
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductSelectionCatalogPage : BaseContentPage<ProductSelectionCatalogViewModel>
    {
        public ProductSelectionCatalogPage()
        {
            InitializeComponent();
        }

        private DataTemplate CreateUomButtonTemplate()
        {
            // The factory runs once per item, so each item gets its own button and trigger
            // instance.
            return new DataTemplate(CreateUomButton);
        }

        private SfButton CreateUomButton()
        {
            var button = new SfButton
            {
                Padding = new Thickness(0),
                AutomationId = "btnUOM",
                BackgroundColor = (Color)FindResource("BackgroundSuccessColor"),
                BorderColor = (Color)FindResource("DarkSuccessColor"),
                BorderWidth = 1,
                CornerRadius = new Thickness(30),
                FontFamily = (string)FindResource("Montserrat-SemiBold"),
                FontSize = 12,
                HasShadow = false,
                HeightRequest = 35,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = (Color)FindResource("DarkSuccessColor"),
                WidthRequest = 60
            };

            // The button's binding context is the item, so the command is looked up on the nearest
            // ancestor context of type ProductSelectionCatalogViewModel.
            button.SetBinding(SfButton.CommandProperty, new Binding(
                "SelectVariationCommand",
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ProductSelectionCatalogViewModel))));
            // Binding to "." passes the whole item as the command parameter.
            button.SetBinding(SfButton.CommandParameterProperty, new Binding("."));
            button.SetBinding(SfButton.TextProperty, new Binding(nameof(FilterOptionItemViewModel.Name)));

            // When the trigger stops matching, its setters are undone and the success colors set
            // above return.
            var notSelectedTrigger = new DataTrigger(typeof(SfButton))
            {
                Binding = new Binding("IsSelected"),
                Value = "False"
            };
            notSelectedTrigger.Setters.Add(new Setter { Property = SfButton.BackgroundColorProperty, Value = FindResource("Gray-100") });
            notSelectedTrigger.Setters.Add(new Setter { Property = SfButton.BorderColorProperty, Value = FindResource("Gray-100") });
            notSelectedTrigger.Setters.Add(new Setter { Property = SfButton.TextColorProperty, Value = FindResource("DarkGray") });
            button.Triggers.Add(notSelectedTrigger);

            return button;
        }

        /// <summary>
        /// Page resources take priority over application ones. A missing key yields null, and
        /// unboxing null in the (Color) casts above throws.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            object appValue = null;
            // With no application or no dictionary, appValue stays null.
            Application.Current?.Resources?.TryGetValue(key, out appValue);
            return appValue;
        }
    }
}
