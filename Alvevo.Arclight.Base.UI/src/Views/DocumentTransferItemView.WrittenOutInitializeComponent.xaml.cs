/*
 * Builds the view's layout in code: a header with dismiss, title, fill-remaining and a cart badge,
 * a TransferItems list whose no-data panel a DataTrigger shows when the count is 0, and an
 * add-to-cart footer. Tap commands bind to the view's own command properties through source: this,
 * while the list, badge text and footer button bind to the BindingContext.
 */
using System.Reactive.Linq;
using FFImageLoading.Svg.Forms;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.BadgeView;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.UI.Resources;
using ReactiveUI;

namespace Alvevo.Arclight.Base.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentTransferItemView : ContentView
    {
        private DocumentTransferItemView This;
        public Syncfusion.XForms.BadgeView.SfBadgeView ButtonShoppingCart;
        public DocumentTransferItemView()
        {
            InitializeComponent();
        }

        private static T GetStaticResource<T>(string key)
        {
            // Throws InvalidCastException when the key holds another type and KeyNotFoundException
            // when it is absent, so resource keys and types must match the application dictionary.
            return (T)Application.Current.Resources[key];
        }

        private static string Translate(string key)
        {
            // The markup extension is called directly, with a null service provider, to get the
            // translated text.
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }

        /// <summary>
        /// Builds the whole layout in code; ButtonShoppingCart is assigned here, so it is null
        /// until the constructor runs.
        /// </summary>
        private void InitializeComponent()
        {
            This = this;

            var dismissTap = new TapGestureRecognizer();
            dismissTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("DismissCommand", source: this));
            dismissTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            var dismissLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                Style = GetStaticResource<Style>("IconFontArclight"),
                Text = "\uE85D"
            };
            Grid.SetColumn(dismissLabel, 0);
            dismissLabel.GestureRecognizers.Add(dismissTap);

            var titleLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };
            titleLabel.SetDynamicResource(Label.FontSizeProperty, "FontSizeSmall");
            titleLabel.Style = GetStaticResource<Style>("LabelSecondaryBold");
            titleLabel.Text = Translate("TransferItem");

            var fillRemainingTap = new TapGestureRecognizer();
            fillRemainingTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("FillInRemainingForTransferCommand", source: this));
            var fillRemainingLabel = new Label
            {
                AutomationId = "btnFillRemaining",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };
            fillRemainingLabel.SetDynamicResource(Label.FontSizeProperty, "FontSizeMicro");
            fillRemainingLabel.SetDynamicResource(Label.TextColorProperty, "ArcLightBlue");
            fillRemainingLabel.Style = GetStaticResource<Style>("LabelMain");
            fillRemainingLabel.Text = Translate("FillRemaining");
            fillRemainingLabel.GestureRecognizers.Add(fillRemainingTap);

            var headerStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { titleLabel, fillRemainingLabel }
            };
            Grid.SetColumn(headerStack, 1);

            var badgeSetting = new BadgeSetting
            {
                BackgroundColor = GetStaticResource<Color>("DarkSuccessColor"),
                BadgeAnimation = BadgeAnimation.Scale,
                BadgeType = BadgeType.None,
                FontFamily = GetStaticResource<string>("Montserrat-SemiBold"),
                FontSize = 10,
                Offset = new Point(-14, 2)
            };

            var cartTap = new TapGestureRecognizer();
            cartTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("GoToCartCommand", source: this));
            cartTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            var cartLabel = new Label
            {
                Style = GetStaticResource<Style>("IconFontArclight"),
                Text = "\uE83A"
            };
            cartLabel.GestureRecognizers.Add(cartTap);

            ButtonShoppingCart = new SfBadgeView
            {
                Padding = new Thickness(0, 0, 0, 8),
                AutomationId = "btnShoppingCart",
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = true,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 50,
                BadgeSettings = badgeSetting,
                Content = cartLabel
            };
            Grid.SetColumn(ButtonShoppingCart, 2);
            ButtonShoppingCart.SetBinding(SfBadgeView.BadgeTextProperty, new Binding("CartBadgeQuantity"));

            var headerGrid = new Grid
            {
                Margin = new Thickness(16, 0),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            headerGrid.Children.Add(dismissLabel);
            headerGrid.Children.Add(headerStack);
            headerGrid.Children.Add(ButtonShoppingCart);

            var headerSeparator = new BoxView
            {
                Style = GetStaticResource<Style>("Separator"),
                Margin = new Thickness(16, 8, 16, 0)
            };

            var transferItemsListView = new SfListView
            {
                AutoFitMode = AutoFitMode.DynamicHeight,
                AutomationId = "listViewSearchList",
                SelectionBackgroundColor = Color.Transparent,
                IsVisible = true,
                ItemTemplate = new DataTemplate(LoadDataTemplate)
            };
            transferItemsListView.SetBinding(SfListView.ItemsSourceProperty, new Binding("TransferItems"));

            var noDataImage = new SvgCachedImage
            {
                Margin = GetStaticResource<Thickness>("SpacingSize"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://Alvevo.Arclight.Base.UI.Resources.Images.UIAssets.bo_nodata.svg"),
                WidthRequest = 250
            };

            var noDataLabel = new Label
            {
                FontSize = 20,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Style = GetStaticResource<Style>("LabelMain"),
                Text = Translate("NoDataFound"),
                VerticalOptions = LayoutOptions.Start
            };

            var returnManuallyLabel = new Label
            {
                FontSize = 16,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Style = GetStaticResource<Style>("LabelSecondary"),
                Text = Translate("YouCanReturnItemManually"),
                VerticalOptions = LayoutOptions.Start
            };

            var bypassButton = new SfButton
            {
                AutomationId = "buttonBypassDocumentBinding",
                Margin = new Thickness(0, 8, 0, 0),
                TextColor = Color.White,
                CornerRadius = new Thickness(30),
                Text = Translate("BypassBinding"),
                Style = GetStaticResource<Style>("ButtonDanger")
            };
            bypassButton.SetDynamicResource(SfButton.BackgroundColorProperty, "DangerColor");

            var noDataStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 400,
                IsVisible = false,
                Children = { noDataImage, noDataLabel, returnManuallyLabel, bypassButton }
            };
            noDataStack.Triggers.Add(new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding("TransferItems.Count"),
                Value = 0,
                Setters = { new Setter { Property = VisualElement.IsVisibleProperty, Value = true } }
            });

            var contentStack = new StackLayout
            {
                Spacing = 0,
                Children = { headerGrid, headerSeparator, transferItemsListView, noDataStack }
            };
            Grid.SetRow(contentStack, 0);

            var footerSeparator = new BoxView
            {
                Margin = new Thickness(-16, 0, -16, 8),
                Style = GetStaticResource<Style>("Separator")
            };

            var addToCartButton = new SfButton
            {
                Margin = new Thickness(16, 0),
                AutomationId = "btnAddTransferItemToCart",
                CornerRadius = new Thickness(50),
                Style = GetStaticResource<Style>("MainButton"),
                Text = Translate("AddToCart")
            };
            addToCartButton.SetBinding(SfButton.CommandProperty, new Binding("AddToCartForTransferCommand"));

            var footerStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.End,
                Style = GetStaticResource<Style>("BaseStackLayout"),
                Children = { footerSeparator, addToCartButton }
            };
            Grid.SetRow(footerStack, 1);

            var rootGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            rootGrid.Children.Add(contentStack);
            rootGrid.Children.Add(footerStack);

            Margin = new Thickness(-16, 4);
            Content = rootGrid;
        }
    }
}
