/*
 * Turns user actions on the item details page into cart changes, shares, popups and navigation
 * results, and works out reward points, price visibility and trade-agreement purchase-limit state.
 * Work that touches services runs through RunInBackground, and dialogs raised from that work go
 * through RunInForeground. All popups share CurrentBottomPopup and IsPopupVisible: each opener
 * sets the popup type and its content first, then makes it visible, and DismissPopupAsync and
 * OnBack close it. The purchase-limit path starts in UpdatePurchaseLimitValueV2, which stores
 * ProductTradeAgreementPurchaseLimitItem. HasPurchaseLimit and PurchaseLimitProgressV2 then read
 * that field, and the V2 status check reads the computed CurrentPurchasedValue.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using MoreLinq.Extensions;
using MvvmCross.ViewModels;
using Stormlion.PhotoBrowser;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class ItemDetailsViewModel : BasePriceViewModelWithResult<ItemDetailsParameter, CartLineItemUpdate>, ILineItemViewModel, IAddToCartContainer, IPriceEditorConsumer
    {
            /// <summary>
            /// Adds the wholesale popup's lines to the cart in one batch, on a background run.
            /// </summary>
            private void AddWholesaleProductToCart(WholesaleProductDetailsItemViewModel item)
        {
            RunInBackground(() =>
            {
                // This list holds every line, including lines with zero quantity, so the integrity
                // check sees exactly what the user entered.
                var products = item.LineItems.Select(x => x.ConvertToProductQuantityMeta()).ToList();

                // Every line is checked before anything is added. A single invalid
                // quantity shows the combined error text and cancels the whole add, so the cart
                // never gets a partial batch.
                var invalidItems = _productIntegrity.GetInvalidProductQuantityMetas(products, null);

                if (invalidItems.Any())
                {
                    var message = _productIntegrity.GetErrorTextForInvalidItems(invalidItems);

                    // The alert is queued on the foreground and not awaited, so the background
                    // work returns straight away and leaves the popup open.
                    RunInForeground(async () =>
                        {
                            await Dialog.AlertAsync(message);
                        }
                    );
                    return;
                }


                // This check comes after validation, so an invalid quantity still shows its error
                // even when nothing could be added anyway.
                if (!item.CanAddToCart)
                {
                    return;
                }

                item.IsAddToCartInProgress = true;

                var lineItems = new List<CartLineItem>();

                // This loop walks LineItems, the same lines validated above. Lines with zero
                // quantity are skipped.
                foreach (var lineItem in item.LineItems)
                {
                    if (lineItem.Quantity != 0)
                    {
                        var cartLineItem = item.ToCartLineItem(lineItem);

                        lineItems.Add(cartLineItem);

                        // Each line is broadcast on "ItemAddedToCart", with this view model as
                        // sender, before the cart call below runs. Subscribers therefore hear
                        // about a line before the cart holds it.
                        MessagingCenter.Send<object, CartLineItem>(this, "ItemAddedToCart", cartLineItem);
                    }
                }

                // A single call hands the whole list to the cart named CartName.
                _cart.AddToCart(lineItems, CartName);

                // The popup closes only on this path. Both early returns above leave it open.
                IsPopupVisible = false;
            }, false, true);
        }

        /// <summary>
        /// indexOfImage indexes Images directly, so it must be in range. The text is the supplier
        /// name in brackets, a blank line, then the currency symbol joined to the unit price, then
        /// the product name and SKU. For example: "[Shop]\n\n$12.50\nMug\nM-01".
        /// </summary>
        public void ShareImage(int indexOfImage)
        {
            RunInBackground(() =>
            {
                _share.ShareImage(Images[indexOfImage].Url, "",
                string.Format("[{0}]\n\n{1}{2}\n{3}\n{4}", Session.Supplier.Name, CurrencySymbol, ProductUnitPrice, Product.Name, Product.Sku));
            });
        }

        /// <summary>
        /// The first string is the share body, with a promotional line. The second repeats the
        /// supplier, name and SKU without the price.
        /// </summary>
        private void ShareText()
        {
            RunInBackground(() =>
            {
                _share.ShareTextAsync(string.Format("[{0}]\nCheck out this product at just {1}{2} in Alvevo app!\n{3}\n{4}", Session.Supplier.Name, CurrencySymbol, ProductUnitPrice, Product.Name, Product.Sku),
                    "[" + Session.Supplier.Name + "]\n\nProduct: " + Product.Name + "\n" + Product.Sku);
            });
        }

        /// <summary>
        /// Closes this page and returns a line update built from the current state to the page that
        /// opened it.
        /// </summary>
        private void UpdateItem()
        {
            RunInBackground(async () =>
            {
                var cartLineItemUpdate = GetCartLineItemUpdate();
                await Navigation.Close(this, cartLineItemUpdate);
            });
        }


        /// <summary>
        /// Hides the progress bar whenever any background run finishes.
        /// </summary>
        protected override void OnBackgroundProcessFinished()
        {
            IsProgressBarVisible = false;
        }


        /// <summary>
        /// Asks for confirmation, naming the product. If the user cancels, the page stays open and
        /// nothing is sent.
        /// </summary>
        private void DeleteItem()
        {
            RunInBackground(async () =>
            {
                var deleteCartItem =
                    await Dialog.ConfirmAsync(
                        string.Format(AppResource.DeleteItemConfirmationMessage, Product.ProductDisplayName),
                        AppResource.DeleteItem);
                if (deleteCartItem)
                {
                    var cartLineItemUpdate = GetCartLineItemUpdate();
                    // The update is the same one UpdateItem returns, plus the delete flag, so the
                    // caller gets the current state together with the removal request.
                    cartLineItemUpdate.IsDeleted = true;
                    await Navigation.Close(this, cartLineItemUpdate);
                }
            });
        }

        private void CalculateRedeemPoint()
        {
        }

        /// <summary>
        /// Three paths. A composite that is priced individually and has eligible components sums
        /// points times quantity over each component's selected products. For example, 5 points × 2
        /// plus 3 points × 1 gives 13. Any other composite asks the reward service using the sale
        /// price, or 0 when there is none. A non-composite uses the bundle rule or the selected
        /// variation, with ProductUnitPrice.
        /// </summary>
        private void CalculateRewardPoints()
        {
            if (Product.IsComposite)
            {
                if (Product.IsPricedIndividually && IsCompositeComponentItemsEligible)
                {
                    // Copies the list so that appending free components does not change
                    // CompositeComponentItems.
                    var allComponents = new List<CompositeComponentItemViewModel>(CompositeComponentItems);

                    if (IsCompositeFlexi)
                    {
                        // Free components count toward reward points only in flexi mode.
                        allComponents.AddRange(new List<CompositeComponentItemViewModel>(FreeCompositeComponentItems));
                    }

                    var totalRewardPoints = 0M;

                    foreach (var component in allComponents)
                    {
                        if (component.SelectedComponentProducts == null)
                        {
                            continue;
                        }

                        // A component that fails its requirements adds no points, even when
                        // products are selected in it.
                        if (!component.IsComponentMeetAllRequirements)
                        {
                            continue;
                        }

                        foreach (var componentProduct in component.SelectedComponentProducts)
                        {
                            totalRewardPoints += componentProduct.RewardPoints * componentProduct.Quantity;
                        }
                    }

                    RewardPoints = totalRewardPoints;
                    // Only the summed path raises ShowProductPrice.
                    RaisePropertyChanged(() => ShowProductPrice);
                }
                else
                {
                    RewardPoints = _rewardService.GetRewardPoints(Product, Product.SalePrice ?? 0);
                }
            }
            else
            {
                RewardPoints = Product.IsBundle
                    ? _rewardService.GetRewardPointsForBundle(Product, ProductUnitPrice)
                    : _rewardService.GetRewardPoints(SelectedVariation, ProductUnitPrice);
            }
        }

        private ObservableCollection<Tuple<string, string>> _specificationDetails;
        /// <summary>
        /// The setter raises IsSpecificationDetailsVisible before the collection itself.
        /// UpdateSpecificationDetails always builds a new collection, so every refresh passes the
        /// equality check.
        /// </summary>
        public ObservableCollection<Tuple<string, string>> SpecificationDetails
        {
            get => _specificationDetails;
            set
            {
                if (Equals(SpecificationDetails, value))
                    return;
                _specificationDetails = value;
                RaisePropertyChanged(() => IsSpecificationDetailsVisible);
                RaisePropertyChanged(() => SpecificationDetails);
            }
        }

        /// <summary>
        /// True only when the collection holds at least one entry.
        /// </summary>
        public bool IsSpecificationDetailsVisible => !SpecificationDetails.IsNullOrEmpty();

        /// <summary>
        /// Opens the price page read-only, with CanEditPrice false and history shown. It passes the
        /// selected customer's debtor code, or null when no customer is selected.
        /// </summary>
        private async Task ShowPriceHistoryAsync()
        {
            await EnsureSingleNavigationAsync(async () =>
            {
                await Navigation.Navigate<PriceViewModel, PriceParameter>(
                    new PriceParameter(SelectedVariation, Product)
                    {
                        CurrencySymbol = CurrencySymbol,
                        ShouldShowPriceHistory = true,
                        CanEditPrice = false,
                        DebtorCode = Session.SelectedCustomer?.DebtorCode,
                        ProductName = Product.ProductDisplayName,
                        SelectedVariation = SelectedVariation,
                        Quantity = Quantity
                });
            });
        }

        /// <summary>
        /// Only the wholesale popup, while it holds something that can be added, asks before
        /// discarding. If the user declines, the popup stays open. Any other popup closes at once.
        /// </summary>
        private async Task DismissPopupAsync()
        {
            if (
                CurrentBottomPopup == PopupType.WholesaleProductDetails &&
                WholesaleProductDetailsItemViewModel.CanAddToCart)
            {
                var leavePage = await Dialog.ConfirmAsync(AppResource.DiscardSelectedItemsQuestion);
                if (!leavePage)
                {
                    return;
                }
            }

            IsPopupVisible = false;
        }

        /// <summary>
        /// The type and HTML are set before visibility so the popup opens with the right content.
        /// </summary>
        private void ShowFullDescription(string descriptionHtml)
        {
            CurrentBottomPopup = PopupType.HtmlContent;
            DescriptionHtml = descriptionHtml;
            IsPopupVisible = true;
        }

        private void ShowProductSpecifications()
        {
            // The specifications are rebuilt each time the popup opens, so they reflect the
            // variation selected now.
            UpdateSpecificationDetails();

            CurrentBottomPopup = PopupType.ProductSpecifications;
            IsPopupVisible = true;
        }

        /// <summary>
        /// Builds label/value pairs in the order of the configured fields. When the settings chain
        /// is missing, the result is an empty list and the section is hidden. Fields whose value
        /// comes out empty are left out.
        /// </summary>
        private void UpdateSpecificationDetails()
        {
            var productSpecificationFields = Settings.CloudSettings?.Site?.Catalog?.ProductSpecificationFields ??
                                             new List<WpProductSpecificationField>();

            var temp = new ObservableCollection<Tuple<string, string>>();


            foreach (var field in productSpecificationFields)
            {
                var fieldName = field.Name;
                var value = string.Empty;


                if (field.IsCustomField)
                {
                    // Takes the first custom field whose name matches. A missing field or missing
                    // data gives null, which is skipped.
                    value = Product.CustomFieldsV2.FirstOrDefault(f => f.Name == fieldName)?.Data?.Text;

                    if (!value.IsNullOrEmpty())
                    {
                        temp.Add(new Tuple<string, string>(field.Name, value));
                    }
                }
                else
                {
                    if (field.Object == "variation")
                    {
                        // Height is read from the variation's Dimensions and not as a property of
                        // the variation itself.
                        if (fieldName == "Height")
                        {
                            value = SelectedVariation.Dimensions.Height;
                        }
                        else
                        {
                            // The value is read by reflection from a property named exactly like
                            // the field. Formatting with "{0}" turns a missing property or a null
                            // value into an empty string, so the check below drops it.
                            value = string.Format("{0}",
                                SelectedVariation.GetType().GetProperty(fieldName)?.GetValue(SelectedVariation, null));
                        }
                    }
                    else
                    {
                        // Fields whose object is not "variation" are read from the product. For
                        // example, a field named "Sku" reads Product.Sku.
                        value = string.Format("{0}",
                            Product.GetType().GetProperty(fieldName)?.GetValue(Product, null));
                    }

                    if (!value.IsNullOrEmpty())
                    {
                        temp.Add(new Tuple<string, string>(field.Name, value));
                    }
                }
            }

            SpecificationDetails = temp;
        }

        private void ShowUserDetails()
        {
            CurrentBottomPopup = PopupType.CustomerDetails;
            IsPopupVisible = true;
        }

        private void ShowWholesaleProductDetails(WpProduct product)
        {
            WholesaleProductDetailsItemViewModel =
                new WholesaleProductDetailsItemViewModel(product, GetBranchId(), CurrencySymbol, CanViewPrice, CartName);

            CurrentBottomPopup = PopupType.WholesaleProductDetails;
            IsPopupVisible = true;
        }

        /// <summary>
        /// Stores the request and preselects the FOC option for a secondary selection, or the main
        /// option otherwise. It then marks the matching unit and replaces the collection so
        /// bindings refresh.
        /// </summary>
        private void SelectAttributeOptionPopup(UomSelectionPopupParameter item)
        {
            SelectedItem = item;

            SelectedItem.SelectedAttributeOption = SelectedItem.IsSecondaryUomSelection
                ? FocSelectedVisibleAttributeOption
                : SelectedVisibleAttributeOption;

            var tempUomItems = UomConversionItems;

            foreach (var tempUomItem in tempUomItems)
            {
                // Items whose unit equals the selected option are marked, and the flag is cleared
                // on every other item.
                tempUomItem.IsSelected = tempUomItem.UnitOfMeasure == SelectedItem.SelectedAttributeOption;
            }

            UomConversionItems = new ObservableCollection<UomConversionItem>(tempUomItems);

            // The popup opens only when an option is already chosen. The selection flags above are
            // updated either way.
            if (!string.IsNullOrEmpty(SelectedItem.SelectedAttributeOption))
            {
                RaisePropertyChanged(() => UomConversionItems);
                CurrentBottomPopup = PopupType.UomConversionRate;
                IsPopupVisible = true;
            }
        }

        /// <summary>
        /// Relies on SelectedItem set by SelectAttributeOptionPopup to decide whether the FOC
        /// option or the main option receives the choice. The popup closes first.
        /// </summary>
        public void SelectAttributeOption(string attributeOption)
        {
            this.IsPopupVisible = false;

            if (SelectedItem.IsSecondaryUomSelection)
            {
                FocSelectedVisibleAttributeOption = attributeOption;
            }
            else
            {
                SelectedVisibleAttributeOption = attributeOption;
            }
        }

        /// <summary>
        /// Sets the main option directly, without the popup.
        /// </summary>
        public void SelectMainAttributeOption(string attributeOption)
        {
            SelectedVisibleAttributeOption = attributeOption;
        }

        private TradeAgreementValidationModel _tradeAgreementValidationModel;
        public TradeAgreementValidationModel TradeAgreementValidationModel
        {
            get => _tradeAgreementValidationModel;
            set
            {
                if (Equals(_tradeAgreementValidationModel, value)) return;
                _tradeAgreementValidationModel = value;
                // The command is re-raised because whether it can show volume pricing depends on
                // this model.
                RaisePropertyChanged(() => ShowAllVolumePricingDetailsCommand);
                RaisePropertyChanged(() => TradeAgreementValidationModel);
            }
        }

        /// <summary>
        /// Broadcasts "ShouldCloseCatalogViews" so other catalog pages can close themselves, then
        /// closes this page.
        /// </summary>
        private void CloseAllCatalogPages()
        {
            MessagingCenter.Send<object>(this, "ShouldCloseCatalogViews");
            Navigation.Close(this);
        }

        /// <summary>
        /// Returning true tells the caller that back was handled. An open popup takes priority. For
        /// example, in edit mode with a popup open, the first back press only closes the popup and
        /// the second asks whether to discard edits. True is returned before the dialog is
        /// answered, and the page closes later only if the user confirms.
        /// </summary>
        public override bool OnBack()
        {
            if (IsPopupVisible)
            {
                DismissPopupAsync();
                return true;
            }

            if (IsEditMode && IsFooterVisible)
            {
                RunInBackground(async () =>
                {
                    var leavePage = await Dialog.ConfirmAsync(AppResource.DiscardAllEditsMessage,
                        AppResource.DiscardAllEdits);
                    if (leavePage)
                    {
                        await Navigation.Close(this);
                    }
                });
                return true;
            }

            return false;
        }

        /// <summary>
        /// The composite price shows when prices may be seen, the plain product price is hidden,
        /// and sales-return prices are allowed.
        /// </summary>
        public bool ShouldShowCompositePrice => CanViewPrice && !ShowProductPrice && ShouldShowSalesReturnPrices;

        private WpUser CurrentUser => Session.CurrentUser;

        /// <summary>
        /// Requires a signed-in user who has the "read_exact_stock_quantities" capability.
        /// </summary>
        private bool CanViewExactStockQuantities =>
            CurrentUser != null && CurrentUser.Can("read_exact_stock_quantities");

        /// <summary>
        /// Direct B2C sessions and minimum-stock-holding carts hide prices whatever the base rule
        /// says.
        /// </summary>
        public override bool CanViewPrice
        {
            get
            {
                if (IsDirectB2C)
                {
                    return false;
                }

                if (BaseCatalogProductItemViewModel.IsMinimumStockHoldingCart(this))
                {
                    return false;
                }

                return base.CanViewPrice;
            }
        }

        /// <summary>
        /// Remaining stock is hidden for wholesale products and for minimum-stock-holding carts.
        /// </summary>
        public bool IsRemainingStockVisible
        {
            get
            {
                if (IsWholesaleProduct)
                {
                    return false;
                }

                return !BaseCatalogProductItemViewModel.IsMinimumStockHoldingCart(this);
            }
        }

        public string AddToCartIcon => string.Empty;

        /// <summary>
        /// The overflow button is hidden only in a submission cart outside B2B.
        /// </summary>
        public bool IsOverflowButtonVisible
        {
            get
            {
                if (IsB2B) return true;
                if (!IsSubmissionCart) return true;

                return false;
            }
        }

        private bool _isProgressBarVisible;
        public bool IsProgressBarVisible
        {
            get => _isProgressBarVisible;
            private set
            {
                if (_isProgressBarVisible == value) return;
                _isProgressBarVisible = value;
                RaisePropertyChanged(() => IsProgressBarVisible);
            }
        }


        /// <summary>
        /// A new configuration re-raises RedeemPoints and RedeemPointsText, which are derived from
        /// it.
        /// </summary>
        private WpPointConfiguration PointConfiguration
        {
            get => _pointConfiguration;
            set
            {
                if (Equals(_pointConfiguration, value)) return;
                _pointConfiguration = value;
                RaisePropertyChanged(() => RedeemPoints);
                RaisePropertyChanged(() => RedeemPointsText);
                RaisePropertyChanged(() => PointConfiguration);
            }
        }

        private bool IsSubmissionCart => UiUtils.IsSubmissionCart(this);

        /// <summary>
        /// True while the stopwatch's elapsed time is below TypingInterval milliseconds.
        /// </summary>
        public bool IsRapidlyTypingQuantity => quantityTypingStopWatch.ElapsedMilliseconds < TypingInterval;

        /// <summary>
        /// Builds browser photos from the large thumbnail URLs. Each is titled by position, for
        /// example "2 of 3".
        /// </summary>
        private static List<Photo> GetPhotos(IList<WpImage> images)
        {
            var photos = new List<Photo>();

            for (int i = 0; i < images.Count; i++)
            {
                var imageUrl = images[i].GetLargeThumbnailImageUrl();

                photos.Add(new Photo
                {
                    URL = imageUrl,
                    Title = $"{i + 1} of {images.Count}"
                });
            }

            return photos;
        }

        /// <summary>
        /// Restores state from the edited line's details, and does nothing when there are none. The
        /// unit price comes from the price history service, not from the stored details.
        /// </summary>
        private void InitializeEditedProductItemDetail()
        {
            var epid = InitialParameter.EditedProductItemDetails;
            if (epid == null) return;

            IsPriceEdited = epid.IsPriceEdited;
            // Coupon discounts are removed from the restored list.
            Discounts = GetDiscounts(epid.Discounts, isCouponDiscountExcluded: true);
            ProductUnitPrice = _productPriceHistoryService.GetMostPriorProductPrice(Product, false, false);
            ProductRegularPrice = epid.ProductRegularPrice;
            SelectedVisibleAttributeOption = epid.SelectedVisibleAttributeOption;
            FocSelectedVisibleAttributeOption = epid.FocSelectedVisibleAttributeOption;
        }

        /// <summary>
        /// A null input gives an empty list. Without exclusion, the same list instance is returned.
        /// With exclusion, a new list without CouponDiscount entries is returned.
        /// </summary>
        private IList<Discount> GetDiscounts(IList<Discount> discounts, bool isCouponDiscountExcluded = false)
        {
            if (discounts == null) return new List<Discount>();

            if (!isCouponDiscountExcluded) return discounts;

            return discounts.Where(i => !(i is CouponDiscount)).ToList();
        }

        /// <summary>
        /// Runs the price editor for the current cart's document type, then refreshes the item
        /// information once it completes.
        /// </summary>
        private async Task EditUnitPriceCommandFunctionAsync()
        {
            await _lineItemPriceExecutor.EditPriceRequestAsync(this, CartName, _cart.GetCartDocumentType(CartName));
            UpdateItemInformation();
        }

        /// <summary>
        /// isForced is passed through to the repository's fetch-and-cache call.
        /// </summary>
        public async Task InitializeAvailableProductLicensesAsync(bool isForced = false)
        {
            AvailableProductLicenses =
                await _productRepository.FetchAndCacheProductLicenseTypeAsync(Session.Supplier, isForced);
        }

        //Trade-Agreement V2
        public bool IsTradeAgreementV2Enabled => Settings?.CloudSettings?.Site?.TradeAgreement?.IsEnabled ?? false;

        /// <summary>
        /// Sets CurrentPurchasedValue to the value already in the cart for this product, option and
        /// limit mode, plus the value the trade-agreement service reports. For example, 4 in the
        /// cart plus 6 from the service gives 10. Without a purchase-limit rule, the previous value
        /// stays.
        /// </summary>
        private void CalculateCurrentPurchaseValueV2()
        {
            if (!HasPurchaseLimitRule) return;

            var dependencyModel = new TradeAgreementDependentVariableModel
            {
                Product = Product,
                Variation = SelectedVariation
            };

            var purchaseLimitMode = _tradeAgreementV2.GetProductTradeAgreementPurchaseLimitItem(dependencyModel)
                .TradeAgreementData.PurchaseLimitMode;

            var currentValue = _cart.GetSimilarProductInCartCurrentPurchasedValue(Product.Id,
                SelectedVisibleAttributeOption,
                CartName, purchaseLimitMode);

            var purchaseValue = _tradeAgreementV2.GetCurrentPurchaseLimitValue(dependencyModel);

            CurrentPurchasedValue = currentValue + purchaseValue;
        }

        /// <summary>
        /// Chooses the value to check. A composite passes CurrentPurchasedValue together with all
        /// components, free ones always included. An FOC line recomputes the total for the FOC
        /// variation. Any other line uses CurrentPurchasedValue.
        /// </summary>
        private async Task<LineItemStatus> CheckAndHandleItemPurchaseStatusV2Async(bool isFoc)
        {
            LineItemStatus itemStatus;

            if (Product.IsComposite)
            {
                var allComponents = new List<CompositeComponentItemViewModel>(CompositeComponentItems);

                allComponents.AddRange(new List<CompositeComponentItemViewModel>(FreeCompositeComponentItems));

                var parentCatalogItems = allComponents.Select(i => i as ILineItemViewModel);

                itemStatus =
                    await _tradeAgreementV2.CheckAndHandleItemPurchaseStatusAsync(CurrentPurchasedValue, this,
                        parentCatalogItems.ToList());
            }
            else if (isFoc)
            {
                // The variation is resolved from the FOC option, because CurrentPurchasedValue was
                // computed for the main selection.
                var variation = _productIntegrity.GetSelectedVariation(Product, VisibleAttributeOptionName,
                    FocSelectedVisibleAttributeOption);

                var dependencyModel = new TradeAgreementDependentVariableModel
                {
                    Product = Product,
                    Variation = variation
                };

                var purchaseLimitMode = _tradeAgreementV2.GetProductTradeAgreementPurchaseLimitItem(dependencyModel)
                    .TradeAgreementData.PurchaseLimitMode;

                var currentValue = _cart.GetSimilarProductInCartCurrentPurchasedValue(Product.Id,
                    FocSelectedVisibleAttributeOption,
                    CartName, purchaseLimitMode);

                var purchaseValue = _tradeAgreementV2.GetCurrentPurchaseLimitValue(dependencyModel);

                var totalCurrentValue = currentValue + purchaseValue;

                itemStatus = await _tradeAgreementV2.CheckAndHandleItemPurchaseStatusAsync(totalCurrentValue, this);
            }
            else
            {
                itemStatus = await _tradeAgreementV2.CheckAndHandleItemPurchaseStatusAsync(CurrentPurchasedValue, this);
            }

            return itemStatus;
        }

        /// <summary>
        /// In the background, stores the limit item for the current variation, recomputes the
        /// purchased value, and then raises the three dependent properties. A product without
        /// limits returns early and keeps its previous limit item.
        /// </summary>
        private void UpdatePurchaseLimitValueV2()
        {
            RunInBackground(() =>
            {
                if (!Product.HasPurchaseLimits)
                {
                    return;
                }

                var dependencyModel = new TradeAgreementDependentVariableModel
                {
                    Product = Product,
                    Variation = SelectedVariation
                };

                ProductTradeAgreementPurchaseLimitItem =
                    _tradeAgreementV2.GetProductTradeAgreementPurchaseLimitItem(dependencyModel);

                CalculateCurrentPurchaseValue();

                RaisePropertyChanged(() => HasPurchaseLimitRule);
                RaisePropertyChanged(() => CurrentPurchasedValue);
                RaisePropertyChanged(() => PurchaseLimitProgress);
            });
        }

        /// <summary>
        /// Without V2, the limit comes from the applied V1 rule. With V2, it comes from the stored
        /// trade-agreement item.
        /// </summary>
        private bool HasPurchaseLimit()
        {
            if (!IsTradeAgreementV2Enabled)
            {
                return AppliedPurchaseLimitRule != null;
            }

            return ProductTradeAgreementPurchaseLimitItem != null;
        }

        /// <summary>
        /// Returns a progress band. It gives 0 when there is no item, the maximum is zero, or usage
        /// is below 50%; 1 from 50% up to under 100%; and 2 at 100% or more. For example, 30 of 40
        /// is 75%, giving 1.
        /// </summary>
        private decimal PurchaseLimitProgressV2()
        {
            if (ProductTradeAgreementPurchaseLimitItem == null)
            {
                return 0;
            }

            var maximumPurchaseLimitValue = ProductTradeAgreementPurchaseLimitItem.TradeAgreementData.PurchaseLimitValue;

            if (maximumPurchaseLimitValue == 0)
            {
                return 0;
            }

            var percentage = CurrentPurchasedValue / maximumPurchaseLimitValue * 100;

            if (percentage < 50)
            {
                return 0;
            }

            return percentage < 100 ? 1 : 2;
        }

        /// <summary>
        /// Builds one volume-pricing row with its condition text and discount offer text. The base
        /// price is the regular price before discount, falling back to the regular price, then to
        /// 0.
        /// </summary>
        private VolumePricingItemViewModel ToVolumePricingItemViewModelV2(WpProductTableRatePricingItem tableRatePricingItem, string taxClass)
        {
            var conditionMode = tableRatePricingItem.ConditionMode;
            var conditionValue = tableRatePricingItem.MinimumConditionValue;

            var conditionValueString =
                _tradeAgreementV2.GetConditionValueUnitString(conditionMode, conditionValue);

            var discountOfferString = _productIntegrity.GetVolumePricingDiscountOfferString(tableRatePricingItem, taxClass);

            return new VolumePricingItemViewModel(Settings.CurrencySymbol,
                tableRatePricingItem.MinimumConditionValue,
                tableRatePricingItem.ConditionMode, tableRatePricingItem.PriceType, taxClass, tableRatePricingItem.EffectiveUnitPrice,
                conditionValueString, SelectedVariation.RegularPriceBeforeDiscount ?? SelectedVariation.RegularPrice ?? 0)
            {
                DiscountOfferStringV2 = discountOfferString
            };
        }
    }
}
