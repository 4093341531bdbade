/*
 * Turns one scanned or typed code into either a single-unit cart item for a product or a one-order
 * selection, for stock-in and stock-out carts. The cart name decides three things: whether the
 * scan is handled at all, the stock direction, and whether a stock-count item or an ordinary cart
 * item is built. Products and orders are both looked up in the local repository first, then
 * fetched and cached from the cloud. A failed network call only ends that step, so the next lookup
 * strategy still runs. GetOrderOrProductScannedAsync tries the product path first and turns to
 * orders only when the product path reports an error.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.SharedLibrary.ExtensionMethods;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class ExternalBarcodeScannerHandlerService : IExternalBarcodeScannerHandlerService
    {
        private readonly IProductRepository _productRepository;
        private readonly IProductIntegrityService _productIntegrity;
        private readonly IOrderRepository _orderRepository;
        private readonly IOrderIntegrityService _orderIntegrity;
        private readonly ISessionService _session;

        public ExternalBarcodeScannerHandlerService(IProductRepository productRepository,
                                                    IProductIntegrityService productIntegrity,
                                                    IOrderRepository orderRepository,
                                                    IOrderIntegrityService orderIntegrity,
                                                    ISessionService session)
        {
            _productRepository = productRepository;
            _productIntegrity = productIntegrity;
            _orderRepository = orderRepository;
            _orderIntegrity = orderIntegrity;
            _session = session;
        }

        public async Task<ExternalBarcodeScannerResult> GetOrderOrProductScannedAsync(Supplier supplier, string scannedInput, int branchId, string cartName)
        {
            // Cart names outside Cart.StockInOutCartNames get null, not a result carrying an error
            // message, so callers must check for null.
            if(!Cart.StockInOutCartNames.Contains(cartName))
            {
                return null;
            }

            var productResult = await GetProductScannedAsync(supplier, scannedInput, branchId, cartName);

            // GetProductScannedAsync never returns null, so a product match wins whenever its
            // error message is empty, even if the same code is also an order number.
            if(productResult.ErrorMessage.IsNullOrEmpty())
            {
                return productResult;
            }

            var orderResult = await GetOrderScannedAsync(supplier, scannedInput, cartName);

            // A null order result means no order was found, so the product result with
            // InvalidCodeMessage is returned. An order that was found but has an invalid location
            // returns its own InvalidDocumentNumber result instead.
            return orderResult == null ? productResult : orderResult;
        }

        public async Task<ExternalBarcodeScannerResult> GetOrderScannedAsync(Supplier supplier, string scannedInput, string cartName)
        {
            // The direction picks the kind of document searched for: credit notes for stock-in and
            // invoices otherwise.
            var isStockInOperation = IsStockInOperation(cartName);
            var result = new ExternalBarcodeScannerResult
            {
                IsStockInOperation = isStockInOperation
            };

            var order = await GetOrFetchOrderAsync(supplier, scannedInput, isStockInOperation);

            if (order != null)
            {
                // The order's status and the stock direction together give the location type.
                // Invalid means this status cannot be used for this direction.
                var locationType = _orderIntegrity.GetStockOperationLocationTypeBasedOnStatus(order.StatusSlug, isStockInOperation);

                if (locationType == LocationType.Invalid)
                {
                    result.ErrorMessage = AppResource.InvalidDocumentNumber;
                    return result;
                }

                var orders = new List<WpOrder>
                {
                    order
                };

                var ordersResult = new OrdersResult
                {
                    SelectedOrders = orders,
                    LocationType = locationType
                };

                result.OrdersResult = ordersResult;
                return result;
            }

            // Null here is different from a result with an error: it tells the caller that no
            // order exists for the input at all.
            return null;
        }

        public async Task<ExternalBarcodeScannerResult> GetProductScannedAsync(Supplier supplier, string scannedInput, int branchId, string cartName)
        {
            var result = new ExternalBarcodeScannerResult
            {
                IsStockInOperation = IsStockInOperation(cartName)
            };

            // Only the stored side of each comparison below is lowercased, so the input must be
            // lowercased here first. The repository lookups also receive the lowercased value.
            scannedInput = scannedInput.ToLower();
            var product = await GetOrFetchProductByBarcodeOrSkuAsync(supplier, scannedInput);

            if (product == null)
            {
                result.ErrorMessage = AppResource.InvalidCodeMessage;
                return result;
            }

            // The first variation matching any of its barcodes (a null list counts as no match),
            // its main barcode or its SKU is used. For example, scanning "ABC-12" becomes
            // "abc-12", which matches a variation whose Sku is "Abc-12".
            var variation = product.Variations.FirstOrDefault(variation =>(variation.Barcodes?.Any(b => b.ToLower() == scannedInput) ?? false) || variation.Barcode.ToLower() == scannedInput || variation.Sku.ToLower() == scannedInput);

            // No variation matches when the product was found by its own barcode or SKU. In that
            // case the base variation is used.
            variation ??= _productIntegrity.GetBaseVariation(product);
            // This is a substring test, so any cart name containing "StockCount" produces a
            // stock-count item.
            var cartItem = cartName.Contains("StockCount") ? ToStockCountCartItem(product, variation, branchId) : ToCartItem(product, variation, branchId);
            result.CartItem = cartItem;
            return result;
        }

        private CartLineItem ToCartItem(WpProduct product, WpVariation selectedVariation, int branchId)
        {
            // The first option of the variation's attribute is preselected. When the attribute has
            // no options, the selected option is null.
            var attribute = _productIntegrity.GetProductAttributeOfSelectedVariation(product, selectedVariation, false);
            var options = attribute.Options;
            var name = attribute.Name;
            var option = attribute.Options.FirstOrDefault();

            // The batch is the first possible batch number for the branch. It is null when there
            // is none or when the call returns null.
            var batchNumber = _productIntegrity.GetPossibleBatchNumbers(selectedVariation, branchId)?.FirstOrDefault();
            
            // Each scan adds exactly one unit. The image falls back from the variation thumbnail
            // to the product thumbnail.
            return new CartLineItem
            {
                Quantity = 1,
                ProductId = selectedVariation.Id,
                ProductAttributeOptions = options,
                ProductAttributeOptionName = name,
                ProductSelectedAttributeOption = option,
                ImageUrl = selectedVariation.GetMediumThumbnailImageUrl() ?? product.GetMediumThumbnailImageUrl(),
                ProductDisplayName = product.ProductDisplayName,
                ProductSku = product.Sku,
                Product = product,
                UserId = _session.SelectedCustomer?.Id,
                IsBundleParent = false,
                IsBundleChild = false,
                IsCompositeParent = false,
                IsCompositeChild = false,
                VariationShelf = selectedVariation.VariationShelf,
                Barcode = selectedVariation.Barcode,
                BatchNumber = batchNumber
            };
        }

        /// <summary>
        /// Builds the same fields as ToCartItem, plus stock-count fields that start at one unit
        /// with no damage photos. The current price comes from the base price for the selected
        /// variation. The composite flags are not set here.
        /// </summary>
        private StockCountCartItem ToStockCountCartItem(WpProduct product, WpVariation selectedVariation, int branchId)
        {
            var attribute = _productIntegrity.GetProductAttributeOfSelectedVariation(product, selectedVariation, false);
            var options = attribute.Options;
            var name = attribute.Name;
            var option = attribute.Options.FirstOrDefault();
            var batchNumber = _productIntegrity.GetPossibleBatchNumbers(selectedVariation, branchId)?.FirstOrDefault();

            return new StockCountCartItem
            {
                Quantity = 1,
                ProductId = selectedVariation.Id,
                ProductAttributeOptions = options,
                ProductAttributeOptionName = name,
                ProductSelectedAttributeOption = option,
                ImageUrl = selectedVariation.GetMediumThumbnailImageUrl() ?? product.GetMediumThumbnailImageUrl(),
                ProductDisplayName = product.ProductDisplayName,
                ProductSku = product.Sku,
                Product = product,
                UserId = _session.SelectedCustomer?.Id,
                IsBundleParent = false,
                IsBundleChild = false,
                VariationShelf = selectedVariation.VariationShelf,
                Barcode = selectedVariation.Barcode,
                BatchNumber = batchNumber,
                DamagedItemPhotos = new List<DamagedStockCountItemPhoto>(),
                StockCountProductId = selectedVariation.Id,
                StockCountQuantity = 1,
                StockCountSelectedAttributeOption = option,
                StockCountItemCurrentPrice = _productIntegrity.GetBasePrice(product, selectedVariation.Id)
            };
        }

        private async Task<WpProduct> GetOrFetchProductByBarcodeOrSkuAsync(Supplier supplier, string scannedInput)
        {
            //Find in BranchDb based on Code
            var products = _productRepository.GetProductsByBarcodeOrSku(supplier, scannedInput, false);

            //Search in Cloud if not Found in BranchDb
            if (products.IsNullOrEmpty())
            {
                // The exception filter swallows only web exceptions, leaving products empty so the
                // keyword search runs. Any other exception propagates to the caller.
                try
                {
                    products = await _productRepository.FetchAndCacheProductUsingBarcodeAsync(supplier, scannedInput);
                }
                catch (Exception e) when (e.IsWebException())
                {
                }
            }

            //Search in Cloud by keyword if not found in both above
            if (products.IsNullOrEmpty())
            {
                try
                {
                    // A keyword search can return loosely matching products, so its results go
                    // through the exact-match filter below.
                    products = await _productRepository.FetchAndCacheProductsUsingSearchAsync(supplier, scannedInput);
                }
                catch (Exception e) when (e.IsWebException())
                {
                }
            }

            // Only an exact, case-insensitive match on a product barcode, the product SKU or a
            // variation SKU is accepted. Variation barcodes are not checked here. With no match,
            // the result is null and the caller reports InvalidCodeMessage.
            return products?.FirstOrDefault(i => i.Barcodes.Any(b => b.ToLower() == scannedInput) || i.Sku.ToLower() == scannedInput || i.Variations.Any(v => v.Sku.ToLower() == scannedInput));
        }


        /// <summary>
        /// Tries the input as a document number in the repository, then in the cloud. Only if both
        /// fail and the input is an integer does it try the input as an order id, again locally and
        /// then in the cloud.
        /// </summary>
        private async Task<WpOrder> GetOrFetchOrderAsync(Supplier supplier, string scannedInput, bool isStockInOperation)
        {
            //Find In Db
            WpOrder order;
            if (isStockInOperation)
            {
                order = _orderRepository.GetCreditNoteOrder(supplier, scannedInput);
            }
            else
            {
                order = _orderRepository.GetInvoiceOrder(supplier, scannedInput);
            }

            //Find In Cloud
            if (order == null)
            {
                // Unlike the product lookups, the bare catch below also swallows every other
                // exception, so any failure just leaves order null.
                try
                {
                    if (isStockInOperation)
                    {
                        order = await _orderRepository.FetchAndCacheCreditNoteOrderAsync(supplier, scannedInput);
                    }
                    else
                    {
                        // The invoice fetch takes a list of numbers, so the single scanned value
                        // is wrapped in a one-item list.
                        order = await _orderRepository.FetchAndCacheInvoiceOrdersAsync(supplier, new List<string> { scannedInput });
                    }
                }
                catch (Exception e) when (e.IsWebException())
                {
                }
                catch
                {
                }
            }

            //Order Id
            var wasGetOrderSuccessful = int.TryParse(scannedInput, out var orderId);
            // For example, "1042" that matches no invoice or credit note is looked up as order id
            // 1042. An input such as "INV-1042" fails to parse and skips this step.
            if (order == null && wasGetOrderSuccessful)
            {
                //Find in DB
                var boOrder = _orderRepository.GetOrder(supplier, orderId);

                //Find In Cloud
                if (boOrder == null)
                {
                    try
                    {
                        boOrder = await _orderRepository.FetchAndCacheOrderAsync(supplier, orderId);
                    }
                    catch (Exception e) when (e.IsWebException())
                    {
                    }
                    catch
                    {
                    }
                }

                // The id lookup result is returned even when it is null. The caller treats null as
                // "no order found".
                return boOrder;
            }

            return order;
        }

        private bool IsStockInOperation(string cartName)
        {
            // This is an exact, case-sensitive match, so only these two cart names count as
            // stock-in.
            return cartName == "StockIn" || cartName == "VanStockIn";
        }
    }
}
