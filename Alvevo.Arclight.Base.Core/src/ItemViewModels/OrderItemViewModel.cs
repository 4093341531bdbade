/*
 * Holds one order row for order lists as bindable properties. Each setter skips equal values and
 * otherwise raises change notifications through the base class. The static FromWpOrder factory
 * builds an item from a WpOrder and sets every property in one object initializer, including
 * visibility flags derived from whether the row is a history item and whether the app is B2B.
 * StatusSlug drives several computed flags. Reading DocumentTypeString also assigns DocumentType,
 * which in turn changes DocumentTypeIndicatorColor. PrintAsync sends the stored Order to a
 * printing service resolved from the MvvmCross container.
 */
using System.Collections.Generic;
using System.Linq;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class OrderItemViewModel : BaseItemViewModel
    {
        private string _firstAnnotation;

        public string FirstAnnotation
        {
            get => _firstAnnotation;
            set
            {
                // The static string.Equals compares ordinally and accepts nulls, so null to null
                // is treated as no change and raises nothing.
                if (string.Equals(_firstAnnotation, value))
                    return;

                _firstAnnotation = value;
                RaisePropertyChanged(() => FirstAnnotation);
            }
        }

        private string _secondAnnotation;

        public string SecondAnnotation
        {
            get => _secondAnnotation;
            set
            {
                if (string.Equals(_secondAnnotation, value))
                    return;

                _secondAnnotation = value;
                RaisePropertyChanged(() => SecondAnnotation);
            }
        }

        private string _companyName;

        public string CompanyName
        {
            get => _companyName;
            set
            {
                if (string.Equals(_companyName, value))
                    return;

                _companyName = value;
                RaisePropertyChanged(() => CompanyName);
            }
        }

        private string _currencySymbol;

        public string CurrencySymbol
        {
            get => _currencySymbol;
            set
            {
                if (string.Equals(_currencySymbol, value))
                    return;

                _currencySymbol = value;
                RaisePropertyChanged(() => CurrencySymbol);
            }
        }

        private System.DateTime _date;

        public System.DateTime Date
        {
            get => _date;
            set
            {
                // DateTime equality compares ticks only, so two values with the same instant but
                // different Kind count as equal and do not notify.
                if (System.DateTime.Equals(_date, value))
                    return;

                _date = value;
                RaisePropertyChanged(() => Date);
            }
        }

        private int _id;

        public int Id
        {
            get => _id;
            set
            {
                if (_id == value)
                    return;

                _id = value;
                RaisePropertyChanged(() => Id);
            }
        }

        private string _status;

        public string Status
        {
            get => _status;
            set
            {
                if (string.Equals(_status, value))
                    return;

                _status = value;
                RaisePropertyChanged(() => Status);
            }
        }

        private string _statusSlug;

        public string StatusSlug
        {
            get => _statusSlug;
            set
            {
                // The three computed properties raised below all read StatusSlug, so bindings to
                // them only refresh because this setter raises them; a new property derived from
                // StatusSlug must be added here too.
                if (string.Equals(_statusSlug, value))
                    return;

                _statusSlug = value;
                RaisePropertyChanged(() => IsPaymentDetailsRelated);
                RaisePropertyChanged(() => IsOrderNeedsApproval);
                RaisePropertyChanged(() => DocumentTypeString);
                RaisePropertyChanged(() => StatusSlug);
            }
        }

        private string _statusColor;

        public string StatusColor
        {
            get => _statusColor;
            set
            {
                if (string.Equals(_statusColor, value))
                    return;

                _statusColor = value;
                RaisePropertyChanged(() => StatusColor);
            }
        }

        private decimal _total;

        public decimal Total
        {
            get => _total;
            set
            {
                // decimal.Equals compares numeric value, so 1.0m and 1.00m count as equal even
                // though their scale differs.
                if (decimal.Equals(_total, value))
                    return;

                _total = value;
                RaisePropertyChanged(() => Total);
            }
        }

        private string _representativeName;

        public string RepresentativeName
        {
            get => _representativeName;
            set
            {
                if (string.Equals(_representativeName, value))
                    return;

                _representativeName = value;
                RaisePropertyChanged(() => RepresentativeName);
            }
        }

        private bool _shouldShowCompanyName;

        public bool ShouldShowCompanyName
        {
            get => _shouldShowCompanyName;
            set
            {
                if (_shouldShowCompanyName == value)
                    return;

                _shouldShowCompanyName = value;
                RaisePropertyChanged(() => ShouldShowCompanyName);
            }
        }

        private bool _shouldShowRepresentativeName;

        public bool ShouldShowRepresentativeName
        {
            get => _shouldShowRepresentativeName;
            set
            {
                if (_shouldShowRepresentativeName == value)
                    return;

                _shouldShowRepresentativeName = value;
                RaisePropertyChanged(() => ShouldShowRepresentativeName);
            }
        }

        private WpOrder _order;

        public WpOrder Order
        {
            get => _order;
            set
            {
                // Object.Equals returns true when both are null or when the old order's Equals
                // says so, so re-assigning an equal order raises nothing.
                if (System.Object.Equals(_order, value))
                    return;

                _order = value;
                RaisePropertyChanged(() => Order);
            }
        }

        /// <summary>
        /// True when the slug appears in the shared set of payment and loan-payment status slugs
        /// kept by WpOrderStatuses.
        /// </summary>
        public bool IsPaymentDetailsRelated => WpOrderStatuses.PaymentAndLoanPaymentStatusSlugs.Contains(StatusSlug);

        /// <summary>
        /// Exact, case-sensitive comparison against a single slug; a null or differently cased slug
        /// gives false.
        /// </summary>
        public bool IsOrderNeedsApproval => this.StatusSlug == "request-for-approval";


        private string _displayDocumentNumbers;

        public string DisplayDocumentNumbers
        {
            get => _displayDocumentNumbers;
            set
            {
                if (string.Equals(_displayDocumentNumbers, value))
                    return;

                _displayDocumentNumbers = value;
                RaisePropertyChanged(() => DisplayDocumentNumbers);
            }
        }

        private string _description;

        public string Description
        {
            get => _description;
            set
            {
                if (string.Equals(_description, value))
                    return;

                _description = value;
                // HasDescription is derived from Description, so it is raised whenever Description
                // changes.
                RaisePropertyChanged(() => HasDescription);
                RaisePropertyChanged(() => Description);
            }
        }

        /// <summary>
        /// Whitespace-only descriptions count as absent here, while HasOrderSplitGroup uses
        /// IsNullOrEmpty, so a whitespace-only split group still counts as present.
        /// </summary>
        public bool HasDescription => !string.IsNullOrWhiteSpace(Description);
        public bool HasOrderSplitGroup => !string.IsNullOrEmpty(OrderSplitGroup);

        private string _orderSplitGroup;

        public string OrderSplitGroup
        {
            get { return _orderSplitGroup; }
            set
            {
                if (string.Equals(_orderSplitGroup, value))
                    return;

                _orderSplitGroup = value;
                RaisePropertyChanged(() => HasOrderSplitGroup);
                RaisePropertyChanged(() => OrderSplitGroup);
            }
        }

        /// <summary>
        /// Prints this order as a B2B order for the session's supplier on the connected printer;
        /// true when it was printed.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> PrintAsync()
        {
            // Both services are resolved from the container on each call rather than injected,
            // because items are built by the static factory; Order must already be set, since it
            // is what gets printed.
            var printing = MvvmCross.Mvx.IoCProvider.Resolve<Services.IPrintingService>();
            var supplier = MvvmCross.Mvx.IoCProvider.Resolve<Services.ISessionService>().Supplier;
            return await printing.PrintB2bOrderAsync(Order, supplier);
        }

        /// <summary>
        /// Builds a fully populated item; for example, with isHistoryItem true and isB2B false, the
        /// document indicator is shown, the document price is hidden and the selection button is
        /// hidden, while the representative name is shown only if one was found.
        /// </summary>
        public static OrderItemViewModel FromWpOrder(
            WpOrder order,
            bool shouldShowCompanyName,
            IList<WpUser> representatives,
            bool isHistoryItem,
            string defaultCurrencySymbol,
            bool isB2B)
        {
            // The company name comes from the order's billing address first and falls back to the
            // customer's billing address; it stays null or empty when neither yields a name.
            var companyName = order.BillingAddress?.GetCompanyName();
            if (string.IsNullOrEmpty(companyName))
            {
                companyName = order.User?.BillingAddress?.GetCompanyName();
            }

            // Pending orders show the localized pending text instead of the raw status string.
            var status = order.IsPendingOrder ? AppResource.PendingOrder : order.Status;

            // Yields an empty string when the order has no user, the user has no representative
            // id, no representative in the list matches, or the match has no full name;
            // representatives is only read when an id is present.
            var representativeName = order.User?.RepresentativeId == null
                ? string.Empty
                : representatives.FirstOrDefault(r => r.Id == order.User.RepresentativeId)?.GetFullName() ?? string.Empty;

            var item = new OrderItemViewModel
            {
                Order = order,
                CompanyName = companyName,
                CurrencySymbol = order.CurrencySymbol ?? defaultCurrencySymbol,
                Date = order.CreatedAt,
                Id = order.Id,
                Status = status,
                StatusSlug = order.StatusSlug,
                Total = order.GetTotal(),
                RepresentativeName = representativeName,
                ShouldShowCompanyName = shouldShowCompanyName,
                ShouldShowRepresentativeName = !string.IsNullOrEmpty(representativeName) && isHistoryItem,
                DisplayDocumentNumbers = order.GetDisplayDocumentNumbers(true),
                Description = order.Description,
                OrderSplitGroup = order.OrderSplitGroup,
                IsDocumentIndicatorVisible = isHistoryItem,
                IsDocumentPriceVisible = isB2B && isHistoryItem,
                IsSelectionButtonVisible = !isHistoryItem
            };

            return item;
        }

        /// <summary>
        /// Written as a side effect of reading DocumentTypeString, not from FromWpOrder.
        /// </summary>
        private DocumentTypeEnum _documentType;

        public DocumentTypeEnum DocumentType
        {
            get => _documentType;
            set
            {
                if (_documentType == value)
                    return;

                _documentType = value;
                // The indicator color is computed from DocumentType, so it is raised before
                // DocumentType itself.
                RaisePropertyChanged(() => DocumentTypeIndicatorColor);
                RaisePropertyChanged(() => DocumentType);
            }
        }

        /// <summary>
        /// Maps the three document slugs to localized labels and, as a side effect, sets
        /// DocumentType, which raises notifications for DocumentType and the indicator color. Any
        /// other slug returns an empty string and leaves DocumentType at its previous value.
        /// </summary>
        public string DocumentTypeString
        {
            get
            {
                switch (StatusSlug)
                {
                    case "transfer-note":
                        DocumentType = DocumentTypeEnum.TransferNote;
                        return AppResource.TransferNote;
                    case "purchase-order":
                        DocumentType = DocumentTypeEnum.PurchaseOrder;
                        return AppResource.PurchaseOrder;
                    case "return":
                        DocumentType = DocumentTypeEnum.Return;
                        return AppResource.Return;
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// The color follows DocumentType, so it only reflects the status after DocumentTypeString
        /// has been read; unknown types fall back to white.
        /// </summary>
        public Xamarin.Forms.Color DocumentTypeIndicatorColor
        {
            get
            {
                switch (DocumentType)
                {
                    case DocumentTypeEnum.TransferNote:
                        return ColorStyle.BlueBadgeColor;
                    case DocumentTypeEnum.PurchaseOrder:
                        return ColorStyle.YellowBadgeColor;
                    case DocumentTypeEnum.Return:
                        return ColorStyle.DangerColor;
                    default:
                        return ColorStyle.WhiteColor;
                }
            }
        }

        private bool _isSelected;

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                    return;

                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }

        private bool _isSelectionButtonVisible;

        public bool IsSelectionButtonVisible
        {
            get => _isSelectionButtonVisible;
            set
            {
                if (_isSelectionButtonVisible == value)
                    return;

                _isSelectionButtonVisible = value;
                RaisePropertyChanged(() => IsSelectionButtonVisible);
            }
        }

        private bool _isDocumentPriceVisible;

        public bool IsDocumentPriceVisible
        {
            get => _isDocumentPriceVisible;
            // The setter is private, so the value is set only inside this class; in the shown code
            // that happens in FromWpOrder, where it is true only for B2B history items.
            private set
            {
                if (_isDocumentPriceVisible == value)
                    return;

                _isDocumentPriceVisible = value;
                RaisePropertyChanged(() => IsDocumentPriceVisible);
            }
        }

        private bool _isDocumentIndicatorVisible;

        public bool IsDocumentIndicatorVisible
        {
            get => _isDocumentIndicatorVisible;
            set
            {
                if (_isDocumentIndicatorVisible == value)
                    return;

                _isDocumentIndicatorVisible = value;
                RaisePropertyChanged(() => IsDocumentIndicatorVisible);
            }
        }
    }
}
