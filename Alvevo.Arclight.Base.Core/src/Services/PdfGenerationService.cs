/*
 * Builds PDF reports with Syncfusion and returns each one as a MemoryStream: an order sheet, a
 * payment summary, trip summaries, a van sales return summary and an inventory list. Every public
 * generator follows the same order of steps. It creates a document, adds a page, draws a header
 * block, then chains drawing helpers. Each helper takes the previous PdfLayoutResult and returns a
 * new one, so each block is drawn below the one before it. Tables are first filled as DataTables
 * and then handed to grid layout helpers. Text comes from the injected settings, the session and
 * the product, order and checkout add-on services.
 */
using FFImageLoading;
using Humanizer;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Alvevo.TripSummary;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Models.WordPress.SettingsPortal;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.SharedLibrary.Utils;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Grid;
using Syncfusion.Pdf.Graphics;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using To = Humanizer.To;
using static Alvevo.Arclight.Base.Core.Enums.WpOrderStatuses;
using static Alvevo.Arclight.Base.Core.Resources.AppResource;
using static Alvevo.Arclight.Base.Core.Utils.AppResourceUtil;
using static Alvevo.Arclight.Base.Core.Utils.PdfGenerationBuilderUtil;
using static Alvevo.SharedLibrary.Utils.DateTimeUtil;

namespace Alvevo.Arclight.Base.Core.Services
{
    /// <summary>
    /// Holds no per-call state. Apart from the injected services and the trip summary factory,
    /// every value lives in locals, so each generator call builds a fresh document from its own
    /// arguments.
    /// </summary>
    public class PdfGenerationService : IPdfGenerationService
    {
        // Your create date format on pdf preview
        private const string CreatedDateFormatPdfPreview = "dd MMM yyyy HH:mm:ss";
        /// <summary>
        /// Used as a fallback string when no value can be shown.
        /// </summary>
        private const string NotApplicable = "N/A";
        /// <summary>
        /// Stands in for an order's payment method name when that name is null. The same
        /// substitution is used when building payment columns and when finding an order's column,
        /// so both agree on the name.
        /// </summary>
        private const string DefaultPaymentMethodName = "Others";
        private const string DefaultPaymentMethodSlug = "Others";
        /// <summary>
        /// Placed in table cells whose source value is empty, so the cell shows a dash rather than
        /// a blank.
        /// </summary>
        private const string EmptyData = "-";

        /// <summary>
        /// These headings double as DataTable column names. DataTable rejects a second column with
        /// the same name, so two settings that map to one heading cannot both be enabled.
        /// </summary>
        private const string OrderPdfColumnSequence = "No.";
        private const string OrderPdfColumnBarcode = "Barcode";
        private const string OrderPdfColumnSku = "Code";
        private const string OrderPdfColumnProductName = "Product";
        private const string OrderPdfColumnRemarkName = "Remark";
        private const string OrderPdfColumnQuantity = "Quantity";
        private const string OrderPdfColumnCountQuantity = "Count Quantity";
        private const string OrderPdfColumnUnitPrice = "Unit Price";
        private const string OrderPdfColumnDiscount = "Discount";
        private const string OrderPdfColumnTotal = "Total";
        private const string OrderPdfColumnOriginalPrice = "Unit Price Before Discount";
        private const string OrderPdfColumnDiscountedPrice = "Unit Price After Discount";
        private const string OrderPdfColumnTax = "Tax";

        /// <summary>
        /// Put between discount texts after the first one, so tiered discounts read as one joined
        /// string.
        /// </summary>
        private const string TierDiscountSymbol = " +";

        private readonly ISessionService _session;

        private readonly ISettingsService _settings;

        private readonly IImageService _imageService;
        private readonly IProductIntegrityService _productIntegrityService;
        private readonly IOrderIntegrityService _orderIntegrityService;
        private readonly ICheckoutAddonService _checkoutAddonService;

        /// <summary>
        /// A factory created once per service instance that turns a trip summary selection label
        /// into a template able to draw its own section.
        /// </summary>
        private TripSummaryTemplateOutputFactory tripSummaryTemplateOutputFactory = new TripSummaryTemplateOutputFactory();

        /// <summary>
        /// Only stores the injected services. All work happens in the generator methods.
        /// </summary>
        public PdfGenerationService(ISessionService session, ISettingsService settings, IImageService imageService, ICheckoutAddonService checkoutAddonService, IProductIntegrityService productIntegrityService, IOrderIntegrityService orderIntegrityService)
        {
            _session = session;
            _settings = settings;
            _imageService = imageService;
            _checkoutAddonService = checkoutAddonService;
            _productIntegrityService = productIntegrityService;
            _orderIntegrityService = orderIntegrityService;
        }

        /// <summary>
        /// Draws the letterhead, an "Order #id" heading, the line item table and then the optional
        /// detail sections, in that order. Each step lays out below the previous result.
        /// </summary>
        public async Task<Stream> GenerateOrderPdfAsync(WpOrder order, IList<LineItemViewModel> lineItems, bool shouldDisplayPriceInclusiveOfTax)
        {
            // Create a new document
            PdfDocument document = new PdfDocument();

            // Add a page to the document
            PdfPage currentPdfPage = document.Pages.Add();

            // Company logo header
            string headerImageUrl = _settings.CloudSettings.SettingsSite.DocumentsLetterHead.Url;
            // The letterhead image is loaded asynchronously from the settings URL and drawn on the
            // first page before any text, so the heading is placed under it.
            await BuildCompanyImageHeaderAsync(_imageService, document, currentPdfPage, headerImageUrl);

            // Heading
            var headingText = new List<string>
            {
                string.Format("Order #{0}",
                        /* Hardcode {0} */ order.Id)
            };

            // This call starts the layout chain from the document itself. Every later call
            // continues from the returned layout result.
            var pdfGridLayoutResult = GenerateHeadingLayout(headingText, true, false, boundValue: 20, document: document);

            // Item summaries
            var dtItem = GetOrderPdfTableDataTable(order, lineItems, shouldDisplayPriceInclusiveOfTax);

            int remarksColumnIndex = dtItem.Columns.Count - 1;
            // The table is laid out below the heading. Its result anchors the detail sections
            // drawn after it.
            pdfGridLayoutResult = GenerateOrderTableLayout(dtItem, 20, pdfGridLayoutResult);

            // Adds the creator, customer, billing address and remark sections under the table,
            // each only when it has content.
            BuildOrderDetails(order, pdfGridLayoutResult);

            MemoryStream stream = new MemoryStream();
            document.Save(stream);
            document.Close(true);

            return stream;
        }

