/*
 * Builds in code the row view for one item in the stock count catalog. Each row is a two-column
 * grid: badges, the product name and a price-edit label sit on the left, and the product image and
 * add-to-cart button sit on the right, with a separator line below. Most controls bind by property
 * name to the item view model that becomes the row's binding context, while the button's command
 * is taken from the page view model further up the tree. Styles, colors and the converter come
 * from GetStaticResource, which checks the page's resources before the application's.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using FFImageLoading.Forms;
using MvvmCross.Forms.Presenters.Attributes;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using VmItem = Alvevo.Arclight.Base.Core.ItemViewModels.StockCountCatalogItemViewModel;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class StockCountCatalogPage : BaseContentPage<StockCountCatalogViewModel>
    {
        /// <summary>
        /// Each call builds a new, independent tree of controls, so no control instance is shared
        /// between rows.
        /// </summary>
        private View CreateItemTemplateView()
        {
            var productImage = new CachedImage
            {
                Style = GetStaticResource<Style>("FFImageSize")
            };

            // OneTime reads ImageUrl once, when the binding context is set, so later changes to it
            // are not shown.
            productImage.SetBinding(CachedImage.SourceProperty, nameof(VmItem.ImageUrl), BindingMode.OneTime);

            var imageBorder = new SfBorder
            {
                AutomationId = "imgProductImage",
                HeightRequest = 48,
                WidthRequest = 48,
                Style = GetStaticResource<Style>("SFBorderImage"),
                Content = productImage
            };

            // Whether the image frame is visible is decided once from IsImageVisible and kept for
            // the row's lifetime.
            imageBorder.SetBinding(IsVisibleProperty, nameof(VmItem.IsImageVisible), BindingMode.OneTime);

            var addToCartButton = new SfButton
            {
                Margin = new Thickness(0),
                AutomationId = "btnAddToCart",
                HeightRequest = 48,
                WidthRequest = 48,
                Style = GetStaticResource<Style>("ButtonStockCountAddToCartSmall"),
                Triggers =
                {
                    new DataTrigger(typeof(SfButton))
                    {
                        // The trigger compares the bound CanAddToCart value with the string
                        // "False". When they match, the button switches to the disabled style.
                        // When the value stops matching, the trigger restores the button's base
                        // style.
                        Binding = new Binding("CanAddToCart"),
                        Value = "False",
                        Setters =
                        {
                            new Setter { Property = SfButton.StyleProperty, Value = GetStaticResource<Style>("ButtonDisabledStockCountAddToCartSmall") }
                        }
                    }
                }
            };

            // ShowItemDetailsCommand belongs to StockCountCatalogViewModel, not to the item. The
            // binding walks up the tree to the first ancestor whose BindingContext is of that
            // type. Because the next line binds the parameter to ".", the command receives the
            // row's own item view model.
            addToCartButton.SetBinding(SfButton.CommandProperty, new Binding("ShowItemDetailsCommand", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(StockCountCatalogViewModel))));
            addToCartButton.SetBinding(SfButton.CommandParameterProperty, ".");
            // The button shows only when Parent.IsSelectionMode is false, because
            // InverseBoolConverter inverts it. The value is read once, so switching selection mode
            // later does not affect rows that are already built.
            addToCartButton.SetBinding(IsVisibleProperty, "Parent.IsSelectionMode", BindingMode.OneTime, GetStaticResource<IValueConverter>("InverseBoolConverter"));

            var actionStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Start,
                Children =
                {
                    imageBorder,
                    addToCartButton
                }
            };

            // The action stack goes into the Auto-width column 1. The details stack keeps the
            // default column 0, the star column that takes the remaining width. Both elements stay
            // in the default row 0.
            Grid.SetColumn(actionStack, 1);

            // This is a glyph from the icon font, shown before the variation shelf text. With the
            // parent stack's Spacing set to 0, the right margin of 2 is the only gap between them.
            var iconLabel = new Label
            {
                Margin = new Thickness(0, 0, 2, 0),
                FontSize = 10,
                Style = GetStaticResource<Style>("IconFontArclight"),
                Text = "\uE895"
            };

            var labelVariation = new Label
            {
                FontSize = 10,
                Style = GetStaticResource<Style>("LabelSecondary")
            };

            labelVariation.SetBinding(Label.TextProperty, nameof(VmItem.VariationShelf));

            var stackVariation = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Children =
                {
                    iconLabel,
                    labelVariation
                }
            };

            var border = new SfBorder
            {
                BackgroundColor = GetStaticResource<Color>("VeryLightGray"),
                BorderWidth = 0,
                Style = GetStaticResource<Style>("SFBorderBadge"),
                Content = stackVariation
            };

            // This binding is not OneTime, so the badge can appear or disappear later if the item
            // reports a change to HasVariationShelf. The batch and barcode badges below follow the
            // same pattern.
            border.SetBinding(IsVisibleProperty, nameof(VmItem.HasVariationShelf));

            var labelBatch = new Label
            {
                FontSize = 10,
                Style = GetStaticResource<Style>("LabelSecondary"),
                TextColor = GetStaticResource<Color>("DarkSuccessColor")
            };

            labelBatch.SetBinding(Label.TextProperty, nameof(VmItem.BatchNumber));

            var batchBorder = new SfBorder
            {
                BackgroundColor = GetStaticResource<Color>("BackgroundSuccessColor"),
                BorderWidth = 0,
                Style = GetStaticResource<Style>("SFBorderBadge"),
                Content = labelBatch
            };

            batchBorder.SetBinding(IsVisibleProperty, nameof(VmItem.HasBatchNumber));

            var labelQr = new Label
            {
                Style = GetStaticResource<Style>("LabelBarcode")
            };

            labelQr.SetBinding(Label.TextProperty, nameof(VmItem.Barcode));

            var qrBorder = new SfBorder
            {
                Style = GetStaticResource<Style>("SFBorderBarcode"),
                Content = labelQr
            };

            qrBorder.SetBinding(IsVisibleProperty, nameof(VmItem.HasBarcode));

            var labelSKU = new Label
            {
                Style = GetStaticResource<Style>("LabelSKU")
            };

            labelSKU.SetBinding(Label.TextProperty, nameof(VmItem.ProductSku), BindingMode.OneTime);

            // With wrapping on, the badges and the SKU flow onto further lines when the row is too
            // narrow. Badges whose IsVisible is false take up no space.
            var flexLayoutBadges = new FlexLayout
            {
                AlignContent = FlexAlignContent.Start,
                AlignItems = FlexAlignItems.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                JustifyContent = FlexJustify.Start,
                VerticalOptions = LayoutOptions.Center,
                Wrap = FlexWrap.Wrap,
                Children =
                {
                    border,
                    batchBorder,
                    qrBorder,
                    labelSKU
                }
            };

            var labelName = new Label
            {
                Style = GetStaticResource<Style>("LabelProductName")
            };

            labelName.SetBinding(Label.TextProperty, nameof(VmItem.ProductDisplayName), BindingMode.OneTime);

            var editUnitPriceTap = new TapGestureRecognizer();
            // The tap command is the item's own EditUnitPriceCommand, bound once. This is unlike
            // the button above, which uses the page's command.
            editUnitPriceTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(VmItem.EditUnitPriceCommand), BindingMode.OneTime);

            var priceEditLabel = new Label
            {
                Style = GetStaticResource<Style>("LabelPriceEdit"),
                GestureRecognizers =
                {
                    editUnitPriceTap
                }
            };

            priceEditLabel.SetBinding(IsVisibleProperty, nameof(VmItem.IsEditUnitPriceVisible), BindingMode.OneTime);

            var detailsStack = new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    flexLayoutBadges,
                    labelName,
                    priceEditLabel
                }
            };

            // The vertical padding of 10 separates each row's content. Because the action stack
            // uses VerticalOptions.Start, the image and button stay at the top right even when the
            // details wrap onto several lines.
            var layoutGrid = new Grid
            {
                Padding = new Thickness(0, 10),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                RowSpacing = 1,
                Children =
                {
                    actionStack,
                    detailsStack
                }
            };

            // The outer stack adds 16 units of horizontal and 4 units of vertical padding around
            // the grid, then a styled BoxView that acts as the separator under each row.
            return new StackLayout
            {
                Padding = new Thickness(16, 4),
                Spacing = 0,
                Children =
                {
                    layoutGrid,
                    new BoxView()
                    {
                        Style = GetStaticResource<Style>("Separator")
                    }
                }
            };
        }

        /// <summary>
        /// Looks up a resource by key, first in the page's Resources and then in
        /// Application.Current.Resources. If the key is in neither, it returns default(T), which is
        /// null for Style and IValueConverter. If the key holds an object of another type, the cast
        /// throws InvalidCastException.
        /// </summary>
        private T GetStaticResource<T>(string key)
        {
            // The null checks let the lookup fall through to the application level when the page
            // has no resource dictionary, instead of throwing.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (T)value;

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return (T)value;

            return default;
        }
    }
}
