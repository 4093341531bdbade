using Acr.UserDialogs;
using MvvmCross.Navigation;
using Plugin.Media;
using Stormlion.PhotoBrowser;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using MoreLinq;
using System.Timers;
using Timer = System.Timers.Timer;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using DynamicData;
using Humanizer;
using Microsoft.AppCenter.Analytics;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class ItemDetailsViewModel : BasePriceViewModelWithResult<ItemDetailsParameter, CartLineItemUpdate>, ILineItemViewModel, IAddToCartContainer, IPriceEditorConsumer
    {
        private Color GetProductLicenseWarningColor(ProductLicenseTypeModel selectedProductGroupMatchModel)
        {
            return _productIntegrity.GetProductLicenseWarningColor(selectedProductGroupMatchModel,
                IsProductLicenseWarningVisible);
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            // Hides any loading dialog left open by the navigation that opened this screen.
            Dialog.HideLoading();
        }

        /// <summary>
        ///     [Must NOT Be Async]:
        ///     This is called after the view is shown in the screen.
        ///     Use this to show toasts and other things that could potentially cause the view to flicker.
        ///     - This is just similar to VM ViewAppearedAsync however does not time out.
        /// </summary>
        public override void ViewAppeared()
        {
            base.ViewAppeared();
            IsViewAppeared = true;
        }

        /// <summary>
        /// This is called after the ViewModel is created.
        /// Since Navigation is also initialized at this point, you can call Navigate() here.
        /// </summary>
        public override async Task Initialize()
        {
            try
            {
                PointConfiguration = Session.CurrentPointConfiguration;

                // Falls back to the API only when the session has no point configuration cached.
                if(PointConfiguration == null)
                {
                    PointConfiguration = GetPointCongurationFromApi();
                }

                SubscribeToEvents();
                Mode = InitialParameter.Mode;
                SalesReturnMode = InitialParameter.SalesReturnMode;

                Images = Product.AllImages.ToObservableCollection();

                // Photos is cleared before it is refilled, so the gallery never holds the same
                // image twice.
                Photos.Clear();
                Photos.AddRange(GetPhotos(Images));

                IsImagesVisible = Images.Count > 0;

                // The default quantity is 1; edit mode overwrites it later with the cart line's
                // quantity.
                Quantity = 1;

                var visibleAttribute = _productIntegrity.GetFirstVisibleProductAttribute(Product, false);

                if (visibleAttribute != null)
                {
                    VisibleAttributeOptionName = visibleAttribute.Name;
                    VisibleAttributeOptions = visibleAttribute.Options;

                    SelectedVisibleAttributeOption = _productIntegrity.GetDefaultAttributeOption(Product, visibleAttribute);
                    FocSelectedVisibleAttributeOption =
                        _productIntegrity.GetDefaultAttributeOption(Product, visibleAttribute);

                    UomConversionItems = _productIntegrity
                        .GetUomConversionItemsOfProduct(Product, VisibleAttributeOptions, VisibleAttributeOptionName,
                            SelectedVisibleAttributeOption).ToObservableCollection();

                    FocUomConversionItems = _productIntegrity
                        .GetUomConversionItemsOfProduct(Product, VisibleAttributeOptions, VisibleAttributeOptionName,
                            FocSelectedVisibleAttributeOption).ToObservableCollection();
                }

                // Default-mode setup has to run first. The sales-return setup then overrides the
                // price, quantity and reward flags that it sets.
                InitializeForDefaultMode();

                InitializeForSalesReturnMode(SalesReturnMode);


                await InitializeAvailableProductLicensesAsync(false);
                GetProductLicenseExpiryDate(Session.SelectedCustomer, Product);
            }
            catch (Exception e)
            {
                HandleException(e);
            }

            // The progress bar is hidden even when setup throws, so the screen never stays in a
            // loading state.
            IsProgressBarVisible = false;
        }

        private void InitializeForSalesReturnMode(Mode salesReturnMode)
        {
            ShowProductPrice = ShouldShowSalesReturnPrices;

            switch (salesReturnMode)
            {
                case Mode.SalesReturn:
                    IsPriceAvailable = false;
                    IsUomQtyAvailable = true;
                    break;

                case Mode.SalesReturnNoneWithPrice:
                    IsPriceAvailable = true;
                    IsUomQtyAvailable = true;
                    IsRewardAvailable = false;
                    // Passing true runs the handler once straight away, so the price, limit and
                    // item details are set up for the first option as well as on later changes.
                    this.OnChanged(() => SelectedVisibleAttributeOption,
                        () =>
                        {
                            _lineItemPriceExecutor.ResetPrice(this);
                            UpdatePurchaseLimitValue();
                            UpdateItemInformationSalesReturn();
                        }, true);
                    // Passing false means the quantity handler runs only on later changes, not for
                    // the starting quantity of 1.
                    this.OnChanged(() => Quantity, UpdateItemInformationSalesReturn, false);
                    break;

                case Mode.SalesReturnDocumentBinding:
                    IsPriceAvailable = false;
                    IsUomQtyAvailable = false;
                    IsUpdateButtonVisible = false;
                    break;

                // Modes other than the three sales-return modes leave the footer, the visibility
                // flags and the quantity as default-mode setup set them.
                default:
                    return;
            }

            IsFooterVisible = true;
            RaisePropertyChanged(() => IsProductDescriptionVisible);
            RaisePropertyChanged(() => IsProductInformationDetailsVisible);

            // This restores the saved line quantity on top of the default of 1 that Initialize set
            // earlier.
            if (IsEditMode)
            {
                Quantity = InitialParameter.CartLineItem.Quantity;
            }
        }

        private void InitializeForDefaultMode()
        {
            var mode = InitialParameter.SalesReturnMode;

            IsUomQtyAvailable = true;
            // An existing cart line decides the bundle and pricing flags. Without one, they come
            // from the product; a new product is never treated as a bundle child.
            IsBundleChild = InitialParameter?.CartLineItem != null
                ? InitialParameter.CartLineItem.IsBundleChild
                : false;
            IsBundleParent = InitialParameter?.CartLineItem != null
                ? InitialParameter.CartLineItem.IsBundleParent
                : InitialParameter.Product.IsBundle;

            IsPricedIndividually = InitialParameter?.CartLineItem != null
                ? InitialParameter.CartLineItem.IsPricedIndividually
                : InitialParameter.Product.IsPricedIndividually;

            ShouldShowSalesReturnPrices = _cart.IsSalesReturnPriceAvailable(mode);

            IsRewardAvailable = CanViewPrice && Settings.CloudSettings.Engagement.EnableLoyalty && ShouldShowSalesReturnPrices;

            TradeAgreementValidationModel = InitialParameter?.CartLineItem != null
                ? InitialParameter.CartLineItem.TradeAgreementValidationModel
                : InitialParameter.TradeAgreementValidationModel;

            AnnotatePriceApprovalDetails();

            // Most of the setup runs in the background. Properties are raised explicitly where the
            // view binds to them, and exceptions are handled here because they cannot reach
            // Initialize.
            RunInBackground(() =>
               {
                   try
                   {
                       // A bundle child that is not priced on its own belongs to the parent's
                       // price, so both its price and its footer are hidden, and it cannot be
                       // ordered by itself.
                       var shouldHideNonIndividuallyPricedBundleChild = IsBundleChild && !IsPricedIndividually;

                       IsPriceAvailable = !shouldHideNonIndividuallyPricedBundleChild;
                       IsFocVisible = EnableFocLineItem;
                       IsWholesaleProduct = Product.IsWholesale;
                       RaisePropertyChanged(() => IsWholesaleProduct);
                       IsPartOfMixedSkuGroup = Product.IsPartOfMixedSkuGroup;

                       // A tax-exempt customer gets an empty tax class, so the tax rate and name
                       // below are looked up for no class at all. This changes the shared Product
                       // instance, not a copy.
                       Product.TaxClass = (Session.SelectedCustomer?.IsTaxExempted ?? false)
                           ? string.Empty
                           : Product.TaxClass;
                       TaxRate = _tax.GetTaxRate(Product.TaxClass);
                       TaxName = _tax.GetTaxName(Product.TaxClass);
                       ShouldDisplayPriceInclusiveOfTax = Settings.SiteMeta.Store.Meta.ShouldDisplayPricesInclusiveOfTax;

                       IsFooterVisible = !shouldHideNonIndividuallyPricedBundleChild;

                       if (!Product.Attachments.IsNullOrEmpty())
                           AdditionalAttachments = Product.Attachments
                               .Select(a => ToAttachmentDocumentItemViewModels(a))
                               .ToObservableCollection();

                       InitializePackageProduct();

                       InitializeForEditMode();
                       InitializeEditedProductItemDetail();

                       UpdateNextTierVolumePricingText(Product, SelectedVariation);

                       // The sell price shows for any non-composite product, for a composite
                       // priced as a whole, or once at least one component meets all its
                       // requirements. The sales-return price rule can still hide it.
                       var canShowSellPrice =
                           CompositeComponentItems.Any(i => i.IsComponentMeetAllRequirements)
                           || Product.IsComposite && !Product.IsPricedIndividually
                           || !Product.IsComposite;

                       ShowProductPrice = canShowSellPrice && ShouldShowSalesReturnPrices;

                       // Subscriptions are made only after edit-mode values and package parts are
                       // set, so restoring the saved option and quantity does not trigger a
                       // refresh halfway through.
                       SubscribePropertiesOnChanged();

                       RaisePropertyChanged(() => SelectedVolumePricingTiersDetailsItem);

                       RaisePropertyChanged(() => IsProductInformationDetailsVisible);
                   }
                   catch (Exception e)
                   {
                       HandleException(e, true);
                   }
               });
        }

        private void InitializePackageProduct()
        {
            if (!Product.IsBundleOrComposite)
                return;

            if (Product.IsBundle)
            {
                BundleProductItems = Product.BundleProductDetails.BundleProducts.Select(bp => new
                    BundleProductDetailsItemViewModel(bp.Product, bp.IsOptional, bp.Quantity, bp.DiscountPercent, this)).ToObservableCollection();
            }
            else if (Product.IsComposite)
            {
                int branchId = GetBranchId();
                // In flexi mode, free components are kept out of the paid list and built
                // separately below. Each free item carries the total count of free components.
                CompositeComponentItems = IsCompositeFlexi
                    ? Product.CompositeProductDetails.CompositeComponents.Where(c => !c.IsComponentFree())
                        .Select(c => new CompositeComponentItemViewModel(GetSelectedComponentProducts(c, IsEditMode), c,
                            this, branchId)).ToObservableCollection()
                    : Product.CompositeProductDetails.CompositeComponents.Select(c =>
                            new CompositeComponentItemViewModel(GetSelectedComponentProducts(c, IsEditMode), c, this, branchId))
                        .ToObservableCollection();

                CheckAndAnnotateIfComponentsAreEnabled();

                if (IsCompositeFlexi)
                {
                    var freeCompositeComponentsCount =
                        Product.CompositeProductDetails.CompositeComponents.Where(c => c.IsComponentFree()).Count();
                    FreeCompositeComponentItems = Product.CompositeProductDetails.CompositeComponents.Where(c => c.IsComponentFree())
                        .Select(c => new CompositeComponentItemViewModel(c, this, branchId){FreeComponentCount = freeCompositeComponentsCount})
                        .ToObservableCollection();

                    // In flexi mode, a change in any paid component's selection recalculates the
                    // free quantities instead of the whole item. The method then returns without
                    // the initial UpdateItemInformation call.
                    foreach (var item in CompositeComponentItems)
                    {
                        this.OnChanged(() => item.SelectedComponentProducts,
                            () => UpdateFreeCompositeComponentsFreeQuantity(), true);
                    }
                    return;
                }

                foreach (var item in CompositeComponentItems)
                {
                    this.OnChanged(() => item.SelectedComponentProducts,
                        () => UpdateItemInformation(), true);
                }

                UpdateItemInformation();
            }
        }

        private void InitializeForEditMode()
        {
            if (!IsEditMode)
                return;

            var lineItem = InitialParameter.CartLineItem;

            IsPriceEdited = lineItem.IsPriceEdited;
            SelectedVisibleAttributeOption = lineItem.ProductSelectedAttributeOption;
            Quantity = lineItem.Quantity;
            Discounts = GetDiscounts(lineItem.Discounts, true);
            // The unit price comes from the product's price history, while the regular price is
            // copied from the cart line.
            ProductUnitPrice = _productPriceHistoryService.GetMostPriorProductPrice(Product, false);
            ProductRegularPrice = lineItem.ProductRegularPrice;
            IsFocVisible = false;

            // A fixed component price sets both the regular and the unit parent tax-inclusive
            // price to the same value. A missing value becomes 0.
            if (lineItem.IsCompositeComponentFixedPriceProvided)
            {
                var price = lineItem.CompositeComponentFixedPrice.GetValueOrDefault();
                ParentProductTaxInclusiveRegularPrice = price;
                ParentProductTaxInclusiveUnitPrice = price;
            }
        }

        private void SubscribePropertiesOnChanged()
        {
            try
            {
                this.OnChanged(() => SelectedVisibleAttributeOption,
                    () =>
                    {
                        try
                        {
                            // Before the view has appeared, the first option is applied during
                            // setup, so the price is not reset and the specifications are not
                            // rebuilt; the purchase limit and item information still update.
                            if (IsViewAppeared)
                            {
                                _lineItemPriceExecutor.ResetPrice(this);

                                UpdateSpecificationDetails();
                            }

                            UpdatePurchaseLimitValue();
                            UpdateItemInformation();
                        }
                        catch (Exception e)
                        {
                            HandleException(e);
                        }
                    }, true);

                this.OnChanged(() => Quantity, () =>
                {
                    try
                    {
                        // Restart must come before the delayed check so that the check measures
                        // time since the most recent keystroke, not since the first one.
                        quantityTypingStopWatch.Restart();

                        Task.Run(async () =>
                        {
                            // The 460 ms wait debounces quantity typing: the stopwatch restarts on
                            // every change, so only the last keystroke in a burst leads to a price
                            // and stock refresh, and earlier delayed tasks see the user still
                            // typing and skip it.
                            await Task.Delay(460);

                            if (!IsRapidlyTypingQuantity)
                                RunInBackground(UpdateItemInformation);
                        });
                    }
                    catch (Exception e)
                    {
                        HandleException(e);
                    }
                }, false);
            }
            catch (Exception e)
            {
                HandleException(e);
            }
        }

        private void UpdateItemInformation()
        {
            // While the price is manually edited, composite components are not rebuilt or
            // repriced. A package child also skips repricing, because its price comes from its
            // parent.
            if (Product.IsComposite && !IsPriceEdited)
            {
                int branchId = GetBranchId();
                CompositeComponentItems = IsCompositeFlexi
                    ? Product.CompositeProductDetails.CompositeComponents.Where(c => !c.IsComponentFree()).Select(c =>
                    {
                        CompositeComponentItemViewModel compositeComponentItemViewModel = GetSelectCompositeViewModel(c, branchId);
                        IsComponentMeetAllRequirements(compositeComponentItemViewModel, c, compositeComponentItemViewModel.CompositeComponentRequirements);
                        return compositeComponentItemViewModel;
                    }).ToObservableCollection()
                    : Product.CompositeProductDetails.CompositeComponents.Select(c =>
                    {
                        CompositeComponentItemViewModel compositeComponentItemViewModel = GetSelectCompositeViewModel(c, branchId);
                        IsComponentMeetAllRequirements(compositeComponentItemViewModel, c, compositeComponentItemViewModel.CompositeComponentRequirements);
                        return compositeComponentItemViewModel;
                    }).ToObservableCollection();

                // Paid and free components together make up the parent's options, so the composite
                // price includes the free parts too.
                var cartLineItems = new List<CompositeComponentItemViewModel>(CompositeComponentItems);
                cartLineItems.AddRange(new List<CompositeComponentItemViewModel>(FreeCompositeComponentItems));
                _lineItemPriceExecutor.UpdateProductPrice(this,
                    new CompositeComponentsParameter(CartName) { ParentCompositeComponentOptions = cartLineItems });
            }
            else if(!IsPackageChild)
                _lineItemPriceExecutor.UpdateProductPrice(this);

            if (SelectedVariation != null)
            {
                UpdateProductBarcode();

                var branches = _branchRepository.GetBranches(Session.Supplier, false);
                var allProductInventoriesForVariation = _productIntegrity.GetAllProductInventoriesForVariation(Product,
            SelectedVariation.Id);
                // The per-branch inventory list is filled on a worker thread, while the total
                // stock below is updated at once and does not wait for it.
                Task.Run(() => { ProductVariationInventoryItems = CalculateForProductInventoryItemViewModel(allProductInventoriesForVariation, branches).ToObservableCollection(); });
                UpdateProductStockQuantity();
            }
            else
                UpdateProductStockQuantity();

            if (IsRewardAvailable)
                CalculateRewardPoints();
        }

        private void UpdateItemInformationSalesReturn()
        {
            // In sales-return mode, a manually edited price is never recalculated, but the barcode
            // still follows the selected variation.
            if (!IsPriceEdited)
            {
                if (Product.IsComposite)
                {

                    var cartLineItems = new List<CompositeComponentItemViewModel>(CompositeComponentItems);
                    cartLineItems.AddRange(new List<CompositeComponentItemViewModel>(FreeCompositeComponentItems));
                    _lineItemPriceExecutor.UpdateProductPrice(this,
                        new CompositeComponentsParameter(CartName) { ParentCompositeComponentOptions = cartLineItems });
                }
                else if (!IsPackageChild)
                    _lineItemPriceExecutor.UpdateProductPrice(this, false, null, null, false, false);
            }

            if (SelectedVariation != null)
                UpdateProductBarcode();
        }

        private AttachmentDocumentItemViewModel ToAttachmentDocumentItemViewModels(WpDocument document)
        {
            return new AttachmentDocumentItemViewModel(_pdfExecutor)
            {
                IsPdfFile = document.IsPdfFile,
                DocumentUrl = document.Url
            };
        }

        public async void NavigateToImageViewIOSAsync(WpImage image)
        {
            await EnsureSingleNavigationAsync(async () =>
            {
                await Navigation.Navigate<ViewImageAttachmentViewModel, ViewImageAttachmentParameter>(new ViewImageAttachmentParameter { ImageUrlAttachment = image.Url, ImageTitle = $"[{Session.Supplier.Name}]\n\n{CurrencySymbol}{ProductUnitPrice}\n{Product.Name}\n{Product.Sku}", EnableImageSharing = true });
            });
        }

        private int GetBranchId()
        {
            var key = CartName;

            // The rewards cart uses the selected customer's branch. Any other cart, or a rewards
            // cart with no customer, uses the cart's from-branch if it has one, otherwise its
            // to-branch.
            if (key.Equals("RewardsCart", StringComparison.OrdinalIgnoreCase))
            {
                var customer = Session?.SelectedCustomer;
                if (customer != null) return customer.BranchId;
            }

            if (!_cart.HasFromBranch(key)) return _cart.GetCartToBranchId(key);

            return _cart.GetCartFromBranchId(key);
        }

        private void UpdateProductBarcode()
        {
            Barcode = BarcodeUtil.Normalize(SelectedVariation?.Barcode);
        }

        protected override void SubscribeToEvents()
        {
            // These subscriptions must be removed in UnsubscribeFromEvents using the same message
            // names, or the closed view model would keep receiving messages.
            MessagingCenter.Subscribe<object, WpUser>(this, "SelectedUserChanged",
                (sender, newUser) => RunInBackground(() =>
                {
                    RaisePropertyChanged(() => SelectedUser);
                    UpdateItemInformation();
                }));

            MessagingCenter.Subscribe<object>(this, "ShouldCloseViewsAfterPlacingOrder",
                async sender => { await Navigation.Close(this); });
        }

        protected override void UnsubscribeFromEvents()
        {
            MessagingCenter.Unsubscribe<object, WpUser>(this, "SelectedUserChanged");
            MessagingCenter.Unsubscribe<object>(this, "ShouldCloseViewsAfterPlacingOrder");
        }

        private void UpdatePurchaseLimitValue()
        {
            // Trade agreement V2 replaces the V1 purchase-limit logic entirely; only one of the
            // two runs.
            if (IsTradeAgreementV2Enabled)
            {
                UpdatePurchaseLimitValueV2();
                return;
            }

            UpdatePurchaseLimitValueV1();
        }

        private void UpdatePurchaseLimitValueV1()
        {
            RunInBackground(() =>
            {
                // Products without purchase limits skip the repository refresh and leave the
                // current limit values unchanged.
                if (!Product.HasPurchaseLimits)
                    return;

                _productRepository.UpdateProductsPurchaseLimit(Session.Supplier, new List<WpProduct> { Product });
                // A missing variation uses id 0 when the applied rule is looked up.
                AppliedPurchaseLimitRule =
                    _tradeAgreement.GetAppliedPurchaseLimitRule(Product, SelectedVariation?.Id ?? 0);

                CalculateCurrentPurchaseValue();

                RaisePropertyChanged(() => HasPurchaseLimitRule);
                RaisePropertyChanged(() => CurrentPurchasedValue);
                RaisePropertyChanged(() => PurchaseLimitProgress);
            });
        }
    }
}
