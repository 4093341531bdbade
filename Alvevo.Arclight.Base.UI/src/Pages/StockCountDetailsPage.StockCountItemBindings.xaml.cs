/*
 * Wires the stock count details page to its view model and to the view model of the counted item.
 * The constructor builds the XAML tree and then sets string-path bindings for the item popups,
 * which resolve against each element's BindingContext. The ReactiveUI bindings for header text,
 * popup buttons, popup visibility and barcode entry are made only while the page is active. They
 * are dropped again through the activation's disposable collection.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Humanizer;
using ReactiveUI;
using System.Reactive.Disposables;
using Xamarin.Forms;
using MvvmCross.Forms.Presenters.Attributes;
using Syncfusion.XForms.Popup;
using Xamarin.CommunityToolkit.Extensions;
using Plugin.Media;
using Alvevo.Arclight.Base.UI.Helpers;
using Xamarin.Essentials;
using Plugin.Media.Abstractions;
using ZXing.Mobile;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using static Alvevo.Arclight.Base.UI.Helpers.Logger;
using Essential.Images.Head;
using Analytics;
using Alvevo.Arclight.Base.Core.Helpers;
using Alvevo.Arclight.SharedLibrary.Extensions;
using System.Reactive.Linq;

namespace Alvevo.Arclight.Base.UI.Pages {
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class StockCountDetailsPage : BaseContentPage<StockCountDetailsViewModel> {
        /// <summary>
        /// InitializeComponent must run before SetStockCountItemBindings because the named elements
        /// it touches are assigned by the XAML load; reversing the order would hit null fields.
        /// </summary>
        public StockCountDetailsPage() : base() {
            InitializeComponent();
            SetStockCountItemBindings();

            // Every binding made here is added to the activation's disposables, so it is removed
            // when the page deactivates and recreated on the next activation, avoiding duplicate
            // subscriptions.
            this.WhenActivated(disposables => {
                // Inventory Count Data
                _ = this.OneWayBind(ViewModel, vm => vm.StoreName, v => v.posAdjustmentDetailsHeader.StoreNameDisplay.Text).DisposeWith(disposables);
                _ = this.OneWayBind(ViewModel, vm => vm.Reference, v => v.posAdjustmentDetailsHeader.ReferenceDisplay.Text).DisposeWith(disposables);
                // The converter shows the date with a two-digit day, an abbreviated month name
                // from the current culture and a four-digit year.
                _ = this.OneWayBind(ViewModel, vm => vm.Date, v => v.posAdjustmentDetailsHeader.DateDisplay.Text, x => x.ToString("dd MMM yyyy")).DisposeWith(disposables);

                // Add Popup
                _ = this.BindCommand(ViewModel, vm => vm.GoToP1ProductAddPopupCommand, v => v.addProductPopupButton).DisposeWith(disposables);
                _ = this.BindCommand(ViewModel, vm => vm.GoToP1SerialNumberPopupCommand, v => v.addSerialPopupButton).DisposeWith(disposables);
                _ = this.BindCommand(ViewModel, vm => vm.GoToP1BatchesPopupCommand, v => v.addBatchPopupButton).DisposeWith(disposables);
                // BindCommand assigns the view model command to the button, so the button's
                // enabled state follows the command's CanExecute. Buttons bound to the same
                // command behave identically.
                _ = this.BindCommand(ViewModel, vm => vm.GoToP2AddItemPopupCommand, v => v.addNextPopupButton).DisposeWith(disposables);
                _ = this.BindCommand(ViewModel, vm => vm.GoToP2AddItemPopupCommand, v => v.editProductPopupButton).DisposeWith(disposables);
                _ = this.BindCommand(ViewModel, vm => vm.GoToP2AddItemPopupCommand, v => v.verifyDamagedQuantityPopupButton).DisposeWith(disposables);
                _ = this.BindCommand(ViewModel, vm => vm.GoToP2AddItemPopupCommand, v => v.editProductPopupButton).DisposeWith(disposables);
                _ = this.BindCommand(ViewModel, vm => vm.GoToP3VerifyItemDamagedCommand, v => v.addItemDamagedPopupButton).DisposeWith(disposables);
                _ = this.BindCommand(ViewModel, vm => vm.GoToP1DamageProductPopupCommand, v => v.addDamageItemBackButton).DisposeWith(disposables);
                // Three different popup buttons confirm the counted item through one shared
                // command.
                _ = this.BindCommand(ViewModel, vm => vm.ConfirmStockCountDetailsItemCommand, v => v.doneAddingPopupButton).DisposeWith(disposables);
                _ = this.BindCommand(ViewModel, vm => vm.ConfirmStockCountDetailsItemCommand, v => v.downgradeItemPopupButton).DisposeWith(disposables);
                _ = this.BindCommand(ViewModel, vm => vm.ConfirmStockCountDetailsItemCommand, v => v.verifyChangesPopupButton).DisposeWith(disposables);
                _ = this.BindCommand(ViewModel, vm => vm.CloseStockCountDetailsItemPopupCommand, v => v.cancelAllDamagePopupButton).DisposeWith(disposables);
                _ = this.BindCommand(ViewModel, vm => vm.CloseStockCountDetailsItemPopupCommand, v => v.closeWarningPopup).DisposeWith(disposables);
                _ = this.BindCommand(ViewModel, vm => vm.GoToP0DamageItemPopupCommand, v => v.cancelPopupButton).DisposeWith(disposables);
                _ = this.BindCommand(ViewModel, vm => vm.GoToP0DamageItemPopupCommand, v => v.emptyqtyIcon).DisposeWith(disposables);
                _ = this.BindCommand(ViewModel, vm => vm.GoToP0DamageVerifyItemPopupCommand, v => v.cancelDamagePopupButton).DisposeWith(disposables);
                // Tapping the empty popup background is routed to the command that closes popups.
                _ = this.BindCommand(ViewModel, vm => vm.ClosePopupsCommand, v => v.emptyPopupBackgroundButton).DisposeWith(disposables);

                // Whether the add popup shows is decided only by the view model flag; the view
                // never sets it back.
                _ = this.OneWayBind(ViewModel, vm => vm.IsAddPopupVisible, v => v.addAdjustmentPopup.IsVisible).DisposeWith(disposables);
                // The scanned barcode is display-only here. The binding follows the nested path,
                // so it updates when the scanned barcode changes.
                _ = this.OneWayBind(ViewModel, vm => vm.MultiActionEntryViewModel.ScannedBarcode, v => v.scanTextEntry.Text).DisposeWith(disposables);

                // Manual Entry
                _ = this.BindCommand(ViewModel, vm => vm.GoToP0ManualBarcodeViewCommand, v => v.manualEntryButton).DisposeWith(disposables);
                // Closing the manual barcode popup and cancelling the quantity or item-not-found
                // popups all return through the same command.
                _ = this.BindCommand(ViewModel, vm => vm.ReturnToP0PopupCommand, v => v.closeManualBarcodePopup).DisposeWith(disposables);
                _ = this.BindCommand(ViewModel, vm => vm.ReturnToP0PopupCommand, v => v.cancelQuantityPopupButton).DisposeWith(disposables);
                _ = this.BindCommand(ViewModel, vm => vm.ConfirmRemainingQuantityCommand, v => v.confirmQuantityPopupButton).DisposeWith(disposables);
                _ = this.BindCommand(ViewModel, vm => vm.ReturnToP0PopupCommand, v => v.cancelItemNotFoundPopupButton).DisposeWith(disposables);
                _ = this.BindCommand(ViewModel, vm => vm.GoToP0ManualBarcodeViewCommand, v => v.reEnterBarcodePopupButton).DisposeWith(disposables);

                // Runs in the reverse direction from the OneWayBind calls: each change to the
                // entry's text is pushed into ManualBarcode. Because WhenAnyValue emits the
                // current value on subscription, activation also overwrites ManualBarcode with
                // whatever the entry holds.
                _ = this.WhenAnyValue(x => x.manualEntryTextEntry.Text)
                    .BindTo(ViewModel, vm => vm.ManualBarcode)
                    .DisposeWith(disposables);
            });
        }

        // Bindings of the counted item's popups against the item view model
        private void SetStockCountItemBindings() {
            // Plain Xamarin.Forms bindings by property name: the name is looked up on the
            // element's BindingContext at runtime. A misspelled name is not caught at compile time
            // and leaves the element unbound.
            selectedVariableProduct.SetBinding(Label.TextProperty, "StockCountSelectedAttributeOption");
            onHand.SetBinding(Label.TextProperty, "OnHandQuantity");
            qty.SetBinding(Entry.TextProperty, "StockCountQuantity");
            damageQty.SetBinding(Entry.TextProperty, "StockCountDamagedQuantity");
            DamageItemPhotoCounterLabel.SetBinding(Label.TextProperty, "DamagedItemPhotosCount");
            productImage.SetBinding(Image.SourceProperty, "ImageUrl");
            // Visibility bindings like this one expect a boolean property. The scroll view hides
            // together with the shelf text it contains.
            variationShelfscrollview.SetBinding(VisualElement.IsVisibleProperty, "HasVariationShelf");
            variationShelf.SetBinding(Label.TextProperty, "VariationShelf");
            lotnumberPanel.SetBinding(VisualElement.IsVisibleProperty, "HasBatchNumber");
            BatchesBadgeLabel.SetBinding(Label.TextProperty, "BatchesBadgeText");
            // The barcode label gets two bindings: one controls whether it is shown, the other
            // supplies its text.
            barcode.SetBinding(VisualElement.IsVisibleProperty, "HasBarcode");
            barcode.SetBinding(Label.TextProperty, "Barcode");
            sku.SetBinding(Label.TextProperty, "ProductSku");
            damageSelectedVariableProduct.SetBinding(Label.TextProperty, "StockCountSelectedAttributeOption");
            itemName.SetBinding(Label.TextProperty, "ProductDisplayName");
            itemPricePanel.SetBinding(VisualElement.IsVisibleProperty, "IsPriceVarianceVisible");
            // The price panel and this grid share one flag, so they always appear and disappear
            // together.
            returnAddEditDamageGrid.SetBinding(VisualElement.IsVisibleProperty, "IsPriceVarianceVisible");
        }
    }
}
