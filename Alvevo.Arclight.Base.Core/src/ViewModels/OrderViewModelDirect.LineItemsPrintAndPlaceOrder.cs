/*
 * Turns the order's line items into LineItemViewModel rows for display, and handles the order's
 * notes, printing, PDF viewing, sorting and order placement. ToLineItemViewModel is the entry
 * point for each line item. Parent items, whether bundles or composites, collect their children
 * from ChildItems and hold them as PackageItems. A child item reached on its own yields null, so
 * it appears only under its parent. CreateLineItemViewModel builds every row: it resolves the
 * shown attribute option and the selected variation, then reward points, catch weight and image,
 * and reads view-model state such as Mode, CanViewPrice and Settings. Print, ViewPdfFile and
 * PlaceOrder hand their work to RunInBackground.
 */
using Alvevo.Arclight.Base.Core.Comparers;
using Alvevo.Arclight.Base.Core.Constants;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.Interfaces;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.SharedLibrary.Utils;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Polly;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class OrderViewModelDirect : OrderViewModel, IAddToCartContainer, ICongratulationPageConsumer
    {
        private LineItemViewModel ToLineItemViewModel(WpLineItem lineItem, NorroVoEnum cartMode)
        {
            var productId = lineItem.ProductId;
            // Uses the product carried on the line item, or else looks it up by supplier and
            // product id. The result can still be null, and the branches below check for that.
            var product = lineItem.Product ?? _productRepository.GetProduct(Session.Supplier, productId);

            if (lineItem.IsParent)
            {
                var parent = CreateLineItemViewModel(lineItem, product, cartMode);
                var childLineItemViewModels = new ObservableCollection<LineItemViewModel>();
                var childrenLineItems = new List<WpLineItem>();

                if (lineItem.IsBundleParent)
                {
                    // If the parent carries temporary bundle child ids, children are matched on
                    // TemporaryParentLineItemId against the parent's TemporaryId. Otherwise they
                    // are matched on BundleParentLineItemId against the saved LineItemId.
                    childrenLineItems = lineItem.TemporaryBundleChildrenLineItemIds != null
                                      ? ChildItems.Where(c => c.TemporaryParentLineItemId == lineItem.TemporaryId).ToList()
                                      : ChildItems.Where(c => c.BundleParentLineItemId == lineItem.LineItemId).ToList();

                    for (int i = 0; i < childrenLineItems.Count(); i++)
                    {
                        var childProduct = new WpProduct();

                        if (product != null)
                        {
                            var bundleProducts = product.BundleProductDetails.BundleProducts;

                            // Bundle children are paired with bundle products by position, so the
                            // i-th child takes the i-th bundle product. For example, with three
                            // children and two bundle products, the child at index 2 falls back to
                            // a repository lookup.
                            if (bundleProducts.Count() > i)
                            {
                                childProduct = bundleProducts.ElementAt(i).Product;
                            }
                            else
                            {
                                childProduct = _productRepository.GetProduct(Session.Supplier, childrenLineItems[i].ProductId);
                            }
                        }
                        else
                        {
                            childProduct = _productRepository.GetProduct(Session.Supplier, childrenLineItems[i].ProductId);
                        }

                        var childLineItem = CreateLineItemViewModel(childrenLineItems[i], childProduct, cartMode);

                        // The "- " prefix marks the row as a child in the package list.
                        childLineItem.ProductDisplayName = $"- {childLineItem.ProductDisplayName}";
                        childLineItemViewModels.Add(childLineItem);
                    }
                }
                else
                {
                    childrenLineItems = lineItem.TemporaryCompositeChildrenLineItemIds != null
                                      ? ChildItems.Where(c => c.TemporaryParentLineItemId == lineItem.TemporaryId).ToList()
                                      : ChildItems.Where(c => c.CompositeParentLineItemId == lineItem.LineItemId).ToList();

                    for (int i = 0; i < childrenLineItems.Count(); i++)
                    {
                        // This stays an empty WpProduct only when the parent product has no
                        // composite components. If components exist but none matches,
                        // FirstOrDefault leaves it null.
                        WpProduct childProduct = new WpProduct();

                        if (product != null)
                        {
                            foreach (WpCompositeComponent compProductDetail in product.CompositeProductDetails.CompositeComponents)
                            {
                                // Finds the first component product that contains the child's
                                // product or variation id. A missing child product id is searched
                                // as 0.
                                childProduct = compProductDetail.Products.Where(product => product.ContainsProductOrVariationId(childrenLineItems[i].ProductId.GetValueOrDefault())).FirstOrDefault();
                                if (childProduct != null) { break; }
                            }
                        }
                        else
                        {
                            childProduct = _productRepository.GetProduct(Session.Supplier, childrenLineItems[i].ProductId);
                        }

                        var childLineItem = CreateLineItemViewModel(childrenLineItems[i], childProduct, cartMode);

                        childLineItem.ProductDisplayName = $"- {childLineItem.ProductDisplayName}";
                        childLineItemViewModels.Add(childLineItem);
                    }

                    // A composite parent's points are the sum of each child's points times its
                    // quantity. For example, 5 points × 2 plus 3 points × 1 gives 13. Bundle
                    // parents keep the points set by CreateLineItemViewModel.
                    if (IsRewardAvailable)
                    {
                        parent.RewardPoints = childLineItemViewModels
                            .Sum(i => i.RewardPoints * i.Quantity);
                    }
                }

                parent.PackageItems = childLineItemViewModels;

                // When the parent has no price of its own, or its product is priced individually,
                // its unit prices are rebuilt from the children. For example, child subtotals of
                // 20 and 10 with a parent quantity of 2 give a regular price of 15.
                if ((lineItem.Total == 0 && lineItem.Subtotal == 0) || product?.IsPricedIndividually == true)
                {
                    parent.ProductRegularPrice = childrenLineItems.Sum(c => c.Subtotal / parent.Quantity);
                    parent.ProductTaxInclusiveRegularPrice = childrenLineItems.Sum(c => c.GetTaxInclusiveTotalBeforeDiscount() / parent.Quantity);
                    parent.ProductUnitPrice = childrenLineItems.Sum(c => c.Total / parent.Quantity);
                    parent.ProductTaxInclusiveUnitPrice = childrenLineItems.Sum(c => c.GetTaxInclusiveTotalAfterDiscount() / parent.Quantity);
                }

                return parent;
            }

            // A child item mapped on its own returns null, because it is shown only through its
            // parent's PackageItems.
            if (lineItem.IsChild)
            {
                return null;
            }

            return CreateLineItemViewModel(lineItem, product, cartMode);
        }

        private LineItemViewModel CreateLineItemViewModel(WpLineItem lineItem, WpProduct product, NorroVoEnum cartMode)
        {
            // This holds the meta key of the first attribute option. When it is null, no attribute
            // or variation is resolved and selectedVariation stays null.
            var attributeOptionLineItemId = lineItem.GetFirstAttributeOptionNameFromMeta();
            string visibleAttributeOptionName = string.Empty, selectedVisibleAttributeOption = string.Empty;
            WpVariation selectedVariation = null;

            if (attributeOptionLineItemId != null)
            {
                // The meta entry's Label and Value become the shown attribute name and option.
                var firstAttributeitemOptionId = lineItem.GetLineItemMetaBasedOnKey(attributeOptionLineItemId);
                visibleAttributeOptionName = firstAttributeitemOptionId?.Label;
                selectedVisibleAttributeOption = firstAttributeitemOptionId?.Value;

                // A child with no such meta entry takes the product's first visible attribute,
                // looked up with the true flag, along with its first option and the product's
                // AllowedVariation.
                if (lineItem.IsChild && product != null && firstAttributeitemOptionId == null)
                {
                    var firstVisibleAttribute = _productIntegrity.GetFirstVisibleProductAttribute(product, true);

                    if (firstVisibleAttribute != null)
                    {
                        var variation = product?.AllowedVariation;

                        selectedVisibleAttributeOption = firstVisibleAttribute.Options.FirstOrDefault();
                        visibleAttributeOptionName = firstVisibleAttribute?.Name;
                        selectedVariation = variation;
                    }
                }
                else if (product != null && firstAttributeitemOptionId == null)
                {
                    // Other items with no meta entry find the variation whose id equals the line's
                    // ProductId, then read that variation's value for the first visible attribute.
                    var firstVisibleAttribute = _productIntegrity.GetFirstVisibleProductAttribute(product, false);

                    if (firstVisibleAttribute != null)
                    {
                        var variation = product?.Variations?.FirstOrDefault(variation => variation.Id == lineItem.ProductId);

                        var firstVisibleVariationAttribute = variation?.Attributes?
                            .FirstOrDefault(attribute => attribute.Id == firstVisibleAttribute.Id);

                        visibleAttributeOptionName = firstVisibleVariationAttribute?.Name;
                        selectedVisibleAttributeOption = firstVisibleVariationAttribute?.Option;
                        selectedVariation = variation;
                    }
                }
                else if (product != null && firstAttributeitemOptionId != null && product?.IsVariable == true)
                {
                    var visibleAttributeOptionNameWithoutPa = visibleAttributeOptionName;

                    if (visibleAttributeOptionName.StartsWith("pa_", StringComparison.OrdinalIgnoreCase))
                    {
                        visibleAttributeOptionNameWithoutPa = visibleAttributeOptionName.Replace("pa_", string.Empty, StringComparison.OrdinalIgnoreCase);
                    }

                    selectedVariation = product?.Variations?.FirstOrDefault(variation => variation.Attributes.Any(a =>
                    {
                        var name = a.Name ?? "";
                        var option = a.Option ?? "";

                        return (name.Equals(visibleAttributeOptionName, StringComparison.OrdinalIgnoreCase) || name.Equals(visibleAttributeOptionNameWithoutPa, StringComparison.OrdinalIgnoreCase))
                                && option.Equals(selectedVisibleAttributeOption, StringComparison.OrdinalIgnoreCase);
                    }));
                }
            }

            // A generic product that is missing either the name or the option shows its unit of
            // measure as both.
            if (lineItem.IsGenericProduct())
            {
                if (string.IsNullOrEmpty(visibleAttributeOptionName) || string.IsNullOrEmpty(selectedVisibleAttributeOption))
                {
                    var uom = lineItem.GetGenericProductUom();

                    visibleAttributeOptionName = uom;
                    selectedVisibleAttributeOption = uom;
                }
            }

            decimal rewardPoints = 0;
            bool isRedeemable = CanViewPrice && IsRewardAvailable && IsPriceAvailableSalesReturn;

            // Points are computed only in confirmation mode when the row is redeemable, or for any
            // row in direct B2C. Bundles use the bundle calculation on the product; all other
            // items use the selected variation, which may be null.
            if ((Mode == Mode.Confirmation && isRedeemable) || IsDirectB2C)
            {
                rewardPoints = product?.IsBundle == true ?
                               _reward.GetRewardPointsForBundle(product, lineItem.UnitPrice) :
                               _reward.GetRewardPoints(selectedVariation, lineItem.UnitPrice);
            }

            var (items, shipmentDetails) = GetShipmentHistory(lineItem.PartialOrderDetails);
            var catchWeightQuantity = lineItem.GetLineItemMetaBasedOnKey("catch_weight_quantity");
            var catchWeightUom = lineItem.GetLineItemMetaBasedOnKey("catch_weight_uom");
            var weightUnit = catchWeightUom != null ? catchWeightUom.Value : string.Empty;
            // Gives the weight per unit. Math.Max keeps the divisor at least 1, so a weight of 3
            // with a quantity of 0 gives 3. The result is rounded to four places when the row is
            // filled.
            var roundedProdWeight = lineItem.Weight / Math.Max(1, lineItem.Quantity);
            // A catch weight quantity that is missing or fails to parse becomes 0.
            var catchWeightQuantityValue = DecimalUtil.Parse(catchWeightQuantity?.Value, default(decimal)) ?? default(decimal);

            // The variation's thumbnail is preferred, and the product's thumbnail is used when the
            // variation has none.
            var imageUrl = selectedVariation?.GetSmallThumbnailImageUrl();

            if (imageUrl == null)
            {
                imageUrl = product?.GetSmallThumbnailImageUrl();
            }

            bool shouldShowPricesRelatedInformation = IsRedeemMode && IsPriceAvailableSalesReturn;
            // This reads the view model's ShouldShowPricesRelatedInformation property, not the
            // local flag above. It also requires a selected variation with a ConversionRate above
            // 1.
            bool shouldDisplayBaseUnitPriceMsg = ShouldShowPricesRelatedInformation &&
                                                 Settings.CloudSettings.SettingsCatalog.ShowBaseUnitPrice &&
                                                 selectedVariation != null &&
                                                 selectedVariation.ConversionRate > 1 &&
                                                 IsPriceAvailableSalesReturn &&
                                                 CanViewPrice;

            var countQuantity = lineItem.GetMetaValueBasedOnKey("count_quantity");
            var countUom = lineItem.GetMetaValueBasedOnKey("count_uom");
            // For submission orders, a saved order (OrderId above 0) uses TotalPoints, with null
            // read as 0, and an unsaved one uses UnitRedeemPoints. Otherwise, the SubmissionPage
            // cart mode uses the line Total, and any other mode uses UnitRedeemPoints.
            var unitRedeemPoints = IsSubmissionOrder ? (OrderId > 0 ? lineItem.TotalPoints.GetValueOrDefault() : lineItem.UnitRedeemPoints) :
                cartMode == NorroVoEnum.SubmissionPage ? lineItem.Total : lineItem.UnitRedeemPoints;
            var pointsPerUnit = lineItem.GetPointsPerUnit();
            var canShowAttachmentRemarks = IsAttachmentRemarksVisible;
            // Price history needs price visibility, the "read_price_histories" capability and a
            // selected customer.
            var canViewPriceHistory = CanViewPrice && Session.CurrentUser.Can("read_price_histories") && Session.SelectedCustomer != null;

            // Outside confirmation mode with a nonzero quantity, the unit price is Total divided
            // by Quantity, so a total of 30 over a quantity of 3 gives 10. Otherwise the stored
            // UnitPrice is used. The row receives the negation of the local price flag as
            // ShouldShowPricesRelatedInformation, and the flag itself as IsRedeemMode.
            return new LineItemViewModel(_productIntegrity, _lineItemPriceExecutor, lineItem.Discounts, shouldDisplayBaseUnitPriceMsg, isRedeemable, CanViewPrice, canShowAttachmentRemarks)
            {
                ProductUnitPrice = (Mode != Mode.Confirmation) && lineItem.Quantity != 0 ? lineItem.Total / lineItem.Quantity : lineItem.UnitPrice,
                ProductRegularPrice = lineItem.GetUnitPriceBeforeDiscount(),
                Product = product,
                ProductAttributeOptionName = visibleAttributeOptionName,
                ProductSelectedAttributeOption = selectedVisibleAttributeOption,
                CurrencySymbol = CurrencySymbol,
                ImageUrl = imageUrl,
                ProductDisplayName = lineItem.GetDisplayName() ?? product?.ProductDisplayName,
                ProductSku = lineItem.GetDisplaySku() ?? product?.Sku,
                Quantity = lineItem.Quantity,
                Parent = this,
                OverallShippingItemDetails = items,
                ShipmentDetails = shipmentDetails,
                IsPackageParent = lineItem.IsParent,
                Remark = lineItem.GetLineItemRemark(),
                BatchNumber = lineItem.GetBatchNumber(),
                SerialNumbers = lineItem.GetSerialNumbers(),
                DeliveryAddress = lineItem.ShippingAddress,
                ProductTaxInclusiveRegularPrice = lineItem.GetTaxInclusiveUnitPriceBeforeDiscount(),
                ProductTaxInclusiveUnitPrice = lineItem.GetTaxInclusiveUnitPriceAfterDiscount(),
                ShouldDisplayPriceInclusiveOfTax = Settings.SiteMeta.Store.Meta.ShouldDisplayPricesInclusiveOfTax,
                ShouldShowPricesRelatedInformation = !shouldShowPricesRelatedInformation,
                TaxInclusiveTotal = lineItem.Total + lineItem.TotalTax,
                TaxName = _taxService.GetTaxName(lineItem.TaxClass),
                TaxRate = lineItem.TaxRate,
                EnableEditCartItemUI = Settings.CloudSettings.SettingsCart.EnableEditCartItemUI,
                Status = lineItem.GetLineItemStatus(),
                LineItemStatusLabel = lineItem.GetStatusString(),
                UnitRedeemPoints = unitRedeemPoints,
                IsRedeemMode = shouldShowPricesRelatedInformation,
                IsRedeemPointVisible = false,
                RewardPoints = rewardPoints,
                CountQuantity = countQuantity,
                CountUom = countUom,
                ProductWeight = Math.Round(roundedProdWeight, 4),
                WeightUnit = Settings.SiteMeta.Store.Meta.WeightUnit,
                SelectedVariation = selectedVariation,
                CatchWeightQuantity = catchWeightQuantityValue,
                CatchWeightUom = weightUnit,
                TransferredFromOrderId = lineItem.GetTransferredFromOrderId(),
                PointsPerUnit = pointsPerUnit,
                PriceApprovalType = lineItem.PriceApprovalType,
                PriceApprovalStatus = lineItem.PriceApprovalStatus,
                CanViewPriceHistory = canViewPriceHistory
            };
        }

        /// <summary>
        /// Opens a row's details. The direct version's own details flow (another framework) is in
        /// OrderViewModelDirect.SelectItemRowDetailsPage.cs, left out of the build; the row opens through
        /// OrderViewModel's item details page instead.
        /// </summary>
        private void SelectItem(LineItemViewModel item) => OnSelectingItem(item);

        /// <summary>
        /// When no notes are passed in, they are fetched for the current order from the repository.
        /// Otherwise the given list is used as it is.
        /// </summary>
        private void UpdateOrderNotes(IList<WpOrderNote> fetchedNotes = null)
        {
            var notes = new List<WpOrderNote>();

            notes = fetchedNotes == null ?
                _orderRepository.GetOrderNotes(CurrentSupplier, InitialParameter.Order.Id).ToList() :
                fetchedNotes.ToList();

            OrderNotes = notes.Select(x => ConvertToItemViewModel(x)).ToList();

            // Only the first three notes go into the mini list, and "view all" appears only when
            // there are more. For example, five notes give three mini notes, IsViewAllAvailable
            // true and a count of 5.
            var miniatureNotes = OrderNotes.Take(3);

            OrderNotesMini = new ObservableCollection<OrderNoteItemViewModel>(miniatureNotes);
            IsViewAllAvailable = OrderNotes.Count > 3;
            OrderNotesCount = OrderNotes.Count();
        }

        private OrderNoteItemViewModel ConvertToItemViewModel(WpOrderNote orderNote)
        {
            return new OrderNoteItemViewModel
            {
                Note = orderNote.Note,
                NoteAttachment = orderNote.NoteAttachment,
                CreatedAt = orderNote.CreatedAt,
                IsCustomerNote = orderNote.IsCustomerNote,
                Id = orderNote.Id
            };
        }

        private void Print()
        {
            RunInBackground(async () =>
            {
                Dialog.ShowToast(AppResource.Printing);

                var order = InitialParameter.Order;

                // An order whose creation date is DateTime.MinValue gets today's UTC date. The
                // change is made on the shared InitialParameter.Order object before printing.
                order.CreatedAt = order.CreatedAt.Date == DateTime.MinValue ? DateTime.UtcNow.Date : order.CreatedAt;

                // A false result shows a failure alert, and a true result shows a completion
                // toast.
                bool isPrintingSuccessful = await _printing.PrintB2bOrderAsync(InitialParameter.Order, CurrentSupplier);

                if (!isPrintingSuccessful)
                {
                    Dialog.Alert(AppResource.PrintingFailedMessage, AppResource.PrintingFailed);
                }
                else
                {
                    Dialog.ShowToast(AppResource.PrintingComplete);
                }
            });
        }

        private void ViewPdfFile()
        {
            RunInBackground(async () =>
            {
                // The work runs inside EnsureSingleNavigationAsync, so the PDF viewer opens under
                // that guard.
                await EnsureSingleNavigationAsync(async () =>
                {
                    var order = InitialParameter.Order;

                    // Applies the same default creation date as Print before the PDF is viewed or
                    // generated.
                    order.CreatedAt = order.CreatedAt.Date == DateTime.MinValue ? DateTime.UtcNow.Date : order.CreatedAt;

                    // A PDF URL that is already present is viewed with FetchLatestOrderPdfUrlAsync
                    // passed in to refresh it. Without a URL, the PDF is built locally from the
                    // order and the current Items. For a payment-related order with no URL,
                    // nothing opens.
                    if (order.HasPdfUrl)
                    {
                        await _pdfExecutor.ViewAsync(AppResource.OrderPdf, order.PdfUrl, FetchLatestOrderPdfUrlAsync);
                    }
                    else if (!IsOrderPaymentRelated)
                    {
                        var pdf = await _pdfGeneration.GenerateOrderPdfAsync(order, Items, ShouldDisplayPriceInclusiveOfTax);

                        await _pdfExecutor.ViewAsync(AppResource.OrderPdf, pdf);
                    }
                });
            }, true);
        }

        private IList<WpLineItem> SortLineItems(IList<WpLineItem> lineItems)
        {
            var comparer = new WpLineItemComparer(SortingMethod);

            // The order comes from a WpLineItemComparer built with the current SortingMethod.
            // OrderBy is stable, so items the comparer ranks as equal keep their input order. A
            // new list is returned and the input is left unchanged.
            return lineItems.OrderBy(vm => vm, comparer).ToList();
        }

        private void PlaceOrder()
        {
            // When placing an order is not allowed, the method returns without starting any
            // background work.
            if (!CanPlaceOrder)
            {
                return;
            }

            RunInBackground(async () =>
            {
                await OnPlacingOrderAsync();
            });
        }

        private async Task<bool> OnPlacingOrderAsync()
        {
            try
            {
                // Returns the placement result as given. Any exception is passed to
                // HandleExceptionAsync, and false is returned.
                return await PlaceOrderForNonMinimumStockHoldingAsync();
            }
            catch (Exception ex)
            {
                HandleExceptionAsync(ex);
            }

            return false;
        }
    }
}