        /// <summary>
        /// Builds the line item table whose columns follow the configured line item format list.
        /// Each column is produced in the list's order, once when adding headers and again for each
        /// row, so cells line up with headers. Summary rows are added at the end when any price
        /// related column is configured.
        /// </summary>
        private DataTable GetOrderPdfTableDataTable(WpOrder order, IList<LineItemViewModel> lineItems, bool shouldDisplayPriceInclusiveOfTax)
        {
            // Holds one null cell per middle column, so each summary row puts its label in the
            // first column and its amount in the last one.
            List<object> nullObjects;
            var couponLineItems = order.CouponLineItems;
            string currencySymbol = _settings.CurrencySymbol;

            // Only the "redemption" status marks a redemption; an order without a status is none.
            bool isRedemption = order.StatusSlug == "redemption";

            // These totals come from the order itself, not from the line items. They feed the
            // summary rows and the derived discount below.
            decimal totalShippingAmount = order.GetShippingLinesTotal();
            decimal totalInsuranceAmount = order.GetInsuranceLinesTotal();
            decimal totalTax = order.GetTotalTax();
            decimal totalValueInclusiveOfTax = order.GetTotal();
            decimal totalValueExlusiveOfTax = lineItems.Sum(i => i.TaxInclusiveTotal) + totalShippingAmount;

            // The ?? binds tighter than ?:, so a redemption uses the points redeemed, or the line
            // item sum when that is null. Every other order uses the line item sum.
            decimal totalAmount = isRedemption ? order.PointsRedeemed ?? lineItems.Sum(i => i.Total) : lineItems.Sum(i => i.Total);
            // The discount is whatever the subtotal plus fees exceeds the order total by. For
            // example, items 100, shipping 10, insurance 5 and an order total of 105 give a
            // discount of 10.
            decimal totalDiscountAmount = totalAmount + totalShippingAmount + totalInsuranceAmount - totalValueInclusiveOfTax;

            // A zero or negative derived discount hides the discount row. Zero tax, shipping or
            // insurance likewise hides its row.
            bool shouldDisplayDiscountLine = totalDiscountAmount > decimal.Zero;
            bool hasTax = totalTax > decimal.Zero;
            bool hasShipping = totalShippingAmount > decimal.Zero;
            bool hasInsurance = totalInsuranceAmount > decimal.Zero;

            DataTable dt = new DataTable();

            var orderPdfLineItemFormat = _settings.CloudSettings.Ordering.OrderPdfLineItemFormat;
            // Adds one column per configured setting, in the configured order. A setting with no
            // case here adds no column.
            foreach (var lineItemFormatSetting in orderPdfLineItemFormat)
            {
                switch (lineItemFormatSetting)
                {
                    case WpCloudOrdering.OrderPdfLineItemFormatSetting.Barcode:
                        dt.Columns.Add(OrderPdfColumnBarcode);
                        break;
                    case WpCloudOrdering.OrderPdfLineItemFormatSetting.Sequence:
                        dt.Columns.Add(OrderPdfColumnSequence);
                        break;
                    case WpCloudOrdering.OrderPdfLineItemFormatSetting.Sku:
                        dt.Columns.Add(OrderPdfColumnSku);
                        break;
                    case WpCloudOrdering.OrderPdfLineItemFormatSetting.ProductName:
                        dt.Columns.Add(OrderPdfColumnProductName);
                        break;
                    case WpCloudOrdering.OrderPdfLineItemFormatSetting.Remark:
                        dt.Columns.Add(OrderPdfColumnRemarkName);
                        break;
                    case WpCloudOrdering.OrderPdfLineItemFormatSetting.Quantity:
                        dt.Columns.Add(OrderPdfColumnQuantity);
                        break;
                    case WpCloudOrdering.OrderPdfLineItemFormatSetting.CountQuantity:
                        dt.Columns.Add(OrderPdfColumnCountQuantity);
                        break;
                    case WpCloudOrdering.OrderPdfLineItemFormatSetting.Discount:
                        dt.Columns.Add(OrderPdfColumnDiscount);
                        break;
                    // Uses the same "Discount" heading as the Discount setting. Enabling both
                    // would try to add a duplicate column name.
                    case WpCloudOrdering.OrderPdfLineItemFormatSetting.MultiDiscount:
                        dt.Columns.Add(OrderPdfColumnDiscount);
                        break;
                    case WpCloudOrdering.OrderPdfLineItemFormatSetting.UnitPrice:
                        dt.Columns.Add(OrderPdfColumnUnitPrice);
                        break;
                    case WpCloudOrdering.OrderPdfLineItemFormatSetting.UnitPriceBeforeDiscount:
                        // Each price variant has its own column name, so it can be enabled
                        // together with the "Unit Price" column.
                        dt.Columns.Add(OrderPdfColumnOriginalPrice);
                        break;
                    case WpCloudOrdering.OrderPdfLineItemFormatSetting.UnitPriceAfterDiscount:
                        dt.Columns.Add(OrderPdfColumnDiscountedPrice);
                        break;
                    case WpCloudOrdering.OrderPdfLineItemFormatSetting.Tax:
                        dt.Columns.Add(OrderPdfColumnTax);
                        break;
                    case WpCloudOrdering.OrderPdfLineItemFormatSetting.Total:
                        dt.Columns.Add(OrderPdfColumnTotal);
                        break;
                }
            }

            var rows = dt.Rows;
            for (int i = 0; i < lineItems.Count; i++)
            {
                var lineItem = lineItems[i];
                var product = lineItem.Product;
                var variation = lineItem.SelectedVariation;
                // A null display name becomes empty. A selected attribute option is put on a
                // second line of the product cell.
                var productName = lineItem.ProductDisplayName ?? "";
                if (!string.IsNullOrWhiteSpace(lineItem.ProductSelectedAttributeOption))
                {
                    productName += "\nVariation: " + lineItem.ProductSelectedAttributeOption;
                }
                var productSku = !string.IsNullOrEmpty(lineItem.ProductSku) ? lineItem.ProductSku : EmptyData;

                // Tax inclusive display switches both the regular price and the unit price to
                // their tax inclusive values.
                var regularPriceValue = shouldDisplayPriceInclusiveOfTax ? lineItem.ProductTaxInclusiveRegularPrice : lineItem.ProductRegularPrice;

                // The regular price gets a currency prefix and exactly two decimals, for example
                // "$" and 12.5 give "$12.50".
                string regularPriceText = $"{currencySymbol}{regularPriceValue:0.00}";

                var numberFormat = GetNumberFormat(AppType.Rep);
                var productUnitPrice = shouldDisplayPriceInclusiveOfTax ? lineItem.ProductTaxInclusiveUnitPrice : lineItem.ProductUnitPrice;
                // The unit price text comes from the rep number format. The ":0.00" in the next
                // line is applied to a string, so it does not change these digits.
                var unitPriceText = productUnitPrice.ToString(numberFormat);
                var unitPriceFullText = $"{currencySymbol}{unitPriceText:0.00}";

                // The line total is quantity times the displayed unit price, so it follows the
                // same tax inclusive choice. For example, 3 × 12.50 gives 37.50.
                var lineItemTotalPrice = lineItem.Quantity * productUnitPrice;
                var lineItemTotalText = lineItemTotalPrice.ToString(numberFormat);
                var lineItemFullTotalText = $"{currencySymbol}{lineItemTotalText:0.00}";

                var rate = lineItem.TaxRate;
                var rateTextValue = rate * 100;
                // The tax rate is stored as a fraction and shown as a percent with up to two
                // decimals. For example, 0.06 shows "6%" and 0.075 shows "7.5%". A zero rate shows
                // a dash.
                var taxText = rate == decimal.Zero ? EmptyData : $"{rateTextValue:0.##}%";

                var lineItemDiscountPercentage = lineItem.ProductDiscountPercentage != decimal.Zero ? $"{lineItem.ProductDiscountPercentage:0.##}%" : EmptyData;
                var multiDiscountText = GetMultiDiscountText(lineItem);

                // With more than one discount, the single discount column shows the joined tier
                // text instead of only the product percentage.
                if (lineItem?.Discounts?.Count > 1)
                {
                    lineItemDiscountPercentage = multiDiscountText;
                }

                int sequenceCount = i + 1;
                string remarkItemText = lineItem.HasRemark ? lineItem.Remark : EmptyData;

                // The barcode comes only from the selected variation. A product without a
                // variation, or a variation with an empty barcode, shows a dash.
                string barcode = variation == null ? string.Empty : variation.Barcode;
                barcode = string.IsNullOrEmpty(barcode) ? EmptyData : barcode;

                List<object> contents = new List<object>();
                // Walks the same format list as the header loop, so the n-th value added here
                // lands under the n-th column.
                foreach (var lineItemFormatSetting in orderPdfLineItemFormat)
                {
                    switch (lineItemFormatSetting)
                    {
                        case WpCloudOrdering.OrderPdfLineItemFormatSetting.Barcode:
                            contents.Add(barcode);
                            break;
                        case WpCloudOrdering.OrderPdfLineItemFormatSetting.Sequence:
                            contents.Add(sequenceCount);
                            break;
                        case WpCloudOrdering.OrderPdfLineItemFormatSetting.Sku:
                            contents.Add(productSku);
                            break;
                        case WpCloudOrdering.OrderPdfLineItemFormatSetting.ProductName:
                            contents.Add(productName);
                            break;
                        case WpCloudOrdering.OrderPdfLineItemFormatSetting.Remark:
                            contents.Add(remarkItemText);
                            break;
                        case WpCloudOrdering.OrderPdfLineItemFormatSetting.Quantity:
                            contents.Add(lineItem.Quantity);
                            break;
                        case WpCloudOrdering.OrderPdfLineItemFormatSetting.CountQuantity:
                            // A null count quantity is shown as a dash.
                            contents.Add(lineItem.CountQuantity ?? EmptyData);
                            break;
                        case WpCloudOrdering.OrderPdfLineItemFormatSetting.UnitPrice:
                            contents.Add(unitPriceFullText);
                            break;
                        case WpCloudOrdering.OrderPdfLineItemFormatSetting.UnitPriceBeforeDiscount:
                            contents.Add(regularPriceText);
                            break;
                        case WpCloudOrdering.OrderPdfLineItemFormatSetting.Discount:
                            contents.Add(lineItemDiscountPercentage);
                            break;
                        case WpCloudOrdering.OrderPdfLineItemFormatSetting.MultiDiscount:
                            contents.Add(multiDiscountText);
                            break;
                        // After-discount and plain unit price columns both show the displayed unit
                        // price.
                        case WpCloudOrdering.OrderPdfLineItemFormatSetting.UnitPriceAfterDiscount:
                            contents.Add(unitPriceFullText);
                            break;
                        case WpCloudOrdering.OrderPdfLineItemFormatSetting.Tax:
                            contents.Add(taxText);
                            break;
                        case WpCloudOrdering.OrderPdfLineItemFormatSetting.Total:
                            contents.Add(lineItemFullTotalText);
                            break;
                    }
                }
                // The array's length matches the number of columns, because both loops add exactly
                // one entry per matched setting.
                rows.Add(contents.ToArray());
            }

            // Summary rows are added only when at least one price related column is present.
            if (orderPdfLineItemFormat.Any(setting => WpCloudOrdering.PriceRelatedOrderPdfColumns.Contains(setting)))
            {
                // Two cells are reserved for the label and the amount. The rest are filled with
                // nulls. For example, five columns give a label, three nulls and an amount in the
                // fifth column.
                var columnToHardcode = orderPdfLineItemFormat.Count - 2;
                nullObjects = new List<object>();
                for (int i = 0; i < columnToHardcode; i++)
                {
                    nullObjects.Add(null);
                }

                #region TemplateDisplay

                // Total 
                {
                    // The subtotal uses the order total when prices are shown tax inclusive,
                    // otherwise the line item or redemption amount.
                    var valueToBeUsedOnTotal = shouldDisplayPriceInclusiveOfTax ? totalValueInclusiveOfTax : totalAmount;
                    string totalText = currencySymbol + valueToBeUsedOnTotal.ToString("0.00");

                    var contents = new List<object>();
                    contents.Add("Substotal:");
                    contents.AddRange(nullObjects);
                    contents.Add(totalText);
                    rows.Add(contents.ToArray());
                }

                // Discount
                if (shouldDisplayDiscountLine)
                {
                    var contents = new List<object>();
                    contents.Add("Discount:");
                    contents.AddRange(nullObjects);
                    // Discount amounts are shown with a leading "- " to mark them as deductions.
                    contents.Add($"- {currencySymbol}{totalDiscountAmount:0.00}");
                    rows.Add(contents.ToArray());
                }

                // Coupons
                couponLineItems.ForEach(c =>
                {
                    var contents = new List<object>();
                    contents.Add($"Coupon({c.Code.ToUpper()}) Discount:");
                    contents.AddRange(nullObjects);
                    contents.Add($"- {currencySymbol}{c.Amount:0.00}");
                    rows.Add(contents.ToArray());
                });

                // Total Insurance Fee
                if (hasInsurance)
                {
                    var contents = new List<object>();
                    contents.Add("Total Insurance Fee:");
                    contents.AddRange(nullObjects);
                    contents.Add($"{currencySymbol}{totalInsuranceAmount:0.00}");
                    rows.Add(contents.ToArray());
                }

                // Total Shipping Fee
                if (hasShipping)
                {
                    var contents = new List<object>();
                    contents.Add("Total Shipping Fee:");
                    contents.AddRange(nullObjects);
                    contents.Add($"{currencySymbol}{totalShippingAmount:0.00}");
                    rows.Add(contents.ToArray());
                }

                // Total Tax
                if (hasTax)
                {
                    var contents = new List<object>();
                    contents.Add("Total Tax:");
                    contents.AddRange(nullObjects);
                    contents.Add($"{currencySymbol}{totalTax:0.00}");
                    rows.Add(contents.ToArray());
                }

                // Total
                {
                    var contents = new List<object>();
                    contents.Add("Total:");
                    contents.AddRange(nullObjects);
                    // The final row always shows the order's own total, whatever the display mode.
                    contents.Add($"{currencySymbol}{totalValueInclusiveOfTax:0.00}");
                    rows.Add(contents.ToArray());
                }
                #endregion
            }   
            
            return dt;
        }

