/*
 * Handles the cart screen's edits once its lines are loaded: quantity changes from the edit popup,
 * search and status filtering, and scans from an external barcode reader. Quantity edits are made
 * first on the view models in Items, and in FilteredItems while a filtered view is shown. They are
 * then written to the CartName cart through _cart, which matches lines by TemporaryItemId against
 * the cart item Id. In guided stock-in mode, a quantity above a line's original document quantity
 * can be split off into a separate non-guided line. Both the edit popup and counting up a scanned
 * product pass through that split before the cart is updated, and property notifications then
 * refresh line colours and the confirm state.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using Humanizer;
using DynamicData;
using Xamarin.Forms;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Acr.UserDialogs;
using DynamicData.Binding;
using Alvevo.SharedLibrary;
using Alvevo.SharedLibrary.Models;
using System.Reactive.Linq;
using Alvevo.SharedLibrary.ExtensionMethods;
using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Interfaces;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
	public partial class StockOperationCartViewModel : BaseInventoryCartViewModel<StockOperationCartParameter, InventoryOrderLineItemViewModel>, IEditInventoryOrderLineItemViewModelParent
    {
        #region Methods
        
        /// <summary>
        /// Runs through the background runner, so callers return before the change is applied. The
        /// branch depends on the mode and the new quantity.
        /// </summary>
        void ApplyQuantityChanges(InventoryOrderLineItemViewModel item, InventoryOrderLineItemViewModel selectedItem, decimal newQuantity)
        {
            RunInBackground(async () =>
            {
                // For example, in guided mode, editing a split-off non-guided line to 0 asks to
                // delete it, while setting a document line to 0 only stores the zero on that line.
                if (IsGuidedMode && !item.IsGuidedMode && newQuantity == decimal.Zero)
                {
                    if (await Dialog.ConfirmAsync(string.Format(AppResource.DeleteItemConfirmationMessage, item.ProductName), AppResource.DeleteItem))
                    {
                        // The line is removed from Items, FilteredItems and the cart separately,
                        // each only if found, so a line missing from one of them does not stop its
                        // removal from the others.
                        var itemInOptioned = Items.FirstOrDefault(i => i.TemporaryItemId == item.TemporaryItemId);
                        if (itemInOptioned != null)
                        {
                            Items.RemoveAt(Items.IndexOf(itemInOptioned));
                        }
                        if (IsShowingFilteredItems)
                        {
                            var itemInFiltered = FilteredItems.FirstOrDefault(i => i.TemporaryItemId == item.TemporaryItemId);
                            if (itemInFiltered != null)
                            {
                                FilteredItems.RemoveAt(FilteredItems.IndexOf(itemInFiltered));
                            }
                        }
                        var cartItem = _cart.GetCartItemById(item.TemporaryItemId.ToString(), CartName);
                        if (cartItem != null)
                        {
                            _cart.RemoveFromCart(cartItem, CartName);
                        }
                    }
                }
                else
                {
                    item.Barcode = selectedItem?.SelectedVariation?.Barcode;
                    item.Quantity = newQuantity;
                    item.CatchWeightQuantity = SelectedItemCatchWeight;
                    item.HasQuantityBadge = item.Quantity != 0.0m && IsGuidedMode;
                    item.SelectedAttributeOption = selectedItem.SelectedAttributeOption; //Product attribute option for this item may change
                    item.SelectedAttributeName = selectedItem.SelectedAttributeName; //Product attribute option for this item may change
                    // Batches are emptied here, and a split line created below shares this same
                    // collection, so both lines start without batches.
                    item.Batches.Clear();
                    // The split runs first and may reset item.Quantity to the document quantity;
                    // the replace that follows then writes that final quantity to the cart.
                    CreateNewCartLineItemForOverfulfillment(item);
                    ReplaceItemsInCart(new[] { item }, true);
                }
                // These notifications run after both a delete and an update, so the line colour
                // and the confirm state follow the new quantities.
                IsPopupVisible = false;
                item.RaisePropertyChanged(() => item.BackgroundColor);
                RaisePropertyChanged(() => AllItemsQuantitiesEqualsGuidedModeOrderQuantities);
                RaisePropertyChanged(() => CanConfirm);
            });
        }

        /// <summary>
        /// Splits a guided stock-in line whose quantity exceeds its document quantity: the line is
        /// set back to OriginalGuidedModeQuantity and the excess becomes a new non-guided line. For
        /// example, original 10 and quantity 13 leaves 10 on the line and creates a new line of 3.
        /// </summary>
        void CreateNewCartLineItemForOverfulfillment(InventoryOrderLineItemViewModel item)
        {
            // Only stock-in with a single document in guided mode can split; in any other case the
            // method returns with the item untouched.
            if (!IsStockInOperation || !IsSingleDocumentSelected || !IsGuidedMode)
            {
                return;
            }
            var enableOverfulfillment = Settings.CloudSettings.SettingsStock.EnableStockInOverfulfillment;
            // An equal or lower quantity never splits, and no quantity splits while the cloud
            // stock setting for stock-in overfulfillment is off.
            var canCreateRemainingItem = item.Quantity > item.OriginalGuidedModeQuantity && enableOverfulfillment;

            if (!canCreateRemainingItem)
            {
                return;
            }

            var remainingQuantity = item.Quantity - item.OriginalGuidedModeQuantity;
            // The new line's TemporaryItemId and the cart entry's Id below are built the same way,
            // product Id followed by SKU, so later lookups by TemporaryItemId find this cart
            // entry. The new line shares the Batches, SerialNumbers and StockQuantityViewModel
            // instances of item.
            var newItem = new InventoryOrderLineItemViewModel
            {
                TemporaryItemId = string.Format("{0}{1}", item.Product.Id, item.ProductSku),
                ProductId = item.ProductId,
                ImageUrl = item.ImageUrl,
                ProductName = item.ProductName,
                ProductSku = item.ProductSku,
                Quantity = remainingQuantity,
                SelectedVariation = item.SelectedVariation,
                SelectedAttributeName = item.SelectedAttributeName,
                SelectedAttributeOption = item.SelectedAttributeOption,
                Product = item.Product,
                ProductUnitBasePrice = item.ProductUnitBasePrice,
                CanModifyQuantity = CanModifyQuantity,
                Barcode = item.Barcode,
                VariationShelf = item.VariationShelf,
                BatchNumber = item.BatchNumber,
                IsGuidedMode = false,
                StockQuantityViewModel = item.StockQuantityViewModel,
                SerialNumbers = item.SerialNumbers,
                Batches = item.Batches
            };

            item.Quantity = item.OriginalGuidedModeQuantity;
            // The extra line is added only when this update succeeds. When it fails, the
            // method returns and no separate line or cart entry is created for the remainder.
            var succeeded = ReplaceItemsInCart(new[] { item }, true);
            if (!succeeded)
            {
                return;
            }

            //Add over-fulfilled item at the bottom of the grid
            Items.Add(newItem);
            // The new line is appended to FilteredItems only while a filtered view is shown, so it
            // appears there without reapplying the filters.
            if (IsShowingFilteredItems)
            {
                FilteredItems.Add(newItem);
            }

            //Update the cart with the over-fulfilled item
            var cartProductVariation = _productIntegrity.GetSelectedVariation(item.Product, item.SelectedAttributeName, item.SelectedAttributeOption);
            // ProductId prefers the variation chosen by the line's attribute name and option, and
            // falls back to the line's own ProductId when no variation is found.
            var cartItem = new CartLineItem
            {
                Id = string.Format("{0}{1}", item.Product.Id, item.ProductSku),
                ProductId = cartProductVariation?.Id ?? item.ProductId,
                ProductDisplayName = item.ProductName,
                ProductSku = item.ProductSku,
                Quantity = remainingQuantity,
                ProductSelectedAttributeOption = item.SelectedAttributeOption,
                ProductAttributeOptionName = item.SelectedAttributeName,
                UserId = Session.SelectedCustomer?.Id,
                ImageUrl = item.ImageUrl,
                Product = item.Product,
                ProductUnitPrice = item.ProductUnitBasePrice,
                Barcode = item.Barcode,
                VariationShelf = item.VariationShelf,
                BatchNumber = item.BatchNumber
            };
            _cart.AddToCart(cartItem, CartName);
        }

        /// <summary>
        /// Copies the edited view values onto the given cart entry and returns that same instance.
        /// ToList gives the cart entry its own lists, so later adds or removals on the view model's
        /// serial numbers and batches don't change it.
        /// </summary>
        static CartLineItem GetUpdatedCartItemFromCartItemViewModelData(InventoryOrderLineItemViewModel item, CartLineItem cartItem)
        {
            cartItem.Quantity = item.Quantity;
            cartItem.ProductSelectedAttributeOption = item.SelectedAttributeOption;
            cartItem.SerialNumbers = item.SerialNumbers.ToList();
            cartItem.Batches = item.Batches.ToList();
            cartItem.Remark = item.Remarks;
            return cartItem;
        }

        /// <summary>
        /// Replaces the selected items (given by param items) in Items so that UI gets updated.<br/>
        /// Then replaces item in CartName cart. This consists of searching the CartName cart for items with Id = items.Id, then updating its quantity to be items.Quantity.
        /// </summary>
        /// <param name="items"></param>
        /// <param name="toReplaceItemsInPage"></param>
        bool ReplaceItemsInCart(InventoryOrderLineItemViewModel[] items, bool toReplaceItemsInPage)
        {
            // Items are processed in order. The first one missing from Items ends the call with
            // false, leaving earlier ones already replaced on the page and making no cart update.
            var cartItems = new List<CartLineItem>();
            foreach (var item in items)
            {
                var itemInOptioned = Items.FirstOrDefault(i => i.TemporaryItemId == item.TemporaryItemId);
                //There may be cases when we want to merge existing items with results from the database scanning (when scanning in or out a product, one scan at a time).
                //We cannot guarantee there will always be a matching item from cart for each item in Items.
                if (itemInOptioned == null)
                {
                    return false;
                }
                if (toReplaceItemsInPage)
                {
                    // Replace swaps itemInOptioned for item at the same position, so the grid
                    // order is kept; FilteredItems gets the same swap only while it is shown.
                    DynamicData.ListEx.Replace(Items, itemInOptioned, item);
                    if (IsShowingFilteredItems)
                    {
                        DynamicData.ListEx.Replace(FilteredItems, itemInOptioned, item);
                    }
                }
                var cartItem = _cart.GetCartItemById(item.TemporaryItemId.ToString(), CartName);
                var updatedCartItem = GetUpdatedCartItemFromCartItemViewModelData(item, cartItem);
                cartItems.Add(updatedCartItem);
            }
            var cartItemsArray = cartItems.ToArray();
            // All collected entries are written in one call, and its result becomes the method's
            // result.
            return _cart.UpdateCartItems(cartItemsArray, CartName);
        }

        async Task GoToPushNotificationsAsync()
        {
            await EnsureSingleNavigationAsync(async () => await Navigation.NavigateToPushNotificationPageAsync());
        }

        /// <summary>
        /// Always returns true at once; the empty-state flag and the UI refresh run later on the
        /// background runner.
        /// </summary>
        bool Search()
        {
            RunInBackground(() =>
            {
                IsEmptySearchSvgVisible = HasSearchText;
                UpdateUIBasedOnPropertiesChanged();
            });
            return true;
        }

        /// <summary>
        /// Clears the text and reruns Search. The result is true unless setting the text or Search
        /// throws, in which case the exception is handled and false is returned.
        /// </summary>
        protected async Task<bool> ClearSearchAsync()
        {
            try
            {
                SearchText = string.Empty;
                return Search();
            }
            catch (Exception ex)
            {
                await HandleExceptionAsync(ex);
            }
            return false;
        }

        /// <summary>
        /// Sets both flags together, so the popup opens showing the filter content.
        /// </summary>
        void ShowFilter()
        {
            AreFiltersVisible = true;
            IsPopupVisible = true;
        }
        

        /// <summary>
        /// Builds FilteredItems from Items: for each selected status option, the lines whose New,
        /// Correct or Incorrect quantity flag is set are appended. Options are matched by their
        /// localized display name, so an option with any other name adds nothing.
        /// </summary>
        void ApplyFilters()
        {
            var filteredItems = new ObservableCollection<InventoryOrderLineItemViewModel>();
            // Each filter is read as a MultiSelectionFilter, the kind PopulateFilters creates.
            Filters.ForEach(filter =>
            {
                (filter as MultiSelectionFilter).SelectionOptions.ForEach(option =>
                {
                    if(option.IsSelected)
                    {
                        if(option.Name == AppResource.New)
                            filteredItems.AddRange(Items.Where(item => item.HasNewQuantity).ToObservableCollection());
                        else if (option.Name == AppResource.Correct)
                            filteredItems.AddRange(Items.Where(item => item.HasCorrectQuantity).ToObservableCollection());
                        else if (option.Name == AppResource.Incorrect)                        
                            filteredItems.AddRange(Items.Where(item => item.HasIncorrectQuantity).ToObservableCollection());
                    }
                });

                // These assignments run once per filter inside the loop. With the single Status
                // filter, the result is ordered by TemporaryItemId, the empty-state image shows
                // when nothing matched, and the popup closes.
                IsShowingFilteredItems = true;
                IsEmptySearchSvgVisible = !filteredItems.Any();
                FilteredItems = filteredItems.OrderBy(i => i.TemporaryItemId).ToObservableCollection();
                IsPopupVisible = false;
            });
        }
    

        /// <summary>
        /// Creates the single Status filter with three options whose display names are the same
        /// resources ApplyFilters compares against.
        /// </summary>
        void PopulateFilters()
        {
            var statusOptions = new List<FilterOptionItemViewModel>
            {
                new FilterOptionItemViewModel(AppResource.New, "new", true),
                new FilterOptionItemViewModel(AppResource.Correct, "correct", true),
                new FilterOptionItemViewModel(AppResource.Incorrect, "incorrect", true)
            };

            Filters = new ObservableCollection<BaseFilter>
            {
                new MultiSelectionFilter
                {
                    Name = AppResource.Status,
                    IsAvailable = true,
                    SelectionOptions = statusOptions,
                    SequenceNumber = 1
                }
            };
        }

        /// <summary>
        /// Handles one scan result by taking the first case that applies: nothing for null, an
        /// alert for an error message, loading a document when an order result is present, and
        /// otherwise adding or counting up the scanned cart item.
        /// </summary>
        async Task HandleExternalBarcodeScanningResultAsync(ExternalBarcodeScannerResult result)
        {
            if (result == null)
            {
                return;
            }

            if (!result.ErrorMessage.IsNullOrEmpty())
            {
                // After the alert, handling ends and neither documents nor lines are touched.
                Dialog.Alert(message: result.ErrorMessage, title: AppResource.InvalidCode, okText: AppResource.Close);
                return;
            }

            var orderResult = result.OrdersResult;
            var newCartItem = result.CartItem;
            if (orderResult != null)
            {
                // Loading a document replaces the current lines, so existing items need
                // confirmation first; declining leaves everything unchanged.
                if (HasItems)
                {
                    if (!await Dialog.ConfirmAsync(AppResource.ItemsExistAndResetCartMessage, AppResource.Warning))
                    {
                        return;
                    }
                }
                IsDocumentFieldVisible = true;
                await HandleSelectedDocumentsResultAsync(orderResult);
                
                var message = AppResource.DocumentIsAdded;
                // Subscribers to this key receive the text to show after the scan.
                MessagingCenter.Send<object, string>(this, "ItemIsScannedWithExternalBarcodeScanner", message);
                UpdateUIBasedOnPropertiesChanged();
                return;
            }

            if (newCartItem != null)
            {
                if (HasItems)
                {
                    // Lines match on both Product.Id and ProductId, so a scan counts only against
                    // lines of the same product and variation. An original line and its split-off
                    // overfulfillment line both match, since the split copies both ids.
                    var matchingItems = Items.Where(item => item?.Product != null && item.Product.Id == newCartItem.Product.Id && item.ProductId == newCartItem.ProductId);
                    var matchingItem = matchingItems.FirstOrDefault();
                    // For example, a guided line with original 5 that is now at 5 gives totals of
                    // 5 and 5, so with quantity changes disabled the next scan is refused.
                    var totalOriginalQuantity = matchingItems.Sum(s => s.OriginalGuidedModeQuantity);
                    //Use current quantity instead of OriginalGuidedModeQuantity because overfulfilment items may have been added
                    var totalQuantity = matchingItems.Sum(s => s.Quantity);

                    if (matchingItem != null)
                    {
                        // With rack scanning, the scan opens the edit popup on the first match
                        // instead of counting.
                        if (Settings.CloudSettings.SettingsStock.UseRackScanning)
                        {
                            SelectedItem = matchingItem;
                            IsPopupVisible = true;
                            return;
                        }

                        if (IsGuidedMode && !CanModifyQuantity && totalQuantity >= totalOriginalQuantity)
                        {
                            Dialog.Alert(message: AppResource.ScannedAmountExceedMessage, title: AppResource.ScannedAmountExceedTitle, okText: AppResource.Close);
                            return;
                        }

                        // The first matching line gets one more unit; if that takes a guided
                        // stock-in line over its document quantity, the split moves the extra unit
                        // onto a new line.
                        matchingItem.Quantity += 1.0m;
                        // The badge shows only in guided mode and only for a non-zero quantity.
                        matchingItem.HasQuantityBadge = matchingItem.Quantity != 0.0m && IsGuidedMode;
                        CreateNewCartLineItemForOverfulfillment(matchingItem);

                        var cartItem = _cart.GetCartItemById(matchingItem.TemporaryItemId.ToString(), CartName);
                        // The cart entry takes the view item's quantity, which already reflects
                        // any split above.
                        cartItem.Quantity = matchingItem.Quantity;
                        _cart.UpdateCartItem(cartItem, CartName);

                        matchingItem.RaisePropertyChanged(() => matchingItem.BackgroundColor);
                        RaisePropertyChanged(() => AllItemsQuantitiesEqualsGuidedModeOrderQuantities);
                        RaisePropertyChanged(() => CanConfirm);

                        var message = string.Format(AppResource.ProductIsAddedUpdated, CartName.Humanize(LetterCasing.LowerCase));
                        MessagingCenter.Send<object, string>(this, "ItemIsScannedWithExternalBarcodeScanner", message);
                        // The grid is asked to scroll to the line that was counted.
                        ScrollToItemIndex = Items.IndexOf(matchingItem);
                        ToScrollToItemIndex = true;
                        return;
                    }
                }

                // Reached when the list is empty or no line matched the scanned product and
                // variation.
                if (IsGuidedMode)
                {
                    // A line of the same product and variation was matched above, so in guided mode
                    // the scanned item is not on the document and is not added.
                    Dialog.Alert(message: AppResource.ScannedItemAbsentMessage, title: AppResource.InvalidCode, okText: AppResource.Close);
                }
                else
                {
                    // Outside guided mode, the scan is added to the cart and the page reloads its
                    // lines from the local database. It then scrolls to the last line when there
                    // is more than one.
                    _cart.AddToCart(newCartItem, CartName);
                    LoadDataFromLocalDatabase();

                    if (Items.Count > 1)
                    {
                        ScrollToItemIndex = Items.Count - 1;
                        ToScrollToItemIndex = true;
                    }

                    RaisePropertyChanged(() => HasItems);
                    RaisePropertyChanged(() => CanConfirm);
                }
            }
        }    
        #endregion
    }
}
