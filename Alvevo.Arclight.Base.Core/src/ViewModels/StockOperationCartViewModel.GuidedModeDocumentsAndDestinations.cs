/*
 * Guided mode of the stock operation cart: it turns the order documents a user selects into
 * editable cart rows, fills in the source and destination locations and the document labels, and
 * mirrors each change into the local cart store kept under CartName. The selection path sets the
 * document strings, builds a fresh GuidedModeOrder in PopulateGuidedModeDetails, and sets
 * destinations. It then extracts the documents' line items into Items, FilteredItems and
 * GuidedModeOrder.LineItems, which must stay in step. Extraction clears GuidedModeOrder.LineItems,
 * so GuidedModeOrder must already exist. IsSingleDocumentSelected and the stock in/out flags must
 * be set first, because every branch here reads them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.Interfaces;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class StockOperationCartViewModel : BaseInventoryCartViewModel<StockOperationCartParameter,
        InventoryOrderLineItemViewModel>, IEditInventoryOrderLineItemViewModelParent
    {
        /// <summary>
        /// Rebuilds the visible rows from the lines stored in the local cart, passing each one
        /// through the WpLineItem converter below.
        /// </summary>
        protected override void LoadDataFromLocalDatabase()
        {
            var lineItemViewModels = _cart
                .GetCartItems(CartName)
                .Select(ToInventoryOrderLineItemViewModel);
            // Clearing first makes a reload replace the rows instead of appending duplicates; the
            // deferred Select runs only during AddRange.
            Items.Clear();
            Items.AddRange(lineItemViewModels);
        }

        /// <summary>
        /// Returns null when a non-generic line's product cannot be found locally, and callers
        /// treat that as product-not-found. Generic lines carry no usable ProductId, so their
        /// product is looked up by the "sku" meta value, matching either a product or a variation
        /// SKU. A generic line may go on with a null product, and every product-based field then
        /// becomes null.
        /// </summary>
        InventoryOrderLineItemViewModel ToInventoryOrderLineItemViewModel(WpLineItem item)
        {
            var sku = item.Meta.FirstOrDefault(m => m.Key == "sku")?.Value;
            var product = item.IsGenericProduct()
                ? _productRepository.GetProductBySkuOrVariationSku(Session.Supplier, sku)
                : _productRepository.GetProduct(Session.Supplier, item.ProductId);

            if (product is null && !item.IsGenericProduct())
            {
                return null;
            }

            // Takes the first attribute flagged IsVariation, so a found product must have one;
            // otherwise First throws.
            var attributeName = product?.Attributes.First(attr => attr.IsVariation).Name;

            var attributeOption =
                item.GetMetaValueBasedOnKey(item.GetFirstAttributeOptionNameFromMeta());

            // When the line's meta holds no option value, this falls back to the product's allowed
            // variation option for the same attribute name, compared case-insensitively. It writes
            // that value back into the line's meta under "pa_uom" so later meta reads see it. With
            // a null product the option stays null and the added entry has a null value.
            if (string.IsNullOrEmpty(attributeOption))
            {
                attributeOption = product?.AllowedVariation.Attributes
                    .First(attr => attr.Name.Equals(attributeName, StringComparison.OrdinalIgnoreCase)).Option;
                var attribute = new WpLineItemMeta()
                {
                    Key = "pa_uom",
                    Label = "pa_uom",
                    Value = attributeOption,
                };
                item.Meta.Add(attribute);
            }


            // The product may still be null here for generic lines, so the resolved variation can
            // be null.
            var itemVariation = _productIntegrity.GetSelectedVariation(product, attributeName, attributeOption);

            // Stock figures are built only when a product exists.
            var stockQuantityItemViewModel =
                product is null ? null : GetStockQuantityItemViewModel(itemVariation, product);

            var undeliveredQuantity = item.TotalShippedQuantity;

            // ProductId prefers the variation id, then the line's ProductId, then 0. Quantity
            // starts at 0 while OriginalQuantity and OriginalGuidedModeQuantity keep the
            // document's figures. TemporaryItemId holds the line item id as text; ToCartLineItem
            // parses it back, and merging of duplicate lines matches on it.
            return new InventoryOrderLineItemViewModel()
            {
                ProductId = itemVariation?.Id ?? (item.ProductId ?? 0),
                Product = product,
                TemporaryItemId = item.LineItemId.ToString(),
                ProductName = item.GetDisplayName(),
                ProductSku = item.GetDisplaySku(),
                OriginalGuidedModeQuantity = GetItemQuantity(item),
                Remarks = item.GetLineItemRemark(),
                Discounts = item.Discounts,
                Total = item.Total,
                Subtotal = item.Subtotal,
                OriginalQuantity = item.Quantity,
                Quantity = 0,
                SelectedAttributeName = item.ProductAttributeOptionName,
                SelectedAttributeOption = attributeOption,
                IsGuidedMode = true,
                ImageUrl = product?.GetSmallThumbnailImageUrl(),
                ShippedQuantity = undeliveredQuantity,
                ProductUnitBasePrice = item.UnitPrice,
                CanModifyQuantity = CanModifyQuantity,
                SelectedVariation = itemVariation,
                BatchNumber = item.GetBatchNumber(),
                Barcode = itemVariation?.Barcode,
                VariationShelf = itemVariation?.VariationShelf,
                CanAddSerialNumber = IsSerialNumberFieldVisible,
                StockQuantityViewModel = stockQuantityItemViewModel,
            };
        }

        /// <summary>
        /// Builds a row for a scanned product. No nulls are tolerated: the product needs a
        /// variation attribute, and the selected option must resolve to a variation, because its
        /// Id, Barcode and base price are read directly. Here TemporaryItemId is the product id,
        /// not a line id.
        /// </summary>
        InventoryOrderLineItemViewModel ToInventoryOrderLineItemViewModel(ScannedProductResult product)
        {
            var productModel = product.Product;

            var selectedAttribute =
                productModel.Attributes.First(attr => attr.IsVariation);
            
            var attributeName = selectedAttribute.Name;
            var selectedVariation = _productIntegrity.GetSelectedVariation(productModel,
                attributeName, product.SelectedVariationOption);
            StockQuantityItemViewModel stockQuantityViewModel =
                GetStockQuantityItemViewModel(selectedVariation, productModel);

            return new InventoryOrderLineItemViewModel
            {
                ProductId = selectedVariation.Id,
                SelectedVariation = selectedVariation,
                ProductName = productModel.ProductDisplayName,
                TemporaryItemId = productModel.Id.ToString(),
                ProductSku = productModel.Sku,
                Quantity = product.Quantity,
                SelectedAttributeOption = product.SelectedVariationOption,
                SelectedAttributeName = attributeName,
                ImageUrl = productModel.GetSmallThumbnailImageUrl(),
                Product = productModel,
                ProductUnitBasePrice = _productIntegrity.GetBasePrice(productModel, selectedVariation.Id),
                CanModifyQuantity = CanModifyQuantity,
                Barcode = selectedVariation.Barcode,
                StockQuantityViewModel = stockQuantityViewModel,
            };
        }

        /// <summary>
        /// Converts a row back into a cart line. The variation is resolved again from the current
        /// name and option, so an edited option changes the stored ProductId, falling back to the
        /// row's ProductId when nothing resolves.
        /// </summary>
        CartLineItem ToCartLineItem(InventoryOrderLineItemViewModel item)
        {
            var selectedVariation = _productIntegrity.GetSelectedVariation(item.Product,
                item.SelectedAttributeName, item.SelectedAttributeOption);

            // int.Parse throws if TemporaryItemId is not an integer string; both converters above
            // produce one. ProductRegularPrice is the subtotal spread over the ordered quantity: a
            // subtotal of 30 over 3 gives 10, and an OriginalQuantity of 0 yields 0 rather than a
            // division by zero. Null discounts become an empty list.
            var cartLineItem = new CartLineItem()
            {
                LineItemId = int.Parse(item.TemporaryItemId),
                ProductId = selectedVariation?.Id ?? item.ProductId,
                Id = item.TemporaryItemId,
                ProductDisplayName = item.ProductName,
                ProductSku = item.ProductSku,
                Quantity = item.Quantity,
                ProductSelectedAttributeOption = item.SelectedAttributeOption,
                ProductAttributeOptionName = item.SelectedAttributeName,
                UserId = Session.SelectedCustomer?.Id,
                ImageUrl = item.ImageUrl,
                Product = item.Product,
                Subtotal = item.Subtotal,
                Discounts = item.Discounts?.Select(x => Discount.FromWpDiscount(x)).ToList() ?? new List<Discount>(),
                ProductRegularPrice = item.OriginalQuantity == 0 ? 0 : item.Subtotal / item.OriginalQuantity,
                ProductUnitPrice = item.ProductUnitBasePrice,
                Barcode = item.Barcode,
                VariationShelf = item.VariationShelf,
                BatchNumber = item.BatchNumber,
            };
            return cartLineItem;
        }

        /// <summary>
        /// Sets up the guided order shell for the selected documents and replaces any earlier
        /// GuidedModeOrder with one whose LineItems list is empty. The creator email comes from the
        /// document only when exactly one is selected; otherwise it is the current user's.
        /// </summary>
        void PopulateGuidedModeDetails(OrdersResult ordersResult)
        {
            OrderCreatedByEmail = IsSingleDocumentSelected
                ? ordersResult.SelectedOrders.First().CreatedByEmail
                : Session.CurrentUser.Email;

            LocationType = ordersResult.LocationType;

            IsGuidedMode = true;

            GuidedModeOrder = new WpOrder()
            {
                LineItems = new List<WpLineItem>(),
                CreatedBy = Session.CurrentUser.GetFullName()
            };

            if (IsSingleDocumentSelected)
            {
                var order = ordersResult.SelectedOrders.First();

                GuidedModeOrder.Id = order.Id;
                GuidedModeOrder.StatusSlug = order.StatusSlug;
                // A single invoice document is stamped as packed now, in UTC, by the current user.
                IsSingleInvoiceDocumentSelected = GetIsSingleInvoiceDocumentSelected(order);

                if (IsSingleInvoiceDocumentSelected)
                {
                    GuidedModeOrder.PackedAt = DateTime.UtcNow;
                    GuidedModeOrder.PackedBy = Session.CurrentUser.Id;
                    GuidedModeOrder.PackedByName = Session.CurrentUser.GetFullName();
                }

                // This must follow the IsGuidedMode assignment and the copy of StatusSlug above,
                // because the lookup returns nothing outside guided mode and reads the guided
                // order's status. The first allowed transition becomes the cart status, and with
                // none the cart status is left unchanged.
                var possibleStatuses = GetPossibleStatusesToChangeTo();
                if (!possibleStatuses.IsNullOrEmpty())
                {
                    var firstStatus = possibleStatuses.First();
                    _cart.UpdateCartStatus(CartName, firstStatus);
                }

                Customer = order.User;

                // The cart's customer and fee lines are taken from the single selected document;
                // with several documents neither is touched.
                _cart.UpdateCartCustomer(Customer, CartName, true);
                _cart.SetFeeLinesFromAnOrder(CartName, order);
            }

            // The location type is stored in the cart whether one or many documents are selected.
            _cart.SetDestinationLocationType(CartName, LocationType);

            RaisePropertyChanged(() => CanChangeOrderStatus);

            PopulateFilters();
        }

        /// <summary>
        /// Empties the guided order lines, the rows and the stored cart lines, tolerating a null
        /// GuidedModeOrder or LineItems. HasItems is raised so bound views update.
        /// </summary>
        void ClearGuidedModeItems()
        {
            if (GuidedModeOrder != null && GuidedModeOrder.LineItems != null && GuidedModeOrder.LineItems.Any())
            {
                GuidedModeOrder.LineItems.Clear();
            }

            if (Items.Any())
            {
                Items.Clear();
            }

            _cart.ClearCartItems(CartName);

            RaisePropertyChanged(() => HasItems);
        }

        /// <summary>
        /// Outside guided mode this yields an empty list; otherwise it asks the workflow service
        /// for the slugs reachable from the guided order's current status.
        /// </summary>
        IList<string> GetPossibleStatusesToChangeTo()
        {
            if (!IsGuidedMode)
            {
                return new List<string>();
            }

            return _workflowService.GetPossibleTransitionStatusSlugs(GuidedModeOrder.StatusSlug);
        }

        /// <summary>
        /// With one document, the stock in or stock out helper fills FromBranch and ToBranch, and
        /// only the branches that end up set have their ids saved to the cart. With several
        /// documents only a display name is set, and no branch ids are saved.
        /// </summary>
        void SetDestinationBasedOnSelectedDocuments(OrdersResult ordersResult)
        {
            LocationType = ordersResult.LocationType;
            var selectedOrders = ordersResult.SelectedOrders;
            if (IsSingleDocumentSelected)
            {
                var firstOrder = selectedOrders.First();
                if (IsStockInOperation)
                {
                    SetGuidedModeStockInDestinationsBasedOnSelectedDocument(firstOrder);
                }
                else
                {
                    SetGuidedModeStockOutDestinationsBasedOnSelectedDocument(firstOrder);
                }

                if (FromBranch != null)
                {
                    _cart.UpdateCartFromBranchId(FromBranch.Id, CartName);
                }

                if (ToBranch != null)
                {
                    _cart.UpdateCartToBranchId(ToBranch.Id, CartName);
                }
            }
            else
            {
                SetDestinationsBasedOnMultipleSelectedDocuments(ordersResult);
            }

            RaisePropertyChanged(() => FromLocationName);
            RaisePropertyChanged(() => ToLocationName);
        }

        /// <summary>
        /// For stock in, the source is the document's sending side. For branch locations the name
        /// is the branch user's company name, falling back to the branch record's name, and the id
        /// is set. For other locations only the order user's company name is used, with no id.
        /// </summary>
        void SetGuidedModeStockInDestinationsBasedOnSelectedDocument(WpOrder order)
        {
            var isBranch = LocationType == LocationType.Branch;
            // Without a branch user the name comes from the branch record, as in the destination
            // lookups below.
            var name = isBranch ? _userRepository.GetBranchUser(CurrentSupplier, order.FromBranchId)?.CompanyName ?? _branchRepository.GetBranch(CurrentSupplier, order.FromBranchId)?.Name :
                order.User.CompanyName;
            FromBranch = new WpBranch()
            {
                Name = name,
            };

            if (isBranch)
            {
                FromBranch.Id = order.FromBranchId;
            }

            // A ToBranchId of 0 means the document names no destination, and ToBranch keeps
            // whatever value it already had.
            if (order.ToBranchId == 0)
            {
                return;
            }

            // Without a branch user, the branch record is used as-is and may be null. Otherwise a
            // branch is built from the id and the user's company name.
            if (_userRepository.GetBranchUser(CurrentSupplier, order.ToBranchId) == null)
            {
                ToBranch = _branchRepository.GetBranch(CurrentSupplier, order.ToBranchId);
                return;
            }

            ToBranch = new WpBranch()
            {
                Id = order.ToBranchId,
                Name = _userRepository.GetBranchUser(CurrentSupplier, order.ToBranchId).CompanyName
            };
        }

        /// <summary>
        /// For stock out, the source is filled only when the document has a FromBranchId,
        /// preferring the branch user's company name over the branch record; with 0, FromBranch
        /// keeps its earlier value.
        /// </summary>
        void SetGuidedModeStockOutDestinationsBasedOnSelectedDocument(WpOrder order)
        {
            if (order.FromBranchId != 0)
            {
                if (_userRepository.GetBranchUser(CurrentSupplier, order.FromBranchId) == null)
                {
                    FromBranch = _branchRepository.GetBranch(CurrentSupplier, order.FromBranchId);
                }
                else
                {
                    FromBranch = new WpBranch()
                    {
                        Id = order.FromBranchId,
                        Name = _userRepository.GetBranchUser(CurrentSupplier, order.FromBranchId).CompanyName
                    };
                }
            }

            // The destination is the to-branch for branch locations and the order's user
            // otherwise, with a missing UserId becoming 0. For branches there is no fallback to
            // the branch record, so the name is null when no branch user exists.
            var isBranch = LocationType == LocationType.Branch;
            var id = isBranch ? order.ToBranchId : order.UserId ?? 0;
            var toComapnyName = isBranch ? _userRepository.GetBranchUser(CurrentSupplier, order.ToBranchId)?.CompanyName :
                order.User.CompanyName;
            ToBranch = new WpBranch()
            {
                Id = id,
                Name = toComapnyName
            };
        }

        /// <summary>
        /// Several documents get one shared label on the customer side only: FromBranch for stock
        /// in, ToBranch for stock out. Identical company names collapse, so three documents for the
        /// same company show that name, while three distinct companies give the "multiple
        /// customers" text with a count of 3.
        /// </summary>
        void SetDestinationsBasedOnMultipleSelectedDocuments(OrdersResult selectedDocsResult)
        {
            var distinctCustomers =
                selectedDocsResult.SelectedOrders.Select(order => order.User.CompanyName).Distinct();

            var destinationName = distinctCustomers.Count() == 1
                ? distinctCustomers.First()
                : $"{AppResource.Multiple} {AppResource.Customers} + {distinctCustomers.Count()}";

            if (IsStockInOperation)
            {
                FromBranch = new WpBranch()
                {
                    Name = destinationName
                };
            }
            else
            {
                ToBranch = new WpBranch()
                {
                    Name = destinationName
                };
            }
        }

        /// <summary>
        /// Records the selected ids in the view model and the cart and takes the type and status
        /// slug from the first document; an empty selection makes First throw. The number shows the
        /// single document's IdString or the "multiple documents" text with the count.
        /// </summary>
        void SetDocumentStringBasedOnSelectedDocuments(IEnumerable<WpOrder> selectedDocuments)
        {
            SelectedDocumentsIds = selectedDocuments.Select(doc => doc.Id).ToList();
            OrderDocumentType = selectedDocuments.First().Status;
            OrderDocumentStatusSlug = selectedDocuments.First().StatusSlug;
            OrderDocumentNumber = IsSingleDocumentSelected
                ? selectedDocuments.First().IdString
                : $"{AppResource.Multiple} {AppResource.Documents} + {selectedDocuments.Count()}";
            _cart.SetSelectedOrdersIds(CartName, SelectedDocumentsIds);
            RaisePropertyChanged(() => DocumentName);
        }

        /// <summary>
        /// Only non-parent line items count. Rows, filtered rows and guided order lines are cleared
        /// first, so each call replaces the previous extraction.
        /// </summary>
        void TryExtractSelectedDocumentsLineItemsIntoStockOperationCart(
            IEnumerable<WpOrder> orders,
            out bool areOrdersFullyShipped,
            out bool areOrderFullyReceived,
            out int returnProductNotFoundCount,
            bool toShowProductNotExistDialog = false
        )
        {
            var productNotFoundCount = 0;
            var fullyShippedItemsCount = 0;
            var fullyReceivedItemsCount = 0;

            var selectedDocumentLineItems =
                orders.SelectMany(order => order.LineItems.Where(lineItem => !lineItem.IsParent));
            var selectedDocumentLineItemsCount = selectedDocumentLineItems.Count();

            Items.Clear();
            FilteredItems.Clear();
            GuidedModeOrder.LineItems.Clear();

            selectedDocumentLineItems.ForEach(lineItem =>
            {
                // Stock out skips a line whose shipped partial quantities already cover its
                // untransferred quantity.
                if (IsStockOutOperation &&
                    lineItem.PartialOrderDetails.Sum(detail => detail.ShippedQuantity) >=
                    lineItem.UntransferredQuantity)
                {
                    fullyShippedItemsCount++;
                    return;
                }

                // Stock in skips a line whose received partial quantities reach the ordered
                // quantity: a quantity of 10 with receipts of 4 and 6 sums to 10 and is skipped.
                if (IsStockInOperation &&
                    lineItem.PartialOrderDetails.Sum(detail => detail.ReceivedQuantity) >= lineItem.Quantity)
                {
                    fullyReceivedItemsCount++;
                    return;
                }

                var firstOptionName = lineItem.GetFirstAttributeOptionNameFromMeta();
                var option = lineItem.GetLineItemMetaBasedOnKey(firstOptionName);
                // The option's meta label is stored on the line before conversion, because the
                // converter copies it into SelectedAttributeName.
                lineItem.ProductAttributeOptionName = option?.Label;
                AddLineItemToStockOperationCartItems(lineItem, out var productNotFound, toShowProductNotExistDialog);
                if (productNotFound)
                {
                    productNotFoundCount++;
                }
            });

            // A flag is true only when every counted line was skipped for that reason. With no
            // line items at all, both flags are true, since 0 equals 0.
            returnProductNotFoundCount = productNotFoundCount;
            areOrdersFullyShipped = fullyShippedItemsCount == selectedDocumentLineItemsCount;
            areOrderFullyReceived = fullyReceivedItemsCount == selectedDocumentLineItemsCount;
        }

        /// <summary>
        /// With several documents, a line matching an existing row's product and option is merged
        /// rather than added. Its untransferred quantity is added both to the row and to the guided
        /// order line behind it: two documents holding 5 and 3 of the same item give one row raised
        /// by 3 on top of the first.
        /// </summary>
        void AddLineItemToStockOperationCartItems(WpLineItem lineItem, out bool productNotFound,
            bool toShowProductNotExistDialog)
        {
            productNotFound = false;

            if (!IsSingleDocumentSelected)
            {
                var existingItem = Items.FirstOrDefault(i =>
                    i.ProductId == lineItem.ProductId && i.SelectedAttributeOption ==
                    lineItem.GetSelectedProductAttribute());

                if (existingItem != null)
                {
                    existingItem.OriginalGuidedModeQuantity += lineItem.UntransferredQuantity;
                    // The order line is the one the merged row was made from, so its option
                    // matches the row's.
                    var item = GuidedModeOrder.LineItems.First(i => i.LineItemId.ToString() == existingItem.TemporaryItemId);
                    item.NullableUntransferredQuantity += lineItem.UntransferredQuantity;
                    return;
                }
            }

            // A converted line is added to the guided order lines, the rows and the filtered rows
            // together, which keeps TemporaryItemId matching for later merges.
            var itemViewModel = ToInventoryOrderLineItemViewModel(lineItem);
            if (itemViewModel != null)
            {
                GuidedModeOrder.LineItems.Add(lineItem);
                Items.Add(itemViewModel);
                FilteredItems.Add(itemViewModel);
                return;
            }

            // A null conversion is reported through the out flag, and the warning dialog appears
            // only when the caller asks for it.
            productNotFound = true;
            if (!toShowProductNotExistDialog)
            {
                return;
            }

            var skuFromMeta = lineItem.Meta.FirstOrDefault(m => m.Key == "sku")?.Value;

            // Generic lines show the SKU from their meta, since that is the value they were looked
            // up by; other lines show their own Sku.
            var skuToShow = lineItem.IsGenericProduct() ? skuFromMeta : lineItem.Sku;
            var itemName = lineItem.Name;

            Dialog.Alert(string.Format(AppResource.ProductWithThisSkuCannotBeFound, itemName, skuToShow),
                AppResource.Warning);
        }

        /// <summary>
        /// Fetches and caches, for CurrentSupplier, the products referenced by all non-parent lines
        /// of the documents; lines without a ProductId contribute 0.
        /// </summary>
        async Task ReloadProductsInDocumentsAsync(IEnumerable<WpOrder> orders)
        {
            var productIds = orders.SelectMany(order => order.LineItems.Where(lineItem => !lineItem.IsParent)
                .Select(i => i.ProductId ?? 0));
            await _productRepository.FetchAndCacheProductsAsync(CurrentSupplier, productIds);
        }

        /// <summary>
        /// Returns the view model to non-guided mode inside RunInBackground. It clears rows,
        /// branches and flags and sets GuidedModeOrder to null, so PopulateGuidedModeDetails must
        /// run again before another extraction. Remarks are emptied before the order is
        /// re-annotated and the view refreshed, and the stored cart is reset last.
        /// </summary>
        void ResetStockOperationCartDetails()
        {
            RunInBackground(() =>
            {
                Items.Clear();
                FilteredItems.Clear();
                IsStockIssueReceiveOperation = false;
                ToBranch = null;
                FromBranch = null;
                IsGuidedMode = false;
                IsRemarkVisible = false;
                IsDocumentFieldToggleButtonVisible = true;
                GuidedModeOrder = null;
                IsDocumentFieldVisible = false;
                Remarks = string.Empty;
                AnnotateOrderWithOrderRemarks();
                UpdateUIBasedOnPropertiesChanged();
                _cart.ResetCart(CartName);
            });
        }
    }
}