        /// <summary>
        /// Joins the line item's discounts in list order into one string. The first text is added
        /// as is, and each later one is prefixed with " +", so two discounts give "A +B". No
        /// discounts give an empty string.
        /// </summary>
        private string GetMultiDiscountText(LineItemViewModel lineItem)
        {
            string multiDiscountText = string.Empty;
            var discounts = lineItem.Discounts;
            if (discounts.IsNullOrEmpty())
            {
                return multiDiscountText;
            }

            var currencySymbol = lineItem.CurrencySymbol;
            for (int i = 0; i < discounts.Count; i++)
            {
                var discount = discounts[i];
                var type = discount.Type;
                var value = discount.Value;

                string discountText;
                // The type match ignores case. Every type other than percentage is treated as a
                // fixed amount shown with the line item's currency symbol.
                if (type.Equals(DiscountType.Percentage, StringComparison.OrdinalIgnoreCase))
                {
                    discountText = _productIntegrityService.GetDiscountPercentText(value);
                }
                else
                {
                    discountText = currencySymbol + value.ToString(GetNumberFormat(AppType.Rep));
                }

                if (i > 0)
                {
                    discountText = TierDiscountSymbol + discountText;
                }

                multiDiscountText += discountText;
            }

            return multiDiscountText;
        }

