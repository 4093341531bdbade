/*
 * Runs the payment screen for one customer, matching invoices and proforma invoices (the owe side)
 * against unapplied credit notes and new payments (the have side). Initialize shows cached
 * documents through UpdateDocumentItems, then refreshes them from the cloud and rebuilds. Every
 * rebuild or selection change ends in DocumentItemsChanged and DocumentItemSelectionChanged, which
 * recompute counts, totals, limit flags and the two summary rectangles. New payments come from the
 * payment method picker through HandlePaymentMethodSelectionAsync. GoToPaymentConfirmation knocks
 * the selected documents off against each other and builds a payment order for the details page.
 * UpdateSelectedUser must run first, because the loading methods read SelectedUser.User.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.StateSquid;

using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Buttons;
using MvvmCross.ViewModels;
using Plugin.Media.Abstractions;
using ReactiveUI;
using Humanizer;
using Alvevo.SharedLibrary.Utils;
using Alvevo.SharedLibrary.ExtensionMethods;

using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.MangoCredit;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using ItemTappedEventArgs = Syncfusion.ListView.XForms.ItemTappedEventArgs;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    /// <summary>
    /// Holds the screen state: two document collections, a filtered copy of each, and totals that
    /// are recomputed by explicit methods rather than bound to the lists. The injected services
    /// convert, sort, knock off and fetch documents, and this class decides when each runs and what
    /// the user may do next.
    /// </summary>
    public class PaymentViewModel : BaseViewModel<PaymentParameter>
    {
        private readonly IInvoicePaymentService _invoicePayment;
        private readonly IOrderRepository _orderRepository;
        private readonly IPaymentMethodFactory _paymentMethodFactory;
        private readonly IPostRepository _postRepository;
        private readonly IAgeingReportService _ageingReport;
        private readonly ISyncerRunRepository _syncerRunRepository;
        private readonly IPdfExecutor _pdfExecutor;
        private readonly IPaymentApprovalService _paymentApprovalService;
        private readonly IPaymentService _paymentService;
        /// <summary>
        /// Collects the reactive subscriptions made in ViewAppeared. UnsubscribeFromEvents disposes
        /// all of them at once, together with the MessagingCenter unsubscriptions.
        /// </summary>
        protected CompositeDisposable Subscriptions { get; } = new CompositeDisposable();

        #region Private variables backing properties
        
        private bool _canCreatePayments;
        private bool _canGoToPaymentConfirmation;
        private string _currencyCode;
        private string _currencySymbol;
        /// <summary>
        /// The filtered twin fields are separate collections, rebuilt by UpdateDocumentItems.
        /// ApplyFilters uses them as the source when it replaces the main lists.
        /// </summary>
        private ObservableCollection<DocumentItemViewModel> _haveDocumentItems = new ObservableCollection<DocumentItemViewModel>();
        private ObservableCollection<DocumentItemViewModel> _haveDocumentFilteredItems = new ObservableCollection<DocumentItemViewModel>();
        private bool _isBusy;
        private int _haveDocumentItemsCount;
        private int _oweDocumentItemsCount;
        private int _selectedHaveDocumentItemsCount;
        private int _selectedOweDocumentItemsCount;
        private ObservableCollection<DocumentItemViewModel> _oweDocumentItems = new ObservableCollection<DocumentItemViewModel>();
        private ObservableCollection<DocumentItemViewModel> _oweDocumentFilteredItems = new ObservableCollection<DocumentItemViewModel>();
        private bool _updateItemOnce;
        private ObservableCollection<BaseFilter> _filters = new ObservableCollection<BaseFilter>();
        private bool _isFilterTampered;
        private SelectedUserItemViewModel _selectedUser;
        private bool _shouldShowHaveDocuments;
        private bool _shouldShowOweDocuments;
        private bool _shouldShowLimitsAndTerms;
        private bool _isProformaInvoiceSelected;
        private bool _shouldShowInvalidCombinationPopup;
        private decimal _totalOutstandingAmount;
        private decimal _totalOverdueAmount;
        private decimal _totalSelectedOutstandingAmount;
        private decimal _totalSelectedDiscountedOutstandingAmount;
        private decimal _totalSavedAmount;
        private decimal _totalSelectedUnappliedAmount;
        private decimal _totalUnappliedAmount;
        private decimal _creditLimit;
        private string _defaultCreditTermsText;
        private decimal _overdueLimit;
        private bool _isCreditLimitViolated;
        private bool _isOverdueLimitViolated;
        private DateTime _lastSync;
        private PopupType _currentBottomPopup;
        private string _rightRectangleTitle;
        private string _leftRectangleTitle;
        private decimal _rightRectangleAmount;
        private decimal _leftRectangleAmount;
        private string _listHeaderText;
        #endregion

        /// <summary>
        /// Only stores the injected services. No data is loaded here; loading starts in Initialize.
        /// </summary>
        public PaymentViewModel(
            IInvoicePaymentService invoicePayment,
            IOrderRepository orderRepository,
            IPaymentMethodFactory paymentMethodFactory,
            IPostRepository postRepository,
            IAgeingReportService ageingReport,
            ISyncerRunRepository syncerRunRepository,
            IPdfExecutor pdfExecutor,
            IPaymentApprovalService paymentApprovalService,
            IPaymentService paymentService)
        {
            _invoicePayment = invoicePayment;
            _orderRepository = orderRepository;
            _paymentMethodFactory = paymentMethodFactory;
            _ageingReport = ageingReport;
            _postRepository = postRepository;
            _syncerRunRepository = syncerRunRepository;
            _pdfExecutor = pdfExecutor;
            _paymentApprovalService = paymentApprovalService;
            _paymentService = paymentService;
        }

        #region Public variables

        /// <summary>
        /// Both flags read the cloud payment settings on every get and raise no change notification
        /// of their own, so bindings see the current settings only when they re-read them.
        /// </summary>
        public bool IsPendingPaymentApprovalVisible => Settings.CloudSettings.SettingsPayment.ShowPendingApprovalDetails;

        public bool IsAgentCodeVisible => Settings.CloudSettings.SettingsPayment.EnableSalesRepVisibilityToggle;

        /// <summary>
        /// Set from the create_payments permission in Initialize. IsAddNewPaymentsButtonVisible
        /// depends on this value, so its change is raised as well.
        /// </summary>
        public bool CanCreatePayments
        {
            get => _canCreatePayments;
            set
            {
                if (_canCreatePayments == value)
                    return;

                _canCreatePayments = value;
                RaisePropertyChanged(() => IsAddNewPaymentsButtonVisible);
                RaisePropertyChanged(() => CanCreatePayments);
            }
        }

        /// <summary>
        /// Written only by DocumentItemSelectionChanged. Raising GoToPaymentConfirmationCommand
        /// makes bindings fetch a new command instance, because every command property builds a new
        /// Command on each read.
        /// </summary>
        public bool CanGoToPaymentConfirmation
        {
            get => _canGoToPaymentConfirmation;
            private set
            {
                if (_canGoToPaymentConfirmation == value)
                    return;

                _canGoToPaymentConfirmation = value;
                RaisePropertyChanged(() => GoToPaymentConfirmationCommand);
                RaisePropertyChanged(() => CanGoToPaymentConfirmation);
            }
        }

        /// <summary>
        /// Copied from settings by UpdateSelectedUser and passed into the payment order when
        /// confirming.
        /// </summary>
        public string CurrencyCode
        {
            get => _currencyCode;
            set
            {
                if (string.Equals(_currencyCode, value, StringComparison.Ordinal))
                    return;

                _currencyCode = value;
                RaisePropertyChanged(() => CurrencyCode);
            }
        }

        /// <summary>
        /// Used to format amounts and to build new payment items. The comparison is ordinal, so a
        /// symbol that differs only in case counts as a change.
        /// </summary>
        public string CurrencySymbol
        {
            get => _currencySymbol;
            private set
            {
                if (string.Equals(_currencySymbol, value, StringComparison.Ordinal))
                    return;

                _currencySymbol = value;
                RaisePropertyChanged(() => CurrencySymbol);
            }
        }

        /// <summary>
        /// Computed from the two selected counts, whose setters raise this name so the view
        /// refreshes.
        /// </summary>
        public bool HasSelectedDocumentItems => SelectedHaveDocumentItemsCount > 0 || SelectedOweDocumentItemsCount > 0;

        public bool HasDiscountedDocumentItems => TotalSavedAmount > 0;

        /// <summary>
        /// Usually replaced with a new collection rather than edited, for example in
        /// UpdateDocumentItems, ClearDocumentItems and ApplyFilters. Equals compares collection
        /// references here, so assigning a new collection with the same contents still raises
        /// notifications.
        /// </summary>
        public ObservableCollection<DocumentItemViewModel> HaveDocumentItems
        {
            get => _haveDocumentItems;
            private set
            {
                if (Equals(HaveDocumentItems, value))
                    return;

                _haveDocumentItems = value;
                RaisePropertyChanged(() => ApplyFiltersCommand);
                RaisePropertyChanged(() => HaveDocumentItems);
            }
        }

        public ObservableCollection<DocumentItemViewModel> HaveDocumentFilteredItems
        {
            get => _haveDocumentFilteredItems;
            private set
            {
                if (Equals(HaveDocumentFilteredItems, value))
                    return;

                _haveDocumentFilteredItems = value;
                RaisePropertyChanged(() => ApplyFiltersCommand);
                RaisePropertyChanged(() => HaveDocumentFilteredItems);
            }
        }

        /// <summary>
        /// The amount by which the selected have documents exceed the discounted total of the
        /// selected invoices, floored at zero. Example: selected credit notes of 500 against
        /// discounted selected invoices of 320 give 180, and NeededPaymentAmount then gives 0.
        /// </summary>
        public decimal ExceededPaymentAmount => Math.Max(TotalSelectedUnappliedAmount - TotalSelectedDiscountedOutstandingAmount, 0M);

        /// <summary>
        /// AddNewPaymentCommand's CanExecute reads IsBusy, so the command name is raised here to
        /// give bindings a new instance with the current state.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                if (_isBusy == value)
                    return;

                _isBusy = value;
                RaisePropertyChanged(() => AddNewPaymentCommand);
                RaisePropertyChanged(() => IsBusy);
            }
        }

        /// <summary>
        /// IsPaymentExceeded and IsPaymentNeeded are never both true. IsPaymentExceededOrNeeded is
        /// false only when the two selected totals are exactly equal, for example 320 against 320.
        /// </summary>
        public bool IsPaymentExceeded => TotalSelectedUnappliedAmount > TotalSelectedDiscountedOutstandingAmount;

        public bool IsPaymentExceededOrNeeded => IsPaymentExceeded || IsPaymentNeeded;

        public bool IsPaymentNeeded => TotalSelectedDiscountedOutstandingAmount > TotalSelectedUnappliedAmount;

        /// <summary>
        /// Mirror of ExceededPaymentAmount. Invoices of 1000 against credit notes of 300 give 700,
        /// which SelectPaymentMethodAsync passes to the picker as the suggested total.
        /// </summary>
        public decimal NeededPaymentAmount => Math.Max(TotalSelectedDiscountedOutstandingAmount - TotalSelectedUnappliedAmount, 0M);

        public int HaveDocumentItemsCount
        {
            get => _haveDocumentItemsCount;
            private set
            {
                if (_haveDocumentItemsCount == value)
                    return;

                _haveDocumentItemsCount = value;
                RaisePropertyChanged(() => HaveDocumentItemsCount);
            }
        }

        public int OweDocumentItemsCount
        {
            get => _oweDocumentItemsCount;
            private set
            {
                if (_oweDocumentItemsCount == value)
                    return;

                _oweDocumentItemsCount = value;
                RaisePropertyChanged(() => OweDocumentItemsCount);
            }
        }

        /// <summary>
        /// Setting either selected count raises HasSelectedDocumentItems again, since that value is
        /// computed from both counts.
        /// </summary>
        public int SelectedHaveDocumentItemsCount
        {
            get => _selectedHaveDocumentItemsCount;
            private set
            {
                if (_selectedHaveDocumentItemsCount == value)
                    return;

                _selectedHaveDocumentItemsCount = value;
                RaisePropertyChanged(() => HasSelectedDocumentItems);
                RaisePropertyChanged(() => SelectedHaveDocumentItemsCount);
            }
        }

        public int SelectedOweDocumentItemsCount
        {
            get => _selectedOweDocumentItemsCount;
            private set
            {
                if (_selectedOweDocumentItemsCount == value)
                    return;

                _selectedOweDocumentItemsCount = value;
                RaisePropertyChanged(() => HasSelectedDocumentItems);
                RaisePropertyChanged(() => SelectedOweDocumentItemsCount);
            }
        }

        public ObservableCollection<DocumentItemViewModel> OweDocumentItems
        {
            get => _oweDocumentItems;
            private set
            {
                if (Equals(OweDocumentItems, value))
                    return;

                _oweDocumentItems = value;
                RaisePropertyChanged(() => ApplyFiltersCommand);
                RaisePropertyChanged(() => OweDocumentItems);
            }
        }

        public ObservableCollection<DocumentItemViewModel> OweDocumentFilteredItems
        {
            get => _oweDocumentFilteredItems;
            private set
            {
                if (Equals(OweDocumentFilteredItems, value))
                    return;

                _oweDocumentFilteredItems = value;
                RaisePropertyChanged(() => ApplyFiltersCommand);
                RaisePropertyChanged(() => OweDocumentFilteredItems);
            }
        }

        private bool updateItemOnce
        {
            get => _updateItemOnce;
            set
            {
                if (_updateItemOnce == value)
                    return;

                _updateItemOnce = value;
                RaisePropertyChanged(() => updateItemOnce);
            }
        }

        /// <summary>
        /// Built by InitializePaymentFilter. ViewAppeared watches this property to derive
        /// IsFilterTampered.
        /// </summary>
        public ObservableCollection<BaseFilter> Filters
        {
            get => _filters;
            set
            {
                if (Equals(Filters, value))
                    return;

                _filters = value;
                RaisePropertyChanged(() => ApplyFiltersCommand);
                RaisePropertyChanged(() => Filters);
            }
        }

        /// <summary>
        /// True only when at least one filter reports IsTampered and the agent code toggle is
        /// enabled in settings. ApplyFilters uses it to decide whether agent codes are shown or
        /// hidden.
        /// </summary>
        public bool IsFilterTampered
        {
            get => _isFilterTampered;
            set
            {
                if (_isFilterTampered == value)
                    return;

                _isFilterTampered = value;
                RaisePropertyChanged(() => ApplyFiltersCommand);
                RaisePropertyChanged(() => IsFilterTampered);
            }
        }

        public SelectedUserItemViewModel SelectedUser
        {
            get => _selectedUser;
            set
            {
                if (Equals(_selectedUser, value))
                    return;

                _selectedUser = value;
                RaisePropertyChanged(() => SelectedUser);
            }
        }

        /// <summary>
        /// ShouldShowHaveDocuments and ShouldShowOweDocuments act as a tab pair. ShowHaveDocuments
        /// and ShowOweDocuments always set them to opposite values, and both setters raise both tab
        /// commands.
        /// </summary>
        public bool ShouldShowHaveDocuments
        {
            get => _shouldShowHaveDocuments;
            set
            {
                if (_shouldShowHaveDocuments == value)
                    return;

                _shouldShowHaveDocuments = value;
                RaisePropertyChanged(() => ShowHaveDocumentsCommand);
                RaisePropertyChanged(() => ShowOweDocumentsCommand);
                RaisePropertyChanged(() => ShouldShowHaveDocuments);
            }
        }

        public bool ShouldShowOweDocuments
        {
            get => _shouldShowOweDocuments;
            set
            {
                if (_shouldShowOweDocuments == value)
                    return;

                _shouldShowOweDocuments = value;
                RaisePropertyChanged(() => ShowHaveDocumentsCommand);
                RaisePropertyChanged(() => ShowOweDocumentsCommand);
                RaisePropertyChanged(() => ShouldShowOweDocuments);
            }
        }

        public bool ShouldShowLimitsAndTerms
        {
            get => _shouldShowLimitsAndTerms;
            set
            {
                if (_shouldShowLimitsAndTerms == value)
                    return;

                _shouldShowLimitsAndTerms = value;
                RaisePropertyChanged(() => ToggleLimitsAndTermsCommand);
                RaisePropertyChanged(() => ShouldShowLimitsAndTerms);
            }
        }

        /// <summary>
        /// Set by ProformaInvoiceSelectionChecking whenever at least one document on either side is
        /// selected.
        /// </summary>
        public bool IsProformaInvoiceSelected
        {
            get => _isProformaInvoiceSelected;
            set
            {
                if (_isProformaInvoiceSelected == value)
                    return;

                _isProformaInvoiceSelected = value;
                RaisePropertyChanged(() => IsProformaInvoiceSelected);
            }
        }

        /// <summary>
        /// Set by ProformaInvoiceSelectionChecking after it undoes a disallowed mix of selections.
        /// Cleared by DismissInvalidCombinationPopup.
        /// </summary>
        public bool ShouldShowInvalidCombinationPopup
        {
            get => _shouldShowInvalidCombinationPopup;
            set
            {
                if (_shouldShowInvalidCombinationPopup == value)
                    return;

                _shouldShowInvalidCombinationPopup = value;
                RaisePropertyChanged(() => ShouldShowInvalidCombinationPopup);
            }
        }

        public override string Title => AppResource.Payment;

        /// <summary>
        /// The sum of owe items whose status slug is not exactly proforma-invoice.
        /// DocumentItemsChanged compares it with CreditLimit to set IsCreditLimitViolated.
        /// </summary>
        public decimal TotalOutstandingAmount
        {
            get => _totalOutstandingAmount;
            set
            {
                if (_totalOutstandingAmount == value)
                    return;

                _totalOutstandingAmount = value;
                RaisePropertyChanged(() => TotalOutstandingAmount);
            }
        }

        /// <summary>
        /// Unlike the outstanding total, this includes overdue proforma invoices. It is compared
        /// with OverdueLimit.
        /// </summary>
        public decimal TotalOverdueAmount
        {
            get => _totalOverdueAmount;
            set
            {
                if (_totalOverdueAmount == value)
                    return;

                _totalOverdueAmount = value;
                RaisePropertyChanged(() => TotalOverdueAmount);
            }
        }

        /// <summary>
        /// The plain outstanding sum of the selected invoices, before any early payment discount.
        /// The discounted counterpart below drives the payment comparisons.
        /// </summary>
        private decimal TotalSelectedOutstandingAmount
        {
            get => _totalSelectedOutstandingAmount;
            set
            {
                if (_totalSelectedOutstandingAmount == value)
                    return;

                _totalSelectedOutstandingAmount = value;
                RaisePropertyChanged(() => TotalSelectedOutstandingAmount);
            }
        }

        /// <summary>
        /// Changing this value or TotalSelectedUnappliedAmount raises every derived payment figure,
        /// because those properties are computed from the pair and have no backing fields.
        /// </summary>
        private decimal TotalSelectedDiscountedOutstandingAmount
        {
            get => _totalSelectedDiscountedOutstandingAmount;
            set
            {
                if (_totalSelectedDiscountedOutstandingAmount == value)
                    return;

                _totalSelectedDiscountedOutstandingAmount = value;
                RaisePropertyChanged(() => ExceededPaymentAmount);
                RaisePropertyChanged(() => IsPaymentExceeded);
                RaisePropertyChanged(() => IsPaymentExceededOrNeeded);
                RaisePropertyChanged(() => IsPaymentNeeded);
                RaisePropertyChanged(() => NeededPaymentAmount);
                RaisePropertyChanged(() => TotalSelectedDiscountedOutstandingAmount);
            }
        }

        /// <summary>
        /// The sum of DiscountedAmount over the selected invoices, that is, outstanding minus
        /// discounted outstanding. Any positive value makes HasDiscountedDocumentItems true.
        /// </summary>
        public decimal TotalSavedAmount
        {
            get => _totalSavedAmount;
            private set
            {
                if (_totalSavedAmount == value)
                    return;

                _totalSavedAmount = value;
                RaisePropertyChanged(() => HasDiscountedDocumentItems);
                RaisePropertyChanged(() => TotalSavedAmount);
            }
        }

        private decimal TotalSelectedUnappliedAmount
        {
            get => _totalSelectedUnappliedAmount;
            set
            {
                if (_totalSelectedUnappliedAmount == value)
                    return;

                _totalSelectedUnappliedAmount = value;
                RaisePropertyChanged(() => ExceededPaymentAmount);
                RaisePropertyChanged(() => IsPaymentExceeded);
                RaisePropertyChanged(() => IsPaymentExceededOrNeeded);
                RaisePropertyChanged(() => IsPaymentNeeded);
                RaisePropertyChanged(() => NeededPaymentAmount);
                RaisePropertyChanged(() => TotalSelectedUnappliedAmount);
            }
        }

        /// <summary>
        /// The sum of every have item, including any new payment. It is shown in the right
        /// rectangle while nothing is selected.
        /// </summary>
        private decimal TotalUnappliedAmount
        {
            get => _totalUnappliedAmount;
            set
            {
                if (_totalUnappliedAmount == value)
                    return;

                _totalUnappliedAmount = value;
                RaisePropertyChanged(() => TotalUnappliedAmount);
            }
        }

        /// <summary>
        /// Both limits come from UpdateSelectedUser and default to zero when there is no user.
        /// </summary>
        public decimal CreditLimit
        {
            get => _creditLimit;
            set
            {
                if (_creditLimit == value)
                    return;

                _creditLimit = value;
                RaisePropertyChanged(() => CreditLimit);
            }
        }

        /// <summary>
        /// Holds either the customer's credit term code or a counted day phrase, as built by
        /// UpdateSelectedUser.
        /// </summary>
        public string DefaultCreditTermsText
        {
            get => _defaultCreditTermsText;
            set
            {
                if (_defaultCreditTermsText == value)
                    return;

                _defaultCreditTermsText = value;
                RaisePropertyChanged(() => DefaultCreditTermsText);
            }
        }


        public decimal OverdueLimit
        {
            get => _overdueLimit;
            set
            {
                if (_overdueLimit == value)
                    return;

                _overdueLimit = value;
                RaisePropertyChanged(() => OverdueLimit);
            }
        }

        public bool IsCreditLimitViolated
        {
            get => _isCreditLimitViolated;
            set
            {
                if (_isCreditLimitViolated == value)
                    return;

                _isCreditLimitViolated = value;
                RaisePropertyChanged(() => IsCreditLimitViolated);
            }
        }

        public bool IsOverdueLimitViolated
        {
            get => _isOverdueLimitViolated;
            set
            {
                if (_isOverdueLimitViolated == value)
                    return;

                _isOverdueLimitViolated = value;
                RaisePropertyChanged(() => IsOverdueLimitViolated);
            }
        }

        /// <summary>
        /// DateTime.MinValue when no customer is selected or when neither sync source has a time.
        /// </summary>
        public DateTime LastSync
        {
            get => _lastSync;
            set
            {
                if (_lastSync == value)
                    return;

                _lastSync = value;
                RaisePropertyChanged(() => LastSync);
            }
        }

        /// <summary>
        /// Reps may change customer, but not when the page was opened for a specific order ID.
        /// </summary>
        public bool CanSwitchUsers => IsRep && !InitialParameter.OrderId.HasValue;

        /// <summary>
        /// The back button is hidden for any role that is neither rep nor direct.
        /// </summary>
        public bool IsHidingBackButton => IsRep || IsDirect ? false : true;

        public bool IsAddNewPaymentsButtonVisible => CanCreatePayments && !AppConfiguration.IsDirectOrWhiteLabel;

        /// <summary>
        /// In direct or white-label apps the page works in single payment mode. The payment is
        /// picked during confirmation instead of being added first, and the add button is hidden.
        /// </summary>
        public bool IsSinglePaymentMode => AppConfiguration.IsDirectOrWhiteLabel;
        private bool IsAgeingReportGenerateFromApiEnabled => Settings.CloudSettings.SettingsPayment.EnableAgeingReportGenerateFromApi;
        #endregion
        #region Commands
        /// <summary>
        /// Every command property builds a new Command on each read. Raising a command's name
        /// therefore makes the view bind a fresh instance, which is how CanExecute (here !IsBusy)
        /// is re-evaluated.
        /// </summary>
        public ICommand AddNewPaymentCommand => new Command(async () => await AddNewPaymentAsync(), () => !IsBusy);
        public ICommand GoToPaymentConfirmationCommand => new Command(() => GoToPaymentConfirmation());
        public ICommand GoToPaymentSummaryCommand => new Command(() => GoToPaymentSummary());
        public ICommand GoToSharePaymentLinkCommand => new Command(async () => await GoToSharePaymentLinkAsync());
        public ICommand SelectItemCommand => new Command<ItemTappedEventArgs>(async item => await SelectItemAsync(item));
        public ICommand ShowHaveDocumentsCommand => new Command(ShowHaveDocuments);
        public ICommand ShowOweDocumentsCommand => new Command(ShowOweDocuments);
        public ICommand SwitchUsersCommand => new Command(() => SwitchUsers());
        public ICommand ToggleLimitsAndTermsCommand => new Command(ToggleLimitsAndTerms);
        public ICommand ViewAgeingReportCommand => new Command(() => ViewAgeingReport());
        public ICommand GoToStatementPageCommand => new Command(() => GoToStatementPage());
        /// <summary>
        /// Only clears the popup flag. The deselection made by ProformaInvoiceSelectionChecking
        /// stays in place.
        /// </summary>
        public ICommand DismissInvalidCombinationPopup => new Command(() => ShouldShowInvalidCombinationPopup = false);
        public ICommand ApplyFiltersCommand => new Command(() => ApplyFilters());
        public ICommand DismissPopupCommand => new Command(() => DismissPopup());
        /// <summary>
        /// Hides whichever bottom popup is open. CurrentBottomPopup keeps its value until a Show
        /// method replaces it.
        /// </summary>
        private void DismissPopup()
        {
            IsPopupVisible = false;
        }

        public ICommand ShowFilterCommand => new Command(ShowFilter);

        /// <summary>
        /// The popup type is set before the popup is made visible, so it opens with the filter
        /// content rather than the previous content.
        /// </summary>
        private void ShowFilter()
        {
            CurrentBottomPopup = PopupType.Filters;
            IsPopupVisible = true;
        }

        public ICommand ShowCustomerDetailsCommand => new Command(() => ShowCustomerDetails());

        public void ShowCustomerDetails()
        {
            CurrentBottomPopup = PopupType.CustomerDetails;
            IsPopupVisible = true;
        }

        public PopupType CurrentBottomPopup
        {
            get => _currentBottomPopup;
            set
            {
                if (_currentBottomPopup == value)
                    return;
                _currentBottomPopup = value;

                RaisePropertyChanged(() => CurrentBottomPopup);
            }
        }

        /// <summary>
        /// Rectangle titles and amounts are written by SetLeftRectangleTitle,
        /// SetRightRectangleTitle and DocumentItemSelectionChanged. Left is the owe side and right
        /// is the have side.
        /// </summary>
        public string RightRectangleTitle
        {
            get => _rightRectangleTitle;
            set
            {
                if (string.Equals(_rightRectangleTitle, value, StringComparison.Ordinal))
                    return;

                _rightRectangleTitle = value;
                RaisePropertyChanged(() => RightRectangleTitle);
            }
        }

        public string LeftRectangleTitle
        {
            get => _leftRectangleTitle;
            set
            {
                if (string.Equals(_leftRectangleTitle, value, StringComparison.Ordinal))
                    return;

                _leftRectangleTitle = value;
                RaisePropertyChanged(() => LeftRectangleTitle);
            }
        }

        public decimal RightRectangleAmount
        {
            get => _rightRectangleAmount;
            set
            {
                if (_rightRectangleAmount == value)
                    return;

                _rightRectangleAmount = value;
                RaisePropertyChanged(() => RightRectangleAmount);
            }
        }

        public decimal LeftRectangleAmount
        {
            get => _leftRectangleAmount;
            set
            {
                if (_leftRectangleAmount == value)
                    return;

                _leftRectangleAmount = value;
                RaisePropertyChanged(() => LeftRectangleAmount);
            }
        }

        public string ListHeaderText
        {
            get => _listHeaderText;
            set
            {
                if (string.Equals(_listHeaderText, value, StringComparison.Ordinal))
                    return;

                _listHeaderText = value;
                RaisePropertyChanged(() => ListHeaderText);
            }
        }

        /// <summary>
        /// True when the page was opened for a particular order. ToOweDocumentItemViewModel then
        /// flags that order so the list scrolls to it.
        /// </summary>
        public bool HasOrderIdToSelect => InitialParameter?.OrderId != null;

        /// <summary>
        /// Picks the header from the active tab and from IsDirect. If neither tab flag is set, the
        /// header keeps its previous text.
        /// </summary>
        public void SetListHeaderText()
        {
            if (ShouldShowOweDocuments && !IsDirect)
            {
                ListHeaderText = AppResource.TheyOwe;
            }
            else if (ShouldShowOweDocuments && IsDirect)
            {
                ListHeaderText = AppResource.YouOwe;
            }
            else if (ShouldShowHaveDocuments && !IsDirect)
            {
                ListHeaderText = AppResource.TheyHave;
            }
            else if (ShouldShowHaveDocuments && IsDirect)
            {
                ListHeaderText = AppResource.YouHave;
            }
        }

        /// <summary>
        /// With a selection, the left rectangle shows what is being paid for. Without one, it names
        /// the owe side from the customer's or the user's point of view, depending on IsDirect.
        /// </summary>
        private void SetLeftRectangleTitle(bool hasSelectedItems)
        {
            if (hasSelectedItems)
            {
                LeftRectangleTitle = AppResource.PayingFor;
            }
            else
            {
                LeftRectangleTitle = IsDirect ? AppResource.YouOwe : AppResource.TheyOwe;
            }
        }

        private void SetRightRectangleTitle(bool hasSelectedItems)
        {
            if (hasSelectedItems)
            {
                RightRectangleTitle = AppResource.PayingWith;
            }
            else
            {
                RightRectangleTitle = IsDirect ? AppResource.YouHave : AppResource.TheyHave;
            }
        }

        #endregion
        #region Public methods

        /// <summary>
        /// Returns at once. The loading runs in the background, so the page appears before any data
        /// is ready.
        /// </summary>
        public override Task Initialize()
        {
            SubscribeToEvents();

            RunInBackground(async () =>
            {

                InitializePaymentFilter();

                // The rectangle amounts are still zero at this point because no documents are
                // loaded. DocumentItemSelectionChanged overwrites them once the lists are built.
                SetLeftRectangleTitle(false);
                SetRightRectangleTitle(false);

                LeftRectangleAmount = TotalOutstandingAmount;
                RightRectangleAmount = TotalUnappliedAmount;

                SetListHeaderText();

                CanCreatePayments = Session.CurrentUser.Can("create_payments");
                ShouldShowLimitsAndTerms = true;
                ShowOweDocuments();
                // Must come before UpdateDocumentItems and the cloud fetch, because both read
                // SelectedUser.User.
                UpdateSelectedUser();
                UpdateLastSyncTime();
                UpdateDocumentItems();

                // The loading state is shown only when the cache held no invoices, so cached data
                // stays visible during the refresh.
                if (!OweDocumentItems.Any())
                {
                    CurrentState = State.Loading;
                }

                // Update data from Cloud
                try
                {
                    // Not forced, unlike ReloadAsync, which passes true.
                    await FetchAndCacheDataFromCloudAsync(false);
                }
                catch (Exception ex) when (ex.IsWebException())
                {
                }
                // Network errors are swallowed so the page keeps its cached data. The lists are
                // then rebuilt from whatever the cache holds after the fetch.
                CurrentState = State.None;

                UpdateDocumentItems();
                UpdateLastSyncTime();
            });

            return Task.CompletedTask;
        }

        /// <summary>
        /// All three order events do the same reset. They switch back to the owe tab and drop the
        /// current lists, which also drops their selections and any unsaved new payment. Then they
        /// rebuild the lists from the repository.
        /// </summary>
        protected override void SubscribeToEvents()
        {
            MessagingCenter.Subscribe<object, WpOrder>(this, "PaymentCreatedOrUpdated", (sender, paymentOrder) =>
                RunInBackground(() =>
                {
                    ShowOweDocuments();
                    ClearDocumentItems();
                    UpdateDocumentItems();
                }));

            MessagingCenter.Subscribe<object, WpOrder>(this, "PendingOrderCreated", (sender, order) =>
                RunInBackground(() =>
                {
                    ShowOweDocuments();
                    ClearDocumentItems();
                    UpdateDocumentItems();
                }));

            MessagingCenter.Subscribe<object, WpOrder>(this, "PendingOrderPlacedToCloud", (sender, order) =>
                RunInBackground(() =>
                {
                    ShowOweDocuments();
                    ClearDocumentItems();
                    UpdateDocumentItems();
                }));

            // Closes this page when a placed order asks open views to close.
            MessagingCenter.Subscribe<object>(this, "ShouldCloseViewsAfterPlacingOrder", async (sender) =>
                await Navigation.Close(this));
        }

        /// <summary>
        /// The empty catch keeps a failing dispose from skipping the MessagingCenter
        /// unsubscriptions below.
        /// </summary>
        protected override void UnsubscribeFromEvents()
        {
            try
            {
                if (Subscriptions != null && !Subscriptions.IsDisposed)
                    Subscriptions.Dispose();
            }
            catch { }

            MessagingCenter.Unsubscribe<object, WpOrder>(this, "PaymentCreatedOrUpdated");
            MessagingCenter.Unsubscribe<object, WpOrder>(this, "PendingOrderCreated");
            MessagingCenter.Unsubscribe<object, WpOrder>(this, "PendingOrderPlacedToCloud");
            MessagingCenter.Unsubscribe<object>(this, "ShouldCloseViewsAfterPlacingOrder");
        }

        /// <summary>
        /// With the API source enabled, the time comes from the ageing report service, keyed by
        /// Session.SelectedCustomer. Otherwise it is the later of the post time and the syncer run
        /// time.
        /// </summary>
        private void UpdateLastSyncTime()
        {
            if (SelectedUser?.User != null)
            {
                LastSync = IsAgeingReportGenerateFromApiEnabled ? _ageingReport.GetLastSyncTimeFromApi(Session.SelectedCustomer.Id) : GetLastSyncTimeFromPost();
            }
            else
            {
                LastSync = DateTime.MinValue; // Fetch data in `ReloadAsync`
            }
        }

        /// <summary>
        /// Takes the later of the ageing report post's modified time and the last successful debtor
        /// syncer run. A missing source counts as DateTime.MinValue, so when both are missing the
        /// result is MinValue.
        /// </summary>
        private DateTime GetLastSyncTimeFromPost()
        {
            var statementModifiedDateTime = _postRepository.GetPost(Session.Supplier, AppConfiguration.IsDirectOrWhiteLabel ? DetailsMode.AgeingReportExternal : DetailsMode.AgeingReportInternal, SelectedUser.User.Id)?.ModifiedAt ?? DateTime.MinValue;
            var latestSyncerRunStartTime = _syncerRunRepository.GetLatestSuccessfulSyncerRunStartTime(CurrentSupplier, "Debtor Syncer") ?? DateTime.MinValue;

            return new[] { statementModifiedDateTime, latestSyncerRunStartTime }.Max();
        }

        /// <summary>
        /// Rebuilds the customer header from the session and resets the limits and terms. The
        /// violation flags are cleared here and set again by DocumentItemsChanged once totals
        /// exist.
        /// </summary>
        private void UpdateSelectedUser()
        {
            SelectedUser = SelectedUserItemViewModel.FromWpUser(this, Session?.SelectedCustomer,
                canSwitchUsers: CanSwitchUsers);

            CurrencyCode = Settings.CurrencyCode;
            CurrencySymbol = Settings.CurrencySymbol;

            OverdueLimit = SelectedUser.User?.OverdueLimit ?? 0;
            CreditLimit = SelectedUser.User?.CreditLimit ?? 0;

            var creditTerms = SelectedUser.User?.CreditTerms ?? 0;
            // The term code wins when present. Otherwise Humanizer's ToQuantity combines the day
            // count with the Day word, pluralising it as needed, for example 30 becomes the count
            // followed by the plural word.
            var creditTermsText = !string.IsNullOrEmpty(SelectedUser.User?.CreditTermCode) ? SelectedUser.User.CreditTermCode : AppResource.Day.ToQuantity(creditTerms);
            DefaultCreditTermsText = creditTermsText;

            IsOverdueLimitViolated = false;
            IsCreditLimitViolated = false;
        }

        /// <summary>
        /// Forces a cloud refresh, then rebuilds from the cache. On a network error the rebuild is
        /// skipped and the current lists stay as they are.
        /// </summary>
        public override async Task ReloadAsync()
        {
            try
            {
                await FetchAndCacheDataFromCloudAsync(true);
                UpdateDocumentItems();
                UpdateLastSyncTime();
            }
            catch (Exception ex) when (ex.IsWebException())
            {
            }
        }

        /// <summary>
        /// Emptying both lists before UpdateDocumentItems stops that method from carrying
        /// selections and new payments over from the earlier state, since it copies them from the
        /// current lists.
        /// </summary>
        private void ClearDocumentItems()
        {
            HaveDocumentItems = new ObservableCollection<DocumentItemViewModel>();
            OweDocumentItems = new ObservableCollection<DocumentItemViewModel>();

            DocumentItemsChanged();
        }

        /// <summary>
        /// Rebuilds both sides from the local repository while keeping the user's work. The order
        /// IDs of selected credit notes and invoices are collected from the current lists and
        /// reapplied to the new view models, and new payments are carried over as they are. With no
        /// selected user, both repository lists stay empty but new payments are still kept.
        /// </summary>
        private void UpdateDocumentItems()
        {
            var tempDocumentItems = new List<DocumentItemViewModel>();
            var invoices = new List<DocumentItemViewModel>();
            var proformaInvoices = new List<DocumentItemViewModel>();
            var pendingPaymentOrders = new List<WpOrder>();

            var selectedCustomer = Session.SelectedCustomer;
            var user = Session.CurrentUser;

            if (SelectedUser.User != null)
            {
                tempDocumentItems = _orderRepository.GetVisibleCreditNotes(CurrentSupplier, user, selectedCustomer, AppConfiguration.IsRep).Select(ToHaveDocumentItemViewModel).ToList();
                invoices = _orderRepository.GetVisibleInvoices(CurrentSupplier, user, selectedCustomer, AppConfiguration.IsRep).Select(ToOweDocumentItemViewModel).ToList();
                proformaInvoices = _orderRepository.GetVisibleProformaInvoices(CurrentSupplier, user, selectedCustomer, AppConfiguration.IsRep).Select(ToOweDocumentItemViewModel).ToList();
                pendingPaymentOrders = _orderRepository.GetPendingPaymentApprovals(CurrentSupplier, user, selectedCustomer, AppConfiguration.IsRep).ToList();

                // Proforma invoices join the owe list before the visibility filter, so hidden
                // proformas are dropped too. The approval service then stamps pending approvals
                // onto both lists.
                invoices.AddRange(proformaInvoices);
                invoices = invoices.Where(i => i.IsVisible).ToList();

                _paymentApprovalService.UpdatePendingPaymentApprovalForCreditNote(tempDocumentItems, pendingPaymentOrders);
                _paymentApprovalService.UpdatePendingPaymentApproval(invoices, pendingPaymentOrders);
            }

            // New payments are left out here because they are carried over as objects below rather
            // than matched by order ID.
            var selectedDocumentItemOrderIds = HaveDocumentItems.Where(i => !i.IsNewPayment).Concat(OweDocumentItems).Where(i => i.IsSelected).Select(i => i.Order.Id).ToList();

            foreach (var documentItem in tempDocumentItems)
            {
                if (selectedDocumentItemOrderIds.Contains(documentItem.Order.Id))
                {
                    // A reselected credit note is also marked as a have document.
                    documentItem.IsHaveDocument = true;
                    documentItem.IsSelected = true;
                }
            }

            foreach (var documentItem in invoices)
            {
                if (selectedDocumentItemOrderIds.Contains(documentItem.Order.Id))
                {
                    documentItem.IsSelected = true;
                }
            }

            // Carried-over new payments are added before sorting, so the sort service decides
            // where they appear.
            tempDocumentItems.AddRange(HaveDocumentItems.Where(i => i.IsNewPayment));
            HaveDocumentItems = _invoicePayment.SortHaveDocumentItems(tempDocumentItems).ToObservableCollection();
            OweDocumentItems = _invoicePayment.SortOweDocumentItems(invoices).ToObservableCollection();
            // The filtered lists are separate copies, so ApplyFilters can clear the main lists and
            // rebuild them from these.
            OweDocumentFilteredItems = new ObservableCollection<DocumentItemViewModel>(OweDocumentItems);
            HaveDocumentFilteredItems = new ObservableCollection<DocumentItemViewModel>(HaveDocumentItems);

            DocumentItemsChanged();
        }

        /// <summary>
        /// Recomputes counts, totals and limit flags from the full lists, then the values that
        /// depend on selection. Example: owe items of 100 (overdue), 200 and a 50 proforma give
        /// TotalOutstandingAmount 300 and TotalOverdueAmount 100. With CreditLimit 250 and
        /// OverdueLimit 150, only the credit limit is violated.
        /// </summary>
        private void DocumentItemsChanged()
        {
            HaveDocumentItemsCount = HaveDocumentItems.Count;
            OweDocumentItemsCount = OweDocumentItems.Count;

            TotalOutstandingAmount = OweDocumentItems.Where(i => i.Order.StatusSlug.Equals("proforma-invoice") == false).Sum(i => i.OutstandingAmount);
            TotalOverdueAmount = OweDocumentItems.Where(i => i.IsOverdue).Sum(i => i.OutstandingAmount);
            TotalUnappliedAmount = HaveDocumentItems.Sum(i => i.OutstandingAmount);

            IsOverdueLimitViolated = TotalOverdueAmount > OverdueLimit;
            IsCreditLimitViolated = TotalOutstandingAmount > CreditLimit;

            DocumentItemSelectionChanged();
        }

        /// <summary>
        /// Overload for a new payment built from a payment method. Deselecting the item starts
        /// DeleteNewPaymentAsync instead of a plain recalculation.
        /// </summary>
        private DocumentItemViewModel ToHaveDocumentItemViewModel(
            decimal paymentAmount,
            DateTime? valueDate,
            IPaymentMethod paymentMethod)
        {
            var documentItem = _invoicePayment.ConvertToHaveDocumentItemViewModel(
                paymentAmount, valueDate, paymentMethod, CurrencySymbol);

            this.OnChanged(documentItem, () => documentItem.IsSelected,
                async () => await DeleteNewPaymentAsync(documentItem));

            return documentItem;
        }

        /// <summary>
        /// Wraps a repository credit note. Any change to its selection recalculates the selected
        /// totals.
        /// </summary>
        private DocumentItemViewModel ToHaveDocumentItemViewModel(WpOrder order)
        {
            var documentItem = _invoicePayment.ConvertToHaveDocumentItemViewModel(order);

            this.OnChanged(documentItem, () => documentItem.IsSelected,
                DocumentItemSelectionChanged);

            return documentItem;
        }


        /// <summary>
        /// Invoices paid through a MangoCredit provider are marked as not allowed for payment and
        /// get a paid-with footer. The scroll flag is set only for the order ID the page was opened
        /// for, and only with the knock_off_payments permission. DiscountedAmount is the early
        /// payment saving: outstanding 1000 and discounted outstanding 980 give 20.
        /// </summary>
        private DocumentItemViewModel ToOweDocumentItemViewModel(WpOrder order)
        {
            var isPaymentMethodAllowed = !IsMangoCreditPaymentMethod(order);
            var scrollToSelectedItem = Session.CurrentUser.Can("knock_off_payments") && HasOrderIdToSelect && order.Id == InitialParameter.OrderId;
            var footerText = IsMangoCreditPaymentMethod(order) ? AppResource.PaidWith + " " + order.PaymentMethodName : string.Empty;

            var documentItem = _invoicePayment.ConvertToOweDocumentItemViewModel(order, scrollToSelectedItem, isPaymentMethodAllowed, footerText);

            documentItem.DiscountedAmount = order.Outstanding - documentItem.DiscountedOutstandingAmount;

            this.OnChanged(documentItem, () => documentItem.IsSelected,
                DocumentItemSelectionChanged);

            return documentItem;
        }

        /// <summary>
        /// The is check also yields false when the factory returns null.
        /// </summary>
        private bool IsMangoCreditPaymentMethod(WpOrder order)
        {
            var paymentMethod = _paymentMethodFactory.GetPaymentMethodFromSlug(order.PaymentMethodSlug, order.User) is IMangoCreditProvider;
            return paymentMethod;
        }

        /// <summary>
        /// Nothing is fetched without a selected user. The common fetches run concurrently with
        /// either the API ageing report or the three cached repository fetches. Task.WhenAll
        /// rethrows the first failure only after every task has finished.
        /// </summary>
        private async Task FetchAndCacheDataFromCloudAsync(bool isForced)
        {
            if (SelectedUser.User == null)
            {
                return;
            }
            var detailsMode = AppConfiguration.IsDirectOrWhiteLabel ? DetailsMode.AgeingReportExternal : DetailsMode.AgeingReportInternal;

            var tasks = new List<Task>()
            {
                _orderRepository.FetchAndCacheCustomerProformaInvoicesFromCachedApiV4Async(CurrentSupplier, SelectedUser.User.Id, limit: -1),
                _orderRepository.FetchAndCacheCustomerPendingApprovalPaymentsFromCachedApiV4Async(CurrentSupplier, SelectedUser.User.Id, limit: -1),
                _syncerRunRepository.FetchAndReplaceAllCacheSyncerRunsAsync(CurrentSupplier, DateTime.Today, null, isForced),
            };

            if (IsAgeingReportGenerateFromApiEnabled)
            {
                tasks.Add(_ageingReport.FetchAndCacheStatementDocumentsFromApiAsync(SelectedUser.User, isForced, true));
            }
            else
            {
                tasks.Add(_orderRepository.FetchAndCacheCustomerOutstandingInvoicesFromCachedApiV4Async(CurrentSupplier, SelectedUser.User.Id));
                tasks.Add(_orderRepository.FetchAndCacheCustomerUnappliedCreditNotesFromCachedApiV4Async(CurrentSupplier, SelectedUser.User.Id));
                tasks.Add(_postRepository.FetchAndCachePostsAsync(CurrentSupplier, detailsMode, SelectedUser.User.Id));
            }

            await Task.WhenAll(tasks);
        }

        /// <summary>
        /// The chosen customer is put into the session first, because
        /// SwitchSelectedUserIfNeededAsync detects a change by comparing SelectedUser with
        /// Session.SelectedCustomer. A cancelled pick leaves everything unchanged.
        /// </summary>
        private void SwitchUsers()
        {
            if (CanSwitchUsers)
            {
                RunInBackground(async () =>
                {
                    await EnsureSingleNavigationAsync(async () =>
                    {
                        var chosenCustomer = await Navigation.GoToCustomersPageAsync();

                        if (chosenCustomer != null)
                        {
                            Session.SetSelectedCustomer(chosenCustomer);
                            await SwitchSelectedUserIfNeededAsync();
                        }
                    });
                });
            }
        }

        private void ShowHaveDocuments()
        {
            ShouldShowHaveDocuments = true;
            ShouldShowOweDocuments = false;
            SetListHeaderText();
        }

        private void ShowOweDocuments()
        {
            ShouldShowHaveDocuments = false;
            ShouldShowOweDocuments = true;
            SetListHeaderText();
        }

        private void ToggleLimitsAndTerms()
        {
            ShouldShowLimitsAndTerms = !ShouldShowLimitsAndTerms;
        }

        /// <summary>
        /// Central recalculation after any selection change. The counts are taken before
        /// ProformaInvoiceSelectionChecking may deselect items. The totals that follow are computed
        /// afterwards, so they reflect that deselection.
        /// </summary>
        private void DocumentItemSelectionChanged()
        {
            SelectedHaveDocumentItemsCount = HaveDocumentItems.Count(i => i.IsSelected);
            SelectedOweDocumentItemsCount = OweDocumentItems.Count(i => i.IsSelected);

            if (SelectedHaveDocumentItemsCount > 0 || SelectedOweDocumentItemsCount > 0)
                ProformaInvoiceSelectionChecking();

            TotalSelectedOutstandingAmount = OweDocumentItems.Where(i => i.IsSelected).Sum(i => i.OutstandingAmount);
            TotalSelectedUnappliedAmount = HaveDocumentItems.Where(i => i.IsSelected).Sum(i => i.OutstandingAmount);
            TotalSelectedDiscountedOutstandingAmount = OweDocumentItems.Where(i => i.IsSelected).Sum(i => i.DiscountedOutstandingAmount);
            TotalSavedAmount = OweDocumentItems.Where(i => i.IsSelected).Sum(i => i.DiscountedAmount);

            var hasSelectedHaveDocumentItems = SelectedHaveDocumentItemsCount > 0;
            var hasSelectedOweDocumentItems = SelectedOweDocumentItemsCount > 0;
            // Outside direct or white-label mode, confirmation needs a selection on both sides or
            // any new payment. In that mode, one selected invoice is enough, because the payment
            // is picked during confirmation. Example: a rep with two invoices selected and no
            // credit note or new payment cannot proceed.
            var hasSelectedDocumentItems1 = hasSelectedHaveDocumentItems && hasSelectedOweDocumentItems;

            //Can only allocate for NEW Payment
            var hasNewPayments = HaveDocumentItems.Any(i => i.IsNewPayment);

            var hasSelectedDocumentItems3 = AppConfiguration.IsDirectOrWhiteLabel && hasSelectedOweDocumentItems;

            CanGoToPaymentConfirmation = AppConfiguration.IsDirectOrWhiteLabel ?
                hasSelectedDocumentItems3 : hasSelectedDocumentItems1 || hasNewPayments;

            var hasSelectedDocumentItems = hasSelectedHaveDocumentItems || hasSelectedOweDocumentItems;
            SetLeftRectangleTitle(hasSelectedDocumentItems);
            SetRightRectangleTitle(hasSelectedDocumentItems);
            LeftRectangleAmount = hasSelectedDocumentItems ? TotalSelectedDiscountedOutstandingAmount : TotalOutstandingAmount;
            RightRectangleAmount = hasSelectedDocumentItems ? TotalSelectedUnappliedAmount : TotalUnappliedAmount;

            // The first cheque's payment date drives the early payment discounts, and the date is
            // null when there is no cheque. That pass rewrites discount percentages and
            // DiscountedAmount, so the discounted totals and the left amount are computed a second
            // time below.
            var documentItem = HaveDocumentItems.FirstOrDefault(i => i.PaymentMethod is ChequePaymentMethod);
            UpdateEarlyPaymentPriceBasedOnCheque(documentItem?.PaymentDate);

            TotalSavedAmount = OweDocumentItems.Where(i => i.IsSelected).Sum(i => i.DiscountedAmount);
            TotalSelectedDiscountedOutstandingAmount = OweDocumentItems.Where(i => i.IsSelected).Sum(i => i.DiscountedOutstandingAmount);
            LeftRectangleAmount = hasSelectedDocumentItems ? TotalSelectedDiscountedOutstandingAmount : TotalOutstandingAmount;

            // Raised explicitly so bindings refresh even when the setters above skipped
            // notification because a value had not changed.
            RaisePropertyChanged(() => IsPaymentExceeded);
            RaisePropertyChanged(() => CanGoToPaymentConfirmation);
            RaisePropertyChanged(() => OweDocumentItems);
            RaisePropertyChanged(() => OweDocumentItemsCount);
        }

        /// <summary>
        /// A proforma invoice may only be paid alone. Once any selected invoice is a proforma,
        /// every other selected invoice and every selected credit note is deselected and the popup
        /// is flagged, while new payments stay selected. Example: selecting a proforma while one
        /// invoice and one credit note are selected leaves only the proforma and any new payment
        /// selected.
        /// </summary>
        private void ProformaInvoiceSelectionChecking()
        {
            IsProformaInvoiceSelected = OweDocumentItems.Any(i => i.IsSelected && i.Order.StatusSlug.Contains("proforma-invoice"));

            if (IsProformaInvoiceSelected == true)
            {
                var oweDocumentItemList = OweDocumentItems.Where(i => i.IsSelected && !i.Order.StatusSlug.Contains("proforma-invoice")).ToList();
                var havedocumentItemList = HaveDocumentItems.Where(i => i.IsSelected && !i.IsNewPayment).ToList();

                if (oweDocumentItemList.Any())
                {
                    ShouldShowInvalidCombinationPopup = true;
                    if (OweDocumentItems.Any())
                    {
                        foreach (var oweSelecteditem in oweDocumentItemList)
                            oweSelecteditem.IsSelected = false;
                    }
                }

                // Payment with Credit Note are not allowed to be combine with Payment for Proforma Invoice
                if (havedocumentItemList.Any())
                {
                    ShouldShowInvalidCombinationPopup = true;
                    if (HaveDocumentItems.Any())
                    {
                        foreach (var haveDocSelecteditem in havedocumentItemList)
                            haveDocSelecteditem.IsSelected = false;
                    }
                }
            }
        }

        /// <summary>
        /// Requires a customer and allows only one pending new payment. The picker and the handling
        /// of its result run on the main thread.
        /// </summary>
        private async Task AddNewPaymentAsync()
        {
            if (SelectedUser.User == null)
            {
                await Dialog.AlertAsync(AppResource.PleaseSelectACustomer);
                return;
            }

            await Device.InvokeOnMainThreadAsync(async () =>
            {
                if (HaveDocumentItems.Count(i => i.IsNewPayment) > 0)
                {
                    await Dialog.AlertAsync(AppResource.OnlyOneNewPaymentIsSupportedNow);
                    return;
                }

                SelectPaymentMethodResult result = await SelectPaymentMethodAsync();

                await HandlePaymentMethodSelectionAsync(result);
            });

        }

        /// <summary>
        /// Offers delayed-mode payment methods for the paying user, with the first one preferred
        /// and NeededPaymentAmount as the total. invoiceDueDates is a deferred LINQ query, so it
        /// reflects the selection at the moment the picker enumerates it. Returns null when no
        /// method is available.
        /// </summary>
        private async Task<SelectPaymentMethodResult> SelectPaymentMethodAsync()
        {
            var payingUser = GetPayingUser();
            var paymentMethods = _paymentService.GetPaymentMethods(PaymentMode.Delayed, payingUser);
            var invoiceDueDates = OweDocumentItems.Where(i => i.IsSelected).Select(d => d.DueDate);
            if (!paymentMethods.Any())
            {
                await Dialog.AlertAsync(AppResource.NoPaymentMethodsAvailable, AppResource.Oops);
                return null;
            }

            var result = await Navigation.Navigate<SelectPaymentMethodViewModel, SelectPaymentMethodParameter, SelectPaymentMethodResult>(
                    new SelectPaymentMethodParameter()
                    {
                        CurrencySymbol = CurrencySymbol,
                        PaymentMode = PaymentMode.Delayed,
                        PossiblePaymentMethods = paymentMethods,
                        PreferredPaymentMethod = paymentMethods.First(),
                        Total = NeededPaymentAmount,
                        InvoiceDueDates = invoiceDueDates,
                        PayingUser = payingUser
                    });
            return result;
        }

        /// <summary>
        /// Turns the picker's result into a new have item. Returns false on cancel, on failure, for
        /// an unsupported method or when the MangoCredit limit is too low, and in those cases adds
        /// nothing. Switch cases are tested top to bottom, so a type that matches several cases
        /// takes the first one.
        /// </summary>
        private async Task<bool> HandlePaymentMethodSelectionAsync(SelectPaymentMethodResult result)
        {
            if (result == null)
                return false;

            switch (result.PaymentMethod)
            {
                case null:
                    return false;

                case IRepDelayedPaymentMethod repPaymentMethod:
                    // Ex: Cheque
                    var transactionResult = await repPaymentMethod.ExecuteCreateNewPaymentMethodFlowAsync(result.Amount, CurrencySymbol, result.ValueDate);
                    // A failure with an empty message returns without any alert.
                    if (transactionResult.IsFailed)
                    {
                        if (!string.IsNullOrEmpty(transactionResult.Exception.Message))
                        {
                            await Dialog.AlertAsync(AppResource.PaymentFailed + ". Error: " + transactionResult.Exception.Message);
                        }
                        return false;
                    }

                    var documentItem = transactionResult.Value;
                    // Registered like the other new payments, so deselecting it asks whether to
                    // delete it.
                    this.OnChanged(documentItem, () => documentItem.IsSelected, async () => await DeleteNewPaymentAsync(documentItem));
                    documentItem.IsHaveDocument = true;
                    HaveDocumentItems.Add(documentItem);

                    // A cheque's value date can change the early payment discounts on selected
                    // invoices.
                    if (result.PaymentMethod is ChequePaymentMethod)
                    {
                        UpdateEarlyPaymentPriceBasedOnCheque(documentItem.PaymentDate);
                    }
                    break;

                case BaseMangoCreditProvider:
                    // Ex: Mango Credit
                    if (HaveDocumentItems.Any(d => d.IsSelected))
                    {
                        // Just reset all values in required case
                        HaveDocumentItems.ForEach(d => d.IsSelected = false);
                        DocumentItemSelectionChanged();
                        result.Amount = NeededPaymentAmount;

                        var message = string.Format(AppResource.NoOtherPaymentAllowed, CurrencyUtil.GetValueWithCurrency(result.Amount, CurrencySymbol));

                        var payingUser = GetPayingUser();
                        // After the credit notes are cleared, the needed amount becomes the whole
                        // discounted invoice total. Example: invoices of 1000 with a 300 credit
                        // note selected needed 700. After the reset it is 1000, and with an
                        // available limit of 800 the flow stops and shows both messages.
                        if (result.Amount > payingUser.MangoCreditEffectiveAvailableLimit)
                        {
                            message += "\n" + string.Format(AppResource.YourAvailableLimitIsNotEnough, CurrencyUtil.GetValueWithCurrency(payingUser.MangoCreditEffectiveAvailableLimit, CurrencySymbol));

                            // Since payment makes no sense, we want to force user to change it, therefore we cancel the flow but display message
                            await Dialog.AlertAsync(message);
                            return false;
                        }

                        await Dialog.AlertAsync(message);
                    }

                    var haveDocumentItemViewModel = ToHaveDocumentItemViewModel(result.Amount, result.ValueDate, result.PaymentMethod);
                    HaveDocumentItems.Add(haveDocumentItemViewModel);
                    break;

                // DuitNow payments are added without the selection reset applied to MangoCredit.
                case DuitNowPaymentMethod:
                    var duitNowHaveDocumentItemViewModel = ToHaveDocumentItemViewModel(result.Amount, result.ValueDate, result.PaymentMethod);
                    HaveDocumentItems.Add(duitNowHaveDocumentItemViewModel);
                    break;

                default:
                    await Dialog.AlertAsync(AppResource.ThisPaymentMethodIsNotSupported);
                    return false;
            }

            // Runs only on success, so totals and limit flags include the new item before the tab
            // changes.
            DocumentItemsChanged();

            // Immediately switch back to `Have` tab
            if (!IsSinglePaymentMode)
                ShowHaveDocuments();

            return true;
        }



        /// <summary>
        /// Recomputes the early payment discount for every invoice. Selected invoices use the given
        /// date, which is null when none is passed, and unselected ones use today. The first
        /// applied scheme item sets the percentage (zero when none applies), and DiscountedAmount
        /// is then refreshed from the outstanding and discounted outstanding amounts.
        /// </summary>
        private async void UpdateEarlyPaymentPriceBasedOnCheque(DateTime? chequePaymentDate = default)
        {
            foreach (DocumentItemViewModel documentItem in OweDocumentItems)
            {
                IList<string> priceTags = documentItem.Order.User.PriceTags;
                DateTime documentDate = documentItem.Order.GetDocumentDate();
                bool isPayingOnDueDate = false;
                //Use chequeValueDate if document is selected else use todayDate
                DateTime? EarlyPaymentCalculatedDate = documentItem.IsSelected ? chequePaymentDate : DateTime.Now.Date;
                IList<WpCloudSettingsPaymentDiscountSchemeItems> discountItems = _invoicePayment.GetEarlyPaymentDiscountItems(priceTags, documentDate, isPayingOnDueDate, EarlyPaymentCalculatedDate);

                WpCloudSettingsPaymentDiscountSchemeItems appliedDiscountItem = discountItems?.FirstOrDefault(i => i.IsApplied);
                decimal appliedDiscountValue = appliedDiscountItem?.DiscountValue ?? 0;

                documentItem.EarlyPaymentDiscountPercentage = appliedDiscountValue;// value from server
                decimal discountedAmount = documentItem.Order.Outstanding - documentItem.DiscountedOutstandingAmount;

                documentItem.DiscountedAmount = discountedAmount;
            }
        }

        /// <summary>
        /// Reacts to a new payment being deselected and ignores items that are not new or are still
        /// selected. If the user declines, the item is selected again, and that second change
        /// returns at the IsSelected check. On confirmation, discounts are recalculated, the item
        /// is removed and totals are refreshed.
        /// </summary>
        private async Task DeleteNewPaymentAsync(DocumentItemViewModel documentItem)
        {
            if (!documentItem.IsNewPayment)
                return;

            if (documentItem.IsSelected)
                return;

            var confirmMessage = string.Format(AppResource.DeleteNewPaymentConfirmationMessage, AppResource.PaymentMethod);
            if (!await Dialog.ConfirmAsync(confirmMessage))
            {
                documentItem.IsSelected = true;
                return;
            }

            // Called without a date, so selected invoices get a null calculation date now that
            // this payment's date no longer applies.
            UpdateEarlyPaymentPriceBasedOnCheque();

            HaveDocumentItems.Remove(documentItem);
            DocumentItemsChanged();
        }

        /// <summary>
        /// Shared by payment confirmation and payment link generation, which differ only in the
        /// mode passed to the details page.
        /// </summary>
        private void GoToPaymentConfirmation(Mode mode = Mode.Confirmation)
        {
            if (CanGoToPaymentConfirmation == false)
            {
                return;
            }

            RunInBackground(async () =>
            {
                var newPaymentCount = HaveDocumentItems.Count(i => i.IsNewPayment);

                // Reps get a prompt when proceeding without a new payment, and declining cancels
                // the flow.
                if (AppConfiguration.IsRep)
                {
                    //Check is not allowing to move to next page if doc haven select new payment yet.
                    if (newPaymentCount <= 0)
                    {
                        var confirmYesToPaymentConfirmation = await Dialog.ConfirmAsync(AppResource.ProceedWithoutAddedPaymentMessage);
                        if (confirmYesToPaymentConfirmation == false)
                        {
                            return;
                        }
                    }
                }

                // In single payment mode the payment is picked here. A cancelled or failed pick
                // stops the flow before any knock-off.
                if (IsSinglePaymentMode)
                {
                    var result = await SelectPaymentMethodAsync();

                    var sucess = await HandlePaymentMethodSelectionAsync(result);
                    if (!sucess) return;
                }
                var payingForDocumentItems = OweDocumentItems.Where(i => i.IsSelected).ToList();
                var payingWithDocumentItems = HaveDocumentItems.Where(i => i.IsSelected).ToList();

                // KnockOff receives the selected invoices and the selected have items.
                // ToPaymentOrder below uses the same two lists.
                _invoicePayment.KnockOff(payingForDocumentItems, payingWithDocumentItems);

                string paymentDocumentNumber = string.Empty;
                try
                {
                    paymentDocumentNumber = await _invoicePayment.GetDocumentNumberAsync(CurrentSupplier, Session.CurrentUser, PaymentRelatedDocumentType.Payment);
                }
                catch (Exception e)
                {
                    PrintingService.PrintDebugInfo(e);
                    Dialog.AlertInvoiceIdException();
                    // In single payment mode, the payment added a moment ago is removed and totals
                    // are recomputed, so the page returns to its earlier state.
                    if (IsSinglePaymentMode)
                    {
                        var addedPaymentItem = HaveDocumentItems.FirstOrDefault(d => d.IsNewPayment);
                        if (addedPaymentItem != null)
                        {
                            HaveDocumentItems.Remove(addedPaymentItem);
                        }
                        DocumentItemsChanged();
                    }
                    return;
                }

                var paymentOrder = _invoicePayment.ToPaymentOrder(
                    CurrencyCode,
                    CurrencySymbol,
                    Session.CurrentUser,
                    payingForDocumentItems,
                    payingWithDocumentItems,
                    paymentDocumentNumber,
                    SelectedUser.User);

                // The proof image and the platform fee come from the first selected new payment.
                // Both are null when there is none.
                var newPaymentDocumentItem = payingWithDocumentItems.FirstOrDefault(i => i.IsNewPayment);
                var proofOfPaymentImageFile = newPaymentDocumentItem?.ProofOfPaymentImageFile;
                var mangoCreditPricing = newPaymentDocumentItem?.PaymentMethod?.GetCharges(newPaymentDocumentItem.OutstandingAmount);


                // ClosePaymentPageAfterPlacingPayment defaults to false when the page has no
                // initial parameter.
                var parameter = new PaymentDetailsParameter()
                {
                    Mode = mode,
                    PaymentOrder = paymentOrder,
                    ProofOfPaymentImageFile = proofOfPaymentImageFile,
                    PlatformFeeAmount = mangoCreditPricing,
                    ClosePaymentPageAfterPlacingPayment = InitialParameter?.ClosePaymentPageAfterPlacingPayment ?? false,
                    Sender = this
                };

                // Awaited, so the cleanup below runs only after navigation to the details page
                // completes.
                await Navigation.GoToPaymentDetailPageAsync(parameter);

                // Remove cheque to be able to be used again
                if (IsSinglePaymentMode)
                {
                    var documentItem = HaveDocumentItems.FirstOrDefault(d => d.IsNewPayment);
                    if (documentItem != null)
                    {
                        HaveDocumentItems.Remove(documentItem);
                    }
                    DocumentItemsChanged();
                }
            });
        }

        /// <summary>
        /// In single payment mode the logged-in user pays; otherwise the selected customer pays.
        /// </summary>
        private WpUser GetPayingUser()
        {
            if (!IsSinglePaymentMode)
                return SelectedUser.User;
            return Session.CurrentUser;
        }

        /// <summary>
        /// Checks the session customer again each time the view appears. It also subscribes to
        /// Filters so that IsFilterTampered follows the filter set, and the subscription is added
        /// to Subscriptions.
        /// </summary>
        public override void ViewAppeared()
        {
            base.ViewAppeared();
            RunInBackground(async () => await SwitchSelectedUserIfNeededAsync());

            this.WhenAnyValue(x => x.Filters).Where(x => Filters != null)
                .Subscribe(filters =>
                {
                    IsFilterTampered =
                        filters.Any(x => x.IsTampered)
                        && IsAgentCodeVisible;
                })
                .DisposeWith(Subscriptions);
        }

        /// <summary>
        /// Skips when the view is hidden or when SelectedUser already matches the session customer
        /// by ID; two null IDs also count as a match. Otherwise it resets to the owe tab, clears
        /// the lists so nothing carries over, shows cached data and then refreshes from the cloud.
        /// </summary>
        private async Task SwitchSelectedUserIfNeededAsync()
        {
            if (IsViewVisible == false)
                return;

            if (SelectedUser != null && SelectedUser.User?.Id == Session.SelectedCustomer?.Id)
                return;


            UpdateSelectedUser();
            ShowOweDocuments();
            ClearDocumentItems();
            UpdateDocumentItems();
            await ReloadAsync();
        }

        private void GoToPaymentSummary()
        {
            RunInBackground(async () => await EnsureSingleNavigationAsync(async () => await Navigation.Navigate<PaymentSummaryViewModel>()));
        }

        /// <summary>
        /// Unwraps the tapped row's data as a document item.
        /// </summary>
        private Task SelectItemAsync(ItemTappedEventArgs item)
        {

            return SelectItemAsync(item.ItemData as DocumentItemViewModel);
        }


        /// <summary>
        /// Tapping an editable new payment reruns its edit flow and applies the possibly changed
        /// date to the discounts. Tapping a document that has an order opens its details in payment
        /// view mode.
        /// </summary>
        private async Task SelectItemAsync(DocumentItemViewModel documentItem)
        {
            if (documentItem.PaymentMethod is IRepDelayedPaymentMethod editablePaymentMethod)
            {
                var transactionResult = await editablePaymentMethod.ExecuteUpdateNewPaymentMethodFlowAsync(documentItem);

                if (transactionResult.IsFailed)
                {
                    return;
                }

                UpdateEarlyPaymentPriceBasedOnCheque(transactionResult.Value.PaymentDate);
                DocumentItemsChanged();
            }
            else if (documentItem.Order != null)
            {
                await EnsureSingleNavigationAsync(async () =>
                {
                    var parameter = new OrderParameter(documentItem.Order) { Mode = Mode.PaymentView };
                    await Navigation.GoToOrderDetailPageAsync(parameter);
                });
            }
        }

        /// <summary>
        /// Requires a customer, then reuses the confirmation flow in link mode, which is still
        /// gated by CanGoToPaymentConfirmation.
        /// </summary>
        private async Task GoToSharePaymentLinkAsync()
        {
            if (Session.SelectedCustomer == null)
            {
                await Dialog.AlertAsync(AppResource.NoCustomerSelected, AppResource.Warning);
                return;
            }

            GoToPaymentConfirmation(Mode.GeneratePaymentLink);
        }

        /// <summary>
        /// Loads statement documents either from the API cache or from the cached post. It then
        /// builds two PDFs, passing false for the one named noCreditInfoStream and true for the
        /// other, and hands both to the viewer.
        /// </summary>
        private void ViewAgeingReport()
        {
            RunInBackground(async () =>
            {
                await EnsureSingleNavigationAsync(async () =>
                {
                    if (SelectedUser.User == null)
                    {
                        await Dialog.AlertAsync(AppResource.PleaseSelectACustomer);
                        return;
                    }

                    var letterHeadUrl = Settings.CloudSettings.SettingsSite.DocumentsLetterHead.Url;

                    IList<StatementDocument> statementDocuments;
                    if (Settings.CloudSettings.SettingsPayment.EnableAgeingReportGenerateFromApi)
                    {
                        statementDocuments = _ageingReport.GetStatementDocumentsFromLocalDatabase(Session.SelectedCustomer);
                    }
                    else
                    {
                        statementDocuments = await GetStatementDocumentsFromPostLocalDatabaseAsync();
                    }
                    var noCreditInfoStream = await _ageingReport.GeneratePdfContentsAsync(statementDocuments, SelectedUser.User, false, letterHeadUrl);

                    var stream = await _ageingReport.GeneratePdfContentsAsync(statementDocuments, SelectedUser.User, true, letterHeadUrl);
                    await _pdfExecutor.ViewAsync(AppResource.AgeingReport, noCreditInfoStream, stream);
                });
            });
        }

        /// <summary>
        /// Content is null when no post is cached, because the null-conditional chain stops at
        /// GetPost. That null is passed on to the parser.
        /// </summary>
        private async Task<IList<StatementDocument>> GetStatementDocumentsFromPostLocalDatabaseAsync()
        {
            var content = _postRepository.GetPost(Session.Supplier, AppConfiguration.IsDirectOrWhiteLabel ? DetailsMode.AgeingReportExternal : DetailsMode.AgeingReportInternal, SelectedUser.User.Id)?.Content.Rendered;
            return await _ageingReport.GetStatementDocumentsAsync(content);
        }

        private void GoToStatementPage()
        {
            RunInBackground(async () =>
            {
                await EnsureSingleNavigationAsync(async () =>
                {
                    if (SelectedUser.User == null)
                    {
                        await Dialog.AlertAsync(AppResource.PleaseSelectACustomer);
                        return;
                    }

                    // Only the selected user is passed; the statement page loads its own data.
                    await Navigation.Navigate<MonthlyStatementViewModel, MonthlyStatementParameter>(
                       new MonthlyStatementParameter()
                       {
                           User = SelectedUser.User
                       });
                });
            });
        }
        /// <summary>
        /// Hides the popup and sets agent code visibility on the filtered copies, then replaces the
        /// main lists with copies of them. When filters are tampered and the Visibility filter has
        /// a selection, an item shows its agent code only if it has one. When not tampered, agent
        /// codes are hidden on every item. When tampered with no selection, they are left
        /// unchanged. The set of items itself does not change.
        /// </summary>
        private void ApplyFilters()
        {
            IsPopupVisible = false;
            if (Filters.OfType<MultiSelectionFilter>().FirstOrDefault(x => x.Name.Contains("Visibility")).SelectionOptions.Any(x => x.IsSelected) && IsFilterTampered)
            {
                foreach (var oweDocumentFilteredItem in OweDocumentFilteredItems)
                {
                    oweDocumentFilteredItem.IsAgentCodeVisible = !oweDocumentFilteredItem.Order.AgentCode.IsNullOrEmpty() ? true : false;
                }
                foreach (var haveDocumentFilteredItem in HaveDocumentFilteredItems)
                {
                    haveDocumentFilteredItem.IsAgentCodeVisible = !haveDocumentFilteredItem.Order.AgentCode.IsNullOrEmpty() ? true : false;
                }
            }
            if (IsFilterTampered == false)
            {
                foreach (var oweDocumentFilteredItem in OweDocumentFilteredItems)
                {
                    oweDocumentFilteredItem.IsAgentCodeVisible = false;
                }
                foreach (var haveDocumentFilteredItem in HaveDocumentFilteredItems)
                {
                    haveDocumentFilteredItem.IsAgentCodeVisible = false;
                }
            }
            // Clearing the old main collections does not affect the filtered copies, which are
            // separate collections.
            OweDocumentItems.Clear();
            OweDocumentItems = new ObservableCollection<DocumentItemViewModel>(OweDocumentFilteredItems);
            HaveDocumentItems.Clear();
            HaveDocumentItems = new ObservableCollection<DocumentItemViewModel>(HaveDocumentFilteredItems);
            RaisePropertyChanged(() => OweDocumentItems);
            RaisePropertyChanged(() => OweDocumentItemsCount);
        }
        /// <summary>
        /// Loads the payment filter set from FilterService. Assigning Filters raises
        /// ApplyFiltersCommand and feeds the ViewAppeared watcher.
        /// </summary>
        private void InitializePaymentFilter()
        {
            FilterService filterService = new FilterService(Session, Settings, _paymentMethodFactory, _paymentService, AppConfiguration, null);
            var filters = filterService.GetFilters("payment", null, null);
            Filters = filters.ToObservableCollection();
        }

        #endregion
    }
}
