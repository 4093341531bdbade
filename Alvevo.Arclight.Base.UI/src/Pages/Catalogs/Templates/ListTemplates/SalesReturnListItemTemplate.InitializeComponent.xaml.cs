/*
 * Builds in code one catalog row for a sales-return item, with an image column and a details
 * column whose labels bind by property name to the row's binding context. Two static helpers build
 * the repeated parts: price labels pairing currency symbol with amount, and triggers that hide a
 * view while a bound value equals a given one.
 */
using System;

using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels;

namespace Alvevo.Arclight.Base.UI.Pages.Catalogs.Templates.ListTemplates
{
    public partial class SalesReturnListItemTemplate : ContentView
    {
        public SalesReturnListItemTemplate()
        {
            InitializeComponent();
            this.BindingContextChanged += SalesReturnListItemTemplate_BindingContextChanged;
        }

        private void SalesReturnListItemTemplate_BindingContextChanged(object sender, EventArgs e)
        {
            // A reused row shows other lines for its new item (the hide triggers), so it is measured again.
            InvalidateMeasure();
        }

        private void InitializeComponent()
        {
            var productImage = new Image { Aspect = Aspect.AspectFit, WidthRequest = 60, HeightRequest = 60 };
            productImage.SetBinding(Image.SourceProperty, nameof(CatalogSalesReturnItemViewModel.ImageUrl));
            productImage.Triggers.Add(HideWhen(nameof(CatalogSalesReturnItemViewModel.ImageUrl), null));

            var nameLabel = new Label { FontAttributes = FontAttributes.Bold };
            nameLabel.SetBinding(Label.TextProperty, nameof(CatalogSalesReturnItemViewModel.DisplayName));

            var skuLabel = new Label { FontSize = 12 };
            skuLabel.SetBinding(Label.TextProperty, nameof(CatalogSalesReturnItemViewModel.ProductSku));
            skuLabel.Triggers.Add(HideWhen(nameof(CatalogSalesReturnItemViewModel.ProductSku), null));

            var barcodeLabel = new Label { FontSize = 12 };
            barcodeLabel.SetBinding(Label.TextProperty, nameof(CatalogSalesReturnItemViewModel.Barcode));
            barcodeLabel.Triggers.Add(HideWhen(nameof(CatalogSalesReturnItemViewModel.Barcode), null));

            var unitPriceLabel = CreatePriceLabel(nameof(CatalogSalesReturnItemViewModel.ProductUnitPrice));
            unitPriceLabel.Triggers.Add(HideWhen(nameof(CatalogSalesReturnItemViewModel.ShouldDisplayPriceInclusiveOfTax), true));

            var taxInclusiveUnitPriceLabel = CreatePriceLabel(nameof(CatalogSalesReturnItemViewModel.ProductTaxInclusiveUnitPrice));
            taxInclusiveUnitPriceLabel.SetBinding(IsVisibleProperty, nameof(CatalogSalesReturnItemViewModel.ShouldDisplayPriceInclusiveOfTax));

            var editPriceButton = new Button { Text = "Edit", Padding = 0 };
            editPriceButton.SetBinding(IsVisibleProperty, nameof(CatalogSalesReturnItemViewModel.CanEditPrice));
            editPriceButton.SetBinding(Button.CommandProperty, nameof(CatalogSalesReturnItemViewModel.EditUnitPriceCommand));

            var priceLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { unitPriceLabel, taxInclusiveUnitPriceLabel, editPriceButton }
            };
            var editPriceTap = new TapGestureRecognizer();
            editPriceTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(CatalogSalesReturnItemViewModel.EditUnitPriceCommand));
            priceLayout.GestureRecognizers.Add(editPriceTap);

            var taxNameLabel = new Label { FontSize = 12 };
            taxNameLabel.SetBinding(Label.TextProperty, nameof(CatalogSalesReturnItemViewModel.TaxName));
            taxNameLabel.Triggers.Add(HideWhen(nameof(CatalogSalesReturnItemViewModel.TaxName), null));

