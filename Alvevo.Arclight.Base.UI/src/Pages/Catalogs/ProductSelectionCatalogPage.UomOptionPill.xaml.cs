/*
 * Builds the pill-shaped button that represents one option item on the product selection catalog
 * page. Each button shows the item's name, switches from success colors to gray when the item's
 * IsSelected is false, and sends the item itself to the page view model's SelectVariationCommand
 * when tapped.
 */
using MvvmCross.Forms.Presenters.Attributes;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.ViewModels.Catalogs;
using Alvevo.Arclight.Base.Core.ItemViewModels;

namespace Alvevo.Arclight.Base.UI.Pages.Catalogs
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class ProductSelectionCatalogPage : BaseContentPage<ProductSelectionCatalogViewModel>
    {
        public ProductSelectionCatalogPage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Creates a new, unshared button on every call, so it can act as a DataTemplate factory.
        /// The indexed resource lookups throw if a key is absent from the application resources,
        /// and the casts throw if a resource has another type.
        /// </summary>
        private object LoadDataTemplate()
        {
            var button = new SfButton
            {
                Padding = new Thickness(0),
                BackgroundColor = (Color)Application.Current.Resources["BackgroundSuccessColor"],
                BorderColor = (Color)Application.Current.Resources["DarkSuccessColor"],
                BorderWidth = 1,
                CornerRadius = new Thickness(30),
                FontFamily = (string)Application.Current.Resources["Montserrat-SemiBold"],
                FontSize = 12,
                HasShadow = false,
                HeightRequest = 35,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = (Color)Application.Current.Resources["DarkSuccessColor"],
                WidthRequest = 60,
                AutomationId = "btnUOM",
                Triggers =
                                        {
                                            new DataTrigger (typeof (SfButton))
                                            {
                                                // This binding has no source, so it reads IsSelected
                                                // from the item's binding context. While that value
                                                // matches, the setters below replace the success
                                                // colors. Otherwise the colors set above apply.
                                                Binding = new Binding
                                                {
                                                    Path = "IsSelected"
                                                },
                                                Value = "False",
                                                Setters =
                                                {
                                                    new Setter
                                                    {
                                                        // Setter values take the resource objects as they
                                                        // are, with no cast, unlike the initial properties
                                                        // above.
                                                        Property = SfButton.BackgroundColorProperty,
                                                        Value = Application.Current.Resources["Gray-100"]
                                                    },
                                                    new Setter
                                                    {
                                                        Property = SfButton.BorderColorProperty,
                                                        Value = Application.Current.Resources["Gray-100"]
                                                    },
                                                    new Setter
                                                    {
                                                        Property = SfButton.TextColorProperty,
                                                        Value = Application.Current.Resources["DarkGray"]
                                                    },
                                                }
                                            }
                                        }
            };
            // The button's own binding context is the item, so the command must come from the
            // first ancestor whose binding context is the page view model.
            button.SetBinding(SfButton.CommandProperty, new Binding
            {
                Source = new RelativeBindingSource(
                    RelativeBindingSourceMode.FindAncestorBindingContext,
                    typeof(ProductSelectionCatalogViewModel)),
                Path = "SelectVariationCommand"
            });
            // The "." path passes the whole item as the parameter, which tells the command which
            // option was tapped.
            button.SetBinding(SfButton.CommandParameterProperty, new Binding("."));
            // Using nameof keeps this path in step if the Name property is renamed.
            button.SetBinding(SfButton.TextProperty, new Binding(nameof(FilterOptionItemViewModel.Name)));
            return button;
        }
    }
}