        /// <summary>
        /// Draws up to four optional sections: creator, customer, billing address and remark. Each
        /// section draws a bold heading, then its content, and passes the layout result on. Skipped
        /// sections leave the result unchanged for the next one.
        /// </summary>
        private void BuildOrderDetails(WpOrder order, PdfLayoutResult pdfGridLayoutResult)
        {
            // Creator
            if (!string.IsNullOrWhiteSpace(order.CreatedBy))
            {
                pdfGridLayoutResult = GenerateHeadingLayout(new List<string>{"Additional Order Details"}, true, false, boundValue: 20, pdfLayoutResult: pdfGridLayoutResult);

                // The creation time is converted to local time and printed as day, abbreviated
                // month, four-digit year and 24-hour time with seconds.
                DateTime orderCreatedDate = order.CreatedAt.ToLocalTime();
                string displayDate = orderCreatedDate.ToString(CreatedDateFormatPdfPreview);
                string displayCreator = order.GetDisplayCreatedBy() ?? "";
                var details = new List<object[]>
                {
                    new object[] { "\tCreated at:", displayDate },
                    new object[] { "\tCreated by:", displayCreator }
                };

                pdfGridLayoutResult = GenerateDetailsLayout(details, boundValue: 10, firstColumnWidth: 80, pdfLayoutResult: pdfGridLayoutResult);
            }

            // user details
            if (!string.IsNullOrWhiteSpace(order.User.Email) || !string.IsNullOrWhiteSpace(order.User.Phone))
            {
                pdfGridLayoutResult = GenerateHeadingLayout(new List<string>{"Customer Details"}, true, false, boundValue: 20, pdfLayoutResult: pdfGridLayoutResult);

                // A placeholder email is treated as absent, so it prints as a dash instead of the
                // stored address.
                var email = order.User.HasPlaceholderEmail() ? null : order.User.Email;
                string userEmail = string.IsNullOrEmpty(email) ? "-" : email;
                string userPhone = string.IsNullOrEmpty(order.User.Phone) ? "-" : order.User.Phone;
                var details = new List<object[]>
                {
                    new object[] { "\t- Email", ": " + userEmail },
                    new object[] { "\t- Tel:", ": " + userPhone }
                };

                pdfGridLayoutResult = GenerateDetailsLayout(details, boundValue: 10, firstColumnWidth: 80, pdfLayoutResult: pdfGridLayoutResult);
            }

            // Address
            string companyName = order.GetBillingAddressCompany();
            // Billing address is shown only when there is a company name. The formatted address is
            // added as a second line only when it is non-empty.
            if (!string.IsNullOrWhiteSpace(companyName))
            {
                pdfGridLayoutResult = GenerateHeadingLayout(new List<string>{"Billing Address"}, true, false, boundValue: 20, pdfLayoutResult: pdfGridLayoutResult);

                string orderAddressFormatted = order.GetBillingAddressString();
                var headerTexts = !orderAddressFormatted.IsNullOrEmpty() ? new List<string> { companyName, orderAddressFormatted } : new List<string> { companyName };

                pdfGridLayoutResult = GenerateHeadingLayout(headerTexts, false, true, boundValue: 10, pdfLayoutResult: pdfGridLayoutResult);
            }

            // Remarks
            string orderRemark = _checkoutAddonService.GetRemarkCheckoutAddOnValue(order);
            if (!string.IsNullOrWhiteSpace(orderRemark))
            {
                pdfGridLayoutResult = GenerateHeadingLayout(new List<string>{OrderPdfColumnRemarkName}, true, false, boundValue: 20, pdfLayoutResult: pdfGridLayoutResult);

                var headerTexts = new List<string> { orderRemark };
                pdfGridLayoutResult = GenerateHeadingLayout(headerTexts, false, true, boundValue: 10, pdfLayoutResult: pdfGridLayoutResult);
            }
        }

