/*
 * Builds the page in code as a five-row grid of header, quantity, requirements, list and footer,
 * all bound to view-model properties.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectCompositeComponentsPage : BaseContentPage<SelectCompositeComponentsViewModel>
    {
        private BaseContentPage<SelectCompositeComponentsViewModel> This;
        private SfListView SelectCompositeComponentsViewModel;

        public SelectCompositeComponentsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The busy indicator and popup are added last so they draw above the list and other rows.
        /// </summary>
        private void InitializeComponent()
        {
            This = this;
            this.SetBinding(TitleProperty, "Title");

            var popupContent = new ContentView();
            popupContent.SetBinding(BindingContextProperty, "SelectedUserItemViewModel");

            var popupView = new ContentView
            {
                Content = popupContent,
                BackgroundColor = Color.FromRgba(0, 0, 0, 0.4)
            };
            popupView.SetBinding(IsVisibleProperty, "IsPopupVisible", BindingMode.TwoWay);

            var titleLabel = new Label { FontAttributes = FontAttributes.Bold };
            titleLabel.SetBinding(Label.TextProperty, "Title");

            var headerTap = new TapGestureRecognizer();
            headerTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "SelectedUserItemViewModel");
            headerTap.SetBinding(TapGestureRecognizer.CommandProperty, "ShowPopupCommand");

            var header = new StackLayout { Padding = new Thickness(10) };
            header.Children.Add(titleLabel);
            header.GestureRecognizers.Add(headerTap);

            var busyIndicator = new ActivityIndicator();
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy", BindingMode.TwoWay);
            busyIndicator.SetBinding(IsVisibleProperty, "IsBusy");

            var minQuantityLabel = new Label();
            minQuantityLabel.SetBinding(IsVisibleProperty, "HasFreeItemQuantity");
            minQuantityLabel.SetBinding(Label.TextProperty, "FlexiComboDealMinQuantity", BindingMode.TwoWay, stringFormat: "{0}");

            var itemCountLabel = new Label();
            itemCountLabel.SetBinding(IsVisibleProperty, "HasFreeItemQuantity");
            itemCountLabel.SetBinding(Label.TextProperty, "ItemCount", stringFormat: "{0:0.##}");

            var quantitySection = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(10, 0) };
            quantitySection.SetBinding(IsVisibleProperty, "IsFlexiFreeComponent");
            quantitySection.Children.Add(minQuantityLabel);
            quantitySection.Children.Add(itemCountLabel);

            SelectCompositeComponentsViewModel = new SfListView();
            SelectCompositeComponentsViewModel.SetBinding(SfListView.ItemsSourceProperty, "Items", BindingMode.TwoWay);

            var eligibleSpan = new Span();
            eligibleSpan.SetBinding(Span.TextProperty, "EligibleRequirementsCount", stringFormat: "{0}");
            var totalSpan = new Span();
            totalSpan.SetBinding(Span.TextProperty, "RequirementsTotalCount", stringFormat: "/{0}");

            var requirementsCountLabel = new Label
            {
                FormattedText = new FormattedString { Spans = { eligibleSpan, totalSpan } }
            };
            requirementsCountLabel.SetBinding(IsVisibleProperty, "IsFlexiFreeComponent");

            var requirementsList = new StackLayout();
            requirementsList.SetBinding(BindableLayout.ItemsSourceProperty, "CompositeComponentRequirements", BindingMode.TwoWay);

            var requirementsSection = new StackLayout { Padding = new Thickness(10, 0) };
            requirementsSection.SetBinding(IsVisibleProperty, "HasRequirements");
            requirementsSection.Children.Add(requirementsCountLabel);
            requirementsSection.Children.Add(requirementsList);

            var currencySpan = new Span();
            currencySpan.SetBinding(Span.TextProperty, "CurrencySymbol", BindingMode.TwoWay);
            var priceSpan = new Span();
            priceSpan.SetBinding(Span.TextProperty, "TotalPriceOfSelectedProducts", stringFormat: " {0:N2}");

            var priceLabel = new Label
            {
                FormattedText = new FormattedString { Spans = { currencySpan, priceSpan } },
                VerticalOptions = LayoutOptions.Center
            };
            priceLabel.SetBinding(IsVisibleProperty, "CanViewPrice");

            var confirmButton = new Button { HorizontalOptions = LayoutOptions.EndAndExpand };
            confirmButton.SetBinding(Button.CommandProperty, "ConfirmCommand");
            confirmButton.SetBinding(Button.TextProperty, "ConfirmString", BindingMode.TwoWay);
            confirmButton.SetBinding(Button.CommandParameterProperty, "SelectedUserItemViewModel");

            var footer = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(10) };
            footer.Children.Add(priceLabel);
            footer.Children.Add(confirmButton);

            var mainLayout = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            mainLayout.Children.Add(header, 0, 0);
            mainLayout.Children.Add(quantitySection, 0, 1);
            mainLayout.Children.Add(requirementsSection, 0, 2);
            mainLayout.Children.Add(SelectCompositeComponentsViewModel, 0, 3);
            mainLayout.Children.Add(footer, 0, 4);
            mainLayout.Children.Add(busyIndicator, 0, 3);
            mainLayout.Children.Add(popupView, 0, 0);
            Grid.SetRowSpan(popupView, 5);

            Content = mainLayout;
        }
    }
}
