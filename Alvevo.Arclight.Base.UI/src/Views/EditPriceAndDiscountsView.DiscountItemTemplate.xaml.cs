/*
 * Builds the visual tree for one discount row of the price-and-discount editor in code: a unit
 * price box, a discount box with absolute and percentage toggles, and add and remove icons.
 * FindResource supplies the styles, fonts, colors and the inverse-bool converter, checking the
 * view's own resources before the application's. Bindings with no explicit source follow the row's
 * binding context, the discount item. Bindings with source set to the view read view-level state
 * such as HasMultipleOriginalPrices, BulkEditUnitPrice, AddCommand and DeleteCommand, so every row
 * sees the same values. Each call returns a new, independent Grid.
 */
using ReactiveUI;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.UI.Elements;
using Alvevo.Arclight.Base.Core.ItemViewModels;

namespace Alvevo.Arclight.Base.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditPriceAndDiscountsView : StackLayout
    {
        /// <summary>
        /// A key defined locally overrides the application-level entry with the same key. If
        /// Resources is null, or the key is not found there, only Application.Current.Resources is
        /// consulted, through its indexer.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            // Callers cast the result straight to Style, Color, string or IValueConverter, so a
            // resource of the wrong type fails with an InvalidCastException at the cast.
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Every control is created fresh inside this method and nothing is cached, so one call
        /// yields one row. All bindings are declared before any item is assigned, and they resolve
        /// once the Grid receives its binding context.
        /// </summary>
        private object LoadDiscountItemTemplate()
        {
            // Fetched once and reused by both inverse bindings below, which hide one element
            // whenever its counterpart is shown.
            var inverseBoolConverter = (IValueConverter)FindResource("InverseBoolConverter");

            // Thickness(16, 4) means 16 horizontally and 4 vertically. Star widths 3 and 4 split
            // what is left after the two fixed 30-unit icon columns. For example, with 280 units
            // inside the padding, 220 remain, giving the price about 94 and the discount about
            // 126.
            var discountRow = new Grid
            {
                Padding = new Thickness(16, 4),
                AutomationId = "entryEditProductPrice",
                ColumnSpacing = 0,
                RowSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(30) },
                    new ColumnDefinition { Width = new GridLength(30) }
                }
            };
            Grid.SetColumn(discountRow, 0);

            // Unit price
            var priceBorder = new SfBorder
            {
                Margin = new Thickness(0, 0, 10, 0),
                Style = (Style)FindResource("SFBorderInputField")
            };
            // No Source is set, so ToShowUnitPrice is read from the row's item. When it is false,
            // the whole unit price box is hidden.
            var hideUnitPriceTrigger = new DataTrigger(typeof(SfBorder))
            {
                Binding = new Binding("ToShowUnitPrice"),
                Value = false
            };
            hideUnitPriceTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
            priceBorder.Triggers.Add(hideUnitPriceTrigger);

            // No column or row definitions are set, so both children added below share one cell.
            // They stay visually separate only because their IsVisible bindings are inverses of
            // each other.
            var priceContent = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0
            };

            var multiplePricesPanel = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Spacing = 0
            };
            // Source is the view itself, so whether a row shows the multiple-prices panel or the
            // single price depends on view state, not on the item.
            multiplePricesPanel.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasMultipleOriginalPrices", source: this));

            var bulkCurrencyLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                Style = (Style)FindResource("LabelMainBold"),
                VerticalTextAlignment = TextAlignment.Center,
                WidthRequest = 30
            };
            // Also bound to the view, so the bulk currency symbol and the bulk input appear
            // together across all rows. The symbol text itself still comes from the item's
            // CurrencySymbol.
            bulkCurrencyLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ToShowBulkEditUnitPrice", source: this));
            bulkCurrencyLabel.SetBinding(Label.TextProperty, nameof(LineItemDiscountItemViewModel.CurrencySymbol));
            multiplePricesPanel.Children.Add(bulkCurrencyLabel);

            var multiplePricesLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = (Style)FindResource("LabelSecondary"),
                Text = "Multiple Prices",
                TextColor = (Color)FindResource("ArcLightBlue"),
                VerticalTextAlignment = TextAlignment.Center
            };
            // Inverse of ToShowBulkEditUnitPrice: the "Multiple Prices" placeholder shows only
            // while the bulk input is hidden. Within the panel, this makes the placeholder and the
            // bulk entry mutually exclusive.
            multiplePricesLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ToShowBulkEditUnitPrice", converter: inverseBoolConverter, source: this));
            var multiplePricesTap = new TapGestureRecognizer();
            // The view's TapGestureRecognizer_Tapped handler runs when the placeholder is tapped.
            multiplePricesTap.Tapped += TapGestureRecognizer_Tapped;
            multiplePricesLabel.GestureRecognizers.Add(multiplePricesTap);
            multiplePricesPanel.Children.Add(multiplePricesLabel);

            var bulkUnitPriceEntry = new NumericEntry
            {
                FontFamily = (string)FindResource("Montserrat-SemiBold"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(NumericEntry))
            };
            // Leaving the bulk field raises the view's SfTextInputLayout_Unfocused handler.
            bulkUnitPriceEntry.Unfocused += SfTextInputLayout_Unfocused;
            // Bound to the view's BulkEditUnitPrice rather than to the item, so every row's bulk
            // entry shows and edits the same single value.
            bulkUnitPriceEntry.SetBinding(NumericEntry.ValueProperty, new Binding("BulkEditUnitPrice", source: this));

            var bulkUnitPriceInput = new SfTextInputLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                WidthRequest = 90,
                Style = (Style)FindResource("InputLayoutTransparent"),
                InputView = bulkUnitPriceEntry
            };
            bulkUnitPriceInput.SetBinding(VisualElement.IsVisibleProperty, new Binding("ToShowBulkEditUnitPrice", source: this));
            multiplePricesPanel.Children.Add(bulkUnitPriceInput);

            priceContent.Children.Add(multiplePricesPanel);

            var singlePriceGrid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(30) },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            // Inverse of the multiple-prices panel binding, so exactly one of the two is visible
            // for a given HasMultipleOriginalPrices value.
            singlePriceGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasMultipleOriginalPrices", converter: inverseBoolConverter, source: this));

            var currencyLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                Style = (Style)FindResource("LabelMainBold"),
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(currencyLabel, 0);
            currencyLabel.SetBinding(Label.TextProperty, nameof(LineItemDiscountItemViewModel.CurrencySymbol));
            singlePriceGrid.Children.Add(currencyLabel);

            var unitPriceEntry = new NumericEntry
            {
                FontFamily = (string)FindResource("Montserrat-SemiBold"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(NumericEntry))
            };
            // Unlike the bulk entry, this reads and writes the row item's own UnitPrice.
            unitPriceEntry.SetBinding(NumericEntry.ValueProperty, nameof(LineItemDiscountItemViewModel.UnitPrice));

            var unitPriceInput = new SfTextInputLayout
            {
                Style = (Style)FindResource("InputLayoutTransparent"),
                InputView = unitPriceEntry
            };
            Grid.SetColumn(unitPriceInput, 1);
            singlePriceGrid.Children.Add(unitPriceInput);

            priceContent.Children.Add(singlePriceGrid);
            priceBorder.Content = priceContent;
            discountRow.Children.Add(priceBorder);

            // Discount
            var discountBorder = new SfBorder
            {
                Margin = new Thickness(0, 0, 5, 0),
                Style = (Style)FindResource("SFBorderInputField")
            };
            Grid.SetColumn(discountBorder, 1);

            // The fixed 1-unit column holds the separator. The remaining width is split 1:1:3
            // between the two toggle buttons and the value. For example, 125 units leave 124 for
            // the star columns, giving about 24.8, 24.8 and 74.4.
            var discountContent = new Grid
            {
                ColumnSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1) },
                    new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) }
                }
            };

            var absoluteButton = new SfButton
            {
                AutomationId = "btnDiscountAbsolute",
                CornerRadius = new Thickness(0),
                FontFamily = (string)FindResource("FontArclight"),
                HasShadow = false,
                Style = (Style)FindResource("ButtonTransparent"),
                Text = "\uE854"
            };
            Grid.SetColumn(absoluteButton, 0);
            // The button only invokes the item's SelectAbsoluteDiscount command. Its highlight
            // comes solely from the trigger below, which reacts to IsAbsoluteDiscount.
            absoluteButton.SetBinding(SfButton.CommandProperty, nameof(LineItemDiscountItemViewModel.SelectAbsoluteDiscount));
            // Paired with the percent button's trigger on the same property with the opposite
            // value. When IsAbsoluteDiscount is true, the absolute button is highlighted; when it
            // is false, the percent button is.
            var absoluteSelectedTrigger = new DataTrigger(typeof(SfButton))
            {
                Binding = new Binding("IsAbsoluteDiscount"),
                Value = true
            };
            absoluteSelectedTrigger.Setters.Add(new Setter { Property = SfButton.BackgroundColorProperty, Value = FindResource("GreenColor") });
            absoluteSelectedTrigger.Setters.Add(new Setter { Property = SfButton.TextColorProperty, Value = Color.White });
            absoluteButton.Triggers.Add(absoluteSelectedTrigger);
            discountContent.Children.Add(absoluteButton);

            var percentButton = new SfButton
            {
                AutomationId = "btnDiscountPercent",
                CornerRadius = new Thickness(0),
                FontFamily = (string)FindResource("FontArclight"),
                HasShadow = false,
                Style = (Style)FindResource("ButtonTransparent"),
                Text = "\uE8AF"
            };
            Grid.SetColumn(percentButton, 1);
            percentButton.SetBinding(SfButton.CommandProperty, nameof(LineItemDiscountItemViewModel.SelectPercentageDiscount));
            // Highlights the percent button when IsAbsoluteDiscount is false, mirroring the
            // absolute button's trigger.
            var percentSelectedTrigger = new DataTrigger(typeof(SfButton))
            {
                Binding = new Binding("IsAbsoluteDiscount"),
                Value = false
            };
            percentSelectedTrigger.Setters.Add(new Setter { Property = SfButton.BackgroundColorProperty, Value = FindResource("GreenColor") });
            percentSelectedTrigger.Setters.Add(new Setter { Property = SfButton.TextColorProperty, Value = Color.White });
            percentButton.Triggers.Add(percentSelectedTrigger);
            discountContent.Children.Add(percentButton);

            var separator = new BoxView
            {
                Style = (Style)FindResource("VerticalSeparator")
            };
            Grid.SetColumn(separator, 2);
            discountContent.Children.Add(separator);

            // The Auto column sizes to the currency symbol, and the star column gives the discount
            // entry whatever width remains.
            var discountValueGrid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            Grid.SetColumn(discountValueGrid, 3);

            var discountCurrencyLabel = new Label
            {
                Margin = new Thickness(6, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                Style = (Style)FindResource("LabelMainBold"),
                VerticalTextAlignment = TextAlignment.Center
            };
            discountCurrencyLabel.SetBinding(Label.TextProperty, nameof(LineItemDiscountItemViewModel.CurrencySymbol));
            // The currency symbol is shown only for absolute discounts. In percentage mode it is
            // hidden, and the Auto column then takes no width, so the entry fills the value area.
            var hideCurrencyTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("IsAbsoluteDiscount"),
                Value = false
            };
            hideCurrencyTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
            discountCurrencyLabel.Triggers.Add(hideCurrencyTrigger);
            discountValueGrid.Children.Add(discountCurrencyLabel);

            var discountValueEntry = new NumericEntry
            {
                FontFamily = (string)FindResource("Montserrat-SemiBold"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(NumericEntry)),
                VerticalTextAlignment = TextAlignment.Center
            };
            // One entry serves both modes. DiscountValue is read and written as a plain number,
            // and IsAbsoluteDiscount alone decides how it is presented.
            discountValueEntry.SetBinding(NumericEntry.ValueProperty, nameof(LineItemDiscountItemViewModel.DiscountValue));

            var discountValueInput = new SfTextInputLayout
            {
                Margin = new Thickness(0),
                AutomationId = "entryProductDiscount",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = (Style)FindResource("InputLayoutTransparent"),
                InputView = discountValueEntry
            };
            Grid.SetColumn(discountValueInput, 1);
            discountValueGrid.Children.Add(discountValueInput);

            discountContent.Children.Add(discountValueGrid);
            discountBorder.Content = discountContent;
            discountRow.Children.Add(discountBorder);

            // Add discount
            var addLabel = new Label
            {
                AutomationId = "btnAddNewProductDiscount",
                Style = (Style)FindResource("IconFontArclight"),
                Text = "\uE84D",
                TextColor = (Color)FindResource("SuccessColor")
            };
            Grid.SetColumn(addLabel, 2);
            // CanAdd on the item controls whether the add icon appears for this row.
            addLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(LineItemDiscountItemViewModel.CanAdd));
            var addTap = new TapGestureRecognizer();
            // The command lives on the view, not the item. This lets one AddCommand serve every
            // row, while the parameter below identifies the row.
            addTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("AddCommand", source: this));
            // A "." path passes the gesture's binding context, which follows the row's discount
            // item. The view command therefore receives the item whose add icon was tapped.
            addTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            addLabel.GestureRecognizers.Add(addTap);
            discountRow.Children.Add(addLabel);

            // Remove discount
            var removeLabel = new Label
            {
                AutomationId = "btnRemoveProductDiscount",
                Style = (Style)FindResource("IconFontArclight"),
                Text = "\uE863",
                TextColor = (Color)FindResource("DangerColor")
            };
            Grid.SetColumn(removeLabel, 3);
            // CanDelete on the item controls whether the remove icon appears for this row.
            removeLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(LineItemDiscountItemViewModel.CanDelete));
            var removeTap = new TapGestureRecognizer();
            // Same pattern as the add icon: DeleteCommand on the view receives the row's item as
            // its parameter through the "." binding below.
            removeTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("DeleteCommand", source: this));
            removeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            removeLabel.GestureRecognizers.Add(removeTap);
            discountRow.Children.Add(removeLabel);

            // The returned Grid has no binding context yet. Every item-relative binding above
            // stays unresolved until the host assigns one.
            return discountRow;
        }
    }
}
