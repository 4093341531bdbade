/*
 * Loads payment orders for a date range from the order repository, filters them by status,
 * representative and payment method, and exposes the resulting list with its count and total for
 * binding. The bound state is the set of Selected*Name strings and the start and end dates.
 * UpdateItems turns those names into option objects and Filtered* snapshots, queries the cache,
 * and publishes the result. Initialize builds the option lists, resets the filter to today, shows
 * cached items, then fetches from the cloud and rebuilds. Filter, Reload and the
 * "PaymentCreatedOrUpdated" message all end in UpdateItems. Print and PDF hand the currently shown
 * orders, plus filter labels, to their services.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Xamarin.Forms.StateSquid;
using static Alvevo.Arclight.Base.Core.Resources.AppResource;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using FFImageLoading;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using State = Xamarin.Forms.StateSquid.State;
using ItemTappedEventArgs = Syncfusion.ListView.XForms.ItemTappedEventArgs;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class PaymentSummaryViewModel : BaseViewModel
    {
        private readonly IOrderRepository _orderRepository;
        private readonly IPaymentMethodFactory _paymentMethodFactory;
        private readonly IPrintingService _printing;
        private readonly IUserIntegrityService _userIntegrity;
        private readonly IUserRepository _userRepository;
        private readonly IPdfExecutor _pdfExecutor;
        private readonly IImageService _imageService;
        private readonly IPdfGenerationService _pdfGeneration;
        private readonly IPaymentService _paymentService;

        /// <summary>
        /// The injected services are only stored here; no work starts until Initialize runs.
        /// </summary>
        public PaymentSummaryViewModel(
            IOrderRepository orderRepository,
            IPaymentMethodFactory paymentMethodFactory,
            IPrintingService printing,
            IUserIntegrityService userIntegrity,
            IUserRepository userRepository,
            IPdfExecutor pdfExecutor,
            IImageService image,
            IPdfGenerationService pdfGeneration,
            IPaymentService paymentService)
        {
            _orderRepository = orderRepository;
            _paymentMethodFactory = paymentMethodFactory;
            _printing = printing;
            _userIntegrity = userIntegrity;
            _userRepository = userRepository;
            _pdfExecutor = pdfExecutor;
            _imageService = image;
            _pdfGeneration = pdfGeneration;
            _paymentService = paymentService;
        }

        /// <summary>
        /// Set only by UpdateItems, to the number of items it publishes.
        /// </summary>
        private int _count;

        public int Count
        {
            get => _count;
            set
            {
                if (_count == value) { return; }

                _count = value;
                RaisePropertyChanged(nameof(Count));
            }
        }

        private string _currencySymbol;

        public string CurrencySymbol
        {
            get => _currencySymbol;
            set
            {
                if (string.Equals(_currencySymbol, value)) { return; }

                _currencySymbol = value;
                RaisePropertyChanged(nameof(CurrencySymbol));
            }
        }

        private bool _busy;
        /// <summary>
        /// PrintCommand and PDFCommand build a new Command on every get, and their CanExecute reads
        /// IsBusy. Raising their names makes bindings fetch fresh commands, so the buttons' enabled
        /// state follows this flag.
        /// </summary>
        public bool IsBusy
        {
            get => _busy;
            set
            {
                if (_busy == value) { return; }

                _busy = value;
                RaisePropertyChanged(nameof(PrintCommand));
                RaisePropertyChanged(nameof(PDFCommand));
                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        private bool _isFilterVisible;

        public bool IsFilterVisible
        {
            get => _isFilterVisible;
            set
            {
                if (_isFilterVisible == value) { return; }

                _isFilterVisible = value;
                RaisePropertyChanged(nameof(IsFilterVisible));
            }
        }

        /// <summary>
        /// Replaced wholesale by UpdateItems rather than edited in place, so a change of filter
        /// arrives as one Items notification.
        /// </summary>
        private ObservableCollection<PaymentItemViewModel> _items = new ObservableCollection<PaymentItemViewModel>();

        public ObservableCollection<PaymentItemViewModel> Items
        {
            get => _items;
            set
            {
                if (Equals(Items, value)) { return; }

                _items = value;

                RaisePropertyChanged(nameof(Items));
            }
        }

        /// <summary>
        /// Kept private; the view binds to PossiblePaymentMethodNames, which is why the setter also
        /// raises that name and ResetFilterCommand.
        /// </summary>
        private IList<PaymentMethodOption> _possiblePaymentMethods = new List<PaymentMethodOption>();

        private IList<PaymentMethodOption> PossiblePaymentMethods
        {
            get => _possiblePaymentMethods;
            set
            {
                if (Equals(PossiblePaymentMethods, value)) { return; }

                _possiblePaymentMethods = value;
                RaisePropertyChanged(nameof(PossiblePaymentMethodNames));
                RaisePropertyChanged(nameof(ResetFilterCommand));
                RaisePropertyChanged(nameof(PossiblePaymentMethods));
            }
        }

        /// <summary>
        /// A new collection is built on each get. After InitializePaymentMethods its first entry is
        /// the All option, which ResetFilter relies on.
        /// </summary>
        public ObservableCollection<string> PossiblePaymentMethodNames => new ObservableCollection<string>(PossiblePaymentMethods.Select(i => i.Name).ToList());

        private IList<UserOption> _possibleRepresentatives = new List<UserOption>();

        /// <summary>
        /// Holds All followed by the visible representatives. It doubles as the visibility list
        /// that IsVisibleToCurrentUser checks each order against.
        /// </summary>
        private IList<UserOption> PossibleRepresentatives
        {
            get => _possibleRepresentatives;
            set
            {
                if (Equals(PossibleRepresentatives, value)) { return; }

                _possibleRepresentatives = value;
                RaisePropertyChanged(nameof(PossibleRepresentativeNames));
                RaisePropertyChanged(nameof(ResetFilterCommand));
                RaisePropertyChanged(nameof(PossibleRepresentatives));
            }
        }

        /// <summary>
        /// Built fresh on each get; the first name is All once UpdateRepresentatives has run.
        /// </summary>
        public List<string> PossibleRepresentativeNames => PossibleRepresentatives.Select(i => i.Name).ToList();

        private PaymentMethodOption _selectedPaymentMethod;

        /// <summary>
        /// Resolved by UpdateItems from SelectedPaymentMethodName; GeneratePdfFile reads its Name
        /// for the report header.
        /// </summary>
        private PaymentMethodOption SelectedPaymentMethod
        {
            get => _selectedPaymentMethod;
            set
            {
                if (Equals(_selectedPaymentMethod, value)) { return; }

                _selectedPaymentMethod = value;
                RaisePropertyChanged(nameof(SelectedPaymentMethod));
            }
        }

        private IList<StatusOption> _possibleStatuses = new List<StatusOption>();

        private IList<StatusOption> PossibleStatuses
        {
            get => _possibleStatuses;
            set
            {
                if (Equals(PossibleStatuses, value)) { return; }

                _possibleStatuses = value;
                RaisePropertyChanged(nameof(PossibleStatusNames));
                RaisePropertyChanged(nameof(ResetFilterCommand));
                RaisePropertyChanged(nameof(PossibleStatuses));
            }
        }

        /// <summary>
        /// Empty when InitializeStatus found no payment statuses; ResetFilter then sets
        /// SelectedStatusName to null.
        /// </summary>
        public ObservableCollection<string> PossibleStatusNames => new ObservableCollection<string>(PossibleStatuses.Select(i => i.Name).ToList());

        private StatusOption _selectedStatus;

        private StatusOption SelectedStatus
        {
            get => _selectedStatus;
            set
            {
                if (Equals(_selectedStatus, value)) { return; }

                _selectedStatus = value;
                RaisePropertyChanged(nameof(SelectedStatus));
            }
        }

        private string _selectedStatusName;

        /// <summary>
        /// Bound text of the status picker. UpdateItems maps it to a slug through PossibleStatuses,
        /// and PrintAsync and the PDF pass it through as-is.
        /// </summary>
        public string SelectedStatusName
        {
            get => _selectedStatusName;
            set
            {
                if (string.Equals(_selectedStatusName, value)) { return; }

                _selectedStatusName = value;
                RaisePropertyChanged(nameof(SelectedStatusName));
            }
        }

        private bool _isStatusFilterVisible;

        /// <summary>
        /// Set only by InitializeStatus: true when the payment document view has statuses, false
        /// when it has none.
        /// </summary>
        public bool IsStatusFilterVisible
        {
            get => _isStatusFilterVisible;
            set
            {
                if (_isStatusFilterVisible == value) { return; }

                _isStatusFilterVisible = value;
                RaisePropertyChanged(nameof(IsStatusFilterVisible));
            }
        }
        
        private string _selectedPaymentMethodName;

        /// <summary>
        /// Bound text of the payment-method picker. Items are matched against it
        /// case-insensitively, by the name of each item's resolved payment method.
        /// </summary>
        public string SelectedPaymentMethodName
        {
            get => _selectedPaymentMethodName;
            set
            {
                if (string.Equals(_selectedPaymentMethodName, value)) { return; }

                _selectedPaymentMethodName = value;
                RaisePropertyChanged(nameof(SelectedPaymentMethodName));
            }
        }

        private UserOption _selectedRepresentative;

        private UserOption SelectedRepresentative
        {
            get => _selectedRepresentative;
            set
            {
                if (Equals(_selectedRepresentative, value)) { return; }

                _selectedRepresentative = value;
                RaisePropertyChanged(nameof(SelectedRepresentative));
            }
        }

        private string _selectedRepresentativeName;

        /// <summary>
        /// Bound text of the representative picker. A name that matches no option still lets
        /// UpdateItems run, with the All option used as the filter object.
        /// </summary>
        public string SelectedRepresentativeName
        {
            get => _selectedRepresentativeName;
            set
            {
                if (string.Equals(_selectedRepresentativeName, value)) { return; }

                _selectedRepresentativeName = value;
                RaisePropertyChanged(nameof(SelectedRepresentativeName));
            }
        }

        private DateTime _startDate;

        /// <summary>
        /// Only the date part is used when filtering and fetching; ResetFilter sets it to today.
        /// </summary>
        public DateTime StartDate
        {
            get => _startDate;
            set
            {
                if (DateTime.Equals(_startDate, value)) { return; }

                _startDate = value;
                RaisePropertyChanged(nameof(StartDate));
            }
        }

        private DateTime _endDate;

        /// <summary>
        /// Only the date part is used. The cloud fetch extends it to the last second of that day.
        /// </summary>
        public DateTime EndDate
        {
            get => _endDate;
            set
            {
                if (DateTime.Equals(_endDate, value)) { return; }

                _endDate = value;
                RaisePropertyChanged(nameof(EndDate));
            }
        }

        public override string Title => PaymentSummary;

        private decimal _total;

        /// <summary>
        /// Sum of the shown items' payment amounts, recomputed each time UpdateItems publishes.
        /// </summary>
        public decimal Total
        {
            get => _total;
            set
            {
                if (Decimal.Equals(_total, value)) { return; }

                _total = value;
                RaisePropertyChanged(nameof(Total));
            }
        }

        /// <summary>
        /// Each command property returns a new Command instance per get. Filter hides the panel and
        /// reapplies the selection.
        /// </summary>
        public ICommand FilterCommand => new Command(Filter);

        public ICommand HideFilterCommand => new Command(HideFilter);

        /// <summary>
        /// Disabled while IsBusy is true; the IsBusy setter re-raises this property so the binding
        /// picks up the change.
        /// </summary>
        public ICommand PrintCommand => new Command(async () => await PrintAsync(), () => !IsBusy);

        public ICommand PDFCommand => new Command(() => GeneratePdfFile(), () => !IsBusy);

        /// <summary>
        /// The tap arguments come from the Syncfusion list view and are unwrapped by the private
        /// SelectItemAsync overload.
        /// </summary>
        public ICommand SelectItemCommand => new Command<ItemTappedEventArgs>(async item => await SelectItemAsync(item));

        public ICommand ShowFilterCommand => new Command(ShowFilter);

        public ICommand ResetFilterCommand => new Command(ResetFilter);

        /// <summary>
        /// Prints the orders behind the shown items, falling back to an empty list if Items is
        /// null. It uses the dates, representative and method from the last UpdateItems snapshot,
        /// but the live SelectedStatusName.
        /// </summary>
        private async Task PrintAsync() => await _printing.PrintPaymentSummaryAsync(Items?.Select(i => i.PaymentOrder).ToList() ?? new List<WpOrder>(), FilteredStartDate, FilteredEndDate, FilteredRepresentative?.Name, FilteredPaymentMethod?.Name, SelectedStatusName);

        /// <summary>
        /// Returns at once; the loading work runs inside RunInBackground. The order matters:
        /// ResetFilter picks the first name of each list, so the options must exist first.
        /// UpdateItems then shows whatever is already cached before the slower cloud fetch.
        /// </summary>
        public override Task Initialize()
        {
            SubscribeToEvents();

            RunInBackground(async () =>
            {
                CurrencySymbol = Settings.CurrencySymbol;

                InitializePaymentMethods();
                InitializeStatus();
                InitializeSelectedStatus();
                UpdateRepresentatives();
                InitializeSelectedRepresentative();
                ResetFilter();
                UpdateItems();
                
                // The loading state is used only when the cache yields nothing, so cached results
                // stay visible during the fetch.
                if (!Items.Any()) { CurrentState = State.Loading; }

                await FetchAndCacheInfoFromCloudAsync();

                CurrentState = State.Content;

                // Both steps run again because the fetch also refreshed the cached representatives
                // and the orders for the range.
                UpdateRepresentatives();
                UpdateItems();
            });

            return Task.CompletedTask;
        }

        /// <summary>
        /// A created or updated payment triggers a rebuild from the repository only, with no cloud
        /// fetch, using the current filter.
        /// </summary>
        protected override void SubscribeToEvents()
        {
            MessagingCenter.Subscribe<object, WpOrder>(this, "PaymentCreatedOrUpdated", (sender, order) =>
            {
                RunInBackground(() =>
                {
                    UpdateItems();
                });
            });
        }

        /// <summary>
        /// Removes the same subscription, using the message name that SubscribeToEvents registered.
        /// </summary>
        protected override void UnsubscribeFromEvents()
        {
            MessagingCenter.Unsubscribe<Object, WpOrder>(this, "PaymentCreatedOrUpdated");
        }

        /// <summary>
        /// Options come from the payment methods available in Delayed mode for the current user.
        /// Blank names are dropped, the rest are sorted by name, and All is put first. For example,
        /// "Cash", "" and "Card" become All, Card, Cash, so First() selects All.
        /// </summary>
        private void InitializePaymentMethods()
        {
            var paymentMethodOptions = _paymentService.GetPaymentMethods(Enums.PaymentMode.Delayed, Session.CurrentUser)
                .Select(m => new PaymentMethodOption { Name = m.Name, PaymentMethod = m })
                .Where(o => !string.IsNullOrWhiteSpace(o.Name))
                .OrderBy(o => o.Name)
                .ToList();

            paymentMethodOptions.Insert(0, PaymentMethodOption.All);
            PossiblePaymentMethods = paymentMethodOptions;
            
            SelectedPaymentMethod = PossiblePaymentMethods.First();
        }

        /// <summary>
        /// Run after UpdateRepresentatives, so this is the All option; it is null if the list is
        /// empty.
        /// </summary>
        private void InitializeSelectedRepresentative() => SelectedRepresentative = PossibleRepresentatives?.FirstOrDefault();
        
        /// <summary>
        /// Looks only in the first configured document view group, for a document whose Code is
        /// "payment". If there is none, it returns and leaves PossibleStatuses and
        /// IsStatusFilterVisible as they were.
        /// </summary>
        private void InitializeStatus()
        {
            var ordering = Settings.CloudSettings.Ordering;
            var documentViewGroups = ordering.DocumentViewConfiguration.DocumentViewGroups;
            var cloudConfiguredDocuments = ordering.DocumentViewConfiguration.GetDocumentViews(AppConfiguration);
            var groupConfigList = Settings.GetDocumentGroupConfigList();
            var documentViewGroupOptions = Settings.GenerateDocumentViewGroups(documentViewGroups, groupConfigList);
            documentViewGroupOptions = Settings.SetDocuments(cloudConfiguredDocuments, documentViewGroupOptions);

            // Code is null-checked before Equals, so documents without a code are skipped rather
            // than throwing.
            var paymentDocumentView = documentViewGroupOptions?.FirstOrDefault()?.Documents?.FirstOrDefault(i => i.Code != null && i.Code.Equals("payment"));

            if (paymentDocumentView == null) { return; }

            var statuses = paymentDocumentView?.Statuses?.ToList() ?? new List<WpCloudDocumentViewStatus>();
            
            var paymentStatuses = new List<WpCloudDocumentViewStatus>();
            if (!statuses.IsNullOrEmpty()) { paymentStatuses = statuses.OrderBy(i => i.Slug).ToList(); }

            // With no payment statuses the status filter is hidden. PossibleStatuses then stays
            // empty, and UpdateItems treats the empty selection as All.
            if (paymentStatuses.IsNullOrEmpty())
            {
                IsStatusFilterVisible = false;
                return;
            }

            IsStatusFilterVisible = true;

            // Each option keeps the slug for filtering and the display name for the picker.
            // Options are ordered by slug, not by display name, and All is inserted first.
            var statusOptions = new List<StatusOption>();
            
            foreach (var paymentStatus in paymentStatuses)
            {
                var statusName = Settings.GetStatusDisplayName(paymentStatus.Slug);
                var statusOption = new StatusOption {Slug = paymentStatus.Slug, Name = statusName};
                statusOptions.Add(statusOption);
            }

            statusOptions.Insert(0, StatusOption.All);
            PossibleStatuses = statusOptions;
        }

        /// <summary>
        /// Null when no statuses were loaded; UpdateItems then falls back to StatusOption.All.
        /// </summary>
        private void InitializeSelectedStatus() => SelectedStatus = PossibleStatuses?.FirstOrDefault();

        /// <summary>
        /// Direct or white-label configurations offer only All. Otherwise the list holds the
        /// supplier's cached representatives that the integrity service lets the current user see,
        /// named by full name, blanks dropped, sorted, with All first.
        /// </summary>
        private void UpdateRepresentatives()
        {
            if (AppConfiguration.IsDirectOrWhiteLabel)
            {
                PossibleRepresentatives = new List<UserOption> { UserOption.All };
                return;
            }

            var representatives = _userRepository.GetRepresentatives(Session.Supplier);
            var representativeOptions = _userIntegrity
                .GetRepresentativesVisibleTo(Session.CurrentUser, representatives)
                .Select(u => new UserOption { Name = u.GetFullName(), User = u })
                .Where(o => !string.IsNullOrWhiteSpace(o.Name))
                .OrderBy(o => o.Name)
                .ToList();

            representativeOptions.Insert(0, UserOption.All);
            PossibleRepresentatives = representativeOptions;
        }

        /// <summary>
        /// The Filtered* values record what the last UpdateItems applied; PrintAsync reads them for
        /// the printed header.
        /// </summary>
        private DateTime _filteredStartDate;

        private DateTime FilteredStartDate
        {
            get => _filteredStartDate;
            set
            {
                if (DateTime.Equals(_filteredStartDate, value)) { return; }

                _filteredStartDate = value;
                RaisePropertyChanged(nameof(FilteredStartDate));
            }
        }

        private DateTime _filteredEndDate;

        private DateTime FilteredEndDate
        {
            get => _filteredEndDate;
            set
            {
                if (DateTime.Equals(_filteredEndDate, value)) { return; }

                _filteredEndDate = value;
                RaisePropertyChanged(nameof(FilteredEndDate));
            }
        }

        private PaymentMethodOption _filteredPaymentMethod;

        private PaymentMethodOption FilteredPaymentMethod
        {
            get => _filteredPaymentMethod;
            set
            {
                if (Equals(_filteredPaymentMethod, value)) { return; }

                _filteredPaymentMethod = value;
                RaisePropertyChanged(nameof(FilteredPaymentMethod));
            }
        }

        private UserOption _filteredRepresentative;

        private UserOption FilteredRepresentative
        {
            get => _filteredRepresentative;
            set
            {
                if (Equals(_filteredRepresentative, value)) { return; }

                _filteredRepresentative = value;
                RaisePropertyChanged(nameof(FilteredRepresentative));
            }
        }

        private StatusOption _filteredStatus;

        private StatusOption FilteredStatus
        {
            get => _filteredStatus;
            set
            {
                if (Equals(_filteredStatus, value)) { return; }

                _filteredStatus = value;
                RaisePropertyChanged(nameof(FilteredStatus));
            }
        }

        /// <summary>
        /// Resolves the picker names into options, queries cached payment orders for the date
        /// range, and narrows them by status, in-app creation, visibility, representative and
        /// payment method. It then publishes the list, count and total. Dates are cut to midnight,
        /// so a StartDate of 14:30 queries from 00:00 that day.
        /// </summary>
        private void UpdateItems()
        {
            FilteredStartDate = StartDate.Date;
            FilteredEndDate = EndDate.Date;
            // A name matching no option, including an empty one, resolves to
            // PaymentMethodOption.All.
            SelectedPaymentMethod = PossiblePaymentMethods.FirstOrDefault(i => (i?.Name ?? string.Empty).Equals(SelectedPaymentMethodName, StringComparison.OrdinalIgnoreCase)) ?? PaymentMethodOption.All;
            FilteredPaymentMethod = SelectedPaymentMethod ?? PaymentMethodOption.All;
            // Status is matched by the slug of its selected name, payment method by its selected
            // name. An empty name falls back to the All name, which lets every item through.
            SelectedPaymentMethodName = !string.IsNullOrEmpty(SelectedPaymentMethodName) ? SelectedPaymentMethodName : PaymentMethodOption.All.Name;
            SelectedRepresentativeName = !string.IsNullOrEmpty(SelectedRepresentativeName) ? SelectedRepresentativeName : UserOption.All.Name;
            // The name is defaulted to All first, so an empty selection resolves to the All
            // option.
            SelectedRepresentative = PossibleRepresentatives.FirstOrDefault(i => (i?.Name ?? string.Empty).Equals(SelectedRepresentativeName, StringComparison.OrdinalIgnoreCase));
            FilteredRepresentative = SelectedRepresentative ?? UserOption.All;
            var filteredRepresentativeUser = FilteredRepresentative.User;
            FilteredStatus = SelectedStatus ?? StatusOption.All;
            SelectedStatusName = !string.IsNullOrEmpty(SelectedStatusName) ? SelectedStatusName : StatusOption.All.Name;
            // The status name is turned into a slug through the options. For example, a display
            // name whose option has slug "paid" filters on "paid". A name matching no option is
            // itself used as the slug.
            var selectedStatusSlug = PossibleStatuses.FirstOrDefault(i => (i?.Name ?? string.Empty).Equals(SelectedStatusName, StringComparison.OrdinalIgnoreCase))?.Slug ?? SelectedStatusName;
            
            // The representative filter is skipped when the All name is selected. Otherwise an
            // order passes only if it was created by the resolved representative's user.
            var items = _orderRepository.GetPaymentOrders(Session.Supplier, FilteredStartDate, FilteredEndDate)
                .Where(o =>
                    SelectedStatusName.Equals(StatusOption.All.Name, StringComparison.OrdinalIgnoreCase) ||
                    string.IsNullOrEmpty(SelectedStatusName) ||
                    (o.StatusSlug ?? string.Empty).Equals(selectedStatusSlug, StringComparison.OrdinalIgnoreCase)
                )
                .Where(o => IsCreatedInApp(o) && IsVisibleToCurrentUser(o))
                .Where(o =>
                    SelectedRepresentativeName.Equals(UserOption.All.Name, StringComparison.OrdinalIgnoreCase) ||
                    string.IsNullOrEmpty(SelectedRepresentativeName) ||
                    o.IsCreatedBy(filteredRepresentativeUser))
                .Select(ToPaymentItemViewModel).Where(i =>
                    string.IsNullOrEmpty(SelectedPaymentMethodName) ||
                    SelectedPaymentMethodName.Equals(
                        PaymentMethodOption.All.Name,
                        StringComparison.OrdinalIgnoreCase
                    ) ||
                    (i.PaymentMethod?.Name ?? string.Empty).Equals(SelectedPaymentMethodName, StringComparison.OrdinalIgnoreCase)
                ).OrderByDescending(i => i.Date).ThenByDescending(i => i.DocumentNumber)
                .ToObservableCollection();

            // Items, Count and Total are computed from the same collection and set together, so
            // the count and total always match the list.
            RunInForeground(() =>
            {
                Items = items;
                Count = items.Count;
                Total = items.Sum(i => i.Total);
            }, false);
        }
        
        /// <summary>
        /// Orders with a blank CreatedBy are treated as not made in the app and never appear.
        /// </summary>
        private bool IsCreatedInApp(WpOrder paymentOrder) => !string.IsNullOrWhiteSpace(paymentOrder.CreatedBy);
        
        /// <summary>
        /// Super representatives see every order. Anyone else sees only orders created by one of
        /// the users in PossibleRepresentatives, so UpdateRepresentatives must have run first.
        /// </summary>
        private bool IsVisibleToCurrentUser(WpOrder paymentOrder)
        {
            if (Session.CurrentUser.IsSuperRepresentative()) { return true; }
            return PossibleRepresentatives?.Any(r => paymentOrder.IsCreatedBy(r.User)) == true;
        }

        /// <summary>
        /// paymentOrder.User is dereferenced directly, so every order reaching here needs a user.
        /// The payment method is looked up by slug first, then by name if the slug yields nothing.
        /// Total takes the order's PaymentAmount.
        /// </summary>
        private PaymentItemViewModel ToPaymentItemViewModel(WpOrder paymentOrder)
        {
            var model = new PaymentItemViewModel
            {
                CompanyName = paymentOrder.User.BillingAddress?.CompanyName,
                CurrencySymbol = paymentOrder.CurrencySymbol,
                Date = paymentOrder.CreatedAt,
                DisplayDocumentNumbers = paymentOrder.GetDisplayDocumentNumbers(true),
                DocumentNumber = paymentOrder.GetPaymentNumber(true),
                Id = paymentOrder.Id,
                PaymentMethod = _paymentMethodFactory.GetPaymentMethodFromSlug(paymentOrder.PaymentMethodSlug) ?? _paymentMethodFactory.GetPaymentMethodFromName(paymentOrder.PaymentMethodName),
                PaymentOrder = paymentOrder,
                PaymentOrderId = paymentOrder.PaymentId,
                TemporaryReceiptNumber = paymentOrder.TemporaryReceiptNumber,
                RepresentativeName = paymentOrder.CreatedByName,
                ShouldShowRepresentativeName = true,
                Status = paymentOrder.Status,
                Total = paymentOrder.PaymentAmount
            };

            return model;
        }

        /// <summary>
        /// Same refresh as the end of Initialize, but without changing CurrentState.
        /// </summary>
        public override async Task ReloadAsync()
        {
            await FetchAndCacheInfoFromCloudAsync();
            UpdateRepresentatives();
            UpdateItems();
        }

        private DateTime _fetchedStartDate;

        /// <summary>
        /// FetchedStartDate and FetchedEndDate record the range sent in the last cloud request;
        /// Filter compares them with the current dates.
        /// </summary>
        private DateTime FetchedStartDate
        {
            get => _fetchedStartDate;
            set
            {
                if (DateTime.Equals(_fetchedStartDate, value)) { return; }

                _fetchedStartDate = value;
                RaisePropertyChanged(nameof(FetchedStartDate));
            }
        }

        private DateTime _fetchedEndDate;

        private DateTime FetchedEndDate
        {
            get => _fetchedEndDate;
            set
            {
                if (DateTime.Equals(_fetchedEndDate, value)) { return; }

                _fetchedEndDate = value;
                RaisePropertyChanged(nameof(FetchedEndDate));
            }
        }

        /// <summary>
        /// Requests the day-aligned range. For example, an EndDate of 5 March 14:00 becomes 5 March
        /// 23:59:59, so the whole end day is included. A specific representative fetches that
        /// user's orders with payment-related statuses, using user id 0 if the option has no user.
        /// All fetches the supplier's in-app payment orders. Representatives are refreshed in both
        /// cases.
        /// </summary>
        private async Task FetchAndCacheInfoFromCloudAsync()
        {
            FetchedStartDate = StartDate.Date;
            FetchedEndDate = EndDate.Date.AddDays(1).AddSeconds(-1);
            var representative = SelectedRepresentative ?? UserOption.All;
            var user = representative.User;
            var userId = user?.Id ?? 0;
            var supplier = Session.Supplier;

            // SelectedRepresentative was set by the last UpdateItems or by
            // InitializeSelectedRepresentative, so this follows the last applied choice, not the
            // picker text.
            if (representative != UserOption.All)
            {
                await _orderRepository.FetchAndCacheRepresentativeOrdersByDateAndStatusesFromCachedApiV4Async(supplier, userId, WpOrderStatuses.PaymentRelatedStatusSlugs, FetchedStartDate, FetchedEndDate);
            }
            else
            {
                await _orderRepository.FetchAndCachePaymentOrdersCreatedInApp(supplier, FetchedStartDate, FetchedEndDate);
            }

            await _userRepository.FetchAndCacheRepresentativesAsync(supplier);
        }

        /// <summary>
        /// Hides the panel first, then in the background applies the new selection to cached data
        /// right away. It fetches from the cloud and applies again unless both current dates equal
        /// the fetched ones.
        /// </summary>
        private void Filter()
        {
            HideFilter();

            RunInBackground(async () =>
            {
                UpdateItems();
                
                if (StartDate.Date == FetchedStartDate && EndDate.Date == FetchedEndDate) { return; }
                
                await FetchAndCacheInfoFromCloudAsync();
                UpdateItems();
            });
        }

        private void HideFilter() => IsFilterVisible = false;

        /// <summary>
        /// Selects today's date and the first name of each list, which is the All entry once the
        /// lists are built. It changes only the picker state; nothing is re-queried until
        /// UpdateItems runs.
        /// </summary>
        private void ResetFilter()
        {
            StartDate = DateTime.Today.Date;
            EndDate = DateTime.Today.Date;
            SelectedRepresentativeName = PossibleRepresentativeNames?.FirstOrDefault();
            SelectedPaymentMethodName = PossiblePaymentMethodNames?.FirstOrDefault();
            SelectedStatusName = PossibleStatusNames?.FirstOrDefault();
        }

        private void ShowFilter() => IsFilterVisible = true;

        /// <summary>
        /// The inner overload reads item.PaymentOrder, so the tapped data must be a
        /// PaymentItemViewModel.
        /// </summary>
        private Task SelectItemAsync(ItemTappedEventArgs item) => SelectItemAsync(item.ItemData as PaymentItemViewModel);

        /// <summary>
        /// Opens the payment detail page for the tapped item's order, with the navigation wrapped
        /// in EnsureSingleNavigationAsync.
        /// </summary>
        private async Task SelectItemAsync(PaymentItemViewModel item)
        {
            await EnsureSingleNavigationAsync(async () =>
            {
                var parameter = new PaymentDetailsParameter { PaymentOrder = item.PaymentOrder };
                await Navigation.GoToPaymentDetailPageAsync(parameter);
            });
        }

        /// <summary>
        /// Builds the PDF from the orders behind the shown items. Unlike printing, it passes the
        /// live StartDate and EndDate and the options resolved by the last UpdateItems. The file
        /// name is stamped with local time in yyyyMMdd_HHmmss form, so repeated exports get
        /// distinct names.
        /// </summary>
        private void GeneratePdfFile()
        {
            RunInBackground(async () =>
            {
                await EnsureSingleNavigationAsync(async () =>
                {
                    var orders = Items?.Select(i => i.PaymentOrder).ToList() ?? new List<WpOrder>();

                    var stream = await _pdfGeneration.GeneratePaymentSummaryPdfAsync(
                        orders,
                        StartDate,
                        EndDate,
                        SelectedRepresentative.Name,
                        SelectedPaymentMethod.Name,
                        SelectedStatusName);

                    var filename = $"Payment Summary {DateTime.Now:yyyyMMdd_HHmmss}";

                    await _pdfExecutor.ViewAsync(
                        PaymentSummaryPdf,
                        stream,
                        null,
                        filename,
                        false);
                });
            });
        }
    }
}