        /// <summary>
        /// Groups the orders by status slug, draws the header and an overview of the filters and
        /// totals, then one table per payment related status. It finishes with the print date and
        /// the printing user.
        /// </summary>
        public async Task<Stream> GeneratePaymentSummaryPdfAsync(
            IEnumerable<WpOrder> orders,
            DateTime startDate,
            DateTime endDate,
            string representativeName,
            string paymentMethodName,
            string statusName)
        {
            // Maps each status slug to the orders with that status, kept in input order.
            // Dictionary keys cannot be null, so every order needs a status slug.
            var paymentDictionary = new Dictionary<string, IList<WpOrder>>();

            // Separate Orders by Payment Status
            foreach (var order in orders)
            {
                var paymentOrderList = new List<WpOrder>();

                var statusSlug = order.StatusSlug;

                if (!paymentDictionary.ContainsKey(statusSlug))
                {
                    paymentOrderList.Add(order);
                    paymentDictionary.Add(statusSlug, paymentOrderList);
                }
                else
                {
                    // Each later order with the same status replaces the stored list with a copy
                    // that has this order appended.
                    paymentOrderList = paymentDictionary[statusSlug].ToList();
                    paymentOrderList.Add(order);

                    paymentDictionary[statusSlug] = paymentOrderList;
                }
            }

            // Create a new document
            PdfDocument document = new PdfDocument();

            // Add a page to the document
            PdfPage currentPdfPage = document.Pages.Add();

            // Company logo header
            string headerImageUrl = _settings.CloudSettings.SettingsSite.DocumentsLetterHead.Url;
            await BuildCompanyImageHeaderAsync(_imageService, document, currentPdfPage, headerImageUrl);

            // Heading
            var headingText = new List<string>
            {
                "PAYMENT SUMMARY",
                _session.Supplier.Name
            };
            var pdfGridLayoutResult = GenerateHeadingLayout(headingText, true, false, boundValue: 20, document: document);

            // Overall Details
            var startDateText = startDate.ToString("dd/MM/yyyy");
            var endDateText = endDate.ToString("dd/MM/yyyy");
            var representativeNameText = string.IsNullOrEmpty(representativeName) ? EmptyData : representativeName;
            var paymentMethodNameText = string.IsNullOrEmpty(paymentMethodName) ? EmptyData : paymentMethodName;
            var statusNameText = string.IsNullOrEmpty(statusName) ? EmptyData : statusName;

            // The total and the record count cover every order passed in, including those whose
            // status is not printed as its own table below.
            decimal totalPaymentAmount = orders.Sum(o => o.PaymentAmount);
            // The currency symbol is taken from the first order. With no orders it is null and
            // prints as nothing.
            var currencySymbol = orders.FirstOrDefault()?.CurrencySymbol;

            var details = new List<object[]>
            {
                new object[] { "Date", ": " + startDateText + " - " + endDateText},
                new object[] { "Representative", ": " + representativeNameText },
                new object[] { "Payment Method:", ": " + paymentMethodNameText },
                new object[] { "Status:", ": " + statusNameText },
                new object[] { "Total Payment Amount", string.Format(": {0}{1:0.00}", currencySymbol, totalPaymentAmount) },
                new object[] { "Total Records", string.Format(": {0}", orders.Count()) }
            };
            pdfGridLayoutResult = GenerateDetailsLayout(details, boundValue: 20, firstColumnWidth: 100, pdfLayoutResult: pdfGridLayoutResult);

            // Separated Orders by Status
            if (paymentDictionary.Count > 0)
            {
                var paymentOrderStatusesSlugs = PaymentRelatedStatusSlugs;
                foreach (var paymentStatusSlug in paymentOrderStatusesSlugs)
                {
                    // Uses the portal's custom status name for the heading, falling back to the
                    // raw slug when no custom status matches.
                    var paymentStatusName = _settings.SettingsPortal.CustomOrderStatuses.FirstOrDefault(s => s.Slug == paymentStatusSlug)?.Name ?? paymentStatusSlug;

                    var paymentOrderList = new List<WpOrder>();
                    if (paymentDictionary.ContainsKey(paymentStatusSlug))
                    {
                        paymentOrderList = paymentDictionary[paymentStatusSlug].ToList();

                        details = new List<object[]>
                        {
                            new object[] { $"Status: {paymentStatusName} ({paymentOrderList.Count()})" }
                        };
                        pdfGridLayoutResult = GenerateDetailsLayout(details, boundValue: 20, firstColumnWidth: 1000, pdfLayoutResult: pdfGridLayoutResult);

                        pdfGridLayoutResult = GeneratePaymentOrderDetailsTable(pdfGridLayoutResult, paymentOrderList, currencySymbol);
                    }
                }
            }
            else
            {
                pdfGridLayoutResult = GeneratePaymentOrderDetailsTable(pdfGridLayoutResult, orders, currencySymbol);
            }

            // Print details
            var printedDateText = DateTime.Now.ToString(OrderDateFormat);
            // The print footer uses the local current time and the session's current user.
            var printedBy = _session?.CurrentUser;

            details = new List<object[]>
            {
                new object[] { "Printed Date", ": " + printedDateText },
                new object[] { "Printed By", ": " + printedBy.GetFullName() }
            };
            // The result of this last layout is not kept, since nothing is drawn after the footer.
            GenerateDetailsLayout(details, boundValue: 20, firstColumnWidth: 150, pdfLayoutResult: pdfGridLayoutResult);

            MemoryStream stream = new MemoryStream();
            document.Save(stream);
            document.Close(true);

            return stream;
        }