            var regularPriceLabel = CreatePriceLabel(nameof(CatalogSalesReturnItemViewModel.ProductRegularPrice));
            regularPriceLabel.TextDecorations = TextDecorations.Strikethrough;
            regularPriceLabel.Triggers.Add(HideWhen(nameof(CatalogSalesReturnItemViewModel.ShouldDisplayPriceInclusiveOfTax), true));

            var taxInclusiveRegularPriceLabel = CreatePriceLabel(nameof(CatalogSalesReturnItemViewModel.ProductTaxInclusiveRegularPrice));
            taxInclusiveRegularPriceLabel.TextDecorations = TextDecorations.Strikethrough;
            taxInclusiveRegularPriceLabel.SetBinding(IsVisibleProperty, nameof(CatalogSalesReturnItemViewModel.ShouldDisplayPriceInclusiveOfTax));

            var discountLabel = new Label { FontSize = 12 };
            discountLabel.SetBinding(Label.TextProperty, nameof(CatalogSalesReturnItemViewModel.DiscountText));

            var discountLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { regularPriceLabel, taxInclusiveRegularPriceLabel, discountLabel }
            };
            discountLayout.SetBinding(IsVisibleProperty, nameof(CatalogSalesReturnItemViewModel.IsProductDiscounted));

            var baseUnitPriceLabel = CreatePriceLabel(nameof(CatalogSalesReturnItemViewModel.ProductBaseUnitPrice));
            baseUnitPriceLabel.FontSize = 12;
            baseUnitPriceLabel.SetBinding(IsVisibleProperty, nameof(CatalogSalesReturnItemViewModel.IsProductBaseUnitPriceVisible));

            var weightLabel = new Label { FontSize = 12 };
            weightLabel.SetBinding(Label.TextProperty, nameof(CatalogSalesReturnItemViewModel.ProductWeightDisplay));
            weightLabel.SetBinding(IsVisibleProperty, nameof(CatalogSalesReturnItemViewModel.HasWeight));

            var pricingLayout = new StackLayout
            {
                Spacing = 2,
                Children = { priceLayout, taxNameLabel, discountLayout, baseUnitPriceLabel }
            };
            pricingLayout.SetBinding(IsVisibleProperty, nameof(CatalogSalesReturnItemViewModel.IsPriceAvailable));

            var detailsLayout = new StackLayout
            {
                Spacing = 2,
                Children = { nameLabel, skuLabel, barcodeLabel, pricingLayout, weightLabel }
            };

            var grid = new Grid
            {
                Padding = new Thickness(10),
                ColumnSpacing = 10,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            grid.Children.Add(productImage, 0, 0);
            grid.Children.Add(detailsLayout, 1, 0);

            Content = grid;
        }

        private static Label CreatePriceLabel(string pricePath)
        {
            var currencySpan = new Span();
            currencySpan.SetBinding(Span.TextProperty, nameof(CatalogSalesReturnItemViewModel.CurrencySymbol));

            var amountSpan = new Span();
            // N2 gives two decimals with group separators under the current culture, so 1234.5
            // shows as " 1,234.50" after the symbol.
            amountSpan.SetBinding(Span.TextProperty, new Binding(pricePath, stringFormat: " {0:N2}"));

            return new Label
            {
                FormattedText = new FormattedString { Spans = { currencySpan, amountSpan } }
            };
        }

        private static DataTrigger HideWhen(string path, object value)
        {
            var trigger = new DataTrigger(typeof(View))
            {
                Binding = new Binding(path),
                Value = value
            };
            // The setter applies only while the bound value matches; otherwise the view falls back
            // to its previous IsVisible.
            trigger.Setters.Add(new Setter { Property = IsVisibleProperty, Value = false });
            return trigger;
        }
    }
}
