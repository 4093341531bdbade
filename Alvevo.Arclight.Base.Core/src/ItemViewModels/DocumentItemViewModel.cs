/*
 * Holds the display state of one payment document row inside a payment details screen. Plain
 * setters store a value and then raise change notifications both for it and for every computed
 * property that reads it, so bindings on derived amounts and flags refresh without being set
 * directly. Amounts flow from DocumentTotal, OutstandingAmount, the early-payment percentage,
 * DiscountedAmount and KnockedOffAmount into the computed paid, discounted and visibility values.
 * Several flags read the parent PaymentDetailsViewModel's StatusSlug and CanConfirm, so
 * ParentViewModel has to be assigned before those flags are evaluated. Selection is handed to the
 * parent through SelectCommand.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels;
using Humanizer;
using MvvmCross.ViewModels;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class DocumentItemViewModel : BaseItemViewModel
    {
        #region Properties

        private bool _canSelect;

        public bool CanSelect
        {
            get => _canSelect;
            set
            {
                if (_canSelect == value) return;
                _canSelect = value;
                RaisePropertyChanged(() => CanSelect);
            }
        }

        private bool _isEnabled;

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (_isEnabled == value) return;
                _isEnabled = value;
                RaisePropertyChanged(() => IsEnabled);
            }
        }

        /// <summary>
        /// True unless the document has an early-payment discount and the outstanding amount equals
        /// exactly the discount share of the total. For example, a total of 1000 at 2% gives 1000 *
        /// (2 / 100) = 20, so an outstanding amount of 20 hides the row, while 19.99 or 980 keeps
        /// it visible.
        /// </summary>
        public bool IsVisible => !HasEarlyPaymentDiscount
                                 || DocumentTotal * (EarlyPaymentDiscountPercentage / 100) != OutstandingAmount;

        private DateTime? _paymentDate;

        public DateTime? PaymentDate
        {
            get => _paymentDate;
            set
            {
                // Comparing through the nullable's Equals treats null-to-null as unchanged while
                // still detecting a change between null and a date.
                if (PaymentDate.Equals(value)) return;
                _paymentDate = value;
                // HasPaymentDate is computed from PaymentDate, so it is notified together with it.
                RaisePropertyChanged(() => HasPaymentDate);
                RaisePropertyChanged(() => PaymentDate);
            }
        }

        private string _chequeNumber;

        public string ChequeNumber
        {
            get => _chequeNumber;
            set
            {
                // Ordinal comparison is case-sensitive, so a number that differs only in letter
                // case counts as a change and raises notifications. The other string setters here
                // compare the same way.
                if (string.Equals(_chequeNumber, value, StringComparison.Ordinal)) return;
                _chequeNumber = value;
                RaisePropertyChanged(() => HasChequeNumber);
                RaisePropertyChanged(() => ChequeNumber);
            }
        }

        private string _currencySymbol;

        public string CurrencySymbol
        {
            get => _currencySymbol;
            set
            {
                if (string.Equals(_currencySymbol, value, StringComparison.Ordinal)) return;
                _currencySymbol = value;
                RaisePropertyChanged(() => CurrencySymbol);
            }
        }

        private DateTime _date;

        public DateTime Date
        {
            get => _date;
            set
            {
                if (_date == value) return;
                _date = value;
                RaisePropertyChanged(() => Date);
            }
        }

        private string _documentNumber;

        public string DocumentNumber
        {
            get => _documentNumber;
            set
            {
                if (string.Equals(_documentNumber, value, StringComparison.Ordinal)) return;
                _documentNumber = value;
                RaisePropertyChanged(() => DocumentNumber);
            }
        }

        private string _externalDocumentNumber;

        public string ExternalDocumentNumber
        {
            get => _externalDocumentNumber;
            set
            {
                if (string.Equals(_externalDocumentNumber, value, StringComparison.Ordinal)) return;
                _externalDocumentNumber = value;
                RaisePropertyChanged(() => ExternalDocumentNumber);
            }
        }

        private DateTime _dueDate;

        public DateTime DueDate
        {
            get => _dueDate;
            set
            {
                if (_dueDate == value) return;
                _dueDate = value;
                // OverdueDocumentDays and OverdueDaysDisplay are both computed from DueDate, so
                // they are notified before DueDate itself.
                RaisePropertyChanged(() => OverdueDocumentDays);
                RaisePropertyChanged(() => OverdueDaysDisplay);
                RaisePropertyChanged(() => DueDate);
            }
        }

        private DateTime? _valueDate;

        public DateTime? ValueDate
        {
            get => _valueDate;
            set
            {
                if (ValueDate.Equals(value)) return;
                _valueDate = value;
                RaisePropertyChanged(() => HasValueDate);
                RaisePropertyChanged(() => ValueDate);
            }
        }

        public bool HasValueDate => ValueDate.HasValue;

        public bool HasPaymentDate => PaymentDate.HasValue;

        /// <summary>
        /// A cheque number made only of whitespace counts as no cheque number.
        /// </summary>
        public bool HasChequeNumber => !string.IsNullOrWhiteSpace(ChequeNumber);

        private bool _hasCompleteData;

        /// <summary>
        /// Acts as a gate for IsOutstanding and IsNotOutstanding: while it is false both read false
        /// whatever the amounts are, so flipping it has to refresh them.
        /// </summary>
        public bool HasCompleteData
        {
            get => _hasCompleteData;
            set
            {
                if (_hasCompleteData == value) return;
                _hasCompleteData = value;
                RaisePropertyChanged(() => IsNotOutstanding);
                RaisePropertyChanged(() => IsNotOutstandinOrPendingApproval);
                RaisePropertyChanged(() => IsOutstanding);
                RaisePropertyChanged(() => HasCompleteData);
                RaisePropertyChanged(() => IsOutstanding);
                RaisePropertyChanged(() => IsNotOutstanding);
            }
        }

        public bool HasProofOfPaymentImageFile => ProofOfPaymentImageFile != null;

        /// <summary>
        /// A URL of only whitespace counts as absent.
        /// </summary>
        public bool HasProofOfPaymentImageUrl => !string.IsNullOrWhiteSpace(ProofOfPaymentImageUrl);

        /// <summary>
        /// Either a picked image file or a non-blank image URL counts as proof, so both setters
        /// below notify this flag.
        /// </summary>
        public bool HasProofOfPayment => HasProofOfPaymentImageFile || HasProofOfPaymentImageUrl;

        private bool _isNewPayment;

        public bool IsNewPayment
        {
            get => _isNewPayment;
            set
            {
                if (_isNewPayment == value) return;
                _isNewPayment = value;
                RaisePropertyChanged(() => IsNewPayment);
            }
        }

        /// <summary>
        /// With complete data, an outstanding amount of exactly 0 gives true here. A negative
        /// amount makes both this flag and IsOutstanding false.
        /// </summary>
        public bool IsNotOutstanding => HasCompleteData && OutstandingAmount == decimal.Zero;

        public bool IsOutstanding => HasCompleteData && OutstandingAmount > decimal.Zero;

        /// <summary>
        /// True only when nothing is outstanding, the parent's status slug is not exactly
        /// "payment-to-appro" by ordinal comparison, and the parent cannot confirm. It dereferences
        /// ParentViewModel, so the parent must be set before bindings read it.
        /// </summary>
        public bool IsNotOutstandinOrPendingApproval => IsNotOutstanding &&
                                                        !ParentViewModel.StatusSlug.Equals(
                                                            "payment-to-appro",
                                                            StringComparison.Ordinal) && !ParentViewModel.CanConfirm;

        private bool _isAgentCodeVisible;

        public bool IsAgentCodeVisible
        {
            get => _isAgentCodeVisible;
            set
            {
                if (_isAgentCodeVisible == value) return;
                _isAgentCodeVisible = value;
                RaisePropertyChanged(() => IsAgentCodeVisible);
            }
        }

        private bool _isOverdue;

        public bool IsOverdue
        {
            get => _isOverdue;
            set
            {
                if (_isOverdue == value) return;
                _isOverdue = value;
                RaisePropertyChanged(() => IsOverdue);
            }
        }

        private bool _isSelected;

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value) return;
                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }

        private decimal _knockedOffAmount;

        public decimal KnockedOffAmount
        {
            get => _knockedOffAmount;
            set
            {
                // decimal.Equals compares numeric value, so setting 1.00 over 1.0 counts as
                // unchanged and raises nothing.
                if (decimal.Equals(_knockedOffAmount, value)) return;
                _knockedOffAmount = value;
                RaisePropertyChanged(() => TotalAmountDiscountedAfterKnockOff);
                RaisePropertyChanged(() => KnockedOffAmount);
            }
        }

        private WpOrder _order;

        /// <summary>
        /// IsPendingPaymentApproval and IsProformaInvoice are read from the order, so replacing it
        /// refreshes both.
        /// </summary>
        public WpOrder Order
        {
            get => _order;
            set
            {
                if (Equals(_order, value)) return;
                _order = value;
                RaisePropertyChanged(() => IsPendingPaymentApproval);
                RaisePropertyChanged(() => IsProformaInvoice);
                RaisePropertyChanged(() => Order);
            }
        }

        private decimal _pendingPaymentApprovalAmount;

        public decimal PendingPaymentApprovalAmount
        {
            get => _pendingPaymentApprovalAmount;
            set
            {
                if (decimal.Equals(_pendingPaymentApprovalAmount, value)) return;
                _pendingPaymentApprovalAmount = value;
                RaisePropertyChanged(() => PendingPaymentApprovalAmount);
            }
        }

        private decimal _outstandingAmount;

        public decimal OutstandingAmount
        {
            get => _outstandingAmount;
            set
            {
                // Nearly every computed amount and flag reads the outstanding amount, so each of
                // those is notified here before the property itself.
                if (decimal.Equals(_outstandingAmount, value)) return;
                _outstandingAmount = value;
                RaisePropertyChanged(() => IsVisible);
                RaisePropertyChanged(() => IsNotOutstanding);
                RaisePropertyChanged(() => IsNotOutstandinOrPendingApproval);
                RaisePropertyChanged(() => IsOutstanding);
                RaisePropertyChanged(() => PaidAmount);
                RaisePropertyChanged(() => DiscountedOutstandingAmount);
                RaisePropertyChanged(() => TotalAmountDiscountedAfterKnockOff);
                RaisePropertyChanged(() => OutstandingAmount);
            }
        }

        private PaymentDetailsViewModel _parentViewModel;

        public PaymentDetailsViewModel ParentViewModel
        {
            get => _parentViewModel;
            set
            {
                if (Equals(_parentViewModel, value)) return;
                _parentViewModel = value;
                // Besides the flags that read the parent, the command is notified because its
                // getter builds a new Command around the current parent's method.
                RaisePropertyChanged(() => IsNotOutstandinOrPendingApproval);
                RaisePropertyChanged(() => IsApprovalRequired);
                RaisePropertyChanged(() => ShowProofOfPaymentImageCommand);
                RaisePropertyChanged(() => ParentViewModel);
            }
        }

        private IPaymentMethod _paymentMethod;

        public IPaymentMethod PaymentMethod
        {
            get => _paymentMethod;
            set
            {
                if (Equals(_paymentMethod, value)) return;
                _paymentMethod = value;
                // IsApprovalRequired asks the payment method, so a new method refreshes it.
                RaisePropertyChanged(() => IsApprovalRequired);
                RaisePropertyChanged(() => PaymentMethod);
            }
        }

        private bool _isCreditNoteApprovalRequired;

        public bool IsCreditNoteApprovalRequired
        {
            get => _isCreditNoteApprovalRequired;
            set
            {
                if (_isCreditNoteApprovalRequired == value) return;
                _isCreditNoteApprovalRequired = value;
                RaisePropertyChanged(() => IsApprovalRequired);
                RaisePropertyChanged(() => IsCreditNoteApprovalRequired);
            }
        }

        /// <summary>
        /// Approval is needed when the payment method reports it (a null method counts as not
        /// required) or the credit-note flag is set, and in either case only while the parent's
        /// status slug is exactly "payment-to-appro". For example, a credit note needing approval
        /// under any other status gives false.
        /// </summary>
        public bool IsApprovalRequired => ((PaymentMethod?.IsApprovalRequired() ?? false) ||
                                           IsCreditNoteApprovalRequired) &&
                                          ParentViewModel.StatusSlug.Equals("payment-to-appro",
                                              StringComparison.Ordinal);

        /// <summary>
        /// A null order reads as not pending.
        /// </summary>
        public bool IsPendingPaymentApproval => Order?.IsPendingPaymentApproval ?? false;

        private string _paymentMethodName;

        public string PaymentMethodName
        {
            get => _paymentMethodName;
            set
            {
                if (string.Equals(_paymentMethodName, value, StringComparison.Ordinal)) return;
                _paymentMethodName = value;
                RaisePropertyChanged(() => PaymentMethodName);
            }
        }

        private string _paymentMethodSlug;

        public string PaymentMethodSlug
        {
            get => _paymentMethodSlug;
            set
            {
                if (string.Equals(_paymentMethodSlug, value, StringComparison.Ordinal)) return;
                _paymentMethodSlug = value;
                RaisePropertyChanged(() => PaymentMethodSlug);
            }
        }

        private string _svgIconPath;

        public string SvgIconPath
        {
            get => _svgIconPath;
            set
            {
                if (string.Equals(_svgIconPath, value, StringComparison.Ordinal)) return;
                _svgIconPath = value;
                RaisePropertyChanged(() => SvgIconPath);
            }
        }

        private MediaFile _proofOfPaymentImageFile;

        public MediaFile ProofOfPaymentImageFile
        {
            get => _proofOfPaymentImageFile;
            set
            {
                if (Equals(_proofOfPaymentImageFile, value)) return;
                _proofOfPaymentImageFile = value;
                RaisePropertyChanged(() => HasProofOfPaymentImageFile);
                RaisePropertyChanged(() => HasProofOfPayment);
                RaisePropertyChanged(() => ProofOfPaymentImageFile);
            }
        }

        private string _proofOfPaymentImageUrl;

        public string ProofOfPaymentImageUrl
        {
            get => _proofOfPaymentImageUrl;
            set
            {
                if (string.Equals(_proofOfPaymentImageUrl, value, StringComparison.Ordinal)) return;
                _proofOfPaymentImageUrl = value;
                RaisePropertyChanged(() => HasProofOfPaymentImageUrl);
                RaisePropertyChanged(() => HasProofOfPayment);
                RaisePropertyChanged(() => ProofOfPaymentImageUrl);
            }
        }

        private string _documentDescription;

        public string DocumentDescription
        {
            get => _documentDescription;
            set
            {
                if (string.Equals(_documentDescription, value, StringComparison.Ordinal)) return;
                _documentDescription = value;
                RaisePropertyChanged(() => IsDocumentDescriptionVisible);
                RaisePropertyChanged(() => DocumentDescription);
            }
        }

        /// <summary>
        /// Only null or empty hides the description; a whitespace-only description still shows.
        /// </summary>
        public bool IsDocumentDescriptionVisible => !string.IsNullOrEmpty(DocumentDescription);

        private decimal _earlyPaymentDiscountPercentage;

        public decimal EarlyPaymentDiscountPercentage
        {
            get => _earlyPaymentDiscountPercentage;
            set
            {
                if (decimal.Equals(_earlyPaymentDiscountPercentage, value)) return;
                _earlyPaymentDiscountPercentage = value;
                RaisePropertyChanged(() => IsVisible);
                RaisePropertyChanged(() => DiscountedOutstandingAmount);
                RaisePropertyChanged(() => EarlyPaymentDiscountString);
                RaisePropertyChanged(() => HasEarlyPaymentDiscount);
                RaisePropertyChanged(() => EarlyPaymentDiscountPercentage);
            }
        }

        private decimal _documentTotal;

        public decimal DocumentTotal
        {
            get => _documentTotal;
            set
            {
                if (decimal.Equals(_documentTotal, value)) return;
                _documentTotal = value;
                RaisePropertyChanged(() => IsVisible);
                RaisePropertyChanged(() => PaidAmount);
                RaisePropertyChanged(() => DiscountedOutstandingAmount);
                RaisePropertyChanged(() => DocumentTotal);
            }
        }

        /// <summary>
        /// For example, a total of 1000 with 300 still outstanding gives 700 paid.
        /// </summary>
        public decimal PaidAmount => DocumentTotal - OutstandingAmount;

        public decimal DiscountedOutstandingAmount
        {
            get
            {
                // Without a discount the outstanding amount is used unchanged.
                if (!HasEarlyPaymentDiscount) return OutstandingAmount;
                // Applies the discount to the whole total and subtracts what has already been
                // paid. For example, total 1000 at 2% with 300 outstanding: paid is 700,
                // discounted total is 1000 * 0.98 = 980, and the result is 980 - 700 = 280.
                return (DocumentTotal * ((100 - EarlyPaymentDiscountPercentage) / 100)) - PaidAmount;
            }
        }

        public string EarlyPaymentDiscountString
        {
            get
            {
                // The negated comparison returns empty for both zero and negative percentages.
                if (!(EarlyPaymentDiscountPercentage > decimal.Zero)) return string.Empty;
                // The decimal keeps its scale and the current culture's formatting, so 2.5 prints
                // as "- 2.5%" and 5.00 prints as "- 5.00%".
                return $"- {EarlyPaymentDiscountPercentage}%";
            }
        }

        private decimal _discountedAmount;

        public decimal DiscountedAmount
        {
            get => _discountedAmount;
            set
            {
                if (decimal.Equals(_discountedAmount, value)) return;
                _discountedAmount = value;
                RaisePropertyChanged(() => TotalAmountDiscountedAfterKnockOff);
                RaisePropertyChanged(() => DiscountedAmount);
            }
        }

        /// <summary>
        /// Reports the discount only when the discount plus the knocked-off amount exactly cover
        /// what is outstanding. For example, with 300 outstanding, a discount of 20 and 280 knocked
        /// off give 20, while 250 knocked off gives 0.
        /// </summary>
        public decimal TotalAmountDiscountedAfterKnockOff =>
            DiscountedAmount + KnockedOffAmount == OutstandingAmount ? DiscountedAmount : decimal.Zero;

        /// <summary>
        /// Only a positive percentage counts as a discount, which matches the check in
        /// EarlyPaymentDiscountString.
        /// </summary>
        public bool HasEarlyPaymentDiscount => EarlyPaymentDiscountPercentage > decimal.Zero;

        /// <summary>
        /// Whole days from the due date to today, with both dates stripped of their time. A
        /// document due ten days ago gives 10, and one due in three days gives -3.
        /// </summary>
        public int OverdueDocumentDays => (DateTime.Today.Date - DueDate.Date).Days;

        /// <summary>
        /// Humanizer's ToQuantity puts the count before the resource word, keeping the word
        /// singular for 1 and pluralising it for other counts.
        /// </summary>
        public string OverdueDaysDisplay => AppResource.Day.ToQuantity(OverdueDocumentDays);

        private bool _isHaveDocument;

        public bool IsHaveDocument
        {
            get => _isHaveDocument;
            set
            {
                if (_isHaveDocument == value) return;
                _isHaveDocument = value;
                RaisePropertyChanged(() => IsHaveDocument);
            }
        }

        private string _displayDocumentDetails;
        public string DisplayDocumentDetails 
        {
            get => _displayDocumentDetails;
            set
            {
                if (string.Equals(_displayDocumentDetails, value, StringComparison.Ordinal)) return;
                _displayDocumentDetails = value;
                RaisePropertyChanged(() => HasDisplayDocumentDetails);
                RaisePropertyChanged(() => DisplayDocumentDetails);
            }
        }

        /// <summary>
        /// Reads the backing field directly and is true for any non-empty text, whitespace
        /// included.
        /// </summary>
        public bool HasDisplayDocumentDetails => !_displayDocumentDetails.IsNullOrEmpty();

        /// <summary>
        /// True when the order's status slug contains "proforma-invoice" anywhere. A null order
        /// reads as false.
        /// </summary>
        public bool IsProformaInvoice => Order?.StatusSlug.Contains("proforma-invoice") ?? false;

        #endregion Properties

        #region Commands

        /// <summary>
        /// Each read creates a new Command whose action awaits SelectAsync, so the parent check
        /// happens at execution time, not when the binding is made.
        /// </summary>
        public ICommand SelectCommand =>
            new Command(async () => await SelectAsync());

        /// <summary>
        /// The getter binds to the method of whichever parent is current when it is read, and it
        /// dereferences ParentViewModel, so the parent must be assigned first.
        /// </summary>
        public ICommand ShowProofOfPaymentImageCommand =>
            new Command(ParentViewModel.ShowProofOfPaymentImage);

        #endregion Commands

        #region Methods

        /// <summary>
        /// Does nothing when no parent is attached. Otherwise it passes this row to the parent's
        /// SelectItemAsync.
        /// </summary>
        private async System.Threading.Tasks.Task SelectAsync()
        {
            if (ParentViewModel == null) return;
            await ParentViewModel.SelectItemAsync(this);
        }

        #endregion Methods
    }
}