        /// <summary>
        /// Generates table for the payment orders
        /// </summary>
        /// <param name="pdfGridLayoutResult"></param>
        /// <param name="orders"></param>
        private PdfLayoutResult GeneratePaymentOrderDetailsTable(PdfLayoutResult pdfGridLayoutResult, IEnumerable<WpOrder> orders, string currencySymbol)
        {
            // Orders are sorted by temporary receipt number before grouping. GroupBy keeps
            // first-seen order, so payment columns follow the earliest receipt of each method,
            // apart from the cheque and Others adjustments below.
            var ordersOrderByTempReceiptNum = orders.OrderBy(i => i.TemporaryReceiptNumber);

            var ordersGroupBy = ordersOrderByTempReceiptNum.GroupBy(i => PaymentOrderGroupKeyPrefix + i.PaymentMethodName);

            // An empty order set draws a three-column placeholder table instead of the payment
            // grid.
            if (!ordersOrderByTempReceiptNum.IsNullOrEmpty())
            {
                // One entry per payment column, in column order. Each entry's index plus the
                // starting column gives that method's amount column, and its Amount is summed as
                // rows are added.
                List<PaymentNameAmount> paymentAmountList = new List<PaymentNameAmount>();

                bool shouldAddOthers = false;
                bool isPaymentMethodCheque = false;

                var dtPaymentOrderDetail = new DataTable();
                dtPaymentOrderDetail.Columns.Add("Temp. Receipt No.");
                dtPaymentOrderDetail.Columns.Add("Payment No.");
                dtPaymentOrderDetail.Columns.Add("Company Name");

                // build payment name and payment columns
                foreach (var groupOrder in ordersGroupBy)
                {
                    // The first order of a group gives the group's name, with null falling back to
                    // DefaultPaymentMethodName. A name equal to AppResource.Others is held back so
                    // its column goes last.
                    var paymentName = groupOrder.First().PaymentMethodName ?? DefaultPaymentMethodName;
                    if (paymentName == AppResource.Others)
                    {
                        shouldAddOthers = true;
                    }
                    else
                    {
                        var paymentNameColumn = dtPaymentOrderDetail.Columns.Add(paymentName);
                        if (paymentName.Equals(AppResource.Cheque))
                        {
                            var chequeDateColumn = dtPaymentOrderDetail.Columns.Add(AppResource.ChequeDate);
                            var chequeNoColumn = dtPaymentOrderDetail.Columns.Add(ChequeNo);

                            // Due to AppResource.Others will always be last, we need to rearrange the columns
                            chequeDateColumn.SetOrdinal(03);
                            chequeNoColumn.SetOrdinal(04);
                            paymentNameColumn.SetOrdinal(05);

                            isPaymentMethodCheque = true;

                            // If other payment methods are defined also, payment method with cheque will always be on top
                            if (paymentAmountList.Count != 0)
                            {
                                paymentAmountList.Insert(0, new PaymentNameAmount
                                {
                                    PaymentName = paymentName
                                });

                                continue;
                            }
                        }

                        paymentAmountList.Add(new PaymentNameAmount
                        {
                            PaymentName = paymentName
                        });
                    }
                }

                // The Others column and entry are added after every other method, so it is always
                // the rightmost amount column.
                if (shouldAddOthers)
                {
                    dtPaymentOrderDetail.Columns.Add(AppResource.Others);
                    paymentAmountList.Add(new PaymentNameAmount { PaymentName = AppResource.Others });
                }

                // Amount columns start after the three fixed columns, or after the two cheque
                // detail columns when any cheque column exists.
                int columnStartPaymentOrderDetail = isPaymentMethodCheque ? 5 : 3;
                // build rows for the orders accordingly in separate rows
                foreach (var order in ordersOrderByTempReceiptNum)
                {
                    var companyName = string.IsNullOrEmpty(order.User.BillingAddress?.CompanyName) ? EmptyData : order.User.BillingAddress?.CompanyName;

                    var orderPaymentNumber = GetPaymentNumber(order);
                    var paymentNumber = !orderPaymentNumber.IsNullOrEmpty() ? orderPaymentNumber : EmptyData;

                    // Amounts use invariant "N2", for example 1234.5 gives "1,234.50". The ":0.00"
                    // on the next line is applied to a string and leaves it unchanged.
                    string amount = order.PaymentAmount.ToString("N2", CultureInfo.InvariantCulture);
                    string amountText = $"{currencySymbol}{amount:0.00}";

                    object[] newLineItems = new object[columnStartPaymentOrderDetail + paymentAmountList.Count];
                    object[] newNotesLines = new object[columnStartPaymentOrderDetail + paymentAmountList.Count];

                    // Finds the order's entry by the same null-to-default name used when building
                    // columns. First throws if no entry matches.
                    var paymentNameAmount = paymentAmountList.First(i => i.PaymentName == (order.PaymentMethodName ?? DefaultPaymentMethodName));
                    var paymentIndex = paymentAmountList.IndexOf(paymentNameAmount);

                    // Initialize all element in array to empty string
                    InitializeEmptyString(newLineItems);

                    newLineItems[0] = order.TemporaryReceiptNumber;
                    newLineItems[1] = paymentNumber;
                    newLineItems[2] = companyName;
                    newLineItems[paymentIndex + columnStartPaymentOrderDetail] = amountText;

                    // PaymentNameAmount is a class, so this adds to the entry stored in the list.
                    // The totals row reads these sums.
                    paymentNameAmount.Amount += order.PaymentAmount;

                    // With a cheque column present, every row fills the cheque date and number
                    // cells. Missing values show Dash.
                    if (isPaymentMethodCheque)
                    {
                        newLineItems[3] = order.ChequeDate.HasValue ? order.ChequeDate.Value.ToString("dd/MM/yyyy") : Dash;
                        newLineItems[4] = order.ChequeNumber.IsNullOrEmpty() ? Dash : order.ChequeNumber;
                    }
                    
                    dtPaymentOrderDetail.Rows.Add(newLineItems);

                    // Add Remark if Any
                    if (!order.PaymentRemark.IsNullOrEmpty())
                    {
                        newNotesLines[0] = $"{Remark}: ";
                        newNotesLines[1] = order.PaymentRemark;
                        dtPaymentOrderDetail.Rows.Add(newNotesLines);
                    }
                }

                // For total payment collection amount
                var totalPaymentRowItem = new object[columnStartPaymentOrderDetail + paymentAmountList.Count];
                totalPaymentRowItem[0] = "Total Collected Payment :";
                totalPaymentRowItem[1] = null;
                totalPaymentRowItem[2] = null;

                if (isPaymentMethodCheque)
                {
                    totalPaymentRowItem[3] = null;
                    totalPaymentRowItem[4] = null;
                }
                for (int i = 0; i < paymentAmountList.Count; i++)
                {
                    string amount = paymentAmountList[i].Amount.ToString("N2", CultureInfo.InvariantCulture);
                    totalPaymentRowItem[i + columnStartPaymentOrderDetail] = $"{currencySymbol}{amount:0.00}";
                }
                dtPaymentOrderDetail.Rows.Add(totalPaymentRowItem);

                pdfGridLayoutResult = GeneratePaymentOrderTableLayout(dtPaymentOrderDetail, boundValue: 10, pdfLayoutResult: pdfGridLayoutResult);                
            }
            else
            {
                var emptyDt = new DataTable();
                emptyDt.Columns.Add("Payment No.");
                emptyDt.Columns.Add("Company Name");
                emptyDt.Columns.Add("Amount");
                emptyDt.Rows.Add(new object[] { "-", "-", "-" });

                pdfGridLayoutResult = GeneratePaymentOrderTableLayout(emptyDt, boundValue: 20, pdfLayoutResult: pdfGridLayoutResult);
            }

            return pdfGridLayoutResult;
        }

