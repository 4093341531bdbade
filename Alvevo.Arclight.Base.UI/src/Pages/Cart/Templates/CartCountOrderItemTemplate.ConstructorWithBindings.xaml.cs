/*
 * Builds the cart row's data bindings in code: once the XAML named elements exist, each is bound
 * by property name to an order-prompting cart item, so visibility, colours, text, pickers and tap
 * commands follow the item's state. Bindings resolve against whatever object becomes the row's
 * binding context, since nameof only supplies the path string. InitializeComponent must run before
 * any binding, and ContentLayout's context is tied to the template's own, so the named children
 * inside it resolve against the same item.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Alvevo.Arclight.Base.Core.ItemViewModels;

namespace Alvevo.Arclight.Base.UI.Pages.Cart.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CartCountOrderItemTemplate : ContentView
    {
        public CartCountOrderItemTemplate()
        {
            // Creates the named elements from XAML; every SetBinding below would hit a null field
            // if this ran later.
            InitializeComponent();

            #region CartItemViewModel
            // The "." path binds to the source object itself, handing the template's inherited
            // item straight down as ContentLayout's context.
            ContentLayout.SetBinding(BindingContextProperty, ".");

            ContentLayout.SetBinding(BackgroundColorProperty, nameof(OrderPromptingCartItemViewModel.CartItemBackgroundColor));

            #region IsEnabled
            // The warning row's visibility and background come from the license state; its label
            // text reuses the same status string as LicenseStatusLabel.
            WarningRow.SetBinding(IsVisibleProperty, nameof(OrderPromptingCartItemViewModel.IsProductLicenseWarningVisible));
            WarningRow.SetBinding(BackgroundColorProperty, nameof(OrderPromptingCartItemViewModel.ProductLicenseWarningColor));

            WarningSkuLabel.SetBinding(Label.TextColorProperty, nameof(OrderPromptingCartItemViewModel.ProductLicenseWarningColor));
            WarningSkuLabel.SetBinding(Label.TextProperty, nameof(OrderPromptingCartItemViewModel.ProductLicenseStatusString));

            // The product name shares the warning colour, so a license problem recolours the main
            // title too.
            ProductLargeLabel.SetBinding(Label.TextColorProperty, nameof(OrderPromptingCartItemViewModel.ProductLicenseWarningColor));

            // Built in code and attached to the whole layout, so a tap anywhere on the row runs
            // the item's select command.
            var selectItemTapGestureRecognizer = new TapGestureRecognizer();
            selectItemTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, nameof(OrderPromptingCartItemViewModel.SelectItemCommand));
            ContentLayout.GestureRecognizers.Add(selectItemTapGestureRecognizer);

            IndexNumberLabel.SetBinding(Label.TextProperty, nameof(OrderPromptingCartItemViewModel.IndexNumber));

            LicenseStatusLabel.SetBinding(IsVisibleProperty, nameof(OrderPromptingCartItemViewModel.IsProductLicenseStatusVisible));
            LicenseStatusLabel.SetBinding(Label.TextProperty, nameof(OrderPromptingCartItemViewModel.ProductLicenseStatusString));
            #endregion

            ProductSkuLabel.SetBinding(Label.TextProperty, nameof(OrderPromptingCartItemViewModel.ProductSku));
            // Gives the stock-quantity subview the nested view model as its context, so its
            // internal bindings resolve against that child object.
            ProductStockQuantityView.SetBinding(BindingContextProperty, nameof(OrderPromptingCartItemViewModel.ProductStockQuantityItemViewModel));

            ProductLargeLabel.SetBinding(Label.TextProperty, nameof(OrderPromptingCartItemViewModel.ProductDisplayName));

            ProductImage.SetBinding(IsVisibleProperty, nameof(OrderPromptingCartItemViewModel.IsImageVisible));
            ProductImage.SetBinding(Image.SourceProperty, nameof(OrderPromptingCartItemViewModel.ImageUrl));

            //price visible
            UnitPrice.SetBinding(IsVisibleProperty, nameof(OrderPromptingCartItemViewModel.CanViewPrice));

            #region Edit Price
            //edit price 
            EditUnitPriceTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, nameof(OrderPromptingCartItemViewModel.EditUnitPriceCommand));
            // Unlike the row tap, this recognizer is declared in XAML; here only its command and
            // the icon's visibility are bound.
            EditUnitPriceIcon.SetBinding(IsVisibleProperty, nameof(OrderPromptingCartItemViewModel.IsEditUnitPriceVisible));
            ProductAppliedDiscounted.SetBinding(IsVisibleProperty, nameof(OrderPromptingCartItemViewModel.IsProductDiscounted));
            ProductAppliedDiscounted.SetBinding(Label.TextProperty, nameof(OrderPromptingCartItemViewModel.DiscountText));
            #endregion

            // The price label's text is taken from QuantityText.
            ProductPriceLabel.SetBinding(Label.TextProperty, nameof(OrderPromptingCartItemViewModel.QuantityText));

            //attribute
            SelectedAttributeLabel.SetBinding(Label.TextProperty, nameof(OrderPromptingCartItemViewModel.ProductSelectedAttributeOption));

            RewardPointLayout.SetBinding(IsVisibleProperty, nameof(OrderPromptingCartItemViewModel.IsRewardAvailable));

            RewardPointLabel.SetBinding(Label.TextProperty, nameof(OrderPromptingCartItemViewModel.RewardPoints));

            WeightLabel.SetBinding(IsVisibleProperty, nameof(OrderPromptingCartItemViewModel.HasProductWeight));
            WeightLabel.SetBinding(Label.TextProperty, nameof(OrderPromptingCartItemViewModel.ProductWeightDisplay));

            // Shares IsAttributeOptionVisible with AttributePickerCardView, so both cards show or
            // hide together.
            StockCountQuantityPickerCardView.SetBinding(IsVisibleProperty, nameof(OrderPromptingCartItemViewModel.IsAttributeOptionVisible));
            StockCountSelectedAttributeLabel.SetBinding(Label.TextProperty, nameof(OrderPromptingCartItemViewModel.StockCountSelectedAttributeOption));

            // Switch.IsToggled and Picker.SelectedItem bind two-way by default, so user changes
            // write back to the item.
            StockCountQuantityPopulatedSwitch.SetBinding(Switch.IsToggledProperty, nameof(OrderPromptingCartItemViewModel.IsStockCountQuantityPopulated));
            StockCountQuantityPicker.SetBinding(Picker.SelectedItemProperty, nameof(OrderPromptingCartItemViewModel.StockCountQuantity));

            AttributePickerCardView.SetBinding(IsVisibleProperty, nameof(OrderPromptingCartItemViewModel.IsAttributeOptionVisible));
            // The picker title shows the same selected option text as SelectedAttributeLabel,
            // while its selection writes to Quantity.
            AttributePicker.SetBinding(Picker.TitleProperty, nameof(OrderPromptingCartItemViewModel.ProductSelectedAttributeOption));

            AttributePicker.SetBinding(Picker.SelectedItemProperty, nameof(OrderPromptingCartItemViewModel.Quantity));

            //item remark
            ToggleFilterCardView.SetBinding(IsVisibleProperty, nameof(OrderPromptingCartItemViewModel.CanAddLineItemRemark));

            // Tapping the remark toggle runs the item's command, which can flip
            // IsItemRemarkVisible for the layout below.
            ToggleItemRemarkTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, nameof(OrderPromptingCartItemViewModel.ToggleItemRemarkCommand));
            ItemRemarkLayout.SetBinding(IsVisibleProperty, nameof(OrderPromptingCartItemViewModel.IsItemRemarkVisible));
            ItemRemarkLabel.SetBinding(Label.TextProperty, nameof(OrderPromptingCartItemViewModel.Remark));
            #endregion
        }
    }
}
