/*
 * Builds one reward-history row from a WpOrder. The constructor reads the order once and copies or
 * derives every display value: date, total, currency, company name, status text, coupon flags and
 * whether the price may be shown. Coupon-related properties instead read through Order on every
 * access. TotalText switches between a points format for submissions and a currency amount
 * otherwise, and the sort date and id come from the overrides at the end.
 */
using System;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;

namespace Alvevo.Arclight.Base.Core.ItemViewModels.HistoryItemViewModels
{
    public class HistoryRewardItemViewModel : HistoryItemViewModel
    {
        private DateTime _date;
        private string _firstAnnotation;
        private string _secondAnnotation;
        private string _companyName;
        private string _currencySymbol;
        private string _statusColor;
        private bool _shouldShowCompanyName;
        private bool _shouldShowRepresentativeName;
        private bool _shouldShowPrice;
        private string _displayDocumentNumbers;
        private string _description;
        private string _orderSplitGroup;
        private bool _documentPriceVisible;

        public WpOrder Order { get; }

        public int Id { get; }

        /// <summary>
        /// IsShowingId and IsShowingCoupon are exact opposites, so exactly one of them is true; a
        /// null Order counts as having no coupon.
        /// </summary>
        public bool IsShowingId => Order?.RedeemedCoupon == null;

        public bool IsShowingCoupon => Order?.RedeemedCoupon != null;

        /// <summary>
        /// Empty rather than null when there is no order or no redeemed coupon, so bindings always
        /// get a string.
        /// </summary>
        public string CouponCode => Order?.RedeemedCoupon?.Code ?? string.Empty;

        public DateTime Date
        {
            get => _date;
            set
            {
                if (DateTime.Equals(_date, value))
                {
                    return;
                }
                _date = value;
                RaisePropertyChanged(nameof(Date));
            }
        }

        public string FirstAnnotation
        {
            get => _firstAnnotation;
            set
            {
                if (string.Equals(_firstAnnotation, value))
                {
                    return;
                }
                _firstAnnotation = value;
                RaisePropertyChanged(nameof(FirstAnnotation));
            }
        }

        public string SecondAnnotation
        {
            get => _secondAnnotation;
            set
            {
                if (string.Equals(_secondAnnotation, value))
                {
                    return;
                }
                _secondAnnotation = value;
                RaisePropertyChanged(nameof(SecondAnnotation));
            }
        }

        public string CompanyName
        {
            get => _companyName;
            set
            {
                if (string.Equals(_companyName, value))
                {
                    return;
                }
                _companyName = value;
                RaisePropertyChanged(nameof(CompanyName));
            }
        }

        public string StatusSlug { get; }

        public string CurrencySymbol
        {
            get => _currencySymbol;
            set
            {
                if (string.Equals(_currencySymbol, value))
                {
                    return;
                }
                _currencySymbol = value;
                // TotalText embeds the symbol, so it is raised too; otherwise the displayed total
                // would keep the old currency.
                RaisePropertyChanged(nameof(TotalText));
                RaisePropertyChanged(nameof(CurrencySymbol));
            }
        }

        public string Status { get; }

        public bool IsExpired { get; }

        public bool IsRedeemed { get; }

        public bool IsUsed { get; }

        public string StatusColor
        {
            get => _statusColor;
            set
            {
                if (string.Equals(_statusColor, value))
                {
                    return;
                }
                _statusColor = value;
                RaisePropertyChanged(nameof(StatusColor));
            }
        }

        public decimal Total { get; }

        public string OrderRewardPointsStatus { get; }

        public bool IsStatusPending => OrderRewardPointsStatus.Equals("pending", StringComparison.OrdinalIgnoreCase);

        public bool IsStatusComplete => OrderRewardPointsStatus.Equals("completed", StringComparison.OrdinalIgnoreCase);

        public bool IsStatusClawback => OrderRewardPointsStatus.Equals(AppResource.Clawback, StringComparison.OrdinalIgnoreCase);

        public bool IsStatusRedeemed => OrderRewardPointsStatus.Equals(AppResource.Redeemed, StringComparison.OrdinalIgnoreCase);

        public bool IsStatusExpired => OrderRewardPointsStatus.Equals(AppResource.Expired, StringComparison.OrdinalIgnoreCase);

        public string TotalText
        {
            get
            {
                // Submissions carry points, not money, so no currency symbol is used and the value
                // goes through the PointsFormat resource.
                if (Order.IsSubmission)
                {
                    return string.Format(AppResource.PointsFormat, Total);
                }

                // A null symbol becomes empty, leaving a leading space; with "$" and Total 1234.5
                // the text is "$ 1,234.50", with separators following the current culture.
                var currencySymbol = CurrencySymbol ?? "";
                return $"{currencySymbol} {Total:N2}";
            }
        }

        public string RepresentativeName { get; }

        public bool ShouldShowCompanyName
        {
            get => _shouldShowCompanyName;
            set
            {
                if (_shouldShowCompanyName == value)
                {
                    return;
                }
                _shouldShowCompanyName = value;
                RaisePropertyChanged(nameof(ShouldShowCompanyName));
            }
        }