        /// <summary>
        /// Fills every slot with Dash, so an order row shows Dash in every payment column except
        /// its own amount column.
        /// </summary>
        private void InitializeEmptyString(object[] newObject)
        {
            for (int i = 0; i < newObject.Count(); i++)
            {
                newObject[i] = Dash;
            }
        }

        /// <summary>
        /// Allows the payment number to fall back to the temporary receipt number, so most rows
        /// have a value before the dash fallback applies.
        /// </summary>
        private static string GetPaymentNumber(WpOrder paymentOrder) => paymentOrder.GetPaymentNumber(canFallbackToTemporaryReceiptNumber: true);

        /// <summary>
        /// A mutable accumulator for one payment column: its name and the running amount summed
        /// across rows.
        /// </summary>
        private class PaymentNameAmount
        {
            public string PaymentName { get; set; }
            public decimal Amount { get; set; }
        }

        /// <summary>
        /// Draws the representative block, then the checked trip summary sections in ascending
        /// template sequence. Each template continues from the previous layout result.
        /// </summary>
        public Stream GenerateTripSummaryPdf(
            IEnumerable<WpOrder> documents,
            IEnumerable<InventoryReportItemGroup> vanSalesItems,
            IEnumerable<InventoryReportItemGroup> vanStockItems,
            string currencySymbol,
            WpUser representative,
            IEnumerable<TripSummarySelectionItemViewModel> tripSummarySelection)
        {
            PdfDocument document = new PdfDocument();

            //Add a page.
            PdfPage page = document.Pages.Add();

            // Representative Details
            var pdfGridLayoutResult = GenerateTripSummaryRepresentativeDetails(document, representative);

            // A null selection list is treated as empty, which yields a document with only the
            // representative block.
            tripSummarySelection = tripSummarySelection ?? Enumerable.Empty<TripSummarySelectionItemViewModel>();

            // Keyed by the template's sequence number. Dictionary.Add throws if two checked
            // selections resolve to templates with the same sequence.
            var requestedTripSummaryDic = new Dictionary<int, ITripSummaryTemplateOutputMethod>();

            foreach (var selection in tripSummarySelection)
            {
                if (selection.IsChecked)
                {
                    // Selection labels that the factory cannot map return null and are skipped.
                    var template = tripSummaryTemplateOutputFactory.GetTripSummaryTemplateOutputFromName(selection.TripSummarySelectionLabel);
                    if (template != null)
                    {
                        requestedTripSummaryDic.Add(template.TripSummaryDocumentSequence, template);
                    }
                }
            }

            var orderedRequestedTripSummaryDic = requestedTripSummaryDic.OrderBy(i => i.Key); // Default ascending

            foreach (var i in orderedRequestedTripSummaryDic)
            {
                var requestedTemplateOutput = i.Value;

                pdfGridLayoutResult = requestedTemplateOutput.ShowPDFTemplate(
                    documents,
                    vanSalesItems,
                    vanStockItems,
                    currencySymbol,
                    _settings,
                    pdfGridLayoutResult);
            }

            MemoryStream stream = new MemoryStream();

            document.Save(stream);
            document.Close(true);

            return stream;
        }

        /// <summary>
        /// Produces a two-part document: the representative block followed by the van sales return
        /// table.
        /// </summary>
        public Stream GenerateDriveTripSummaryPdf(IEnumerable<InventoryReportItemGroup> vanSalesReturnItems, string currencySymbol, WpUser representative)
        {
            PdfDocument document = new PdfDocument();

            //Add a page.
            PdfPage page = document.Pages.Add();

            // Representative Details
            var pdfGridLayoutResult = GenerateTripSummaryRepresentativeDetails(document, representative);

            GenerateVanSalesReturnSummary(vanSalesReturnItems, currencySymbol, pdfGridLayoutResult);

            MemoryStream stream = new MemoryStream();

            document.Save(stream);
            document.Close(true);

            return stream;
        }

        /// <summary>
        /// Lists the representative's full name and the current local date and time, with labels
        /// passed through TranslateToAmericanEnglishIfPossible. This block starts the layout chain
        /// for trip, drive and inventory reports.
        /// </summary>
        private PdfLayoutResult GenerateTripSummaryRepresentativeDetails(PdfDocument document, WpUser user)
        {
            DateTime currentDateTime = DateTime.Now;

            List<object[]> details;

            details = new List<object[]>
            {
                new object[] { TranslateToAmericanEnglishIfPossible(Salesman), ": " + user.GetFullName() },
                new object[] { TranslateToAmericanEnglishIfPossible(Date), ": " + currentDateTime.ToDateDisplay() },
                new object[] { TranslateToAmericanEnglishIfPossible(Time), ": " + currentDateTime.ToTimeDisplay() }
            };

            return GenerateDetailsLayout(details, boundValue: 20, firstColumnWidth: 80, document: document);
        }

