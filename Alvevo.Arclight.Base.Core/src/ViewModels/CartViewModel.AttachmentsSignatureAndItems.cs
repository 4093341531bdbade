/*
 * Keeps the cart's line-item view models in step with the stored cart: it reprices mixed-group
 * (shared tag) items and sets purchase-limit status under trade agreement V1, picks the delivery
 * address, drives the checkout file-upload and signature commands, and rebuilds Items from stored
 * line items. UpdateItems and UpdateItemsSalesReturn choose the V1 or V2 path by
 * IsTradeAgreementV2Enabled. The V1 path drops the item subscription, builds sorted and numbered
 * view models, subscribes again and writes line items back to the cart when they were rebuilt.
 * Update<T> then refreshes one row or every row, saves batches, and in the background recalculates
 * shipping, insurance, totals and validation. The steps share Items and the cart stored under
 * CartName.
 */
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using System;
using Alvevo.Arclight.Base.Core.Comparers;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Humanizer;
using J2N.Text;
using MvvmCross.ViewModels;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using FontAttributes = Xamarin.Forms.FontAttributes;
using System.Threading.Tasks;
using MoreLinq;
using System.Collections.ObjectModel;
using Syncfusion.SfChart.XForms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class CartViewModel : BasePriceViewModel<CartParameter>, IAddToCartContainer, IPriceEditorConsumer
    {
        #region General Functions

        /// <summary>
        /// V1 only. Collects every item sharing any tag with cartItem, then reprices each
        /// view-model-level tag that cartItem carries. The shared list shrinks as items are
        /// repriced, so an item with two tags is priced only under the first of them in
        /// MixedGroupTagIds order. Example: cartItem has {5,7}, A has {5}, C has {7}, and the tag
        /// order is [5,7]. Tag 5 prices A and cartItem and removes them, so tag 7 totals C alone.
        /// </summary>
        private void UpdateMixedGroupCartItemsPrice(CartItemViewModel cartItem)
        {
            if (IsTradeAgreementV2Enabled)
                return;

            // update whole products that have these tags cus group tag prices change when adding new product or decrease update quantity, id doesn't work
            List<CartItemViewModel> mixedGroupCartItems = Items.Where(i => !i.MixedGroupTagIds.IsNullOrEmpty()
                                                                   && i.MixedGroupTagIds.Any(t => cartItem.MixedGroupTagIds.Contains(t))).ToList();

            if(!MixedGroupTagIds.IsNullOrEmpty() && !mixedGroupCartItems.IsNullOrEmpty())
            {
                foreach(var tagId in MixedGroupTagIds)
                {
                    // The list is checked again on each pass because
                    // CalculateAndUpdateMixedGroupPrices removes items from it.
                    if(!mixedGroupCartItems.IsNullOrEmpty() && cartItem.MixedGroupTagIds.Contains(tagId))
                    {
                        List<CartItemViewModel> mixedGroupItemsOfSpecificTagId = mixedGroupCartItems.Where(i => i.MixedGroupTagIds.Contains(tagId)).ToList();
                        CalculateAndUpdateMixedGroupPrices(mixedGroupCartItems, mixedGroupItemsOfSpecificTagId, tagId);
                    }
                }
            }
        }

        private void UpdateCartItemPurchaseLimitStatus(CartItemViewModel cartItem)
        {
            if (IsTradeAgreementV2Enabled)
            {
                UpdateCartItemPurchaseLimitStatusV2(cartItem);
                return;
            }

            UpdateCartItemPurchaseLimitStatusV1(cartItem);
        }

        /// <summary>
        /// Returns early when no purchase-limit rule applies to the product and variation (0 when
        /// no variation is selected). Otherwise the purchased value is the similar-product value in
        /// this cart, found using the rule's value mode and this item's CartItemId, plus the value
        /// the trade agreement reports as already purchased.
        /// </summary>
        private void UpdateCartItemPurchaseLimitStatusV1(CartItemViewModel cartItem)
        {
            var rule = _tradeAgreement.GetAppliedPurchaseLimitRule(cartItem.Product, cartItem.SelectedVariation?.Id ?? 0);
            if (rule == null)
                return;

            // Cart
            var cartValue = _cart.GetSimilarProductInCartCurrentPurchasedValue(cartItem.Product.Id,
                cartItem.ProductSelectedAttributeOption, CartName, rule.PurchaseLimitValueMode, cartItem.CartItemId);

            // API
            cartValue += _tradeAgreement.GetCurrentPurchasedValue(cartItem.Product, cartItem.SelectedVariation.Id);

            var lineItemStatus = _tradeAgreement.GetPurchaseStatusForLineItem(
                cartValue,
                cartItem,
                cartItem.Status
            );

            // A status already set by price approval is kept unless it is Default, so a
            // purchase-limit result does not overwrite it. The label and UI are refreshed in every
            // case, so they show whichever status remains.
            if (!cartItem.IsPriceApprovalNeeded || cartItem.Status == LineItemStatus.Default)
            {
                cartItem.Status = lineItemStatus;
                cartItem.CartLineItem.Status = lineItemStatus;
                cartItem.IsPurchaseLimitApprovalNeeded = lineItemStatus == LineItemStatus.PendingApproval;
                cartItem.CartLineItem.IsPurchaseLimitApprovalNeeded = lineItemStatus == LineItemStatus.PendingApproval;
            }

            cartItem.CartItemStatusLabel = cartItem.CartLineItem.GetStatusString();

            cartItem.UpdateCartItemUi();
        }

        /// <summary>
        /// Works out the totals for one tag group and asks the trade agreement for a dynamic group
        /// price from the rules that carry that tag. Each unit price is RegularPriceBeforeDiscount,
        /// falling back to RegularPrice or 0. Example: items at 10×2 and 4×3 give totalProductPrice
        /// 32, while exclTax sums unit prices without quantity, giving 14.
        /// </summary>
        private void CalculateAndUpdateMixedGroupPrices(IList<CartItemViewModel> allMixedGroupCartItems,
            IList<CartItemViewModel> mixedGroupItemsOfSpecificTagId,
            int groupTag)
        {
            List<PersonalizedProduct> mixedSkuVolumePricingRules = new(MixedSkuVolumePricingRules);

            #region Calculate The Values

            var totalQuantity = mixedGroupItemsOfSpecificTagId.Sum(i => i.Quantity);
            var totalProductMixedGroupWeight = mixedGroupItemsOfSpecificTagId.Sum(i => i.TotalProductWeight);
            var totalProductMixedGroupVolume = mixedGroupItemsOfSpecificTagId.Sum(i => i.TotalProductVolume);
            var totalProductPrice = mixedGroupItemsOfSpecificTagId.Sum(i => (i.SelectedVariation.RegularPriceBeforeDiscount ?? i.SelectedVariation.RegularPrice.GetValueOrDefault()) * i.Quantity);
            var exclTax = mixedGroupItemsOfSpecificTagId.Sum(i => i.SelectedVariation.RegularPriceBeforeDiscount ?? i.SelectedVariation.RegularPrice.GetValueOrDefault());

            #endregion

            // Only rules whose GroupTagId equals this group's tag are passed on; rules without a
            // group tag are skipped.
            var currentMixedTagIdRules = mixedSkuVolumePricingRules.Where(t => t.GroupTagId.HasValue && t.GroupTagId.Value == groupTag).ToList();
            var price = _tradeAgreement.GetDynamicMixedGroupTradeAgreementPrice(CurrentSupplier, currentMixedTagIdRules, totalQuantity, totalProductMixedGroupVolume, totalProductMixedGroupWeight,
                                                                                totalProductPrice, exclTax);

            // A null price means no group rule matched, so each item falls back to its ordinary
            // product price.
            foreach (var item in mixedGroupItemsOfSpecificTagId)
            {
                // IsPriceChangedDisabled is held true while the price is rewritten and cleared on
                // both branches. Items whose price was edited by hand keep that price.
                item.IsPriceChangedDisabled = true;
                var lineItem = item as ILineItemViewModel;
                if (!lineItem.IsPriceEdited)
                {
                    if(price != null)
                    {
                        _lineItemPriceExecutor.UpdateGroupedProductPrice(lineItem, price.GroupTagId.Value, totalQuantity, totalProductMixedGroupVolume,
                                                                         totalProductMixedGroupWeight, totalProductPrice, exclTax, price);
                    }
                    else
                    {
                        _lineItemPriceExecutor.UpdateProductPrice(lineItem, false);
                    }

                    item.IsPriceChangedDisabled = false;
                    ApplyCouponsIfNeeded(item);
                    UpdateItem(item);
                }

                item.IsPriceChangedDisabled = false;
                // Removes the item from the caller's shared list so later tags in
                // UpdateMixedGroupCartItemsPrice do not price it again.
                allMixedGroupCartItems.Remove(item);
            }
        }

        #endregion

        #region Delivery Address

        /// <summary>
        /// Does nothing once the user has picked an address. Otherwise it reads the cart's shipping
        /// address, or falls back to the selected user's billing address and saves that to the
        /// cart. HasDeliveryAddress follows the DeliveryAddress string.
        /// </summary>
        private void InitializeDeliveryAddress()
        {
            if (IsSelectedDeliveryAddressPressed)
                return;

            DeliveryWpAddress = _cart.GetCartShippingAddress(CartName);
            if (DeliveryWpAddress == null)
            {
                DeliveryWpAddress = SelectedUser.User?.BillingAddress;
                _cart.UpdateShippingAddress(DeliveryWpAddress, CartName);
            }

            HasDeliveryAddress = !string.IsNullOrEmpty(DeliveryAddress);
        }

        /// <summary>
        /// The flag is set before navigating so that InitializeDeliveryAddress cannot overwrite the
        /// choice meanwhile. It is reset if the page returns no address, so the cart default
        /// applies again.
        /// </summary>
        private void SelectDeliveryAddress()
        {
            IsSelectedDeliveryAddressPressed = true;

            RunInBackground(async () =>
            {
                await EnsureSingleNavigationAsync(async () =>
                {
                    var address = await Navigation.Navigate<SelectDeliveryAddressViewModel, DeliveryAddressParameter, WpAddress>(new DeliveryAddressParameter
                    {
                        Mode = Enums.Mode.Select,
                        SelectedAddress = DeliveryWpAddress,
                        Addresses = SelectedUser.User.AllDistinctAddresses
                    });

                    // A picked address also updates the order's incoterm.
                    if (address != null)
                    {
                        DeliveryWpAddress = address;

                        // update order incoterm - since adding new line-items or updating their quantity needs order update
                        UpdateIncotermUponSelectingDeliveryAddress();
                    }
                    else
                    {
                        IsSelectedDeliveryAddressPressed = false;
                    }
                });
            });
        }

        #endregion

        #region Signature

        /// <summary>
        /// Each read returns a new Command. The FileCheckoutAddon setter raises change notices for
        /// the three picker commands so that bindings read them again.
        /// </summary>
        public ICommand TakePhotoCommand
        {
            get => new Command(TakePhoto);
        }

        /// <summary>
        /// Forwards to the current addon's command and closes the popup. With no addon set, only
        /// the popup is closed.
        /// </summary>
        protected void TakePhoto()
        {
            RunInForeground(
                () =>
                {
                    FileCheckoutAddon?.TakePhotoCommand.Execute(null);
                    IsPopupVisible = false;
                });
        }

        public ICommand PickPhotoCommand
        {
            get => new Command(PickPhoto);
        }

        public ICommand PickFilesCommand
        {
            get => new Command(PickFiles);
        }

        private void PickPhoto()
        {
            RunInForeground(
                () =>
                {
                    FileCheckoutAddon?.PickPhotoCommand.Execute(null);
                    IsPopupVisible = false;
                });
        }

        private void PickFiles()
        {
            RunInForeground(
                () =>
                {
                    FileCheckoutAddon?.PickFilesCommand.Execute(null);
                    IsPopupVisible = false;
                });
        }


        private CheckoutAddonFileItemViewModel fileCheckoutAddon;
        /// <summary>
        /// Holds the addon that TakePhoto, PickPhoto and PickFiles act on. ShowFilePicker sets it
        /// before showing the popup.
        /// </summary>
        public CheckoutAddonFileItemViewModel FileCheckoutAddon
        {
            get => fileCheckoutAddon;
            set
            {
                if (Equals(fileCheckoutAddon, value))
                    return;
                fileCheckoutAddon = value;
                RaisePropertyChanged(() => TakePhotoCommand);
                RaisePropertyChanged(() => PickPhotoCommand);
                RaisePropertyChanged(() => PickFilesCommand);
                RaisePropertyChanged(() => FileCheckoutAddon);
            }
        }

        public ICommand ShowFilePickerCommand => new Command<CheckoutAddonFileItemViewModel>((addon) => ShowFilePicker(addon));

        /// <summary>
        /// The addon must be stored before the ChooseUploadFrom popup opens, because the popup's
        /// commands read FileCheckoutAddon.
        /// </summary>
        private void ShowFilePicker(CheckoutAddonFileItemViewModel fileAddon)
        {
            FileCheckoutAddon = fileAddon;
            CurrentBottomPopup = PopupType.ChooseUploadFrom;
            ShowPopupCommand.Execute(null);
        }

        private bool _isSignatureEnabled;
        public bool IsSignatureEnabled
        {
            get => _isSignatureEnabled;
            set
            {
                if (_isSignatureEnabled == value)
                    return;
                _isSignatureEnabled = value;
                RaisePropertyChanged(() => IsSignatureEnabled);
            }
        }

        public ICommand EditSignatureCommand => new Command(EditSignature);

        public ICommand RemoveSignatureImage => new Command(async () => await RemoveSignatureAsync());

        private ImageSource signatureImage;
        /// <summary>
        /// Notifies HasSignature as well, since that value is derived from this image.
        /// </summary>
        public ImageSource SignatureImage
        {
            get => signatureImage;
            set
            {
                if (Equals(signatureImage, value))
                    return;
                signatureImage = value;
                RaisePropertyChanged(() => HasSignature);
                RaisePropertyChanged(() => SignatureImage);
            }
        }

        public bool HasSignature => SignatureImage != null;
        public string AddToCartIcon => BaseCatalogProductItemViewModel.GetAddToCartIcon(this);
        #endregion

        #region Uploading

        /// <summary>
        /// With no signature, the "Signature URL" custom field is set to null and nothing is
        /// uploaded. Otherwise the image stream is uploaded under SignatureCustomFieldKey and the
        /// media SourceUrl is stored. If the upload returns null, the field is written as null.
        /// </summary>
        private async Task UploadAndSaveToCartSignatureAsync()
        {

            var signatureKey = "Signature URL";
            if (SignatureImage == null)
            {
                _cart.AddOrUpdateCustomField(signatureKey, null, CartName);
                return;
            }

            var stream = await _photo.GetImageStreamAsync(SignatureImage);

            var uploadedMedia = await UploadImageAsync(SignatureCustomFieldKey, stream);
            _cart.AddOrUpdateCustomField(signatureKey, uploadedMedia?.SourceUrl, CartName);
        }

        /// <summary>
        /// Uploads to the session's current supplier.
        /// </summary>
        private async Task<WpMedia> UploadImageAsync(string name, Stream imageStream)
        {
            return await _fetch.UploadMedia(Session.Supplier, name, imageStream);
        }

        #endregion

        #region Signature

        /// <summary>
        /// A null result from the signature page, such as a cancel, leaves any existing signature
        /// unchanged.
        /// </summary>
        private void EditSignature()
        {
            RunInBackground(async () =>
            {
                await EnsureSingleNavigationAsync(async () =>
                {
                    var signature = await Navigation.Navigate<SignatureViewModel, ImageSource>();
                    if (signature != null)
                        SignatureImage = signature;
                });
            });
        }

        /// <summary>
        /// The signature is cleared only after the user confirms the delete dialog. Clearing it
        /// also makes HasSignature false.
        /// </summary>
        private async Task RemoveSignatureAsync()
        {
            if (!await Dialog.ConfirmAsync(AppResource.DeleteSignatureMessage, AppResource.DeleteSignature))
                return;

            SignatureImage = null;
        }
        #endregion

        private void UpdateItemsSalesReturn(bool isSubscriptionDisabled = false)
        {
            if (IsTradeAgreementV2Enabled)
            {
                UpdateItemsSalesReturnV2(isSubscriptionDisabled);
                return;
            }

            UpdateItemsSalesReturnV1();
        }

        /// <summary>
        /// Sales-return version of UpdateItemsV1. It has no force option and no price-approval or
        /// price-history steps, writes the cart back before subscribing, and uses the sales-return
        /// subscription. Child line items are left out of the top-level list.
        /// </summary>
        private void UpdateItemsSalesReturnV1()
        {
            var cartItems = GetCartItems().Where(i => !i.IsChild);
            var branchId = GetBranchId();
            var user = Session.SelectedCustomer;
            // The old subscription is removed before Items is replaced, so building the new view
            // models raises no updates.
            UnsubscribeToChangesToItems();

            var updatedCartItems = new List<CartLineItem>();
            var itemViewModels = new List<CartItemViewModel>();

            var rebuildWholeCart = false;
            foreach (CartLineItem cartItem in cartItems)
            {
                // A line item stored for a different customer than the selected one marks the
                // whole cart for rewriting. Its own price is rebuilt only when it was not edited.
                // Example: selected customer 7, item UserId 3 and price edited give
                // rebuildWholeCart true and rebuildsThisCartItem false.
                var rebuildsThisCartItem = Session.SelectedCustomer?.Id != cartItem.UserId;
                rebuildWholeCart |= rebuildsThisCartItem;
                rebuildsThisCartItem &= !cartItem.IsPriceEdited;

                var cartItemViewModel = ToCartItemViewModel(cartItem, user,
                                                            branchId,
                                                            rebuildsThisCartItem);
                itemViewModels.Add(cartItemViewModel);

                var updatedCartItem = GetUpdatedCartItemFromCartItemViewModelData(cartItemViewModel, cartItem);
                updatedCartItems.Add(updatedCartItem);
            }

            // Sorting happens before numbering, so IndexNumber follows the display order.
            Items = GetSortedItemViewModels(itemViewModels);

            IndexItems();

            if (rebuildWholeCart)
            {
                _cart.ReplaceCartItems(updatedCartItems, CartName);
            }

            SubscribeToChangesToItemsSalesReturn();
            UpdateViewState();
        }

        /// <summary>
        /// Numbers rows from 1 in list order and defaults to Items. An empty list is left as it is.
        /// </summary>
        public void IndexItems(IList<CartItemViewModel> cartItems = null)
        {
            cartItems = cartItems ?? Items;
            var cartItemsCount = cartItems.Count();
            for (var i = 0; i < cartItemsCount; i++)
                cartItems[i].IndexNumber = i + 1;
        }

        private void UpdateItems(bool forceRebuild = false, bool isSubscriptionDisabled = false, bool isPriceRebuildDisabled = false)
        {
            if (IsTradeAgreementV2Enabled)
            {
                UpdateItemsV2(forceRebuild, isSubscriptionDisabled, isPriceRebuildDisabled);
                return;
            }

            UpdateItemsV1(forceRebuild);
        }

        /// <summary>
        /// forceRebuild makes every line item count as rebuilt, apart from those with an edited
        /// price, and always rewrites the cart.
        /// </summary>
        private void UpdateItemsV1(bool forceRebuild = false)
        {
            var cartItems = GetCartItems().Where(i => !i.IsChild);
            var branchId = GetBranchId();
            var user = Session.SelectedCustomer;
            UnsubscribeToChangesToItems();

            var updatedCartItems = new List<CartLineItem>();
            var itemViewModels = new List<CartItemViewModel>();

            var rebuildWholeCart = false;
            foreach (CartLineItem cartItem in cartItems)
            {
                var rebuildsThisCartItem = Session.SelectedCustomer?.Id != cartItem.UserId || forceRebuild;
                rebuildWholeCart |= rebuildsThisCartItem;
                rebuildsThisCartItem &= !cartItem.IsPriceEdited;

                // For an edited line item, the unit price is set to its regular price before the
                // view model is built.
                if (cartItem.IsPriceEdited)
                    cartItem.ProductUnitPrice = cartItem.ProductRegularPrice;

                var cartItemViewModel = ToCartItemViewModel(cartItem, user,
                                                            branchId,
                                                            rebuildsThisCartItem);

                // Price approval is evaluated for the selected document type before the item joins
                // the list.
                _lineItemPriceExecutor.UpdateIsPriceApprovalNeeded(cartItemViewModel, SelectedDocumentType);
                itemViewModels.Add(cartItemViewModel);

                _productPriceHistoryService.InitializeRequiredProductPriceHistory(cartItemViewModel);

                var updatedCartItem = GetUpdatedCartItemFromCartItemViewModelData(cartItemViewModel, cartItem);
                updatedCartItems.Add(updatedCartItem);
            }

            Items = GetSortedItemViewModels(itemViewModels);

            IndexItems();

            // Unlike the sales-return path, the subscription is restored before the cart is
            // rewritten.
            SubscribeToChangesToItems();

            if (rebuildWholeCart)
            {
                _cart.ReplaceCartItems(updatedCartItems, CartName);
            }

            UpdateViewState();
        }

        /// <summary>
        /// Orders items with a comparer built from the current SortingMethod.
        /// </summary>
        private ObservableCollection<CartItemViewModel> GetSortedItemViewModels(IEnumerable<CartItemViewModel> itemViewModels)
        {
            var cartItemViewModelComparer = new CartItemViewModelComparer(SortingMethod);
            return itemViewModels
                   .OrderBy(vm => vm, cartItemViewModelComparer)
                   .ToObservableCollection();
        }

        /// <summary>
        /// Disposes the current items observer if there is one; the field itself is not cleared.
        /// </summary>
        public void UnsubscribeToChangesToItems()
        {
            if (ItemsObserver != null)
                ItemsObserver.Dispose();
        }

        /// <summary>
        /// With no event, every item is updated and all applied coupons are reapplied. A
        /// PropertyChanged or CollectionChanged event updates only the row that sent it. Edit mode
        /// flags the line items to be overwritten. Batches and non-batch items are saved
        /// synchronously, and the shipping, insurance, total and validation work then runs in the
        /// background in the order written. Exceptions from the synchronous steps are caught and
        /// passed to GetExceptionMessage, and its result is not used.
        /// </summary>
        private void Update<T>(EventPattern<T> updatingEvent = null) where T : EventArgs
        {
            try
            {
                var isUpdatingOneRow = IsUpdatingOneRow<T>();
                var isDeletingOneRow = IsDeletingOneRow<T>();

                ObservableCollection<CartItemViewModel> itemViewModels = Items;
                // An empty or null Items list stops the update before any saving.
                if (itemViewModels.IsNullOrEmpty())
                    return;
                if (IsEditMode)
                    ToOverwriteLineItemsInEditMode = true;

                if (updatingEvent == null)
                {
                    foreach (var vm in itemViewModels)
                    {
                        UpdateItem(vm);
                        if (IsCouponEnabled && !AppliedCoupons.IsNullOrEmpty())
                            ApplyAllCouponsOnCartItem(vm);
                    }
                }
                else if (isUpdatingOneRow || isDeletingOneRow)
                    UpdateRowByEvent(updatingEvent);

                SaveCartItemBatchesToCart();

                SaveCartItemWithoutBatchNumber();

                RunInBackground(async () =>
                {
                    await UpdateCartShippingLinesAsync();
                    // Update UI with outdated shipping lines while new shipping lines are being calculated in order to have smooth UI-api interaction
                    UpdateShippingMethodProgressUi();
                    await SaveAllShippingAndInsuranceRelatedDetailsToCartAsync();
                    // Selected shipping lines are refreshed only after all shipping and insurance
                    // details are saved, and insurance lines are then read back from the cart.
                    await UpdateSelectedShippingLinesAsync();

                    InsuranceLines = _cart.GetInsuranceLines(CartName);

                    UpdateTotalAfterDiscount(true);
                    SaveCheckoutAddonThenValidateOrderViaApi();
                    UpdateCartUiState();
                }, false);
            }
            catch (Exception e)
            {
                e.GetExceptionMessage();
            }
        }

        /// <summary>
        /// The event argument type alone decides the path: collection-change arguments count as a
        /// row deletion.
        /// </summary>
        private static bool IsDeletingOneRow<T>() where T : EventArgs
        {
            return typeof(T).Equals(typeof(NotifyCollectionChangedEventArgs));
        }

        private static bool IsUpdatingOneRow<T>() where T : EventArgs
        {
            return typeof(T).Equals(typeof(PropertyChangedEventArgs));
        }

        /// <summary>
        /// Looks the sender up by CartItemId in the current Items rather than using the sender
        /// instance itself. It returns false when there is no event, Items is empty, the sender is
        /// not a CartItemViewModel, or no item has that id. Update&lt;T&gt; ignores the result.
        /// </summary>
        private bool UpdateRowByEvent<T>(EventPattern<T> updatingEvent) where T : EventArgs
        {
            if (updatingEvent == null)
                return false;

            ObservableCollection<CartItemViewModel> itemViewModels = Items;
            if (itemViewModels.IsNullOrEmpty()) // itemViewModels can get emptied during related products update
                return false;

            var vm = updatingEvent.Sender as CartItemViewModel;
            if (vm == null)
                return false;

            var _ = updatingEvent.EventArgs;
            var cartItemId = vm.CartItemId;
            var cartItemViewModel = itemViewModels.FirstOrDefault(i => i.CartItemId == cartItemId);
            if (cartItemViewModel == null)
                return false;

            // The matched row is updated before its coupons are applied.
            UpdateItem(cartItemViewModel);
            ApplyCouponsIfNeeded(cartItemViewModel);

            return true;
        }

    }
}
