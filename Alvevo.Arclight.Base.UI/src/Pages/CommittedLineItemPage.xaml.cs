/*
 * Builds the detail page for one committed line item entirely in code: a header with the product
 * name, an image rotator, SKU and name, a price row with discount and total, and an optional
 * shipping list. Every binding path resolves against the view model set as BindingContext. The two
 * nested template classes create rotator pictures and shipment rows on demand, each holding the
 * page so it can look up styles. Styles, colours and thicknesses come from FindStaticResource.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Elements;
using Alvevo.Arclight.Base.UI.Resources;
using MvvmCross.Forms.Bindings;
using Syncfusion.SfRotator.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class CommittedLineItemPage : BaseContentPage<CommittedLineItemViewModel>
    {
        // The page itself under the name its XAML pages give it ("This"), set by InitializeComponent.
        CommittedLineItemPage This;

        public CommittedLineItemPage()
        {
            // Without this call the page has no content and This stays null.
            InitializeComponent();
        }

        // One picture of the images rotator (a WpImage).
        sealed class RotatorImageTemplate
        {
            internal CommittedLineItemPage root;

            internal object LoadDataTemplate()
            {
                var image = new Image { Aspect = Aspect.AspectFit };
                // Resolves against each element of the view model's Images collection, not the
                // page's view model.
                image.SetBinding(Image.SourceProperty, "Url");
                return image;
            }
        }

        // One shipment of the shipping details (a ShipmentDetailItemViewModel): its date and invoice.
        sealed class ShipmentDetailTemplate
        {
            internal CommittedLineItemPage root;

            /// <summary>
            /// Runs once per shipment item, so each row gets fresh labels; root must be set
            /// beforehand, since styles are looked up through it.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var dateLabel = new Label { Style = root.FindStaticResource<Style>("LabelMain") };
                dateLabel.SetBinding(Label.TextProperty, "DateInString");
                var invoiceLabel = new Label { Style = root.FindStaticResource<Style>("LabelSecondary") };
                invoiceLabel.SetBinding(Label.TextProperty, "InvoiceId");
                // Zero spacing keeps each invoice id directly under its date.
                return new StackLayout { Spacing = 0, Children = { dateLabel, invoiceLabel } };
            }
        }

        /// <summary>
        /// Builds the page in code; all bindings resolve against the view model set as
        /// BindingContext.
        /// </summary>
        private void InitializeComponent()
        {
            This = this;
            this.SetBinding(TitleProperty, "Title");
            SetValue(IsTopBarVisibleProperty, true);
            NavigationPage.SetHasNavigationBar(this, false);

            var headerTitleLabel = new Label
            {
                Style = FindStaticResource<Style>("HeaderTitleLeft")
            };
            headerTitleLabel.SetBinding(Label.TextProperty, "ProductDisplayName");

            var headerGrid = new Grid { RowSpacing = 0 };
            headerGrid.SetBinding(BindingContextProperty, new Binding("BindingContext.DataContext", source: this));
            headerGrid.Children.Add(headerTitleLabel);
            SetValue(TopBarContentProperty, headerGrid);

            var contentGrid = new Grid
            {
                RowSpacing = 0,
                Style = FindStaticResource<Style>("BaseGrid")
            };

            var mainLayout = new StackLayout { Spacing = 0 };

            var imagesRotator = new SfRotator
            {
                SelectedDotColor = FindStaticResource<Color>("PrimaryColor"),
                Style = FindStaticResource<Style>("SFRotatorImage"),
                ItemTemplate = new DataTemplate(new RotatorImageTemplate { root = this }.LoadDataTemplate)
            };
            imagesRotator.SetBinding(IsVisibleProperty, "IsImagesVisible");
            imagesRotator.SetBinding(SfRotator.ItemsSourceProperty, "Images");
            mainLayout.Children.Add(imagesRotator);

            var detailsLayout = new StackLayout
            {
                Margin = FindStaticResource<Thickness>("SpacingSize"),
                Spacing = 0
            };

            var skuLabel = new Label
            {
                FontSize = 12,
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 1,
                Style = FindStaticResource<Style>("LabelSecondary")
            };
            skuLabel.SetBinding(Label.TextProperty, "ProductSku");
            detailsLayout.Children.Add(skuLabel);

            var nameLabel = new Label
            {
                FontSize = 14,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 2,
                Style = FindStaticResource<Style>("LabelMain")
            };
            nameLabel.SetBinding(Label.TextProperty, "ProductDisplayName");
            detailsLayout.Children.Add(nameLabel);

            var priceLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            priceLayout.SetBinding(IsVisibleProperty, "ShouldShowPrices");

            var unitPriceLabel = new PriceLabel
            {
                Style = FindStaticResource<Style>("LabelProductPrice")
            };
            unitPriceLabel.SetBinding(PriceLabel.CurrencySymbolProperty, "CurrencySymbol");
            unitPriceLabel.SetBinding(PriceLabel.ShouldIncludeTaxProperty, "ShouldDisplayPriceInclusiveOfTax");
            unitPriceLabel.SetBinding(PriceLabel.TaxExclusivePriceProperty, "ProductUnitPrice");
            unitPriceLabel.SetBinding(PriceLabel.TaxInclusivePriceProperty, "ProductTaxInclusiveUnitPrice");
            var discountedTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("IsProductDiscounted"),
                Value = "True"
            };
            discountedTrigger.Setters.Add(new Setter
            {
                Property = Label.TextColorProperty,
                Value = FindStaticResource<Color>("DangerColor")
            });
            unitPriceLabel.Triggers.Add(discountedTrigger);
            priceLayout.Children.Add(unitPriceLabel);

            var discountLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center
            };
            discountLayout.SetBinding(IsVisibleProperty, "IsProductDiscounted");

            var regularPriceLabel = new PriceLabel
            {
                FontSize = 10,
                Style = FindStaticResource<Style>("LabelSecondary"),
                TextColor = FindStaticResource<Color>("Gray-500"),
                TextDecorations = TextDecorations.Strikethrough,
                VerticalTextAlignment = TextAlignment.Center
            };
            regularPriceLabel.SetBinding(PriceLabel.CurrencySymbolProperty, "CurrencySymbol");
            regularPriceLabel.SetBinding(PriceLabel.ShouldIncludeTaxProperty, "ShouldDisplayPriceInclusiveOfTax");
            regularPriceLabel.SetBinding(PriceLabel.TaxExclusivePriceProperty, "ProductRegularPrice");
            regularPriceLabel.SetBinding(PriceLabel.TaxInclusivePriceProperty, "ProductTaxInclusiveRegularPrice");
            discountLayout.Children.Add(regularPriceLabel);

            var discountPercentageSpan = new Span();
            discountPercentageSpan.SetBinding(Span.TextProperty, "ProductDiscountPercentage");
            var discountPercentageLabel = new Label
            {
                Style = FindStaticResource<Style>("LabelSecondary"),
                TextColor = FindStaticResource<Color>("DangerColor"),
                VerticalTextAlignment = TextAlignment.Center,
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        new Span { Text = "-" },
                        discountPercentageSpan,
                        new Span { Text = "%" }
                    }
                }
            };
            discountLayout.Children.Add(discountPercentageLabel);
            priceLayout.Children.Add(discountLayout);

            var quantityLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center
            };

            var quantityLabel = new Label
            {
                Style = FindStaticResource<Style>("LabelSecondary")
            };
            quantityLabel.SetBinding(Label.TextProperty, "Quantity");
            quantityLayout.Children.Add(quantityLabel);

            var attributeOptionLabel = new Label
            {
                Padding = new Thickness(5, 0, 0, 0),
                Style = FindStaticResource<Style>("LabelSecondary")
            };
            attributeOptionLabel.SetBinding(IsVisibleProperty, "IsAttributeOptionVisible");
            attributeOptionLabel.SetBinding(Label.TextProperty, "ProductSelectedAttributeOption");
            quantityLayout.Children.Add(attributeOptionLabel);

            var separatorLabel = new Label
            {
                Style = FindStaticResource<Style>("LabelSecondary"),
                Text = ": "
            };
            separatorLabel.SetBinding(IsVisibleProperty, "ShouldShowPrices");
            quantityLayout.Children.Add(separatorLabel);

            var totalLabel = new Label();
            totalLabel.SetValue(Bi.ndProperty, "Text Currency(Total, CurrencySymbol)");
            totalLabel.Style = FindStaticResource<Style>("LabelMain");
            totalLabel.SetBinding(IsVisibleProperty, "ShouldShowPrices");
            quantityLayout.Children.Add(totalLabel);

            priceLayout.Children.Add(quantityLayout);
            detailsLayout.Children.Add(priceLayout);

            var shippingLayout = new StackLayout();
            shippingLayout.SetBinding(IsVisibleProperty, "IsShippingInfoVisible");

            var shippingTitleLabel = new Label
            {
                Margin = new Thickness(0, 10),
                Style = FindStaticResource<Style>("LabelMain"),
                Text = (string)new TranslateExtension { Text = "ShippingDetails" }.ProvideValue(null)
            };
            shippingLayout.Children.Add(shippingTitleLabel);

            var shipmentDetailsLayout = new StackLayout();
            shipmentDetailsLayout.SetBinding(BindableLayout.ItemsSourceProperty, "ShipmentDetails");
            BindableLayout.SetItemTemplate(shipmentDetailsLayout, new DataTemplate(new ShipmentDetailTemplate { root = this }.LoadDataTemplate));
            shippingLayout.Children.Add(shipmentDetailsLayout);

            detailsLayout.Children.Add(shippingLayout);
            mainLayout.Children.Add(detailsLayout);
            contentGrid.Children.Add(mainLayout);

            Content = contentGrid;
        }

        /// <summary>
        /// Page-level resources win over application resources; a key missing from both throws, and
        /// a value of the wrong type fails the cast.
        /// </summary>
        private T FindStaticResource<T>(string key)
        {
            // A page with no resource dictionary falls through to the application lookup.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (T)value;
            return (T)Application.Current.Resources[key];
        }
    }
}