        public bool ShouldShowRepresentativeName
        {
            get => _shouldShowRepresentativeName;
            set
            {
                if (_shouldShowRepresentativeName == value)
                {
                    return;
                }
                _shouldShowRepresentativeName = value;
                RaisePropertyChanged(nameof(ShouldShowRepresentativeName));
            }
        }

        public bool ShouldShowPrice
        {
            get => _shouldShowPrice;
            set
            {
                if (_shouldShowPrice == value)
                {
                    return;
                }
                _shouldShowPrice = value;

                RaisePropertyChanged(nameof(ShouldShowPrice));
            }
        }

        public string DisplayDocumentNumbers
        {
            get => _displayDocumentNumbers;
            set
            {
                if (string.Equals(_displayDocumentNumbers, value))
                {
                    return;
                }
                _displayDocumentNumbers = value;
                RaisePropertyChanged(nameof(DisplayDocumentNumbers));
            }
        }

        public string Description
        {
            get => _description;
            set
            {
                if (string.Equals(_description, value))
                {
                    return;
                }
                _description = value;
                RaisePropertyChanged(nameof(Description));
            }
        }

        public string OrderSplitGroup
        {
            get => _orderSplitGroup;
            set
            {
                if (string.Equals(_orderSplitGroup, value))
                {
                    return;
                }
                _orderSplitGroup = value;
                RaisePropertyChanged(nameof(OrderSplitGroup));
            }
        }

        public bool IsDocumentPriceVisible
        {
            get => _documentPriceVisible;
            // Only this class and subclasses may change price visibility; the constructor sets it
            // once from the business-mode rule.
            protected set
            {
                if (_documentPriceVisible == value)
                {
                    return;
                }
                _documentPriceVisible = value;
                RaisePropertyChanged(nameof(IsDocumentPriceVisible));
            }
        }

        public HistoryRewardItemViewModel(
            WpOrder order,
            string representativeName,
            string statusColor,
            string firstAnnotation,
            string secondAnnotation,
            bool shouldShowCompanyName,
            string defaultCurrencySymbol = "",
            bool isDocumentPriceVisible = true)
        {
            // order must not be null: the lines below dereference it directly.
            Order = order;

            Id = order.Id;
            Date = order.GetDocumentDate();
            Description = order.Description;
            Total = order.GetTotal();
            // The order's own symbol wins even if it is empty; the default is used only when the
            // order's symbol is null.
            CurrencySymbol = order.CurrencySymbol ?? defaultCurrencySymbol;
            OrderSplitGroup = order.OrderSplitGroup;
            DisplayDocumentNumbers = order.GetDisplayDocumentNumbers(true);
            RepresentativeName = representativeName;
            ShouldShowCompanyName = shouldShowCompanyName;
            StatusColor = statusColor;
            FirstAnnotation = firstAnnotation;
            SecondAnnotation = secondAnnotation;
            // Company name comes from the order's billing address first; the user's billing
            // address is used only when that is null or empty.
            var billingCompanyName = order.BillingAddress?.GetCompanyName();
            var shippingCompanyName = order.User?.BillingAddress?.GetCompanyName();
            CompanyName = string.IsNullOrEmpty(billingCompanyName) ? shippingCompanyName : billingCompanyName;
            StatusSlug = order.StatusSlug;
            // Pending orders show the PendingOrder resource text; otherwise the order's status is
            // used, and if that is null or empty the next line falls back to a default derived
            // from the order.
            Status = order.IsPendingOrder ? AppResource.PendingOrder : order.Status;
            Status = string.IsNullOrEmpty(Status) ? WpOrderStatuses.GetDefaultStatusFromOrder(order) : Status;
            IsExpired = order.IsCouponExpired;
            IsRedeemed = order.IsCouponRedeemed;
            IsUsed = order.IsCouponUsed;

            // && binds tighter than ||, so this reads IsDirectB2C || (IsB2B &&
            // isDocumentPriceVisible && no redeemed coupon): direct B2C always shows the price,
            // B2B only when the caller allows it and no coupon was redeemed.
            IsDocumentPriceVisible = IsDirectB2C || IsB2B && isDocumentPriceVisible && order.RedeemedCoupon == null;

            // Status and the coupon flags are get-only values set above without notifications, so
            // they are announced here once construction is done.
            UpdateUi();
        }

        #region Methods

        private void UpdateUi()
        {
            RaisePropertyChanged(() => IsExpired);
            RaisePropertyChanged(() => IsRedeemed);
            RaisePropertyChanged(() => IsUsed);
            RaisePropertyChanged(() => Status);
        }

        /// <summary>
        /// Rows sort by the order's document date taken at construction.
        /// </summary>
        public override DateTime GetDateForSorting() => Date;

        /// <summary>
        /// Reads the id from the order again; it equals Id, since Id is copied from the same order.
        /// </summary>
        public override int GetId() => Order.Id;

        #endregion Methods
    }
}