        /// <summary>
        /// The table uses unnamed columns, and its title row is added as ordinary data. Grid
        /// headers are cleared and the first and last rows are bolded, so that row and the total
        /// look like headers.
        /// </summary>
        private PdfLayoutResult GenerateVanSalesReturnSummary(IEnumerable<InventoryReportItemGroup> itemGroupToPrint, string currencySymbol, PdfLayoutResult layoutResult)
        {
            // Return Summary heading
            layoutResult = GenerateHeadingLayout(new List<string>{"Van Sales Return Summary"}, true, true, boundValue: 20, pdfLayoutResult: layoutResult);

            DataTable itemSummaryResult = new DataTable();
            itemSummaryResult.Columns.Add();
            itemSummaryResult.Columns.Add();
            itemSummaryResult.Columns.Add();
            itemSummaryResult.Columns.Add();
            itemSummaryResult.Rows.Add(
                TranslateToAmericanEnglishIfPossible(Product).Transform(To.TitleCase),
                TranslateToAmericanEnglishIfPossible(AppResource.Quantity).Transform(To.TitleCase),
                TranslateToAmericanEnglishIfPossible("UOM").Transform(To.TitleCase),
                TranslateToAmericanEnglishIfPossible(Amount).Transform(To.TitleCase));

            // Totals are summed before the empty check. An empty group list gives zero totals
            // under a single dash row.
            var totalQuantity = itemGroupToPrint.Sum(i => i.TotalReturnQuantity);
            var totalAmount = itemGroupToPrint.Sum(i => i.TotalReturnAmount);

            if (itemGroupToPrint.IsNullOrEmpty())
            {
                itemSummaryResult.Rows.Add("-", "-", "-", "-");
            }
            else
            {
                foreach (var inventoryReportItem in itemGroupToPrint)
                {
                    itemSummaryResult.Rows.Add(inventoryReportItem.ProductSkuName, inventoryReportItem.TotalReturnQuantity, inventoryReportItem.ProductBaseUom, CurrencyUtil.GetValueWithCurrency(inventoryReportItem.TotalReturnAmount, currencySymbol));
                }
            }
            // Total
            itemSummaryResult.Rows.Add(TranslateToAmericanEnglishIfPossible(Total).Transform(To.TitleCase), totalQuantity, string.Empty, CurrencyUtil.GetValueWithCurrency(totalAmount, currencySymbol));

            PdfGrid itemSummaryPdfGrid = new PdfGrid
            {
                DataSource = itemSummaryResult,
                Style = GridTableStyle
            };

            itemSummaryPdfGrid.Headers.Clear();
            itemSummaryPdfGrid.Rows[0].ApplyStyle(BoldCellStyle);
            var totalRow = itemSummaryPdfGrid.Rows.Count;
            itemSummaryPdfGrid.Rows[totalRow - 1].ApplyStyle(BoldCellStyle);
            // Keeps each row whole on one page. The grid is drawn at x 10, starting 10 points
            // below the previous block.
            itemSummaryPdfGrid.AllowRowBreakAcrossPages = false;
            layoutResult = itemSummaryPdfGrid.Draw(layoutResult.Page, new PointF(10, layoutResult.Bounds.Bottom + 10));

            return layoutResult;
        }

        /// <summary>
        /// Produces a two-part document: the representative block followed by a stock table for one
        /// branch.
        /// </summary>
        public Stream GenerateInvetoryReport(IEnumerable<WpProduct> products, WpUser representative, int branchId, string currencySymbol)
        {
            PdfDocument document = new PdfDocument();

            //Add a page.
            PdfPage page = document.Pages.Add();

            // Representative Details
            var pdfGridLayoutResult = GenerateTripSummaryRepresentativeDetails(document, representative);

            GenerateInventorySummary(pdfGridLayoutResult, products, branchId);

            MemoryStream stream = new MemoryStream();

            document.Save(stream);
            document.Close(true);

            return stream;
        }

        /// <summary>
        /// Lists one row per product with its stock quantity at the given branch, then a bold total
        /// row. An empty product list shows a single dash row and a total of zero.
        /// </summary>
        private PdfLayoutResult GenerateInventorySummary(PdfLayoutResult layoutResult, IEnumerable<WpProduct> products, int branchId)
        {
            // Inventory heading
            layoutResult = GenerateHeadingLayout(new List<string> { "Inventory" }, true, true, boundValue: 20, pdfLayoutResult: layoutResult);

            DataTable inventorySummaryResult = new DataTable();
            inventorySummaryResult.Columns.Add();
            inventorySummaryResult.Columns.Add();
            inventorySummaryResult.Rows.Add(
                TranslateToAmericanEnglishIfPossible(Product).Transform(To.TitleCase),
                TranslateToAmericanEnglishIfPossible(AppResource.Quantity).Transform(To.TitleCase));

            decimal overallQuantity = default;
            if (products.IsNullOrEmpty())
            {
                inventorySummaryResult.Rows.Add("-", "-");
            }
            else
            {
                foreach (var product in products)
                {
                    var baseVariation = _productIntegrityService.GetBaseVariation(product);
                    // When a base variation exists, both its SKU and its inventory are used.
                    // Otherwise the product's own values are used.
                    var productSku = baseVariation?.Sku ?? product.Sku;
                    // Takes the first inventory entry whose branch matches. A missing entry or
                    // null inventory counts as zero. For example, a base variation holding 12 at
                    // this branch adds a row with 12 and raises the overall total by 12.
                    var quantity = baseVariation == null ? product.Inventory?.FirstOrDefault(i => i.BranchId == branchId)?.StockQuantity ?? default : baseVariation.Inventory?.FirstOrDefault(i => i.BranchId == branchId)?.StockQuantity ?? default;

                    inventorySummaryResult.Rows.Add(productSku, quantity);
                    overallQuantity += quantity;
                }
            }

            inventorySummaryResult.Rows.Add(TranslateToAmericanEnglishIfPossible(Total).Transform(To.TitleCase), overallQuantity);

            PdfGrid inventorySummaryPdfGrid = new PdfGrid
            {
                DataSource = inventorySummaryResult,
                Style = GridTableStyle
            };

            inventorySummaryPdfGrid.Headers.Clear();
            inventorySummaryPdfGrid.Rows[0].ApplyStyle(BoldCellStyle);
            inventorySummaryPdfGrid.Rows.Last().ApplyStyle(BoldCellStyle);
            inventorySummaryPdfGrid.AllowRowBreakAcrossPages = false;
            layoutResult = inventorySummaryPdfGrid.Draw(layoutResult.Page, new PointF(10, layoutResult.Bounds.Bottom + 10));

            return layoutResult;
        }

        /// <summary>
        /// Forwards to the shared AppResourceUtil method, so labels here use the same translation
        /// as elsewhere.
        /// </summary>
        private static string TranslateToAmericanEnglishIfPossible(string text) => AppResourceUtil.TranslateToAmericanEnglishIfPossible(text);
    }
}
