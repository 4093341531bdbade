/*
 * Builds, in code, the item template for the order's line-item list, where each item becomes a
 * padded scroll view around a three-column grid whose rows come from small factory methods. Each
 * factory binds its view by path to a property named on LineItemViewModel, so the paths resolve
 * against whatever binding context the list gives each item. Optional rows bind IsVisible to
 * view-model flags, and because every row is Auto-sized a hidden row takes no height. Two nested
 * multi-value converters merge several bound values into one string: one chooses and formats a
 * price, the other builds a shipped-quantity text.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.SharedLibrary.Common;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class InventoryOrderDetailsPage
    {
        #region ItemViewCell
        /// <summary>
        /// The DataTemplate lambda runs once per generated item, so each line item gets its own
        /// grid, gesture recognizer and converter instances rather than sharing views across items.
        /// </summary>
        private void CreateLineItemListItemsView()
        {
            BindableLayout.SetItemTemplate(LineItemContentView, new DataTemplate(() =>
            {
                var scrollView = new ScrollView() { Padding = new Thickness(18, 0, 18, 0) };
                var grid = new Grid() { ColumnSpacing = 10 };
                // The 50-unit image column matches the image's 50x50 request, the star column
                // gives all remaining width to the text rows, and the 30-unit third column gets no
                // child in this template, so it only reserves space on the right.
                var imageColumnDefinition = new ColumnDefinition() { Width = 50 };
                var labelColumnDefinition = new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) };
                var summaryColumnDefinition = new ColumnDefinition() { Width = 30 };

                grid.ColumnDefinitions.Add(imageColumnDefinition);
                grid.ColumnDefinitions.Add(labelColumnDefinition);
                grid.ColumnDefinitions.Add(summaryColumnDefinition);
                // Eleven Auto rows cover row indexes 0 to 10 used below; a new row placed at index
                // 11 or more needs another definition here to get its own Auto row.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // The command binding is a relative path, so tapping anywhere on the grid runs the
                // SelectItemCommand of the tapped item's own binding context.
                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, nameof(LineItemViewModel.SelectItemCommand));
                grid.GestureRecognizers.Add(tapGestureRecognizer);

                // The indicator goes in column 0, row 1, under the image in row 0, so for package
                // parents it shows as a strip beside the SKU rather than covering the image.
                grid.Children.Add(CreatePackageParentIndicator(), 0, 1);
                grid.Children.Add(CreateLineItemImage(), 0, 0);
                grid.Children.Add(CreateLineItemStatusLabel(), 1, 0);
                grid.Children.Add(CreateProductSku(), 1, 1);
                grid.Children.Add(CreateProductDisplayNameLabel(), 1, 2);
                grid.Children.Add(CreateUnitPricesGrid(), 1, 3);
                grid.Children.Add(CreatePricingGrid(), 1, 4);
                grid.Children.Add(CreateProdutRewardPointsLabel(), 1, 5);
                grid.Children.Add(CreateProductBaseUnitPriceLabel(), 1, 6);
                grid.Children.Add(CreateProductWeightLabel(), 1, 7);
                grid.Children.Add(CreatePartialShipmentLabel(), 1, 8);
                grid.Children.Add(CreateSerialNumberEntry(), 1, 9);
                grid.Children.Add(CreateSerialNumberTopView(), 1, 10);

                scrollView.Content = grid;
                return scrollView;
            }));
        }

        /// <summary>
        /// A 4-wide light-gray bar, visible only when IsPackageParent is true.
        /// </summary>
        private BoxView CreatePackageParentIndicator()
        {
            var boxView = new BoxView() { WidthRequest = 4, Color = Color.LightGray };
            boxView.SetBinding(VisualElement.IsVisibleProperty, nameof(LineItemViewModel.IsPackageParent));
            return boxView;
        }

        private Image CreateLineItemImage()
        {
            var image = new Image { Aspect = Aspect.AspectFit, HeightRequest = 50, WidthRequest = 50 };
            // IsImageVisible hides the image without removing it, so column 0 keeps its 50-unit
            // width either way.
            image.SetBinding(VisualElement.IsVisibleProperty, nameof(LineItemViewModel.IsImageVisible));
            image.SetBinding(Image.SourceProperty, nameof(LineItemViewModel.ImageUrl));
            return image;
        }

        private Label CreateLineItemStatusLabel()
        {
            var label = new Label();
            label.SetBinding(VisualElement.IsVisibleProperty, nameof(LineItemViewModel.IsStatusLabelVisible));
            label.SetBinding(Label.TextProperty, nameof(LineItemViewModel.LineItemStatusLabel));
            return label;
        }

        private Label CreateProductSku()
        {
            var label = new Label { FontSize = 13 };
            label.SetBinding(Label.TextProperty, nameof(LineItemViewModel.ProductSku));
            return label;
        }

        private Label CreateProductDisplayNameLabel()
        {
            // Tail truncation keeps a long display name on one line ending in an ellipsis instead
            // of pushing the price rows down.
            var label = new Label { FontSize = 13, LineBreakMode = LineBreakMode.TailTruncation };
            label.SetBinding(Label.TextProperty, nameof(LineItemViewModel.ProductDisplayName));
            return label;
        }

        #region Unit Prices
        /// <summary>
        /// The regular price and the discount percentage sit in an inner layout so the one
        /// IsProductDiscounted binding hides both together, while the current unit price above them
        /// stays visible.
        /// </summary>
        private StackLayout CreateUnitPricesGrid()
        {
            var stackLayout = new StackLayout() { Spacing = 0 };
            stackLayout.Children.Add(CreateProductUnitPriceLabel());

            var discountLayout = new StackLayout() { Spacing = 0 };
            discountLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(LineItemViewModel.IsProductDiscounted));
            discountLayout.Children.Add(CreateProductRegularPriceLabel());
            discountLayout.Children.Add(CreateLabeledProductDiscountPercentageLabel());
            stackLayout.Children.Add(discountLayout);

            return stackLayout;
        }

        /// <summary>
        /// Binding order matters: the converter reads the symbol at index 0, the tax flag at 1, the
        /// tax-exclusive price at 2 and the tax-inclusive price at 3.
        /// </summary>
        private Label CreateProductUnitPriceLabel()
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, new MultiBinding
            {
                Bindings =
                {
                    new Binding(nameof(LineItemViewModel.CurrencySymbol)),
                    new Binding(nameof(LineItemViewModel.ShouldDisplayPriceInclusiveOfTax)),
                    new Binding(nameof(LineItemViewModel.ProductUnitPrice)),
                    new Binding(nameof(LineItemViewModel.ProductTaxInclusiveUnitPrice)),
                },
                Converter = new LineItemPriceConverter(),
            });
            return label;
        }

        /// <summary>
        /// Same four-slot layout as the unit price, fed with the regular price pair, so the
        /// pre-discount price follows the same tax choice.
        /// </summary>
        private Label CreateProductRegularPriceLabel()
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, new MultiBinding
            {
                Bindings =
                {
                    new Binding(nameof(LineItemViewModel.CurrencySymbol)),
                    new Binding(nameof(LineItemViewModel.ShouldDisplayPriceInclusiveOfTax)),
                    new Binding(nameof(LineItemViewModel.ProductRegularPrice)),
                    new Binding(nameof(LineItemViewModel.ProductTaxInclusiveRegularPrice)),
                },
                Converter = new LineItemPriceConverter(),
            });
            return label;
        }

        private Label CreateLabeledProductDiscountPercentageLabel()
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, nameof(LineItemViewModel.ProductDiscountPercentage));
            return label;
        }
        #endregion

        /// <summary>
        /// Quantity gets a fixed 25-unit column; the attribute option and the total share the
        /// remaining width in two equal star columns.
        /// </summary>
        private Grid CreatePricingGrid()
        {
            var grid = new Grid { ColumnSpacing = 5 };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 25 });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            grid.Children.Add(CreateProductQuantityLabel(), 0, 0);
            grid.Children.Add(CreateProductSelectedAttributeOptionLabel(), 1, 0);
            grid.Children.Add(CreateProductTotalLabel(), 2, 0);

            return grid;
        }

        private Label CreateProductQuantityLabel()
        {
            var label = new Label() { FontSize = 13, HorizontalTextAlignment = TextAlignment.Start };
            // The format string prefixes the quantity, so a Quantity of 3 shows as "x3".
            label.SetBinding(Label.TextProperty, nameof(LineItemViewModel.Quantity), stringFormat: "x{0}");
            return label;
        }

        private Label CreateProductSelectedAttributeOptionLabel()
        {
            var label = new Label() { FontSize = 13 };
            label.SetBinding(VisualElement.IsVisibleProperty, nameof(LineItemViewModel.IsAttributeOptionVisible));
            label.SetBinding(Label.TextProperty, nameof(LineItemViewModel.ProductSelectedAttributeOption));
            return label;
        }

        /// <summary>
        /// IsGrandTotal switches the converter from FormatPrice to FormatGrandTotal for this total.
        /// </summary>
        private Label CreateProductTotalLabel()
        {
            var label = new Label() { FontSize = 13 };
            label.SetBinding(Label.TextProperty, new MultiBinding
            {
                Bindings =
                {
                    new Binding(nameof(LineItemViewModel.CurrencySymbol)),
                    new Binding(nameof(LineItemViewModel.ShouldDisplayPriceInclusiveOfTax)),
                    new Binding(nameof(LineItemViewModel.Total)),
                    new Binding(nameof(LineItemViewModel.TaxInclusiveTotal)),
                },
                Converter = new LineItemPriceConverter() { IsGrandTotal = true },
            });
            return label;
        }

        /// <summary>
        /// The horizontal wrapper carries the IsRewardAvailable visibility, so the whole row
        /// collapses when no reward applies.
        /// </summary>
        private StackLayout CreateProdutRewardPointsLabel()
        {
            var stackLayout = new StackLayout() { Orientation = StackOrientation.Horizontal };
            stackLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(LineItemViewModel.IsRewardAvailable));

            var label = new Label();
            label.SetBinding(Label.TextProperty, nameof(LineItemViewModel.RewardPoints));
            stackLayout.Children.Add(label);
            return stackLayout;
        }

        /// <summary>
        /// Only two bindings are passed, so the converter sees fewer than four values, takes index
        /// 1 as the price and ignores tax inclusion for the base unit price.
        /// </summary>
        private StackLayout CreateProductBaseUnitPriceLabel()
        {
            var stackLayout = new StackLayout() { Orientation = StackOrientation.Horizontal };
            stackLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(LineItemViewModel.IsProductBaseUnitPriceVisible));

            var label = new Label { FontSize = 14 };
            label.SetBinding(Label.TextProperty, new MultiBinding
            {
                Bindings =
                {
                    new Binding(nameof(LineItemViewModel.CurrencySymbol)),
                    new Binding(nameof(LineItemViewModel.ProductBaseUnitPrice)),
                },
                Converter = new LineItemPriceConverter(),
            });
            stackLayout.Children.Add(label);
            return stackLayout;
        }

        /// <summary>
        /// Shown only when HasProductWeight is true; the text is the view model's preformatted
        /// ProductWeightDisplay.
        /// </summary>
        private StackLayout CreateProductWeightLabel()
        {
            var stackLayout = new StackLayout() { Orientation = StackOrientation.Horizontal };
            stackLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(LineItemViewModel.HasProductWeight));

            var label = new Label { FontSize = 13 };
            label.SetBinding(Label.TextProperty, nameof(LineItemViewModel.ProductWeightDisplay));
            stackLayout.Children.Add(label);
            return stackLayout;
        }

        /// <summary>
        /// Bindings follow the converter's slots: quantity at 0, attribute option at 1, shipment
        /// detail list at 2.
        /// </summary>
        private StackLayout CreatePartialShipmentLabel()
        {
            var stackLayout = new StackLayout() { Orientation = StackOrientation.Horizontal };
            stackLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(LineItemViewModel.HasShippedPartialOrderDetails));

            var label = new Label { FontSize = 13 };
            label.SetBinding(Label.TextProperty, new MultiBinding
            {
                Bindings =
                {
                    new Binding(nameof(LineItemViewModel.Quantity)),
                    new Binding(nameof(LineItemViewModel.ProductSelectedAttributeOption)),
                    new Binding(nameof(LineItemViewModel.OverallShippingItemDetails)),
                },
                Converter = new ShippedQuantityConverter(),
            });
            stackLayout.Children.Add(label);
            return stackLayout;
        }

        /// <summary>
        /// Entry.Text binds two-way by default in Xamarin.Forms, so text typed here is written back
        /// to BatchNumber.
        /// </summary>
        private StackLayout CreateSerialNumberEntry()
        {
            var stackLayout = new StackLayout() { Spacing = 0 };
            stackLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(LineItemViewModel.HasBatchNumber));

            var entry = new Entry { Keyboard = Keyboard.Text };
            entry.SetBinding(Entry.TextProperty, nameof(LineItemViewModel.BatchNumber));
            stackLayout.Children.Add(entry);
            return stackLayout;
        }

        private StackLayout CreateSerialNumberTopView()
        {
            var stackLayout = new StackLayout() { Spacing = 0 };
            stackLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(LineItemViewModel.HasSerialNumbers));
            // Binding BindingContext to "." sets it to the inherited item context itself, so the
            // nested bindings below resolve against the same line item.
            stackLayout.SetBinding(BindableObject.BindingContextProperty, ".");

            var serialNumberLayout = new StackLayout() { Spacing = 0 };
            serialNumberLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(LineItemViewModel.HasSerialNumbers));

            var entry = new Entry { Keyboard = Keyboard.Text };
            // The placeholder text comes from SerialNumberFieldText on the view model.
            entry.SetBinding(Entry.PlaceholderProperty, nameof(LineItemViewModel.SerialNumberFieldText));
            serialNumberLayout.Children.Add(entry);

            stackLayout.Children.Add(serialNumberLayout);
            return stackLayout;
        }

        /// <summary>
        /// Multi-value converter that picks one decimal from the bound values and prefixes it with
        /// the currency symbol.
        /// </summary>
        private sealed class LineItemPriceConverter : IMultiValueConverter
        {
            public bool IsGrandTotal { get; set; }

            /// <summary>
            /// Example: ["$", true, 10m, 12m] has length 4 and the flag is true, so index 3 is used
            /// and the result is "$" plus 12m.FormatPrice(); with ["$", 5m] the length is below 4,
            /// so index 1 gives 5m.
            /// </summary>
            public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
            {
                var currencySymbol = values?.ElementAtOrDefault(0) as string;
                // Only a boxed true counts as inclusive; null, a missing slot or any non-bool
                // value falls back to the tax-exclusive price.
                var shouldDisplayPriceInclusiveOfTax = values?.ElementAtOrDefault(1) is bool inclusive && inclusive;
                var priceIndex = (values?.Length ?? 0) < 4 ? 1 : shouldDisplayPriceInclusiveOfTax ? 3 : 2;
                // Anything that is not a boxed decimal, such as an unresolved binding or a null
                // array, becomes 0m, and a null symbol prints as nothing, so the label still shows
                // a formatted zero.
                var price = values?.ElementAtOrDefault(priceIndex) is decimal value ? value : 0m;
                return $"{currencySymbol}{(IsGrandTotal ? price.FormatGrandTotal() : price.FormatPrice())}";
            }

            /// <summary>
            /// Labels bind Text one way by default, so only Convert is used for these labels.
            /// </summary>
            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
            {
                return null;
            }
        }

        /// <summary>
        /// Multi-value converter that shows how much of a line's quantity has shipped, followed by
        /// its attribute option.
        /// </summary>
        private sealed class ShippedQuantityConverter : IMultiValueConverter
        {
            public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
            {
                // The quantity is kept as an object and printed through string interpolation, so
                // its own ToString decides the format.
                var quantity = values?.ElementAtOrDefault(0);
                var attributeOption = values?.ElementAtOrDefault(1) as string;
                var shippingItemDetails = values?.ElementAtOrDefault(2) as IList<ShipmentStockDetailItemViewModel>;
                // Example: detail quantities 2 and 1, Quantity 5 and option "Red" give "3/5 Red";
                // a null or empty list gives just "5 Red". Convert.ToDecimal of null is 0, so a
                // null item adds nothing to the sum.
                var quantityText = shippingItemDetails?.Count > 0
                    ? $"{shippingItemDetails.Sum(i => System.Convert.ToDecimal(i?.Quantity))}/{quantity}"
                    : $"{quantity}";
                // Trim drops the trailing space left when the attribute option is null or empty,
                // so "5 " becomes "5".
                return $"{quantityText} {attributeOption}".Trim();
            }

            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
            {
                return null;
            }
        }

        #endregion
    }
}
