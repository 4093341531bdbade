/*
 * Connects a product catalog and order page to its MixedSkuCatalogViewModel. The constructor binds
 * view model properties and commands to the page's named controls, and it adds each binding to
 * ViewModelDisposables so they are all disposed together. RegisterViewModelBindings returns a
 * delegate that attaches control events and MessagingCenter handlers. These push list selections,
 * scrolling and incoming products or outlets back into the view model, mostly through
 * ViewModel.Variation and ViewModel.Product. CreateCatalogItemTemplate and CreatePriceLabel build
 * the catalog cell in code, binding it to CatalogItemViewModel members. The message handlers
 * replace Product, Variation, Products and Variations in a fixed order, because each step reads
 * what the previous one set.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resx;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.UI.Base.Core;
using DynamicData.Binding;
using Humanizer;
using ReactiveUI;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.ProgressBar;
using Syncfusion.XForms.TabView;
using Xamarin.Essentials;
using Xamarin.Forms;
using SelectionChangedEventArgs = Syncfusion.XForms.TabView.SelectionChangedEventArgs;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlFilePath("Pages/MixSkuPage.xaml")]
    public partial class MixSkuPage : BaseContentPage<MixedSkuCatalogViewModel>
    {
        /// <summary>
        /// Creates the page and sets up its bindings. Nearly every binding is added to
        /// ViewModelDisposables, so they are all torn down together. The event handlers are
        /// attached separately, by the delegate that RegisterViewModelBindings returns.
        /// </summary>
        public MixSkuPage()
        {
            // InitializeComponent creates the XAML controls named in the bindings below, such as
            // OrderLoadingBusyIndicator and CatalogListView. Every binding must come after it, or
            // the control references would be empty.
            InitializeComponent();

            // The view model calls back into the page through this hook to hide the keyboard. It
            // must be set before any binding below can make the view model use it.
            ViewModel.OnDismissKeyboard = DismissKeyboard;

            #region --[Binding]--

            // Each view model the page gets runs the LoadGuide command once on the UI thread. The
            // subscription is disposed with the other view model bindings.
            this.WhenAnyValue(x => x.ViewModel).Select(_ => Unit.Default)
                .ObserveOn(RxApp.MainThreadScheduler)
                .InvokeCommand(this, x => x.ViewModel.LoadGuide)
                .DisposeWith(ViewModelDisposables);

            // The identity selector passes OrderLoadingProgress to the progress bar unchanged, so
            // the view model must supply it in the range the bar expects.
            this.OneWayBind(ViewModel,
                vm => vm.OrderLoadingProgress,
                v => v.OrderLoadingBusyIndicator.Progress,
                f => f)
                .DisposeWith(ViewModelDisposables);

            // With an identity selector, the frame is visible exactly when
            // IsTotalOrderValueVisible is true.
            this.OneWayBind(ViewModel,
                vm => vm.IsTotalOrderValueVisible,
                v => v.TotalOrderValueFrame.IsVisible,
                f => f)
                .DisposeWith(ViewModelDisposables);
            // A zero total skips FormatPriceNumber and shows the currency symbol with a fixed
            // "0.00". Any other value goes through the country's number format.
            this.OneWayBind(ViewModel,
                vm => vm.TotalOrderValue,
                v => v.TotalOrderValue.Text,
                f => !f.Equals(default(decimal)) ? $"{AppState.Country.CurrencySymbol}{f.FormatPriceNumber(false, AppState.Country)}" : $"{AppState.Country.CurrencySymbol}0.00")
                .DisposeWith(ViewModelDisposables);

            // The checkout prompt frame follows IsCheckoutPrompVisible directly, using
            // ReactiveUI's default conversion.
            this.OneWayBind(ViewModel,
                vm => vm.IsCheckoutPrompVisible,
                v => v.CheckoutPromptFrame.IsVisible)
                .DisposeWith(ViewModelDisposables);

            // Tapping ActivateRedeemMode runs RedeemModeCommand. While the command cannot execute,
            // BindCommand disables the control.
            this.BindCommand(ViewModel,
                vm => vm.RedeemModeCommand,
                v => v.ActivateRedeemMode)
                .DisposeWith(ViewModelDisposables);

            // The order mode control pairs with the redeem control above, and each of them runs
            // its own mode command.
            this.BindCommand(ViewModel,
                vm => vm.NormalModeCommand,
                v => v.ActivateOrderMode)
                .DisposeWith(ViewModelDisposables);

            // IosCameraGrid.IsVisible is also bound from IsShowingIosCamera further down, so the
            // grid takes whichever of the two values changed last.
            this.OneWayBind(ViewModel,
                vm => vm.IsIosCameraVisible,
                v => v.IosCameraGrid.IsVisible)
                .DisposeWith(ViewModelDisposables);

            // The picker text mirrors BarcodeOption one way only. A selection on the picker
            // reaches the view model through FilterOptionSelectedCommand instead.
            this.OneWayBind(ViewModel,
                vm => vm.BarcodeOption,
                v => v.BarcodeOptionPicker.Text)
                .DisposeWith(ViewModelDisposables);

            this.OneWayBind(ViewModel,
                vm => vm.Username,
                v => v.CheckoutButton.ImageName)
                .DisposeWith(ViewModelDisposables);

            // AttributeSelector gets the whole attributes view model, and it also receives
            // SelectedCatalog in a later binding.
            this.OneWayBind(ViewModel,
                vm => vm.AttributesViewModel,
                v => v.AttributeSelector.AttributesViewModel)
                .DisposeWith(ViewModelDisposables);

            // The path goes through OnlineSelectedOutletViewModel, so replacing that object or its
            // OnlineOutlets collection swaps the list's items.
            this.OneWayBind(ViewModel,
                vm => vm.OnlineSelectedOutletViewModel.OnlineOutlets,
                v => v.OutletListView.ItemsSource)
                .DisposeWith(ViewModelDisposables);

            // ScanBarcode is two-way with BarcodeEntry, so typing in BarcodeEntry updates the view
            // model. Through the next binding, it also updates BarcodeScannerEntry.
            this.Bind(ViewModel,
                vm => vm.ScanBarcode,
                v => v.BarcodeEntry.Text)
                .DisposeWith(ViewModelDisposables);

            // BarcodeScannerEntry only displays ScanBarcode, so edits made in it do not reach the
            // view model through this binding.
            this.OneWayBind(ViewModel,
                vm => vm.ScanBarcode,
                v => v.BarcodeScannerEntry.Text)
                .DisposeWith(ViewModelDisposables);

            // The path runs through Variation, so when the message handlers replace Variation, the
            // spin editor follows the new variation's AddToCartQuantity.
            this.Bind(ViewModel,
                vm => vm.Variation.AddToCartQuantity,
                v => v.QuantitySpinEdit.Value)
                .DisposeWith(ViewModelDisposables);

            // The quantity is rounded to two places and "0.##" drops trailing zeros. For example,
            // 2.50 shows as "2.5", 3.456 as "3.46" and 4 as "4". Only the spin editor writes back
            // to AddToCartQuantity. This entry is display only.
            this.OneWayBind(ViewModel,
                vm => vm.Variation.AddToCartQuantity,
                v => v.QuantityEntry.Text,
                selector: f => (MathExtension.Round(f, 2)).ToString("0.##"))
                .DisposeWith(ViewModelDisposables);

            // IsDecimal is two-way, so flipping the switch writes straight back to the view model.
            this.Bind(ViewModel,
                vm => vm.IsDecimal,
                v => v.IsDecimalSwitch.IsToggled)
                .DisposeWith(ViewModelDisposables);

            // IsCreditSale is one-way, so toggling IsCreditSwitch by hand does not change
            // IsCreditSale through this binding.
            this.OneWayBind(ViewModel,
                vm => vm.IsCreditSale,
                v => v.IsCreditSwitch.IsToggled)
                .DisposeWith(ViewModelDisposables);

            // Unlike TotalOrderValue, a zero balance is not special-cased, so zero also goes
            // through FormatPriceNumber after the currency symbol.
            this.OneWayBind(ViewModel,
                vm => vm.AvailableCreditBalance,
                v => v.AvailableCreditBalance.Text,
                selector: f => $"{AppState.Country.CurrencySymbol}{f.FormatPriceNumber(false, AppState.Country)}")
                .DisposeWith(ViewModelDisposables);

            // AvailableStock is shown as text through ReactiveUI's default converter, with no
            // custom formatting.
            this.OneWayBind(ViewModel,
                vm => vm.AvailableStock,
                v => v.Stock.Text)
                .DisposeWith(ViewModelDisposables);

            // The redeem and order label frames have separate flags: IsRedeemModeVisible and
            // IsOrderModeVisible.
            this.OneWayBind(ViewModel,
                vm => vm.IsRedeemModeVisible,
                v => v.RedeemLabelFrame.IsVisible)
                .DisposeWith(ViewModelDisposables);

            // IsOrderModeVisible also drives OrderModeCartToolbar further down, so the order label
            // and the order toolbar always appear together.
            this.OneWayBind(ViewModel,
                vm => vm.IsOrderModeVisible,
                v => v.OrderLabelFrame.IsVisible)
                .DisposeWith(ViewModelDisposables);

            // The redeem toolbar is the inverse of order mode, so it shows whenever IsOrderMode is
            // false.
            this.OneWayBind(ViewModel,
                vm => vm.IsOrderMode,
                v => v.RedeemModeCartToolbar.IsVisible,
                selector: f => !f)
                .DisposeWith(ViewModelDisposables);

            // The outlet controls' stack is shown or hidden as one block by IsOutletButtonVisible.
            this.OneWayBind(ViewModel,
                vm => vm.IsOutletButtonVisible,
                v => v.OutletStackLayout.IsVisible)
                .DisposeWith(ViewModelDisposables);

            // The credit sale switch and its stack are hidden together when IsCreditSwitchVisible
            // is false.
            this.OneWayBind(ViewModel,
                vm => vm.IsCreditSwitchVisible,
                v => v.CreditSaleStackLayout.IsVisible)
                .DisposeWith(ViewModelDisposables);

            // The order toolbar uses IsOrderModeVisible, while the redeem toolbar above uses the
            // inverse of IsOrderMode, so these two flags are read independently.
            this.OneWayBind(ViewModel,
                vm => vm.IsOrderModeVisible,
                v => v.OrderModeCartToolbar.IsVisible)
                .DisposeWith(ViewModelDisposables);

            // The wholesale label frame follows its own flag and is independent of the order and
            // redeem modes.
            this.OneWayBind(ViewModel,
                vm => vm.IsWholesaleModeLabelVisible,
                v => v.WholesaleLabelFrame.IsVisible)
                .DisposeWith(ViewModelDisposables);

            // The three tab controls get their page commands as a Command property here. The same
            // commands are also bound with BindCommand below, and they are run from the tabs'
            // SelectionChanged handlers.
            this.OneWayBind(ViewModel,
                vm => vm.NextItemPageCommand,
                v => v.ActivateItemSelection.Command)
                .DisposeWith(ViewModelDisposables);

            this.OneWayBind(ViewModel,
                vm => vm.NextPageCommand,
                v => v.ActivateVariations.Command)
                .DisposeWith(ViewModelDisposables);

            this.OneWayBind(ViewModel,
                vm => vm.PrevPageCommand,
                v => v.ActivateSku.Command)
                .DisposeWith(ViewModelDisposables);

            // SearchControl.Text is one-way from SearchInput, so typed text does not flow back
            // through this binding.
            this.OneWayBind(ViewModel,
                vm => vm.SearchInput,
                v => v.SearchControl.Text)
                .DisposeWith(ViewModelDisposables);

            // FilterOptionSelectedCommand is bound to the picker here, and the picker's
            // SelectionChanged handler also runs it.
            this.BindCommand(ViewModel,
                vm => vm.FilterOptionSelectedCommand,
                v => v.BarcodeOptionPicker)
                .DisposeWith(ViewModelDisposables);

            // SearchCommand runs from both the search control and the search icon, so both trigger
            // the same search.
            this.BindCommand(ViewModel,
                vm => vm.SearchCommand,
                v => v.SearchControl)
                .DisposeWith(ViewModelDisposables);

            this.BindCommand(ViewModel,
                vm => vm.SearchCommand,
                v => v.SearchIcon)
                .DisposeWith(ViewModelDisposables);

            this.BindCommand(ViewModel,
                vm => vm.NextItemPageCommand,
                v => v.ActivateItemSelection)
                .DisposeWith(ViewModelDisposables);

            this.BindCommand(ViewModel,
                vm => vm.NextPageCommand,
                v => v.ActivateVariations)
                .DisposeWith(ViewModelDisposables);

            this.BindCommand(ViewModel,
                vm => vm.PrevPageCommand,
                v => v.ActivateSku)
                .DisposeWith(ViewModelDisposables);

            // Tapping the barcode icon runs PopUpIosCameraCommand. The command's effect on the
            // camera grid comes back through the IsIosCameraVisible and IsShowingIosCamera
            // bindings.
            this.BindCommand(ViewModel,
                vm => vm.PopUpIosCameraCommand,
                v => v.SingleTapBarcodeIcon)
                .DisposeWith(ViewModelDisposables);

            // GotoCheckoutPageCommand runs from CheckoutButton. The button's ImageName is bound
            // from Username above.
            this.BindCommand(ViewModel,
                vm => vm.GotoCheckoutPageCommand,
                v => v.CheckoutButton)
                .DisposeWith(ViewModelDisposables);

            // The package deal items come from IscController, which the message handlers clear
            // with ClearIscPackages before they load a new product.
            this.OneWayBind(ViewModel,
                vm => vm.IscController.IscPackageDeals,
                v => v.IscPackageDealsList.ItemsSource)
                .DisposeWith(ViewModelDisposables);

            // ShowMorePackageDealsButton runs ToggleIscPackageCommand, and the list's visibility
            // follows IsAttributeExpanded in the next binding.
            this.BindCommand(ViewModel,
                vm => vm.ToggleIscPackageCommand,
                v => v.ShowMorePackageDealsButton)
                .DisposeWith(ViewModelDisposables);

            this.OneWayBind(ViewModel,
                vm => vm.IsAttributeExpanded,
                v => v.IscPackageDealsList.IsVisible)
                .DisposeWith(ViewModelDisposables);

            // The outlet address, customer name and outlet code labels are display only and mirror
            // the view model one way.
            this.OneWayBind(ViewModel,
                vm => vm.OutletAddress,
                v => v.OutletAddress.Text)
                .DisposeWith(ViewModelDisposables);

            this.OneWayBind(ViewModel,
                vm => vm.CustomerName,
                v => v.CustomerName.Text)
                .DisposeWith(ViewModelDisposables);

            this.OneWayBind(ViewModel,
                vm => vm.OutletCode,
                v => v.OutletCode.Text)
                .DisposeWith(ViewModelDisposables);

            // ShowPopupCommand runs from both the outlet label and the outlet icon.
            this.BindCommand(ViewModel,
                vm => vm.ShowPopupCommand,
                v => v.ChangeOutletLabel)
                .DisposeWith(ViewModelDisposables);

            this.BindCommand(ViewModel,
                vm => vm.ShowPopupCommand,
                v => v.ChangeOutletIcon)
                .DisposeWith(ViewModelDisposables);

            // OutletPopup.IsOpen is also bound from
            // OnlineSelectedOutletViewModel.ToggleOutletListing at the end of the constructor, so
            // the popup follows whichever value changed last.
            this.OneWayBind(ViewModel,
                vm => vm.IsPopupShowing,
                v => v.OutletPopup.IsOpen)
                .DisposeWith(ViewModelDisposables);

            // AddToCartButton runs AddSaleVarCommand. The ISR add-to-cart button below runs a
            // separate command, IsrAddToCartCommand.
            this.BindCommand(ViewModel,
                vm => vm.AddSaleVarCommand,
                v => v.AddToCartButton)
                .DisposeWith(ViewModelDisposables);

            this.OneWayBind(ViewModel,
                vm => vm.IsMustSell,
                v => v.MustSellFrame.IsVisible)
                .DisposeWith(ViewModelDisposables);

            this.OneWayBind(ViewModel,
                vm => vm.IsItmSet,
                v => v.ItemSetFrame.IsVisible)
                .DisposeWith(ViewModelDisposables);

            this.OneWayBind(ViewModel,
                vm => vm.HasSkuTrackNo,
                v => v.TrackNoFrame.IsVisible)
                .DisposeWith(ViewModelDisposables);

            // SkuTrackNo is two-way, so a track number typed into TrackNoEntry is written back to
            // the view model.
            this.Bind(ViewModel,
                vm => vm.SkuTrackNo,
                v => v.TrackNoEntry.Text)
                .DisposeWith(ViewModelDisposables);

            // The catalog rows come from FilteredCatalog, and the selected row index comes from
            // CatalogController later in the constructor.
            this.OneWayBind(ViewModel,
                vm => vm.FilteredCatalog,
                v => v.CatalogListView.ItemsSource)
                .DisposeWith(ViewModelDisposables);

            this.OneWayBind(ViewModel,
                vm => vm.IsShowingIosCamera,
                v => v.IosCameraGrid.IsVisible)
                .DisposeWith(ViewModelDisposables);

            // The four price frames below split on IsParentTaxable. The taxable pair shows when it
            // is true and the "Just" pair when it is false. A flexi combo product hides all four.
            // The selector reads ViewModel.Product only when IsParentTaxable changes, so a product
            // change alone does not refresh these frames.
            this.OneWayBind(ViewModel,
                vm => vm.Variation.IsParentTaxable,
                v => v.TotalValueFrame.IsVisible,
                f => f && !ViewModel.Product.IsFlexiCombo)
                .DisposeWith(ViewModelDisposables);

            // InformationFrame is visible only in order mode, which is the opposite of
            // RedeemModeCartToolbar.
            this.OneWayBind(ViewModel,
                vm => vm.IsOrderMode,
                v => v.InformationFrame.IsVisible)
                .DisposeWith(ViewModelDisposables);

            // This uses the same rule as TotalValueFrame. With IsParentTaxable true and
            // IsFlexiCombo false the frame shows, and a flexi combo hides it whatever the tax flag
            // is.
            this.OneWayBind(ViewModel,
                vm => vm.Variation.IsParentTaxable,
                v => v.SalesPriceFrame.IsVisible,
                f => f && !ViewModel.Product.IsFlexiCombo)
                .DisposeWith(ViewModelDisposables);

            // "0.##" shows at most two decimals and no currency symbol. For example, 12.5 becomes
            // "12.5", 10 becomes "10" and 3.456 becomes "3.46".
            this.OneWayBind(ViewModel,
                vm => vm.Variation.ProductPrice,
                v => v.ProductPriceFor.Text,
                f => f.ToString("0.##"))
                .DisposeWith(ViewModelDisposables);

            // This is the inverse of the taxable frames above, so at most one of the two sets is
            // visible.
            this.OneWayBind(ViewModel,
                vm => vm.Variation.IsParentTaxable,
                v => v.JustTotalValueFrame.IsVisible,
                f => !f && !ViewModel.Product.IsFlexiCombo)
                .DisposeWith(ViewModelDisposables);

            // For example, when IsParentTaxable is false and the product is not a flexi combo,
            // this frame and JustTotalValueFrame show while the taxable pair hides.
            this.OneWayBind(ViewModel,
                vm => vm.Variation.IsParentTaxable,
                v => v.JustSalesPriceFrame.IsVisible,
                f => !f && !ViewModel.Product.IsFlexiCombo)
                .DisposeWith(ViewModelDisposables);

            // This label shows the same ProductPrice with the same "0.##" format as
            // ProductPriceFor, so both price frame pairs show one figure.
            this.OneWayBind(ViewModel,
                vm => vm.Variation.ProductPrice,
                v => v.ProductPriceNoTaxFor.Text,
                f => f.ToString("0.##"))
                .DisposeWith(ViewModelDisposables);

            // Variations feeds VariationListView, and it also feeds the flattened shipping and
            // discount pickers further down.
            this.OneWayBind(ViewModel,
                vm => vm.Variations,
                v => v.VariationListView.ItemsSource)
                .DisposeWith(ViewModelDisposables);

            // ShowAllSku runs ShowAllSkuCommand with no parameter.
            this.BindCommand(ViewModel,
                vm => vm.ShowAllSkuCommand,
                v => v.ShowAllSku)
                .DisposeWith(ViewModelDisposables);

            this.OneWayBind(ViewModel,
                vm => vm.HasOnlineOutlet,
                v => v.OutletFrame.IsVisible)
                .DisposeWith(ViewModelDisposables);

            this.OneWayBind(ViewModel,
                vm => vm.IsAttributesPresent,
                v => v.AttributeFrame.IsVisible)
                .DisposeWith(ViewModelDisposables);

            // AttributeSelector receives SelectedCatalog, which the CatalogListView selection
            // handler sets.
            this.OneWayBind(ViewModel,
                vm => vm.SelectedCatalog,
                v => v.AttributeSelector.SelectedCatalog)
                .DisposeWith(ViewModelDisposables);

            // Each quick quantity control runs its own command. The resulting quantity reaches the
            // screen through the AddToCartQuantity bindings above.
            this.BindCommand(ViewModel,
                vm => vm.QuantityZero,
                v => v.ClickQuantityZero)
                .DisposeWith(ViewModelDisposables);

            this.BindCommand(ViewModel,
                vm => vm.QuantityOne,
                v => v.ClickQuantityOne)
                .DisposeWith(ViewModelDisposables);

            this.BindCommand(ViewModel,
                vm => vm.QuantityTwo,
                v => v.ClickQuantityTwo)
                .DisposeWith(ViewModelDisposables);

            this.BindCommand(ViewModel,
                vm => vm.QuantityThree,
                v => v.ClickQuantityThree)
                .DisposeWith(ViewModelDisposables);

            this.BindCommand(ViewModel,
                vm => vm.QuantitySpin,
                v => v.QuantitySpin)
                .DisposeWith(ViewModelDisposables);

            // Unlike the other currency labels, this one puts a space between the symbol and the
            // formatted number.
            this.OneWayBind(ViewModel,
                vm => vm.TotalSaleAmount,
                v => v.TotalSaleAmount.Text,
                selector: f => $"{AppState.Country.CurrencySymbol} {f.FormatPriceNumber(false, AppState.Country)}")
                .DisposeWith(ViewModelDisposables);

            // The ISR add-to-cart button is bound separately from AddToCartButton, so the two
            // buttons run different commands.
            this.BindCommand(ViewModel,
                vm => vm.IsrAddToCartCommand,
                v => v.AddToCartIsrButton)
                .DisposeWith(ViewModelDisposables);

            // The sale variation package deals list takes its items from
            // SalesVarPackageDealsViewModels and its visibility from IsPackageDealsVisible in the
            // next binding.
            this.OneWayBind(ViewModel,
                vm => vm.SalesVarPackageDealsViewModels,
                v => v.PackageDealsList.ItemsSource)
                .DisposeWith(ViewModelDisposables);

            this.OneWayBind(ViewModel,
                vm => vm.IsPackageDealsVisible,
                v => v.PackageDealsList.IsVisible)
                .DisposeWith(ViewModelDisposables);

            this.OneWayBind(ViewModel,
                vm => vm.IsDescriptionVisible,
                v => v.ProductDescriptionFrame.IsVisible)
                .DisposeWith(ViewModelDisposables);

            this.OneWayBind(ViewModel,
                vm => vm.HasRewardAvailable,
                v => v.RewardFrame.IsVisible)
                .DisposeWith(ViewModelDisposables);

            this.OneWayBind(ViewModel,
                vm => vm.IsProductImageVisible,
                v => v.ProductImageFrame.IsVisible)
                .DisposeWith(ViewModelDisposables);

            this.OneWayBind(ViewModel,
                vm => vm.IsFreeGood,
                v => v.FreeGoodFrame.IsVisible)
                .DisposeWith(ViewModelDisposables);

            // The two free good range controls exclude each other. A quantity-based free good
            // shows the more-than control, and any other free good shows the less-than control.
            this.OneWayBind(ViewModel,
                vm => vm.Product.FreeGood.IsFreeGoodQuantityBased,
                v => v.FreeGoodMoreThanRange.IsVisible)
                .DisposeWith(ViewModelDisposables);

            this.OneWayBind(ViewModel,
                vm => vm.Product.FreeGood.IsFreeGoodQuantityBased,
                v => v.FreeGoodLessThanRange.IsVisible,
                f => !f)
                .DisposeWith(ViewModelDisposables);

            this.OneWayBind(ViewModel,
                vm => vm.IsProductDiscountListVisible,
                v => v.ProductDiscountListView.IsVisible)
                .DisposeWith(ViewModelDisposables);

            this.OneWayBind(ViewModel,
                vm => vm.IsUnitPriceTaxDisplayVisible,
                v => v.UnitPriceTaxDisplayFrame.IsVisible)
                .DisposeWith(ViewModelDisposables);

            this.OneWayBind(ViewModel,
                vm => vm.IsUnitPriceTaxRemovedDisplayVisible,
                v => v.UnitPriceTaxRemovedDisplayFrame.IsVisible)
                .DisposeWith(ViewModelDisposables);

            this.OneWayBind(ViewModel,
                vm => vm.IsRewardPointsDisplayVisible,
                v => v.RewardPointsDisplayFrame.IsVisible)
                .DisposeWith(ViewModelDisposables);

            // ShippingList lists only the selected product's Shippings, whereas ShippingPicker
            // below lists the shippings of every variation.
            this.OneWayBind(ViewModel,
                vm => vm.SelectedProduct,
                v => v.ShippingList.ItemsSource,
                selector: f => f.Shippings)
                .DisposeWith(ViewModelDisposables);

            this.OneWayBind(ViewModel,
                vm => vm.Variation.ShippingIndex,
                v => v.ShippingList.SelectedItem)
                .DisposeWith(ViewModelDisposables);

            // SelectMany flattens the lists in order. For example, two variations with two and one
            // shipping entries give the picker three items.
            this.OneWayBind(ViewModel,
                vm => vm.Variations,
                v => v.ShippingPicker.ItemsSource,
                f => f.SelectMany(o => o.Shippings))
                .DisposeWith(ViewModelDisposables);

            // The catalog selection index is pushed from CatalogController to the list view one
            // way only. User selections go back through the SelectionChanged handler instead.
            this.OneWayBind(ViewModel,
                vm => vm.CatalogController.SelectedItemIndex,
                v => v.CatalogListView.SelectedItemIndex)
                .DisposeWith(ViewModelDisposables);

            this.OneWayBind(ViewModel,
                vm => vm.Variation.ShippingIndex,
                v => v.ShippingPicker.SelectedItem)
                .DisposeWith(ViewModelDisposables);

            // Like the shipping picker, the discount picker lists the DiscountItems of every
            // variation, concatenated in the order of the variations.
            this.OneWayBind(ViewModel,
                vm => vm.Variations,
                v => v.DiscountPicker.ItemsSource,
                f => f.SelectMany(o => o.DiscountItems))
                .DisposeWith(ViewModelDisposables);

            // DiscountIndex sets the picker's index here, and the picker's SelectionChanged
            // handler writes its SelectedIndex back into DiscountIndex.
            this.OneWayBind(ViewModel,
                vm => vm.Variation.DiscountIndex,
                v => v.DiscountPicker.SelectedIndex)
                .DisposeWith(ViewModelDisposables);

            // DiscountList holds only the selected product's discount items, so it can differ from
            // DiscountPicker when there are several variations.
            this.OneWayBind(ViewModel,
                vm => vm.SelectedProduct,
                v => v.DiscountList.ItemsSource,
                selector: f => f.DiscountItems)
                .DisposeWith(ViewModelDisposables);

            this.OneWayBind(ViewModel,
                vm => vm.Variation.DiscountIndex,
                v => v.DiscountList.SelectedItem)
                .DisposeWith(ViewModelDisposables);

            this.OneWayBind(ViewModel,
                vm => vm.HasTaxRemoved,
                v => v.ProductUnitTaxRemovedFrame.IsVisible)
                .DisposeWith(ViewModelDisposables);

            // The out-of-stock reasons come from the current Product. Taps on them are handled by
            // the OosList selection handler, which flags at most one reason.
            this.OneWayBind(ViewModel,
                vm => vm.Product,
                v => v.OosList.ItemsSource,
                selector: f => f.OutOfStocks)
                .DisposeWith(ViewModelDisposables);

            this.OneWayBind(ViewModel,
                vm => vm.HasOosTrackNo,
                v => v.OosTrackNoFrame.IsVisible)
                .DisposeWith(ViewModelDisposables);

            this.OneWayBind(ViewModel,
                vm => vm.OosTrackNo,
                v => v.OosTrackNo.Text)
                .DisposeWith(ViewModelDisposables);

            // The base unit price frame is shown by its own flag, separate from the tax display
            // frames.
            this.OneWayBind(ViewModel,
                vm => vm.IsProductBaseUnitPriceVisible,
                v => v.BaseUnitPriceFrame.IsVisible)
                .DisposeWith(ViewModelDisposables);

            this.OneWayBind(ViewModel,
                vm => vm.HasDiscounts,
                v => v.DiscountSelector.IsVisible)
                .DisposeWith(ViewModelDisposables);

            // The shipping picker only appears when there is a real choice, that is more than one
            // shipping entry.
            this.OneWayBind(ViewModel,
                vm => vm.Shippings,
                v => v.ShippingPicker.IsVisible,
                selector: f => f.Count > 1)
                .DisposeWith(ViewModelDisposables);

            // ProductUnitPriceFrame is visible only while the product is discounted.
            this.OneWayBind(ViewModel,
                vm => vm.IsProductDiscounted,
                v => v.ProductUnitPriceFrame.IsVisible)
                .DisposeWith(ViewModelDisposables);

            this.OneWayBind(ViewModel,
                vm => vm.HasWishListOutlet,
                v => v.HasWishListOutlet.Text)
                .DisposeWith(ViewModelDisposables);

            this.OneWayBind(ViewModel,
                vm => vm.IsCreditNoteSource,
                v => v.ShowForCreditNote.IsVisible)
                .DisposeWith(ViewModelDisposables);

            this.OneWayBind(ViewModel,
                vm => vm.OutletName,
                v => v.OutletName.Text)
                .DisposeWith(ViewModelDisposables);

            this.OneWayBind(ViewModel,
                vm => vm.Search,
                v => v.SearchEntry.Text)
                .DisposeWith(ViewModelDisposables);

            this.OneWayBind(ViewModel,
                vm => vm.IsOutOfStockPresent,
                v => v.OutOfStockFrame.IsVisible)
                .DisposeWith(ViewModelDisposables);

            // ShowDiscountListCommand is bound to DiscountSelector's Command property, and the
            // selector itself is visible only when HasDiscounts is true.
            this.BindCommand(ViewModel,
                vm => vm.ShowDiscountListCommand,
                v => v.DiscountSelector.Command)
                .DisposeWith(ViewModelDisposables);

            // The display price and regular price strings are shown as given. The three prices
            // below get the currency prefix added here.
            this.OneWayBind(ViewModel,
                vm => vm.ProductDisplayPrice,
                v => v.ProductDisplayPrice.Text)
                .DisposeWith(ViewModelDisposables);

            this.OneWayBind(ViewModel,
                vm => vm.ProductDisplayRegularPrice,
                v => v.ProductDisplayRegularPrice.Text)
                .DisposeWith(ViewModelDisposables);

            // This uses AppState.CountryCurrency followed directly by the formatted number with no
            // space, while the earlier totals use Country.CurrencySymbol.
            this.OneWayBind(ViewModel,
                vm => vm.ProductUnitTaxAmount,
                v => v.ProductUnitTaxAmount.Text,
                f => string.Format("{0}{1}", AppState.CountryCurrency, f.FormatPriceNumber(false, AppState.Country)))
                .DisposeWith(ViewModelDisposables);

            this.OneWayBind(ViewModel,
                vm => vm.ProductUnitPriceExcTax,
                v => v.ProductUnitPriceExcTax.Text,
                f => string.Format("{0}{1}", AppState.CountryCurrency, f.FormatPriceNumber(false, AppState.Country)))
                .DisposeWith(ViewModelDisposables);

            this.OneWayBind(ViewModel,
                vm => vm.ProductBaseUnitPrice,
                v => v.ProductBaseUnitPrice.Text,
                f => string.Format("{0}{1}", AppState.CountryCurrency, f.FormatPriceNumber(false, AppState.Country)))
                .DisposeWith(ViewModelDisposables);

            // The weight and unit strings come preformatted from the view model.
            this.OneWayBind(ViewModel,
                vm => vm.ProductWeightDisplay,
                v => v.ProductWeightDisplay.Text)
                .DisposeWith(ViewModelDisposables);

            this.OneWayBind(ViewModel,
                vm => vm.ProductDisplayUnit,
                v => v.ProductDisplayUnit.Text)
                .DisposeWith(ViewModelDisposables);

            // The SKU tab turns to the warning colour when the product has no description, and to
            // the normal active colour otherwise.
            this.OneWayBind(ViewModel,
                vm => vm.Product.ProductDescription,
                v => v.ActivateSku.ActiveTabBackgroundColor,
                f => !string.IsNullOrEmpty(f) ? Color.FromHex(getString("ActiveIconColor")) : Color.FromHex(getString("ActiveIconWarningColor")))
                .DisposeWith(ViewModelDisposables);

            // This is the second source for OutletPopup.IsOpen, which is also bound from
            // IsPopupShowing.
            this.OneWayBind(ViewModel,
                vm => vm.OnlineSelectedOutletViewModel.ToggleOutletListing,
                v => v.OutletPopup.IsOpen)
                .DisposeWith(ViewModelDisposables);

            // The outlet name frame follows the online outlet view model rather than the page view
            // model.
            this.OneWayBind(ViewModel,
                vm => vm.OnlineSelectedOutletViewModel.IsOutletLabelVisible,
                v => v.OutletNameFrame.IsVisible)
                .DisposeWith(ViewModelDisposables);

            #endregion --[Binding]--
        }

        /// <summary>
        /// Returns the delegate that attaches control events and MessagingCenter handlers. The
        /// handlers read the page's ViewModel property each time they fire, so they act on
        /// whichever view model is current at that moment.
        /// </summary>
        protected override Action<MixedSkuCatalogViewModel> RegisterViewModelBindings()
        {
            // Every handler in this delegate is attached each time the delegate runs.
            return viewModel =>
            {
                #region

                #region [Infinite Scroll Event]

                // Reaching the last visible item asks the view model for more data. Scrolled fires
                // repeatedly while the last item stays in view, so LoadMoreOrScroll can be called
                // several times in a row.
                CatalogListView.Scrolled += (sender, o) =>
                {
                    // Scroll events that do not reach the last item end here without loading
                    // anything.
                    if (!o.IsLastItemVisible)
                        return;

                    ViewModel.LoadMoreOrScroll();
                };

                // The variation list uses the same last-item rule as the catalog list and calls
                // the same LoadMoreOrScroll.
                VariationListView.Scrolled += (sender, o) =>
                {
                    if (!o.IsLastItemVisible)
                        return;

                    ViewModel.LoadMoreOrScroll();
                };

                // The outlet list shares the same load-more call as the catalog and variation
                // lists.
                OutletListView.Scrolled += (sender, o) =>
                {
                    if (!o.IsLastItemVisible)
                        return;

                    ViewModel.LoadMoreOrScroll();
                };

                #endregion [Infinite Scroll Event]

                CatalogListView.SelectionChanged += (sender, args) =>
                {
                    // The first newly selected item becomes SelectedCatalog. An item that is not a
                    // WpProductVariation sets it to null.
                    ViewModel.SelectedCatalog = args.AddedItems[0] as WpProductVariation;
                };

                // The selected warehouse is copied into three separate Variation fields. All three
                // must be updated together so the shipping name and id match the selected object.
                ShippingList.SelectionChanged += (sender, args) =>
                {
                    // The item is read from the list's SelectedItem rather than from args. When
                    // nothing is selected, or the item is not a WarehouseViewModel, the handler
                    // leaves the variation's shipping fields as they are.
                    var item = (sender as SfListView).SelectedItem as WarehouseViewModel;

                    if (item == null)
                        return;

                    ViewModel.Variation.SelectedShipping = item;
                    ViewModel.Variation.ShippingName = item.Shipping;
                    ViewModel.Variation.ShippingId = item.WarehouseId;
                };

                // Tapping an out-of-stock reason works as a toggle with at most one item flagged.
                // The previous item's flag is cleared first. Tapping the same item again leaves
                // nothing selected, and tapping a different item selects and flags it.
                OosList.SelectionChanged += (sender, args) =>
                {
                    // The same null guard as in the shipping list applies, so an item that is not
                    // a WpProductOutOfStockViewModel changes nothing.
                    var item = (sender as SfListView).SelectedItem as WpProductOutOfStockViewModel;

                    if (item == null)
                        return;

                    if (ViewModel.Variation.SelectedOutOfStock != null)
                    {
                        ViewModel.Variation.SelectedOutOfStock.IsSelected = false;
                    }

                    // For example, if reason A is flagged and B is tapped, A is unflagged and B
                    // becomes selected and flagged. Tapping B again unflags it and leaves
                    // SelectedOutOfStock null.
                    if (ViewModel.Variation.SelectedOutOfStock == item)
                    {
                        ViewModel.Variation.SelectedOutOfStock = null;
                    }
                    else
                    {
                        ViewModel.Variation.SelectedOutOfStock = item;
                        ViewModel.Variation.SelectedOutOfStock.IsSelected = true;
                    }
                };

                // The quantity spin editor is rebuilt on the UI thread whenever the variation's
                // discounted state changes.
                this.WhenAnyValue(x => x.ViewModel.Variation)
                    .Where(v => v != null)
                    .Select(v => v.WhenValueChanged(f => f.IsDiscounted))
                    .Switch()
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(isDiscounted =>
                    {
                        // The emitted value is not read, since only the change matters. Switch
                        // drops the previous variation's stream, so only the current variation's
                        // IsDiscounted changes trigger a rebuild.
                        InitStockQuantitySpinEditor();
                    })
                    .DisposeWith(ViewModelDisposables);

                #region Discount Actions

                DiscountPicker.SelectionChanged += (sender, args) =>
                {
                    // The picker can raise SelectionChanged before any variation exists, so the
                    // index is stored only when one is present.
                    if (ViewModel.Variation == null)
                        return;

                    ViewModel.Variation.DiscountIndex = DiscountPicker.SelectedIndex;
                };

                #endregion Discount Actions

                #region Item Tab Control Actions

                // ReactiveUI commands run only when their Execute observable is subscribed, so
                // each tab switch subscribes to fire the matching page command.
                ActivateSku.SelectionChanged += delegate (object o, SelectionChangedEventArgs args)
                {
                    // Execute().Subscribe() starts the command without waiting for it to finish.
                    // The tab switch and the command run side by side.
                    ViewModel.PrevPageCommand.Execute().Subscribe();
                };

                ActivateVariations.SelectionChanged += delegate (object o, SelectionChangedEventArgs args)
                {
                    ViewModel.NextPageCommand.Execute().Subscribe();
                };

                ActivateItemSelection.SelectionChanged += delegate (object o, SelectionChangedEventArgs args)
                {
                    ViewModel.NextItemPageCommand.Execute().Subscribe();
                };

                #endregion Item Tab Control Actions

                BarcodeOptionPicker.SelectionChanged += (sender, args) =>
                {
                    // No parameter is passed to the command, and the event args are not read.
                    ViewModel.FilterOptionSelectedCommand.Execute().Subscribe();
                };

                #region Things to do with RedeemMode

                // Redeem mode resets the tax flag and clears the package deals before it toggles
                // the associated button.
                MessagingCenter.Subscribe<MixSkuPage>(this, ButtonHelper.RedeemMode, async (sender) =>
                {
                    // With IsParentTaxable set to true, the price frame bindings show the taxable
                    // pair and hide the "Just" pair, unless the product is a flexi combo.
                    ViewModel.Variation.IsParentTaxable = true;

                    // IscPackageDealsList is bound to IscController.IscPackageDeals, so clearing
                    // it here also empties the list shown.
                    ViewModel.IscController.ClearIscPackages();

                    // AssociatedButton is read once into item. When it is null, the toggle and the
                    // free good save are both skipped.
                    var item = AssociatedButton;

                    if (item != null)
                    {
                        // The product shown by the previous toggle is deselected so only the
                        // current one stays marked.
                        if (item.PreviousCatalogItemViewModel != null)
                            item.PreviousCatalogItemViewModel.Product.IsSelected = false;

                        // IsEnableToggleSettings is lowered while IsActive flips and raised again
                        // right after.
                        item.IsEnableToggleSettings = false;
                        item.IsActive = !item.IsActive;
                        item.IsEnableToggleSettings = true;

                        // The free good is saved each time the button's product RedeemQuantity
                        // changes.
                        var saveResults = await ViewModel.ObserveSaveFreeGoodItem(item
                                .WhenAnyValue(f => f.Product.FreeGood.RedeemQuantity)
                                .Select(f => Unit.Default),
                            item.Product,
                            item);

                        // The current product is remembered so the next redeem toggle can deselect
                        // it.
                        item.PreviousCatalogItemViewModel = item.Product;
                    }
                });

                // These steps run in order. An outlet is resolved before the refresh. Product is
                // set before ProductChanged and before the variation is derived from it. Products
                // must be loaded before Variations is computed from them. A null product is
                // ignored.
                MessagingCenter.Subscribe<MixSkuPage, WpProduct>(this, ButtonHelper.CatalogItemsAvailabel, async (sender, arg) =>
                {
                    // A null product ends the handler before any view model state is reset.
                    if (arg == null)
                        return;

                    ViewModel.Variation.IsParentTaxable = true;
                    ViewModel.IscController.ClearIscPackages();

                    // A default outlet is fetched, and awaited, only when the variation has none.
                    // This way the refresh and product setup that follow have an outlet.
                    if (ViewModel.Variation.SelectedOutlet == null)
                        await ViewModel.GetDefaultOutlet();

                    // RefreshDb is started, but the handler does not wait for it before it changes
                    // Product.
                    ViewModel.RefreshDb.Execute().Subscribe();

                    ViewModel.Product = arg;

                    ViewModel.CatalogController.ProductChanged(ViewModel.Product);

                    // The new variation is built from the new Product and the outgoing variation's
                    // SaleDiscounts. That is why this must run before Variation is replaced.
                    ViewModel.Variation = ViewModel.Product.GetPossibleVariationForProduct(ViewModel.Variation.SaleDiscounts);

                    // HandleDeappRedirect is started without waiting, just after the new variation
                    // is in place.
                    ViewModel.HandleDeappRedirect.Execute().Subscribe();

                    // A new ObservableCollection copies the product's attributes, so later changes
                    // to SelectedODAtt do not alter Product.Attributes.
                    ViewModel.SelectedODAtt = new ObservableCollection<WpProductAttribute>(
                        ViewModel.Product.Attributes);

                    // The attribute filter gets an empty starting collection and the selected
                    // attributes, and its awaited result becomes Products.
                    ViewModel.Products =
                        await ViewModel.AttributesViewModel.ProductsWithVariationsAvailable(
                            new ObservableCollection<WpProduct>(), ViewModel.SelectedODAtt);

                    // Variations is computed only after Products has been assigned, because it is
                    // derived from that list.
                    ViewModel.Variations =
                        await ViewModel.AttributesViewModel.ProductVariationsAvailable(
                            ViewModel.Products);

                    // A flexi combo takes the product price. This runs after Variation is
                    // replaced, because the new variation would otherwise carry its own price.
                    if (ViewModel.Product.IsFlexiCombo)
                        ViewModel.Variation.ProductPrice = ViewModel.Product.Price;

                    // The flow ends by switching to the variations tab.
                    ActivateVariations.Command.Execute().Subscribe();
                });

                // This is the outlet-specific entry point. The online outlet is reset first, then
                // the new outlet is loaded through the main thread queue, and the list is reloaded
                // before the product is read.
                MessagingCenter.Subscribe<MixSkuPage, AvailableOutletViewModel>(this, ButtonHelper.CatalogItemsAvailabelByOutlet, async (sender, arg) =>
                {
                    // An empty message is ignored before any state is reset.
                    if (arg == null) return;
                    var item = arg;

                    // As in the product handler, the tax flag and the package deals are reset
                    // before the outlet is loaded.
                    ViewModel.Variation.IsParentTaxable = true;
                    ViewModel.IscController.ClearIscPackages();

                    // The previous online outlet is reset and awaited before the new one is
                    // requested.
                    await ViewModel.ResetOnlineOutlet();
                    // Loading the outlet is queued on the main thread action queue and awaited, so
                    // LoadOrScroll below sees the new outlet.
                    await RxSchedulers.MainThreadActions.AddToQueue(async () =>
                    {
                        await ViewModel.GetOnlineOutlet(item.Outlet);
                    });

                    // The list is reloaded and awaited before the product is read from the
                    // outlet's catalog.
                    await ViewModel.LoadOrScroll();

                    // The first catalog entry becomes the current product, so the list is expected
                    // to hold at least one entry.
                    ViewModel.Product = item.CatalogItemViews[0].WpProduct;

                    ViewModel.CatalogController.ProductChanged(ViewModel.Product);

                    // As in the product handler, the new variation is derived from the new Product
                    // and the old variation's SaleDiscounts.
                    ViewModel.Variation = ViewModel.Product.GetPossibleVariationForProduct(ViewModel.Variation.SaleDiscounts);

                    ViewModel.HandleDeappRedirect.Execute().Subscribe();

                    // Here Products comes straight from the outlet's catalog instead of the
                    // attribute filter. Variations are then computed from it.
                    ViewModel.Products = item.CatalogItemViews.ToObservableCollection();
                    ViewModel.Variations =
                        await ViewModel.AttributesViewModel.ProductVariationsAvailable(
                            ViewModel.Products);

                    // Here SelectedODAtt is set after Variations, since the outlet's Products do
                    // not pass through the attribute filter.
                    ViewModel.SelectedODAtt = new ObservableCollection<WpProductAttribute>(
                        ViewModel.Product.Attributes);

                    // The flexi combo price override comes after Variation is replaced, as in the
                    // product handler.
                    if (ViewModel.Product.IsFlexiCombo)
                        ViewModel.Variation.ProductPrice = ViewModel.Product.Price;

                    // The outlet flow also ends on the variations tab.
                    ActivateVariations.Command.Execute().Subscribe();
                });

                #endregion Things to do with RedeemMode

                // Any property change on the variation list, in order mode only, recentres the
                // grid on the selected row. The scroll is posted to the main thread so it runs
                // after the change is applied.
                VariationListView.PropertyChanged += (sender, args) =>
                {
                    // Outside order mode, property changes on the variation list cause no
                    // scrolling.
                    if (ViewModel.IsOrderMode)
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            // With no selected item there is no row to centre, so nothing is
                            // scrolled.
                            if (VariationListView.SelectedItem != null)
                            {
                                // For example, a selected index of 7 scrolls row 7 to the centre
                                // of the grid, with animation.
                                int scrollToRowIndex = VariationListView.SelectedItemIndex;
                                (VariationListView.LayoutManager as GridLayout).ScrollToRowIndex(scrollToRowIndex, ScrollToPosition.Center, true);
                            }
                        });
                };

                #endregion
            };
        }

        /// <summary>
        /// IsTouchScreen is set to true here and nowhere else in this file.
        /// </summary>
        private void BarcodeEntry_OnFocused(object sender, EventArgs e)
        {
            // Focusing the barcode entry marks input as coming from the touch screen instead of a
            // scanner.
            ViewModel.IsTouchScreen = true;
        }

        /// <summary>
        /// This builds the catalog cell in code. Each control binds to a CatalogItemViewModel
        /// member, and a tap anywhere on the cell runs SelectItemCommand.
        /// </summary>
        private DataTemplate CreateCatalogItemTemplate()
        {
            // The factory runs for each cell the list creates, so every cell gets its own
            // controls. Each binding path resolves against that cell's CatalogItemViewModel
            // BindingContext.
            return new DataTemplate(() =>
            {
                // The tap recognizer is attached to the whole cell layout at the end, so any tap
                // on the cell that a child control does not handle runs SelectItemCommand.
                var itemTap = new TapGestureRecognizer();
                itemTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(CatalogItemViewModel.SelectItemCommand));

                var productImage = new Image();
                // The image is both hidden by IsImageVisible and sourced from ImageUrl, so an item
                // without an image can hide the control.
                productImage.SetBinding(VisualElement.IsVisibleProperty, nameof(CatalogItemViewModel.IsImageVisible));
                productImage.SetBinding(Image.SourceProperty, nameof(CatalogItemViewModel.ImageUrl));

                var repViewOnlyLabel = new Label();
                repViewOnlyLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(CatalogItemViewModel.IsRepViewOnly));

                var mustSellFrame = new Frame();
                mustSellFrame.SetBinding(VisualElement.IsVisibleProperty, nameof(CatalogItemViewModel.IsMustSell));

                var salesRemainingDaysLabel = new Label();
                salesRemainingDaysLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(CatalogItemViewModel.HasSalesRemainingDays));
                salesRemainingDaysLabel.SetBinding(Label.TextProperty, nameof(CatalogItemViewModel.SalesRemainingDays));

                var barcodeLabel = new Label();
                barcodeLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(CatalogItemViewModel.HasBarcode));
                // The barcode label is visible only when HasBarcode is true.
                barcodeLabel.SetBinding(Label.TextProperty, nameof(CatalogItemViewModel.Barcode), BindingMode.TwoWay);

                var productSkuLabel = new Label();
                productSkuLabel.SetBinding(Label.TextProperty, nameof(CatalogItemViewModel.ProductSku));

                var stockQuantityView = new ContentView();
                stockQuantityView.SetBinding(VisualElement.IsVisibleProperty, nameof(CatalogItemViewModel.IsStockQuantityVisible));
                // Binding BindingContext to ProductStockQuantityItemViewModel makes any bindings
                // inside this view resolve against that nested view model, not against the cell
                // item.
                stockQuantityView.SetBinding(BindingContextProperty, nameof(CatalogItemViewModel.ProductStockQuantityItemViewModel), BindingMode.TwoWay);

                var productNameLabel = new Label();
                productNameLabel.SetBinding(Label.TextProperty, nameof(CatalogItemViewModel.ProductDisplayName));

                var redeemModeLabel = new Label();
                // The redeem mode label shows only when the item's IsRedeemMode is true.
                redeemModeLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(CatalogItemViewModel.IsRedeemMode), BindingMode.TwoWay);

                var productFlexiCompositeLabel = new Label();
                // This binds through a nested path as a string, so renaming Product or
                // IsFlexiComposite will not be caught by nameof.
                productFlexiCompositeLabel.SetBinding(VisualElement.IsVisibleProperty, "Product.IsFlexiComposite");

                var editUnitPriceButton = new Button();
                editUnitPriceButton.SetBinding(VisualElement.IsVisibleProperty, nameof(CatalogItemViewModel.IsEditUnitPriceVisible));
                editUnitPriceButton.SetBinding(Button.CommandProperty, nameof(CatalogItemViewModel.EditUnitPriceCommand));

                // The unit price label is two spans, the currency symbol and then
                // ProductUnitPrice, built by CreatePriceLabel.
                var unitPriceLabel = CreatePriceLabel(nameof(CatalogItemViewModel.ProductUnitPrice));

                var taxInclusiveUnitPriceLabel = new Label();
                // The tax-inclusive figure appears under the unit price only when
                // ShouldDisplayPriceInclusiveOfTax is true.
                taxInclusiveUnitPriceLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(CatalogItemViewModel.ShouldDisplayPriceInclusiveOfTax), BindingMode.TwoWay);
                taxInclusiveUnitPriceLabel.SetBinding(Label.TextProperty, nameof(CatalogItemViewModel.ProductTaxInclusiveUnitPrice));

                // Tapping the price block runs EditUnitPriceCommand in addition to the dedicated
                // button.
                var editUnitPriceTap = new TapGestureRecognizer();
                editUnitPriceTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(CatalogItemViewModel.EditUnitPriceCommand));

                var unitPriceLayout = new StackLayout
                {
                    Children = { unitPriceLabel, taxInclusiveUnitPriceLabel }
                };
                // The gesture sits on the layout, so a tap on either price label runs
                // EditUnitPriceCommand.
                unitPriceLayout.GestureRecognizers.Add(editUnitPriceTap);

                // The regular price uses the same two-span label, with ProductRegularPrice as the
                // value.
                var regularPriceLabel = CreatePriceLabel(nameof(CatalogItemViewModel.ProductRegularPrice));

                var taxInclusiveRegularPriceLabel = new Label();
                taxInclusiveRegularPriceLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(CatalogItemViewModel.ShouldDisplayPriceInclusiveOfTax), BindingMode.TwoWay);
                taxInclusiveRegularPriceLabel.SetBinding(Label.TextProperty, nameof(CatalogItemViewModel.ProductTaxInclusiveRegularPrice));

                var regularPriceLayout = new StackLayout
                {
                    Children = { regularPriceLabel, taxInclusiveRegularPriceLabel }
                };
                // The regular price block shows only for discounted products, so the crossed-out
                // price appears beside the unit price.
                regularPriceLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(CatalogItemViewModel.IsProductDiscounted));

                var discountTextLabel = new Label();
                discountTextLabel.SetBinding(Label.TextProperty, nameof(CatalogItemViewModel.DiscountText));

                var rewardPointsLabel = new Label();
                rewardPointsLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(CatalogItemViewModel.IsRewardAvailable));
                rewardPointsLabel.SetBinding(Label.TextProperty, nameof(CatalogItemViewModel.RewardPoints), BindingMode.TwoWay);

                var baseUnitPriceLabel = CreatePriceLabel(nameof(CatalogItemViewModel.ProductBaseUnitPrice));
                // Besides its price spans, the base unit price label has its own visibility, from
                // IsProductBaseUnitPriceVisible.
                baseUnitPriceLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(CatalogItemViewModel.IsProductBaseUnitPriceVisible));

                var productWeightLabel = new Label();
                productWeightLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(CatalogItemViewModel.HasProductWeight));
                productWeightLabel.SetBinding(Label.TextProperty, nameof(CatalogItemViewModel.ProductWeightDisplay));

                var flexiCompositeLabel = new Label();
                flexiCompositeLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(CatalogItemViewModel.IsFlexiComposite));
                // The flexi composite label shows the item's currency symbol and is visible only
                // when IsFlexiComposite is true.
                flexiCompositeLabel.SetBinding(Label.TextProperty, nameof(CatalogItemViewModel.CurrencySymbol), BindingMode.TwoWay);

                var stockOperationView = new ContentView();
                stockOperationView.SetBinding(VisualElement.IsVisibleProperty, nameof(CatalogItemViewModel.IsStockOperation));

                var wholesaleLabel = new Label();
                wholesaleLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(CatalogItemViewModel.IsWholesaleProduct), BindingMode.TwoWay);

                var attributeOptionView = new ContentView();
                attributeOptionView.SetBinding(VisualElement.IsVisibleProperty, nameof(CatalogItemViewModel.IsAttributeOptionVisible));

                // The order of the Children list sets the top-to-bottom order of the cell's
                // content, starting with the image and ending with the attribute options.
                var itemLayout = new StackLayout
                {
                    Children =
                    {
                        productImage,
                        repViewOnlyLabel,
                        mustSellFrame,
                        salesRemainingDaysLabel,
                        barcodeLabel,
                        productSkuLabel,
                        stockQuantityView,
                        productNameLabel,
                        redeemModeLabel,
                        productFlexiCompositeLabel,
                        editUnitPriceButton,
                        unitPriceLayout,
                        regularPriceLayout,
                        discountTextLabel,
                        rewardPointsLabel,
                        baseUnitPriceLabel,
                        productWeightLabel,
                        flexiCompositeLabel,
                        stockOperationView,
                        wholesaleLabel,
                        attributeOptionView
                    }
                };
                // Adding the tap after the layout is built makes it cover the whole cell.
                itemLayout.GestureRecognizers.Add(itemTap);

                return itemLayout;
            });
        }

        /// <summary>
        /// This builds a price label from two spans: the item's currency symbol followed by the
        /// value at pricePath. For example, a symbol "$" and a price "12.50" render as "$12.50".
        /// </summary>
        private static Label CreatePriceLabel(string pricePath)
        {
            // The currency span binds to CurrencySymbol on whatever BindingContext the label
            // inherits, which is the cell's item.
            var currencySpan = new Span();
            currencySpan.SetBinding(Span.TextProperty, nameof(CatalogItemViewModel.CurrencySymbol), BindingMode.TwoWay);

            var priceSpan = new Span();
            // pricePath is a property path resolved against the same BindingContext, so callers
            // pass a CatalogItemViewModel member name.
            priceSpan.SetBinding(Span.TextProperty, pricePath, BindingMode.TwoWay);

            // The spans render in order with no separator, so the symbol sits directly before the
            // price.
            return new Label
            {
                FormattedText = new FormattedString
                {
                    Spans = { currencySpan, priceSpan }
                }
            };
        }
    }
}
