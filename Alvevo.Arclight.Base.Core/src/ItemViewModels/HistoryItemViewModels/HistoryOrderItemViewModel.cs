/*
 * Turns one WpOrder into a bindable row for order history lists. The constructor copies or derives
 * each display value once: quantities, company name, status text, and the transfer, pack and
 * price-approval states. Most of these go through setters that raise PropertyChanged only when the
 * value changes. The private status helpers read visibility flags and quantities that the
 * constructor has already assigned, so the assignment order there must be kept. Text properties
 * such as CustomerText, IdText and TotalText read Order or stored values on each access and format
 * them with AppResource strings.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvevo.Arclight.Base.Core.ItemViewModels.HistoryItemViewModels
{
    public class HistoryOrderItemViewModel : HistoryItemViewModel
    {
        /// <summary>
        /// The source order; the computed text properties read it on every access rather than
        /// copying values from it.
        /// </summary>
        public WpOrder Order { get; }

        private string firstAnnotationLabel;
        public string FirstAnnotationLabel
        {
            get => firstAnnotationLabel;
            set
            {
                // Ordinal comparison skips the PropertyChanged event when the text is unchanged;
                // null and an empty string count as different, so switching between them still
                // notifies. The other string setters in this class work the same way.
                if (string.Equals(firstAnnotationLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                firstAnnotationLabel = value;
                RaisePropertyChanged(nameof(FirstAnnotationLabel));
            }
        }

        private string secondAnnotationLabel;
        public string SecondAnnotationLabel
        {
            get => secondAnnotationLabel;
            set
            {
                if (string.Equals(secondAnnotationLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                secondAnnotationLabel = value;
                RaisePropertyChanged(nameof(SecondAnnotationLabel));
            }
        }

        private string firstAnnotation;
        public string FirstAnnotation
        {
            get => firstAnnotation;
            set
            {
                if (string.Equals(firstAnnotation, value, StringComparison.Ordinal))
                {
                    return;
                }

                firstAnnotation = value;
                RaisePropertyChanged(nameof(FirstAnnotation));
            }
        }

        private string secondAnnotation;
        public string SecondAnnotation
        {
            get => secondAnnotation;
            set
            {
                if (string.Equals(secondAnnotation, value, StringComparison.Ordinal))
                {
                    return;
                }

                secondAnnotation = value;
                RaisePropertyChanged(nameof(SecondAnnotation));
            }
        }

        private string companyName;
        public string CompanyName
        {
            get => companyName;
            set
            {
                if (string.Equals(companyName, value, StringComparison.Ordinal))
                {
                    return;
                }

                companyName = value;
                RaisePropertyChanged(nameof(CompanyName));
            }
        }

        private string currencySymbol;
        public string CurrencySymbol
        {
            get => currencySymbol;
            set
            {
                if (string.Equals(currencySymbol, value, StringComparison.Ordinal))
                {
                    return;
                }

                currencySymbol = value;
                RaisePropertyChanged(nameof(CurrencySymbol));
            }
        }

        /// <summary>
        /// Status, StatusColor and Total are get-only, are set only in the constructor, and never
        /// raise PropertyChanged.
        /// </summary>
        public string Status { get; }
        public string StatusColor { get; }
        public decimal Total { get; }

        private string representativeName;
        public string RepresentativeName
        {
            get => representativeName;
            set
            {
                if (string.Equals(representativeName, value, StringComparison.Ordinal))
                {
                    return;
                }

                representativeName = value;
                RaisePropertyChanged(nameof(RepresentativeName));
            }
        }

        public int Id { get; }
        public DateTime Date { get; }

        private bool shouldShowCompanyName;
        public bool ShouldShowCompanyName
        {
            get
            {
                return shouldShowCompanyName;
            }

            set
            {
                if (shouldShowCompanyName == value)
                {
                    return;
                }

                shouldShowCompanyName = value;
                RaisePropertyChanged(nameof(ShouldShowCompanyName));
            }
        }

        private bool shouldShowRepresentativeName;
        public bool ShouldShowRepresentativeName
        {
            get
            {
                return shouldShowRepresentativeName;
            }

            set
            {
                if (shouldShowRepresentativeName == value)
                {
                    return;
                }

                shouldShowRepresentativeName = value;
                RaisePropertyChanged(nameof(ShouldShowRepresentativeName));
            }
        }

        private bool shouldShowPrice;
        public bool ShouldShowPrice
        {
            get
            {
                return shouldShowPrice;
            }

            set
            {
                if (shouldShowPrice == value)
                {
                    return;
                }

                shouldShowPrice = value;
                RaisePropertyChanged(nameof(ShouldShowPrice));
            }
        }

        private string displayDocumentNumbers;
        public string DisplayDocumentNumbers
        {
            get => displayDocumentNumbers;
            set
            {
                if (string.Equals(displayDocumentNumbers, value, StringComparison.Ordinal))
                {
                    return;
                }

                displayDocumentNumbers = value;
                RaisePropertyChanged(nameof(DisplayDocumentNumbers));
            }
        }

        private string description;
        public string Description
        {
            get => description;
            set
            {
                if (string.Equals(description, value, StringComparison.Ordinal))
                {
                    return;
                }

                description = value;
                RaisePropertyChanged(nameof(Description));
            }
        }

        private string orderSplitGroup;
        public string OrderSplitGroup
        {
            get => orderSplitGroup;
            set
            {
                if (string.Equals(orderSplitGroup, value, StringComparison.Ordinal))
                {
                    return;
                }

                orderSplitGroup = value;
                RaisePropertyChanged(nameof(OrderSplitGroup));
            }
        }


        private bool isDocumentPriceVisible;
        public bool IsDocumentPriceVisible
        {
            get => isDocumentPriceVisible;
            set
            {
                if (isDocumentPriceVisible == value)
                {
                    return;
                }

                isDocumentPriceVisible = value;
                RaisePropertyChanged(nameof(IsDocumentPriceVisible));
            }
        }

        private decimal quantity;
        public decimal Quantity
        {
            get => quantity;
            set
            {
                // decimal.Equals compares numeric value, so 1.0 and 1.00 count as equal and raise
                // no event.
                if (decimal.Equals(quantity, value))
                {
                    return;
                }

                quantity = value;
                RaisePropertyChanged(nameof(Quantity));
            }
        }

        private decimal untransferredQuantity;
        public decimal UntransferredQuantity
        {
            get => untransferredQuantity;
            set
            {
                if (decimal.Equals(untransferredQuantity, value))
                {
                    return;
                }

                untransferredQuantity = value;
                RaisePropertyChanged(nameof(UntransferredQuantity));
            }
        }

        private decimal transferredQuantity;
        public decimal TransferredQuantity
        {
            get => transferredQuantity;
            set
            {
                if (decimal.Equals(transferredQuantity, value))
                {
                    return;
                }

                transferredQuantity = value;
                RaisePropertyChanged(nameof(TransferredQuantity));
            }
        }

        private TransferStatus transferStatus;
        public TransferStatus TransferStatus
        {
            get => transferStatus;
            set
            {
                if (transferStatus == value)
                {
                    return;
                }

                transferStatus = value;
                RaisePropertyChanged(nameof(TransferStatus));
            }
        }

        private bool isTransferStatusVisible;
        public bool IsTransferStatusVisible
        {
            get => isTransferStatusVisible;
            set
            {
                if (isTransferStatusVisible == value)
                {
                    return;
                }

                isTransferStatusVisible = value;
                RaisePropertyChanged(nameof(IsTransferStatusVisible));
            }
        }

        private bool isTransferAmountVisible;
        public bool IsTransferAmountVisible
        {
            get => isTransferAmountVisible;
            set
            {
                if (isTransferAmountVisible == value)
                {
                    return;
                }

                isTransferAmountVisible = value;
                RaisePropertyChanged(nameof(IsTransferAmountVisible));
            }
        }

        private PackStatus packStatus;
        public PackStatus PackStatus
        {
            get => packStatus;
            set
            {
                if (packStatus == value)
                {
                    return;
                }

                packStatus = value;
                RaisePropertyChanged(nameof(PackStatus));
            }
        }

        private bool isPackStatusVisible;
        public bool IsPackStatusVisible
        {
            get => isPackStatusVisible;
            set
            {
                if (isPackStatusVisible == value)
                {
                    return;
                }

                isPackStatusVisible = value;
                RaisePropertyChanged(nameof(IsPackStatusVisible));
            }
        }

        private string priceApprovalStatusName;
        public string PriceApprovalStatusName
        {
            get => priceApprovalStatusName;
            set
            {
                if (string.Equals(priceApprovalStatusName, value, StringComparison.Ordinal))
                {
                    return;
                }

                priceApprovalStatusName = value;
                RaisePropertyChanged(nameof(PriceApprovalStatusName));
            }
        }

        private bool isPriceApprovalStatusVisible;
        public bool IsPriceApprovalStatusVisible
        {
            get => isPriceApprovalStatusVisible;
            set
            {
                if (isPriceApprovalStatusVisible == value)
                {
                    return;
                }

                isPriceApprovalStatusVisible = value;
                RaisePropertyChanged(nameof(IsPriceApprovalStatusVisible));
            }
        }

        /// <summary>
        /// This field is separate from the one in HistoryDocumentSelectionItemViewModel, which
        /// hides this property with its own.
        /// </summary>
        private bool isSelected;
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                if (isSelected == value)
                {
                    return;
                }

                isSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }

        private bool isCheckBoxVisible;
        public bool IsCheckBoxVisible
        {
            get => isCheckBoxVisible;
            set
            {
                if (isCheckBoxVisible == value)
                {
                    return;
                }

                isCheckBoxVisible = value;
                RaisePropertyChanged(nameof(IsCheckBoxVisible));
            }
        }

        public HistoryOrderItemViewModel(WpOrder order, string representativeName, string statusColor,
            string firstAnnotation, string secondAnnotation, string firstAnnotationLabel, string secondAnnotationLabel, bool shouldShowCompanyName,
            string defaultCurrencySymbol = "", bool isDocumentPriceVisible = true, bool isCheckBoxVisible = false, bool isSelected = false)
        {
            // Orders without line items get zero for both quantities, and the quantity helpers are
            // not called.
            var hasLineItems = order.LineItems.Count > 0;
            Order = order;
            Id = order.Id;
            Date = order.GetDocumentDate();
            Description = order.Description;
            Total = order.GetTotal();
            // Only a null symbol falls back to defaultCurrencySymbol; an empty string from the
            // order is kept.
            CurrencySymbol = order.CurrencySymbol ?? defaultCurrencySymbol;
            OrderSplitGroup = order.OrderSplitGroup;
            DisplayDocumentNumbers = order.GetDisplayDocumentNumbers(true);
            Quantity = hasLineItems ? order.GetTotalQuantity() : 0;
            UntransferredQuantity = hasLineItems ? GetUntransferredQuantity(order.LineItems) : 0;
            // Transferred quantity is derived, not read from the order: Quantity 10 with
            // UntransferredQuantity 4 gives 6. Both inputs must be assigned before this line.
            TransferredQuantity = Quantity - UntransferredQuantity;
            RepresentativeName = representativeName;
            ShouldShowCompanyName = shouldShowCompanyName;
            StatusColor = statusColor;
            FirstAnnotation = firstAnnotation;
            SecondAnnotation = secondAnnotation;
            FirstAnnotationLabel = firstAnnotationLabel;
            SecondAnnotationLabel = secondAnnotationLabel;
            IsSelected = isSelected;

            // Prefers the company name on the order's billing address. When that is null or empty,
            // it falls back to the company name on the ordering user's billing address, which may
            // itself be null. A missing address or user yields null rather than an exception.
            var billingAddressName = order.BillingAddress?.GetCompanyName();
            var userBillingAddressName = order.User?.BillingAddress?.GetCompanyName();
            CompanyName = string.IsNullOrEmpty(billingAddressName)
                ? userBillingAddressName
                : billingAddressName;
            // Pending orders show the localized pending text instead of their own status. If the
            // result is still null or empty, WpOrderStatuses derives a default status from the
            // order.
            Status = order.IsPendingOrder ? AppResource.PendingOrder : order.Status;
            Status = string.IsNullOrEmpty(Status) ? WpOrderStatuses.GetDefaultStatusFromOrder(order) : Status;
            IsDocumentPriceVisible = isDocumentPriceVisible;
            IsCheckBoxVisible = isCheckBoxVisible;
            // Each visibility flag is assigned before the helper that reads it. GetTransferStatus,
            // GetPackStatus and GetPriceApprovalStatusName check these properties, not the order.
            // Moved below the helper calls, the flags would still be false and the helpers would
            // return their hidden-state defaults.
            IsTransferStatusVisible = order.IsTransferStatusVisible;
            // Besides returning the status, GetTransferStatus sets IsTransferAmountVisible.
            TransferStatus = GetTransferStatus(order);
            IsPackStatusVisible = order.IsPackStatusVisible;
            PackStatus = GetPackStatus(order);
            IsPriceApprovalStatusVisible = order.IsPriceApprovalStatusVisible;
            PriceApprovalStatusName = GetPriceApprovalStatusName(order);
        }

        /// <summary>
        /// Sorting uses the document date captured at construction.
        /// </summary>
        public override DateTime GetDateForSorting() => Date;

        public override int GetId() => Order.Id;

        /// <summary>
        /// Sums UntransferredQuantity over line items whose IsChild is false, leaving child lines
        /// out. For example, a parent with 5 and its child with 2 give 5. An empty list gives zero.
        /// </summary>
        private decimal GetUntransferredQuantity(IList<WpLineItem> lineItems)
        {
            var untransferredQuantity = decimal.Zero;
            foreach (var lineItem in lineItems)
            {
                if (!lineItem.IsChild)
                {
                    untransferredQuantity += lineItem.UntransferredQuantity;
                }
            }

            return untransferredQuantity;
        }

        /// <summary>
        /// Shows the submission label only for submission orders; a null Order gives an empty
        /// string.
        /// </summary>
        public string DocumentTypeText => Order?.IsSubmission ?? false ? AppResource.Submission : string.Empty;

        public string IdText
        {
            get
            {
                var id = Id;
                // A zero or negative id produces an empty string instead of a formatted id.
                return id <= 0 ? string.Empty : string.Format(AppResource.OrderIdTextFormat, id);
            }
        }

        public string DateText => Date.ToString(AppResource.MilestoneDateFormat);

        public string CustomerText
        {
            get
            {
                // A redeemed coupon takes precedence: the name comes from the coupon's account, or
                // is empty if there is none, and no price tag is shown.
                var redeemedCoupon = Order?.RedeemedCoupon;
                if (redeemedCoupon != null)
                {
                    return redeemedCoupon.Account?.GetFullName() ?? "";
                }

                var customer = Customer;
                if (customer == null)
                {
                    return string.Empty;
                }

                var customerName = customer.GetFullName();
                var customerPriceTag = customer.PriceTag;
                // With a null PriceTag the interpolation inserts nothing, so the text ends with
                // the separator and a space.
                return $"{customerName} | {customerPriceTag}";
            }
        }

        public string CustomerPhone
        {
            get
            {
                // Same precedence as CustomerText: the coupon account's phone wins, and only the
                // customer's phone is trimmed.
                var redeemedCoupon = Order?.RedeemedCoupon;
                if (redeemedCoupon != null)
                {
                    return redeemedCoupon.Account?.UserPhone ?? "";
                }

                var customer = Customer;
                if (customer == null)
                {
                    return string.Empty;
                }

                return (customer.Phone ?? "").Trim();
            }
        }

        public bool IsCustomerPhoneVisible
            => IsDirectB2C ? false : !string.IsNullOrEmpty(CustomerPhone);

        public bool IsCustomerTextVisible
            => !IsDirectB2C;

        /// <summary>
        /// The ordering user serves as the customer; this is null when Order or its User is null.
        /// </summary>
        private WpUser Customer => Order?.User;

        /// <summary>
        /// The number format depends on AppConfigurationService.Type, as chosen by
        /// ConstantValues.GetNumberFormat.
        /// </summary>
        public string TotalText => Total.ToString(ConstantValues.GetNumberFormat(AppConfigurationService.Type));

        public bool IsExpiredDateVisible => false;

        /// <summary>
        /// Expired Date to be Display on History Redepmtion Screen
        /// </summary>
        public string ExpiredDateText
        {
            get
            {
                // Empty when no coupon was redeemed; otherwise the coupon's EndDate is placed into
                // AppResource.ExpiredDateFormat.
                var coupon = Order.RedeemedCoupon;
                if (coupon == null)
                {
                    return string.Empty;
                }
                var expiryDate = coupon.EndDate;
                return string.Format(AppResource.ExpiredDateFormat, expiryDate);
            }
        }

        public bool IsAttachmentOrRemarksVisible
        {
            get
            {

                // Hidden for submissions; a null Order counts as not a submission, so the section
                // is shown.
                return !(Order?.IsSubmission ?? false);
            }
        }

        private const string CashPaymentSlug = "cash";
        public bool IsCashLabelVisible
        {
            get
            {
                // True only for cash payments on sales orders. Both slug comparisons are ordinal
                // and case-sensitive, and a null Order fails the first test.
                if (Order?.PaymentMethodSlug == CashPaymentSlug)
                    return Order?.DocumentTypeSlug == "sales_order";
                return false;
            }
        }
        /// <summary>
        /// Get Transfer Status from Order
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        private TransferStatus GetTransferStatus(WpOrder order)
        {
            // Reads IsTransferStatusVisible, TransferredQuantity and Quantity, which the
            // constructor assigns first. When the status is hidden, it returns Untransferred and
            // leaves IsTransferAmountVisible unchanged.
            if (IsTransferStatusVisible)
            {
                // A completed status counts as fully transferred whatever the quantities, and the
                // slug check ignores case. An order with no line items has both quantities at
                // zero, so it also lands here.
                if (TransferredQuantity == Quantity || order.StatusSlug.Equals("completed", StringComparison.OrdinalIgnoreCase))
                {
                    IsTransferAmountVisible = false;
                    return TransferStatus.FullyTransferred;
                }
                else if (TransferredQuantity > 0)
                {
                    // Reached when some but not all of the quantity is transferred, for example 6
                    // of 10; only this case shows the transferred amount.
                    IsTransferAmountVisible = true;
                    return TransferStatus.PartiallyTransferred;
                }
                else
                {
                    IsTransferAmountVisible = false;
                    return TransferStatus.Untransferred;
                }
            }
            return TransferStatus.Untransferred;
        }

        /// <summary>
        /// Get PackStatus from Order
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        private PackStatus GetPackStatus(WpOrder order)
        {
            // Defaults to Unpacked. order.IsPacked is consulted only when the pack status is
            // visible, and there is no partial pack state.
            var packStatus = PackStatus.Unpacked;

            if (IsPackStatusVisible)
            {
                packStatus = order.IsPacked ? PackStatus.FullyPacked : PackStatus.Unpacked;
            }

            return packStatus;
        }

        private string GetPriceApprovalStatusName(WpOrder order)
        {
            if (!IsPriceApprovalStatusVisible)
            {
                // When the approval status is hidden, this fixed English text is returned instead
                // of an AppResource string.
                return "Not Required";
            }

            // WpOrderStatuses maps the order's price approval slug to a display name.
            return WpOrderStatuses.GetPriceApprovalStatusNameBasedOnStatusSlug(order.PriceApprovalStatus);
        }

        /// <summary>
        /// All five status flags are fixed at false for order rows, as is IsExpiredDateVisible.
        /// </summary>
        public bool IsStatusPending => false;
        public bool IsStatusComplete => false;
        public bool IsStatusClawback => false;
        public bool IsStatusRedeemed => false;
        public bool IsStatusExpired => false;
    }
}
