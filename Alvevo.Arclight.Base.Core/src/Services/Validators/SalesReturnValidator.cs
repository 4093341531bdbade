/*
 * Checks a sales-return cart against the selected customer's claimable purchase history before it
 * can be submitted. ShouldRun limits it to the cart named SalesReturn when the return validation
 * mode is Basic or DocumentBinding. Validate loads the customer's price history, keeps only
 * claimable document types and passes it to the check for the current mode. Basic mode compares
 * the returned quantity of each SKU with all claimable history and requires serial numbers to
 * appear in some history line. DocumentBinding mode ties each group of lines to one bound document
 * line, checks serials against the ones not yet transferred and caps the quantity, with both sides
 * converted to base units.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;

namespace Alvevo.Arclight.Base.Core.Services.Validators
{
    public class SalesReturnValidator : ITransactionValidator
    {
        private readonly IOrderRepository _orderRepository;
        private readonly ISessionService _session;
        private readonly ISettingsService _settings;
        private readonly IProductIntegrityService _productIntegrity;
        public SalesReturnValidator(ISettingsService settings, IOrderRepository orderRepository, ISessionService session, IProductIntegrityService productIntegrity)
        {
            _settings = settings;
            _orderRepository = orderRepository;
            _session = session;
            _productIntegrity = productIntegrity;
        }

        public bool ShouldRun(WpOrder order, string cartName)
        {
            var isSalesReturnCart = cartName == "SalesReturn";
            var salesReturnValidationMode = _settings.CloudSettings.Ordering.GetSalesReturnValidationMode();
            // Any other validation mode leaves the return cart unchecked.
            var isInValidationScope = salesReturnValidationMode == SalesReturnValidationMode.Basic || salesReturnValidationMode == SalesReturnValidationMode.DocumentBinding;
            return isSalesReturnCart && isInValidationScope;
        }

        public ValidatorResult Validate(WpOrder order)
        {
            // A customer is required because the history lookup below uses the selected customer's
            // debtor code.
            if (_session.SelectedCustomer == null)
            {
                return new ValidatorResult(true, AppResource.CustomerRquiredForSalesReturn);
            }

            var salesReturnValidationMode = _settings.CloudSettings.Ordering.GetSalesReturnValidationMode();
            // The document type is lowercased before the Contains check, so only lowercase entries
            // in ClaimableDocumentTypes can match.
            var historyClaimableItems = _orderRepository
                .GetPriceHistory(_session.Supplier, _session.SelectedCustomer.DebtorCode)
                .Where(x => DocumentTypeSlug.ClaimableDocumentTypes.Contains(x.DocumentType.ToLower()))
                .ToList();

            if (salesReturnValidationMode == SalesReturnValidationMode.Basic)
            {
                return PerformBasicValidation(order, historyClaimableItems);
            }
            else if (salesReturnValidationMode == SalesReturnValidationMode.DocumentBinding)
            {
                return PerformDocumentBindingValidation(order, historyClaimableItems);
            }
            // Reached only if the mode is neither of the two handled ones, for example when
            // ShouldRun was not consulted; the order then passes.
            return new ValidatorResult(false, string.Empty);
        }

        private ValidatorResult PerformBasicValidation(WpOrder order, IList<WpPriceHistoryItem> historyClaimableItems)
        {
            // Lines are grouped by SKU so that several lines of one product, such as lines in
            // different units, are summed before the comparison.
            var productGroups = order
                .LineItems
                .GroupBy(x => x.Product.Sku);

            foreach (var productGroup in productGroups)
            {
                var currentProduct = productGroup.First().Product;
                // Every claimable history line for the SKU counts, whatever document it came from.
                var historyItems = historyClaimableItems
                    .Where(x => x.LineItemProductSku == productGroup.Key);

                // The first SKU with no claimable history fails the whole order.
                if (historyItems == null || !historyItems.Any())
                {
                    return new ValidatorResult(true, $"{currentProduct.ProductDisplayName}: {AppResource.NoInvoiceWarrantyDocumentFound}");
                }

                // Both sides are converted to base units. Example: history of 2 untransferred
                // boxes at rate 12 gives 24, so returning 20 pieces at rate 1 passes and 30 fails.
                decimal historyItemsQuantity = historyItems.Sum(priceHistory => ConvertToUnitQuantity(priceHistory, currentProduct));
                var lineItemQuantities = productGroup.Select(lineItem => ConvertToUnitQuantity(lineItem, currentProduct));

                if (lineItemQuantities.Sum() > historyItemsQuantity)
                {
                    return new ValidatorResult(true, $"{currentProduct.ProductDisplayName}: {AppResource.QuantityExceedsSalesReutrn}");
                }
            }

            // Second pass, reached only after every SKU passed the quantity check: each line with
            // serial numbers needs at least one history line that shares any of those serials.
            foreach (var lineItem in order.LineItems)
            {
                if (!lineItem.GetSerialNumbers().Any())
                {
                    continue;
                }
                else
                {
                    // One shared serial is enough; the serials need not all come from the same
                    // document or product.
                    var historyItems = historyClaimableItems
                        .Where(x => x.SerialNumbers.Intersect(lineItem.GetSerialNumbers()).Count() > 0);

                    if (historyItems.Count() == 0)
                    {
                        return new ValidatorResult(true, $"{lineItem.Product.ProductDisplayName}: {AppResource.NoInvoiceWarrantyDocumentFound}");
                    }
                }
            }

            return new ValidatorResult(false, string.Empty);
        }

        /// <summary>
        /// Converts a history line's untransferred quantity to base units by finding the variation
        /// whose first visible attribute value equals the line's unit code; when no variation is
        /// found, the raw quantity is returned, as if the rate were 1.
        /// </summary>
        public decimal ConvertToUnitQuantity(WpPriceHistoryItem priceHistoryItem, WpProduct currentProduct)
        {
            var attributeName = _productIntegrity.GetFirstVisibleProductAttribute(currentProduct).Name;
            var attributeValue = priceHistoryItem.LineItemUomCode;
            decimal lineItemQuantity = priceHistoryItem.LineItemQuantityUntransferred;
            var selectedVariation = _productIntegrity.GetSelectedVariation(currentProduct, attributeName, attributeValue);

            if (selectedVariation == null)
            {
                return lineItemQuantity;
            }

            decimal conversionVariation = selectedVariation.ConversionRate;
            return lineItemQuantity * conversionVariation;
        }

        /// <summary>
        /// Converts a cart line the same way, but takes the variation name from GetSkuSuffix with
        /// "-" as the separator.
        /// </summary>
        public decimal ConvertToUnitQuantity(WpLineItem lineItem, WpProduct currentProduct)
        {
            var attributeName = _productIntegrity.GetFirstVisibleProductAttribute(currentProduct).Name;
            var quantity = lineItem.Quantity;
            var variationName = lineItem.GetSkuSuffix("-");
            var selectedVariation = _productIntegrity.GetSelectedVariation(currentProduct, attributeName, variationName);

            if (selectedVariation == null)
            {
                return quantity;
            }

            var variationConversionRate = selectedVariation.ConversionRate;
            return variationConversionRate * quantity;
        }

        /// <summary>
        /// Lines flagged IsBypassingDocumentBinding are left out. The rest are grouped by SKU,
        /// source order id and bound line index, so each group maps to one line of one document.
        /// </summary>
        private ValidatorResult PerformDocumentBindingValidation(WpOrder order, IList<WpPriceHistoryItem> historyInvoiceItems)
        {
            var productGroups = order
                .LineItems
                .Where(x => !x.IsBypassingDocumentBinding)
                .GroupBy(lineitem => new { lineitem.Product.Sku, lineitem.TransferredFrom?.OrderId, lineitem.DocumentBindingLineItemIndex });

            // Serials are pooled per SKU across all claimable history, minus those already
            // transferred.
            var serialNumbersByProductSkuDict = GetSerialNumbersByProductSku(historyInvoiceItems);
            // Serial-number problems are collected from all groups and reported together at the
            // end, while every other problem returns at once.
            var messageList = new List<string>();

            foreach (var productGroup in productGroups)
            {
                var currentProduct = productGroup.First().Product;
                // A line with no TransferredFrom gives a null OrderId, which is not equal to 0, so
                // it skips this check and goes on to the history lookup.
                var orderId = productGroup.Key.OrderId;

                if (orderId == 0)
                {
                    return new ValidatorResult(true, $"{AppResource.ProductNoInvoiceDocument}: {currentProduct.ProductDisplayName}");
                }

                // The bound history line must match the document, the SKU and the line index; the
                // group's first line supplies the index, and the grouping makes it the same for
                // every line in the group.
                var historyItem = historyInvoiceItems
                    .FirstOrDefault(x => x.OrderId == orderId
                        && x.LineItemProductSku == currentProduct.Sku
                        && x.LineItemIndex == productGroup.First().DocumentBindingLineItemIndex);

                if (historyItem == null)
                {
                    // Validation to ensure line item's doc binding order id exists.
                    return new ValidatorResult(true, $"{orderId}: {AppResource.InvoiceDoesNotBelongToCustomer}");
                }

                // historyQuantity is already in base units and is multiplied again below by the
                // history line's stored unit rate, with a missing or zero rate counted as 1.
                // Example: 2 untransferred at variation rate 12 gives 24, and a stored rate of 12
                // makes the cap 288.
                decimal historyQuantity = ConvertToUnitQuantity(historyItem, currentProduct);
                decimal historyConversionRate = historyItem.LineItemUomConversionRate ?? 1;
                historyConversionRate = historyConversionRate == 0 ? 1 : historyConversionRate;

                foreach (var lineItem in productGroup)
                {
                    var serialNumbers = lineItem.GetSerialNumbers().ToArray();
                    // When the serial-number feature is off, any line in the group that carries
                    // serials fails the order at once.
                    if (_settings.CloudSettings.SettingsStock.EnableSerialNumber == false && serialNumbers.Any())
                    {
                        return new ValidatorResult(true, $"{currentProduct.ProductDisplayName}: {AppResource.SerialNumberFeatureNotEnabled}");
                    }
                }

                // FirstOrDefault gives a default pair with a null key when the SKU has no serials
                // in history; the Equals check below detects this, and serials are then not
                // checked at all.
                var serialNumbersByProductSku = serialNumbersByProductSkuDict
                    .Where(x => x.Key == currentProduct.Sku)
                    .FirstOrDefault();

                if (!serialNumbersByProductSku.Equals(default(KeyValuePair<string, IList<string>>)))
                {
                    // A working copy lets each serial be used once within this group. The
                    // dictionary itself is not changed, so another group for the same SKU starts
                    // again from the full list.
                    var availableSerialNumbers = serialNumbersByProductSku.Value.ToList();
                    var validatedSerialNumbers = new List<string>();

                    foreach (var lineItem in productGroup)
                    {
                        foreach (var serialNumber in lineItem.GetSerialNumbers().ToArray())
                        {
                            var existingSerialNumber = availableSerialNumbers
                                .FirstOrDefault(x => x == serialNumber);

                            // A serial that is missing from the working list was either used
                            // earlier in this group, and is reported as used more than once, or
                            // was never available.
                            if (existingSerialNumber == null)
                            {
                                if (validatedSerialNumbers.Contains(serialNumber))
                                {
                                    messageList.Add(string.Format(AppResource.SerialNumberUsedMoreThanOnceMessage, serialNumber));
                                }
                                else
                                {
                                    messageList.Add(string.Format(AppResource.SerialNumberIsNotAvailable, serialNumber));
                                }
                            }
                            else
                            {
                                availableSerialNumbers.RemoveAll(x => x == serialNumber);
                                validatedSerialNumbers.Add(serialNumber);
                            }
                        }
                    }
                }

                // Every line in the group is converted to base units, and the total is compared
                // with the bound line's remaining transferable quantity.
                var entireProductDocumentationQuantities = productGroup
                    .Select(lineItem => ConvertToUnitQuantity(lineItem, currentProduct));

                var remainingTransferableQuantity = historyQuantity * historyConversionRate;

                if (entireProductDocumentationQuantities.Sum() > remainingTransferableQuantity)
                {
                    return new ValidatorResult(true, $"{currentProduct.ProductDisplayName}: {AppResource.QuantityExceedsSalesReutrn}");
                }
            }

            // The serial messages are joined with newlines, which happens only after every group
            // passed the quantity checks.
            if (messageList.Any())
            {
                return new ValidatorResult(true, string.Join("\n", messageList));
            }
            return new ValidatorResult(false, string.Empty);
        }

        /// <summary>
        /// Builds, for each SKU, the serials from all given history lines that are not in that
        /// line's TransferredSerialNumbers. The anonymous key holds only the SKU, so each SKU is
        /// added once and Add never meets a duplicate key.
        /// </summary>
        private Dictionary<string, IList<string>> GetSerialNumbersByProductSku(IList<WpPriceHistoryItem> historyInvoiceItems)
        {
            var serialNumbersByProductSku = new Dictionary<string, IList<string>>();
            var invoiceItemsGroupedBySkuAndIndexId = historyInvoiceItems
                .GroupBy(item => new
                {
                    item.LineItemProductSku,
                });

            foreach (var historyGroup in invoiceItemsGroupedBySkuAndIndexId)
            {
                var currentProductSerialNumbers = new List<string>();

                foreach (var historyItem in historyGroup)
                {
                    var availableHistoryItemSerialNumbers = new List<string>();
                    foreach (var serial in historyItem.SerialNumbers)
                    {

                        if (!historyItem.TransferredSerialNumbers.Contains(serial))
                        {
                            availableHistoryItemSerialNumbers.Add(serial);
                        }
                    }
                    currentProductSerialNumbers.AddRange(availableHistoryItemSerialNumbers);
                }

                serialNumbersByProductSku
                    .Add(historyGroup.First().LineItemProductSku, currentProductSerialNumbers);
            }

            return serialNumbersByProductSku;
        }
    }
}
