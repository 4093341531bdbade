/*
 * Supplies the shared logic behind the history screen's order, task and stock count lists, which
 * derived strategies extend with their own fetching, initialization and item selection. Setup runs
 * from the cloud settings' document view configuration to named document view groups, each holding
 * document views whose filter lists are built from the view's filters, annotations and sorts.
 * InitializeDocumentGroups must fill viewModel.DocumentViewGroups before InitializeFilters reads
 * them. The resulting filter collections drive both the in-memory predicates and the filtered
 * fetch paths, which find filters by type and by name such as "Status" or "Date Range", so the
 * names given in GetFilter must match the names looked up later. GenerateAnnotation turns a
 * document view's first two annotations into list text, and the IsBulkStatusChange and IsSelectAll
 * flags are shared between the selection methods and item creation.
 */
namespace Alvevo.Arclight.Base.Core.Services.HistoryStrategy
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using Alvevo.Arclight.Base.Core.Enums;
    using Alvevo.Arclight.Base.Core.ItemViewModels;
    using Alvevo.Arclight.Base.Core.ItemViewModels.HistoryItemViewModels;
    using Alvevo.Arclight.Base.Core.Models.Alvevo;
    using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
    using Alvevo.Arclight.Base.Core.Models.WordPress;
    using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
    using Alvevo.Arclight.Base.Core.Models.WordPress.SettingsPortal;
    using Alvevo.Arclight.Base.Core.Models.WordPress.StockCount;
    using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
    using Alvevo.Arclight.Base.Core.Repositories;
    using Alvevo.Arclight.Base.Core.Resources;
    using Alvevo.Arclight.Base.Core.ViewModels;
    using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
    using Alvevo.SharedLibrary.Utils;
    using MvvmCross.Navigation;

    /// <summary>
    /// Base for history strategies. Derived classes supply fetching, initialization, the ordered
    /// group names and item selection, and inherit filter building, predicates and annotation
    /// formatting.
    /// </summary>
    public abstract class BaseHistoryStrategy : IHistoryStrategy
    {
        /// <summary>
        /// Read only by InitializeFilters, which gives this value to the activity tab's date range
        /// filter.
        /// </summary>
        private const int DefaultActivityTabDaysBetweenStartDateAndEndDate = 120;
        /// <summary>
        /// Used only by GenerateAnnotation, to resolve "checkout_addon" annotations.
        /// </summary>
        private readonly ICheckoutAddonService _checkoutAddonService;

        /// <summary>
        /// Stores every dependency for the lifetime of the strategy. Nothing here is checked for
        /// null, so each service is dereferenced directly by the methods that need it.
        /// </summary>
        public BaseHistoryStrategy(ICheckoutAddonService checkoutAddonService, IMvxNavigationService navigation, ISessionService session, ISettingsService settings, IOrderIntegrityService orderIntegrity, IOrderRepository orderRepository, IUserRepository userRepository, IFilterService filterService, ITripService tripService, ITripAnnotationService tripAnnotationService)
        {
            this._checkoutAddonService = checkoutAddonService;
            this.Navigation = navigation;
            this.Session = session;
            this.OrderIntegrity = orderIntegrity;
            this.Settings = settings;
            this.OrderRepository = orderRepository;
            this.UserRepository = userRepository;
            this.FilterService = filterService;
            this.TripService = tripService;
            this.TripAnnotationService = tripAnnotationService;
        }

        protected ISessionService Session { get; private set; }

        protected IOrderIntegrityService OrderIntegrity { get; private set; }

        protected ISettingsService Settings { get; private set; }

        protected IOrderRepository OrderRepository { get; private set; }

        protected IUserRepository UserRepository { get; private set; }

        protected IMvxNavigationService Navigation { get; private set; }

        protected IFilterService FilterService { get; private set; }

        protected ITripService TripService { get; private set; }

        protected ITripAnnotationService TripAnnotationService { get; private set; }

        /// <summary>
        /// Read in ToItemViewModel and passed by value into each order item, so a later change only
        /// affects items built afterwards.
        /// </summary>
        public bool IsBulkStatusChange { get; set; }

        /// <summary>
        /// Written by SetSelectAllItems and SelectAllCurrentHistoryDocumentSelectionItems and
        /// copied into each new order item, so items created after a select-all start in the same
        /// selection state.
        /// </summary>
        public bool IsSelectAll { get; set; }

        /// <summary>
        /// The base version returns a one-element list holding only the session's current user.
        /// Derived strategies can override it to offer a wider set of representatives.
        /// </summary>
        public virtual IList<WpUser> GetRepresentatives()
        {
            return new List<WpUser> { this.Session.CurrentUser };
        }

        /// <summary>
        /// Builds the list row for one history entry by type. Orders get status color, two
        /// annotations, representative and price visibility. Tasks get the customer user's display
        /// string. Anything else is treated as a stock count event.
        /// </summary>
        public virtual HistoryItemViewModel ToItemViewModel(IHistoryData historyDataItem, CloudDocumentViewItemViewModel selectedDocument, IList<WpUser> representatives, string currencySymbol, bool hasSelectedCustomer, ObservableCollection<BaseFilter> filters = null)
        {
            if (historyDataItem is WpOrder wpOrder)
            {
                // A null selected document is handled as a view with no annotations and no
                // statuses. GenerateAnnotation then returns (null, null) for both slots, and the
                // status color is looked up against an empty list.
                var annotations = selectedDocument?.Annotations ?? new List<WpCloudDocumentViewAnnotation>();
                var statuses = selectedDocument?.Statuses ?? new List<WpCloudDocumentViewStatus>();

                var documentStatusKey = wpOrder.StatusSlug;
                var statusColor = this.OrderIntegrity.GetStatusColor(statuses, documentStatusKey);

                // Only the first two annotations of the view (indexes 0 and 1) ever appear on an
                // order row. Each result pairs the display value with the label to show, and that
                // label is empty unless the annotation asks to show its name.
                var annotation1 = this.GenerateAnnotation(0, annotations, wpOrder, filters);
                var annotationValue1 = annotation1.Item1;
                var annotationKey1 = annotation1.Item2;
                var annotation2 = this.GenerateAnnotation(1, annotations, wpOrder, filters);
                var annotationValue2 = annotation2.Item1;
                var annotationKey2 = annotation2.Item2;

                var representative = this.OrderIntegrity.GetRepresentativeNameFromOrder(wpOrder, representatives);

                // The debtor name is shown only when the list isn't already narrowed to one
                // customer.
                var isDebtorNameVisible = !hasSelectedCustomer;
                var isBulkStatusChange = this.IsBulkStatusChange;
                // Prices are gated by the "read_document_prices" capability only when prices are
                // hidden by default or the supplier is on Cloud2. Otherwise they are visible.
                var canViewOrderPrice = this.Settings.CloudSettings.Users.HidePricesByDefault || this.Session.Supplier.IsOnCloud2
                    ? this.Session.CurrentUser.Can("read_document_prices")
                    : true;

                // Purchase orders and goods-received documents never show prices, whatever the
                // capability check above returned.
                if (documentStatusKey == "purchase-order" || documentStatusKey == "goods-received")
                {
                    canViewOrderPrice = false;
                }

                return new HistoryOrderItemViewModel(wpOrder, representative, statusColor, annotationValue1, annotationValue2, annotationKey1, annotationKey2, isDebtorNameVisible, currencySymbol, canViewOrderPrice, isBulkStatusChange, this.IsSelectAll);
            }
            else if (historyDataItem is WpTask wpTask)
            {
                // CustomerUserId.Value requires the task to carry a customer user id. The user
                // lookup may return null, in which case the row receives a null name through the
                // ?. operator.
                return new HistoryTaskItemViewModel(wpTask, this.UserRepository.GetUser(this.Session.Supplier, wpTask.CustomerUserId.Value)?.ToString(), this.Navigation);
            }
            else
            {
                return new HistoryStockEventItemViewModel(historyDataItem as WpStockCountEvent);
            }
        }

        /// <summary>
        /// Virtual hook for a single day's page of orders. GetOrdersMore calls it once per day
        /// offset, and the trailing false is passed as given to the repository.
        /// </summary>
        public virtual IList<WpOrder> GetOrdersBasedOnDayOffset(int loadMoreDayOffset, int? userId, Supplier supplier, List<string> statuses, string searchText)
        {
            var orders = this.OrderRepository.GetOrdersForToday(supplier, loadMoreDayOffset, userId, statuses, searchText, false);

            return orders;
        }

        /// <summary>
        /// Loads consecutive days starting at loadMoreDayOffset until either
        /// loadMoreConsecutiveLoadsThreshold days have been read or more than
        /// orderCountThresholdForUI orders have been collected. It returns the next unread offset
        /// together with the orders. Example: offset 5, up to 3 days, threshold 50; day 5 yields 30
        /// and day 6 yields 25, so 55 &gt; 50 stops the loop and (7, 55 orders) is returned.
        /// </summary>
        public Tuple<int, IList<WpOrder>> GetOrdersMore(int loadMoreDayOffset, int loadMoreConsecutiveLoadsThreshold, int orderCountThresholdForUI, int? userId, Supplier supplier, List<string> statuses, string searchText)
        {
            var result = new List<WpOrder>();
            for (var i = 0; i < loadMoreConsecutiveLoadsThreshold; i++)
            {
                var orders = this.GetOrdersBasedOnDayOffset(loadMoreDayOffset, userId, supplier, statuses, searchText);

                result.AddRange(orders);

                // The offset is advanced before the break test, so the returned offset always
                // points past the last day read and a following call does not reload it.
                loadMoreDayOffset++;

                // The comparison is strictly greater than, so exactly reaching the threshold keeps
                // loading.
                if (result.Count > orderCountThresholdForUI)
                {
                    break;
                }
            }

            return new Tuple<int, IList<WpOrder>>(loadMoreDayOffset, result);
        }

        /// <summary>
        /// Returns every matching order only when the count is above zero and below the threshold.
        /// Otherwise it returns an empty list and the caller must page in orders instead. Example
        /// with threshold 200: 150 orders are loaded in full, while 0 or 250 give an empty list.
        /// </summary>
        public IList<WpOrder> GetOrdersInitial(int orderCountThresholdForInitialLoad, int? userId, Supplier supplier, List<string> statuses, string searchText)
        {
            var totalOrders = this.OrderRepository.CountOrders(supplier, userId, statuses);

            var needsInitialLoad = totalOrders < orderCountThresholdForInitialLoad && totalOrders != 0;

            // The null arguments leave the repository's other filters unset; only statuses, user
            // and search text narrow this query.
            var orders = !needsInitialLoad ? new List<WpOrder>() : this.OrderRepository.GetOrders(supplier, statuses, null, userId, null, searchText, null, null);

            return orders;
        }

        /// <summary>
        /// Builds the group tabs from the cloud settings and fills viewModel.DocumentViewGroups,
        /// which InitializeFilters needs afterwards. If the initial parameter names a group, it
        /// also preselects that group.
        /// </summary>
        protected void InitializeDocumentGroups(HistoryViewModel viewModel)
        {
            var ordering = this.Settings.CloudSettings.Ordering;
            var documentGroupCodes = ordering.DocumentViewConfiguration.DocumentViewGroups;
            var documentViews = ordering.DocumentViewConfiguration.GetDocumentViews(viewModel.AppConfiguration);

            var documentGroupsConfigList = this.GetDocumentGroupConfigList();
            // Group order follows the derived class's config list, not the order in the cloud
            // settings, and groups missing from that list are dropped.
            var documentViewGroups = this.GenerateDocumentViewGroups(documentGroupCodes, documentGroupsConfigList);
            documentViewGroups = this.SetDocuments(documentViews, documentViewGroups);

            var documentGroupNames = this.GenerateDocumentViewNames(documentViewGroups);

            viewModel.DocumentViewGroups = documentViewGroups;
            // The group selector is shown only when there is more than one group to choose from.
            viewModel.IsDocumentViewGroupVisible = documentViewGroups.Count > 1;
            viewModel.DocumentViewGroupNames = documentGroupNames;

            // Without a requested group, the selected index is left as it was.
            var selectedGroupFromParam = viewModel.InitialParameter?.SelectedDocumentViewGroup ?? string.Empty;
            if (string.IsNullOrEmpty(selectedGroupFromParam))
            {
                return;
            }

            // Names are compared ignoring case. If nothing matches, SelectedDocumentViewGroupIndex
            // is left unchanged.
            for (var i = 0; i < documentGroupNames.Count; i++)
            {
                var groupName = documentGroupNames[i] ?? "";
                if (selectedGroupFromParam.Equals(groupName, StringComparison.OrdinalIgnoreCase))
                {
                    viewModel.SelectedDocumentViewGroupIndex = i;
                    return;
                }
            }
        }

        /// <summary>
        /// Produces the (value, label) pair for the annotation at index. (null, null) means the
        /// slot is absent or switched off in the Display filter, and ("", "") means the annotation
        /// resolved to nothing. The value comes from the data mapping type and is then reformatted
        /// by display type. The label is the annotation name only when ShouldShowName is true and
        /// the display type is not "bool".
        /// </summary>
        public (string, string) GenerateAnnotation(int index, IList<WpCloudDocumentViewAnnotation> annotations, WpOrder order, ObservableCollection<BaseFilter> filters = null)
        {
            if (annotations == null || !annotations.Any() || index >= annotations.Count)
            {
                // An out-of-range index is a normal case: a view with one annotation still gets
                // asked for index 1.
                return (default, default);
            }

            var type = annotations[index].DataMapping.Type;
            string annotationResult = null;
            var annotationKey = annotations[index].DataMapping.Key;

            // The Display filter built by GetDisplayFilter uses annotation keys as option codes. A
            // deselected option hides that annotation on every row.
            var displayFilter = filters?.Where(filter => filter.Name == "Display").FirstOrDefault() as MultiSelectionFilter;
            if (displayFilter != null)
            {
                foreach (var option in displayFilter.SelectionOptions)
                {
                    if (option.Code == annotationKey && !option.IsSelected)
                    {
                        return (default, default);
                    }
                }
            }

            // An unrecognized type, or a property key not listed below, leaves annotationResult
            // null. The method then returns ("", "").
            if (type == "custom_field")
            {
                annotationResult = order.CustomFields.GetString(annotationKey);
            }
            else if (type == "checkout_addon")
            {
                annotationResult = this._checkoutAddonService.GetCheckoutAddOnValue(order, annotationKey);
            }
            else if (type == "property")
            {
                if (annotationKey == "id")
                {
                    annotationResult = order.Id.ToString();
                }
                else if (annotationKey == "delivery_date")
                {
                    annotationResult = order.DeliveryDateLocalTime?.ToString(AppResource.OrderDateFormat) ?? "";
                }
                else if (annotationKey == "is_fully_transferred")
                {
                    // For this flag the text shown is the annotation's own name, and an
                    // untransferred order shows nothing.
                    annotationResult = order.IsFullyTransferred ? annotations[index].Name : string.Empty;
                }
                else if (annotationKey == "delivered_at")
                {
                    annotationResult = order.DeliveredAtLocalTime?.ToString(AppResource.OrderDateFormat) ?? "";
                }
                else if (annotationKey == "driver_name")
                {
                    annotationResult = order.TripDriverName;
                }
                else if (annotationKey == "trip_annotation")
                {
                    // This string always contains two literal spaces, so it never counts as empty
                    // below, even when the trip number and date are missing.
                    annotationResult = $"{AppResource.Trip} {order.TripOfDay} {order.TripStartedScheduledDate?.ToLocalTime().ToString(AppResource.MilestoneDateFormat)}";
                }
                else if (annotationKey == "external_document_number")
                {
                    annotationResult = order.ExternalDocumentNumber;
                }
            }


            // Display type post-processing. "bool" keeps the value only when ShouldShowName is
            // true. "date_time" and "date" reparse the text and reformat it, and leave it
            // unchanged when parsing fails.
            if (annotations[index].DisplayType == "bool")
            {
                annotationResult = annotations[index].ShouldShowName.GetValueOrDefault() ? annotationResult : string.Empty;
            }
            else if (annotations[index].DisplayType == "date_time")
            {
                // Try to parse the annotationResult to a DateTime
                if (DateTime.TryParse(annotationResult, out var parsedDateTime))
                {
                    // If the parsed DateTime is successful, convert it to the desired format
                    annotationResult = annotationKey == "Trip Start Date/Time" ? parsedDateTime.ToDateDisplay() : parsedDateTime.ToString(AppResource.OrderDateFormat);
                }
            }
            else if (annotations[index].DisplayType == "date")
            {
                // Uses the invariant culture so that a date written earlier with
                // AppResource.OrderDateFormat parses back with that exact pattern. Example: a
                // delivery_date annotation with display type "date" is formatted, then parsed here
                // and shown through ToDateDisplay.
                var provider = System.Globalization.CultureInfo.InvariantCulture;
                if (DateTime.TryParseExact(annotationResult, AppResource.OrderDateFormat, provider, System.Globalization.DateTimeStyles.None, out var parsedDate))
                {
                    annotationResult = parsedDate.ToDateDisplay();
                }
            }

            if (string.IsNullOrEmpty(annotationResult))
            {
                return (string.Empty, string.Empty);
            }

            // No label is returned when ShouldShowName is null or false. For "bool" annotations
            // the name is already the value, so it is not repeated as a label.
            if ((annotations[index].ShouldShowName == null) || ((annotations[index].ShouldShowName ?? false) == false) || (annotations[index].DisplayType == "bool"))
            {
                return (annotationResult, string.Empty);
            }
            else
            {
                return (annotationResult, annotations[index].Name);
            }
        }

        /// <summary>
        /// Walks the config list in its own order and takes the first cloud group with an exactly
        /// equal Name. Config names with no cloud group are skipped, and a name listed twice yields
        /// two groups. A null DocumentViewCodes becomes an empty list so later code can enumerate
        /// it.
        /// </summary>
        protected virtual List<DocumentViewGroup> GenerateDocumentViewGroups(IList<WpCloudDocumentViewGroup> groups, List<string> documentConfigList)
        {
            var documentViewGroups = new List<DocumentViewGroup>();
            foreach (var item in documentConfigList)
            {
                var matchingDocumentViewGroup = groups.FirstOrDefault(x => x.Name == item);
                if (matchingDocumentViewGroup != null)
                {
                    documentViewGroups.Add(new DocumentViewGroup
                    {
                        Name = matchingDocumentViewGroup.Name,
                        Code = matchingDocumentViewGroup.Code,
                        DocumentViewCodes = matchingDocumentViewGroup.DocumentViewCodes ?? new List<string>(),
                    });
                }
            }

            return documentViewGroups;
        }

        /// <summary>
        /// Fills each group's Documents in place and returns the same list instance it received.
        /// </summary>
        protected virtual List<DocumentViewGroup> SetDocuments(IList<WpCloudDocumentView> docTypes, List<DocumentViewGroup> documentViewGroups)
        {
            foreach (var group in documentViewGroups)
            {
                var documents = this.GetDocuments(docTypes, group.DocumentViewCodes);
                group.Documents = documents;
            }

            return documentViewGroups;
        }

        /// <summary>
        /// Names come out in group order, so a name's index is also that group's index.
        /// InitializeDocumentGroups relies on this to set SelectedDocumentViewGroupIndex.
        /// </summary>
        protected IList<string> GenerateDocumentViewNames(List<DocumentViewGroup> documentViewGroups)
        {
            return documentViewGroups
                    .Select(x => x.Name)
                    .ToList();
        }

        /// <summary>
        /// Keeps the order of the available views, not the order of the codes. Each matching view
        /// is wrapped in a new item view model, and a code with no matching view is silently
        /// ignored.
        /// </summary>
        protected virtual IList<CloudDocumentViewItemViewModel> GetDocuments(IList<WpCloudDocumentView> availableViewCodes, IList<string> viewCodes)
        {
            var docTypes = availableViewCodes.Where(x =>
                viewCodes.Any(c => x.Code == c))
                .Select(x => new CloudDocumentViewItemViewModel(x))
                .ToList();

            return docTypes;
        }

        /// <summary>
        /// Builds a filter collection for every document in every group, so it must run after
        /// InitializeDocumentGroups has set DocumentViewGroups.
        /// </summary>
        protected void InitializeFilters(HistoryViewModel viewModel)
        {
            foreach (var documentGroup in viewModel.DocumentViewGroups)
            {
                // The group code must equal "activity" exactly (case-sensitive). A group or code
                // that is null counts as not the activity tab.
                var isActivityTab = documentGroup?.Code?.Equals("activity") ?? false;
                foreach (var document in documentGroup.Documents)
                {
                    document.BoFilters = this.CreateFilters(document, viewModel);
                    // For the activity tab, the first DateRangeFilter in sequence order, if any,
                    // has its span set to 120 days instead of the filter's own
                    // default.
                    if (isActivityTab && !document.BoFilters.IsNullOrEmpty() && document.BoFilters.OfType<DateRangeFilter>().FirstOrDefault() is DateRangeFilter activityDateRangeFilter)
                    {
                        activityDateRangeFilter.DaysBetweenStartDateAndEndDate = DefaultActivityTabDaysBetweenStartDateAndEndDate;
                    }
                }
            }
        }

        /// <summary>
        /// Turns a document view's configuration into the filter panel. Configured filters are
        /// mapped by GetFilter, with unsupported ones dropped. Display, Sort By, Driver and Trip of
        /// Day filters are added when applicable, and the result is ordered by SequenceNumber.
        /// OrderBy is stable, so entries with the same number keep the order in which they were
        /// added.
        /// </summary>
        protected virtual ObservableCollection<BaseFilter> CreateFilters(CloudDocumentViewItemViewModel selectedDoc, HistoryViewModel viewModel)
        {
            var sorts = selectedDoc.Sorts;
            var filters = selectedDoc.Filters;
            var annotations = selectedDoc.Annotations;
            // GetFilter reads DataMapping.Type, so a missing mapping is replaced with an empty one
            // here. This writes back into the view's own filter definitions.
            foreach (var filter in filters)
            {
                filter.DataMapping = filter.DataMapping ?? new WpCloudDocumentViewDataMapping();
            }

            var docStatuses = selectedDoc.Statuses;
            var paymentMethods = viewModel.PaymentMethods;
            // Initial date bounds from the navigation parameter become the defaults of the "Date
            // Range" filter. They are null when there is no parameter.
            var filterFrom = viewModel.InitialParameter?.FilterFrom;
            var filterTo = viewModel.InitialParameter?.FilterTo;

            // Placeholders marked "not_implemented" are removed here, so configured filters that
            // GetFilter can't map never reach the screen.
            var result = filters.Select(x => this.GetFilter(x, docStatuses, paymentMethods, filterFrom, filterTo)).Where(x => x.Type != "not_implemented").ToList();
            if (!annotations.IsNullOrEmpty())
            {
                var displayFilter = this.GetDisplayFilter(annotations);
                result.Add(displayFilter);
            }

            if (sorts != null && sorts.Any())
            {
                // Each sort becomes an option coded by its data mapping key and carrying its
                // direction. The options start unselected and the filter gets sequence 1.
                var sortsOptions = sorts.Select(x => new FilterOptionItemViewModel(x.Name, x.DataMapping.Key, x.SortDirection, false)).ToList();
                var sortFilter = new ListSelectionFilter
                {
                    Name = AppResource.SortBy,
                    IsAvailable = true,
                    SelectionOptions = sortsOptions,
                    SequenceNumber = 1,
                };

                result.Add(sortFilter);
            }

            // The Driver filter is added as a separate filter whenever any configured filter has
            // this display type. Its options are keyed by driver email, all start selected and are
            // sorted by name. FilterPredicate and the fetch paths compare these codes with
            // order.TripDriverEmail.
            if (filters.Select(x => x.DisplayType).Contains("driver_multi_select"))
            {
                var user = this.Session.CurrentUser;
                var driversFilter = this.TripService.GetVisibleDriversAsync(this.Session.Supplier, user).Select(i => new FilterOptionItemViewModel(i.GetFullName(), i.Email, isSelected: true)).OrderBy(i => i.Name).ToList();
                result.Add(new ListMultipleSelectionFilter(AppResource.Driver, true, driversFilter, 2));
            }

            // Offers trips 1 to 10 with codes "1" to "10", all preselected. They are matched
            // against order.TripOfDay.ToString(), so a trip number above 10 can never be selected.
            if (filters.Select(x => x.DisplayType).Contains("trip_of_day_multi_select"))
            {
                var tripOfDaysFilter = new List<FilterOptionItemViewModel>();
                for (int i = 1; i <= 10; i++)
                {
                    tripOfDaysFilter.Add(new FilterOptionItemViewModel($"{AppResource.Trip} {i}", i.ToString(), isSelected: true));
                }

                result.Add(new ListMultipleSelectionFilter(AppResource.TripOfDay, true, tripOfDaysFilter, 2));
            }

            return new ObservableCollection<BaseFilter>(result.OrderBy(x => x.SequenceNumber));
        }

        /// <summary>
        /// Maps one configured filter definition to a filter. The checks run in a fixed order:
        /// approval status, pack status, transfer status (only when document transfers are
        /// enabled), annotation date range, the Payment Method custom field, the Status property
        /// multi-select, and the property date range. Any other definition yields a
        /// "not_implemented" placeholder that CreateFilters discards. The names given here are the
        /// keys that FilterPredicate and the fetch methods search for.
        /// </summary>
        private BaseFilter GetFilter(WpCloudDocumentViewAnnotation filter, IList<WpCloudDocumentViewStatus> statuses, IList<IPaymentMethod> paymentMethods, DateTime? defaultStartDate, DateTime? defaultEndDate)
        {
            var displayType = filter.DisplayType;
            var dataType = filter.DataMapping.Type;

            var isCustomField = dataType == "custom_field";
            var isProperty = dataType == "property";
            var isMultiSelectType = displayType == "multi_select";
            var isDateRangeType = displayType == "date_range";
            var isAnnotation = dataType == "annotation";
            var enableDocumentTransfers = this.Settings.CloudSettings.Ordering.EnableDocumentTransfers;
            var isTransferStatus = displayType == "transfer_status_multi_select";
            var isPackStatus = displayType == "pack_status_multi_select";
            var isPriceApprovalStatus = displayType == "price_approval_status_multi_select";

            // The approval options use fixed English names rather than resources. They start
            // unselected while the filter itself is flagged IsAllSelected.
            if (isPriceApprovalStatus)
            {
                var options = new ObservableCollection<FilterOptionItemViewModel>() {
                    new FilterOptionItemViewModel
                    {
                        Code = "not-required",
                        IsSelected = false,
                        IsVisible = true,
                        Name = "Not Required",
                        SearchFilter = SearchFilterOption.Name,
                    },
                    new FilterOptionItemViewModel
                    {
                        Code = "pending-approval",
                        IsSelected = false,
                        IsVisible = true,
                        Name = "Pending Approval",
                        SearchFilter = SearchFilterOption.Name,
                    },
                    new FilterOptionItemViewModel
                    {
                        Code = "partially-approved",
                        IsSelected = false,
                        IsVisible = true,
                        Name = "Partially Approved",
                        SearchFilter = SearchFilterOption.Name,
                    },
                    new FilterOptionItemViewModel
                    {
                        Code = "partially-rejected",
                        IsSelected = false,
                        IsVisible = true,
                        Name = "Partially Rejected",
                        SearchFilter = SearchFilterOption.Name,
                    },
                    new FilterOptionItemViewModel
                    {
                        Code = "approved",
                        IsSelected = false,
                        IsVisible = true,
                        Name = "Approved",
                        SearchFilter = SearchFilterOption.Name,
                    },
                    new FilterOptionItemViewModel
                    {
                        Code = "rejected",
                        IsSelected = false,
                        IsVisible = true,
                        Name = "Rejected",
                        SearchFilter = SearchFilterOption.Name,
                    },
                };

                return new ToggleMultiSelectionFilter
                {
                    Name = "Approval Status",
                    IsTampered = false,
                    SelectionOptions = options,
                    IsAvailable = true,
                    SequenceNumber = 7,
                    IsAllSelected = true,
                };
            }

            if (isPackStatus)
            {
                var options = new ObservableCollection<FilterOptionItemViewModel>() {
                    new FilterOptionItemViewModel
                    {
                        Code = "unpacked",
                        IsSelected = false,
                        IsVisible = true,
                        Name = AppResource.Unpacked,
                        SearchFilter = SearchFilterOption.Name,
                    },
                    new FilterOptionItemViewModel
                    {
                        Code = "fully_packed",
                        IsSelected = false,
                        IsVisible = true,
                        Name = AppResource.FullyPacked,
                        SearchFilter = SearchFilterOption.Name,
                    },
                };

                return new ToggleMultiSelectionFilter
                {
                    Name = "Pack Status",
                    IsTampered = false,
                    SelectionOptions = options,
                    IsAvailable = true,
                    SequenceNumber = 6,
                    IsAllSelected = true,
                };
            }

            // With transfers disabled in ordering settings, this display type falls through to the
            // placeholder and the filter disappears.
            if (isTransferStatus && enableDocumentTransfers)
            {
                var options = new ObservableCollection<FilterOptionItemViewModel>();
                options.Add(new FilterOptionItemViewModel
                {
                    Code = "untransferred",
                    IsSelected = false,
                    IsVisible = true,
                    Name = AppResource.Untransferred,
                    SearchFilter = SearchFilterOption.Name,
                });

                options.Add(new FilterOptionItemViewModel
                {
                    Code = "partially_transferred",
                    IsSelected = false,
                    IsVisible = true,
                    Name = AppResource.PartiallyTransferred,
                    SearchFilter = SearchFilterOption.Name,
                });

                options.Add(new FilterOptionItemViewModel
                {
                    Code = "fully_transferred",
                    IsSelected = false,
                    IsVisible = true,
                    Name = AppResource.FullyTransferred,
                    SearchFilter = SearchFilterOption.Name,
                });

                return new ToggleMultiSelectionFilter
                {
                    Name = "Transfer Status",
                    IsTampered = false,
                    SelectionOptions = options,
                    IsAvailable = true,
                    SequenceNumber = 5,
                    IsAllSelected = true,
                };
            }

            if (isAnnotation)
            {
                // The only annotation-based filter handled is a date range. It defaults to today
                // for both ends and is named "Trip Started Scheduled Date Range", the name the
                // trip date filtering looks up.
                if (isDateRangeType)
                {
                    return new DateRangeFilter
                    {
                        Name = "Trip Started Scheduled Date Range",
                        IsAvailable = true,
                        SequenceNumber = 7,
                        StartDate = DateTime.Now.Date,
                        EndDate = DateTime.Now.Date,
                    };
                }
            }

            if (isCustomField)
            {
                // Only the custom field keyed "Payment Method" is supported. Its options are the
                // supplied payment methods plus a "(Blank)" option with an empty code, for orders
                // without a method, and all start selected.
                if (filter.DataMapping.Key == "Payment Method")
                {
                    var options = paymentMethods.Select(x => new FilterOptionItemViewModel(x.Name, x.Slug, true)).ToObservableCollection();
                    options.Add(new FilterOptionItemViewModel("(" + AppResource.Blank + ")", string.Empty, true));
                    return new MultiSelectionFilter
                    {
                        Name = "Payment Method",
                        SelectionOptions = options,
                        IsAvailable = true,
                        SequenceNumber = 3,
                    };
                }
            }
            else if (isProperty)
            {
                if (isMultiSelectType)
                {
                    // Matching is on the definition's Name being exactly "Status". Options come
                    // from the view's statuses, coded by slug and labeled through
                    // GetStatusDisplayName.
                    if (filter.Name == "Status")
                    {
                        var options = statuses.Select(x => new FilterOptionItemViewModel(this.GetStatusDisplayName(x.Slug), x.Slug, true)).ToObservableCollection();
                        return new MultiSelectionFilter
                        {
                            Name = "Status",
                            SelectionOptions = options,
                            IsAvailable = true,
                            SequenceNumber = 4,
                        };
                    }
                }
                else if (isDateRangeType)
                {
                    // Named "Date Range", which is the name FilterPredicate and the fetch methods
                    // look up. Its bounds come from the initial parameter and may be null.
                    return new DateRangeFilter { Name = "Date Range", IsAvailable = true, SequenceNumber = 7, StartDate = defaultStartDate, EndDate = defaultEndDate };
                }
            }

            return new ListSelectionFilter
            {
                Type = "not_implemented",
                Name = "not_implemented\n" + filter.Name,
                IsAvailable = true,
                SequenceNumber = 1,
            };
        }

        /// <summary>
        /// Lists every annotation as an option coded by its data mapping key, preselected according
        /// to FilterService's stored choice for that key. IsTampered starts true when any option
        /// was left off last time, so a deselection made before carries over.
        /// </summary>
        private BaseFilter GetDisplayFilter(IList<WpCloudDocumentViewAnnotation> annotations)
        {
            var options = annotations.Select(x => new FilterOptionItemViewModel(x.Name, x.DataMapping.Key, this.FilterService.IsOptionSelectedLastTime(x.DataMapping.Key))).ToObservableCollection();
            var filter = new MultiSelectionFilter
            {
                Name = "Display",
                SelectionOptions = options,
                IsTampered = options.Any(i => i.IsSelected == false),
                IsAvailable = true,
                SequenceNumber = 2,
            };

            return filter;
        }

        /// <summary>
        /// Prefers the name of a custom order status with the same slug from the settings portal,
        /// and falls back to the raw slug.
        /// </summary>
        private string GetStatusDisplayName(string slug)
        {
            WpSpCustomOrderStatus customStatus = this.Settings.SettingsPortal.CustomOrderStatuses.FirstOrDefault(s => s.Slug == slug);

            if (customStatus != null)
            {
                return customStatus.Name;
            }

            return slug;
        }

        /// <summary>
        /// Matches when the trimmed text occurs, ignoring case, in the order id, the document
        /// numbers, the external document number (only when the order has one), or the billing
        /// company (only when includeCompany is set). Null or empty text matches everything.
        /// Whitespace-only text trims to "", which every Contains accepts, so it matches everything
        /// too.
        /// </summary>
        public virtual bool SearchTextPredicate(WpOrder wpOrder, string searchText, bool includeCompany = false)
        {
            if (string.IsNullOrEmpty(searchText))
            {
                return true;
            }

            var normalizedFilterText = searchText.Trim();

            var hasMatchingCompany = false;
            if (includeCompany)
            {
                hasMatchingCompany = wpOrder.User.BillingAddress.Company.Contains(normalizedFilterText, StringComparison.OrdinalIgnoreCase);
            }

            var hasMatchingOrderId = wpOrder.IdString.Contains(normalizedFilterText, StringComparison.OrdinalIgnoreCase);
            var hasMatchingDocumentNumber = wpOrder.DocumentNumbersString.Contains(normalizedFilterText, StringComparison.OrdinalIgnoreCase);
            var hasMatchingExternalDocumentNumber = wpOrder.HasExternalDocumentNumber ? wpOrder.ExternalDocumentNumberString.Contains(normalizedFilterText, StringComparison.OrdinalIgnoreCase) : false;

            if (!hasMatchingOrderId && !hasMatchingDocumentNumber && !hasMatchingCompany && !hasMatchingExternalDocumentNumber)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Thin wrapper kept so callers have a filter-named entry point for stock count events.
        /// </summary>
        public bool FilterStockCountPredicate(WpStockCountEvent wpStockCountEvent, string searchText)
        {
            return this.SearchTextStockCountPredicate(wpStockCountEvent, searchText);
        }

        /// <summary>
        /// Thin wrapper delegating to SearchTextTaskPredicate.
        /// </summary>
        public bool FilterActivityPredicate(WpTask wpTask, string searchText)
        {
            return this.SearchTextTaskPredicate(wpTask, searchText);
        }

        /// <summary>
        /// Matches branch name or location code by case-insensitive substring, while the event id
        /// must equal the whole trimmed text. Example: "12" matches id 12 but not 123. A missing
        /// branch or branch field simply counts as no match.
        /// </summary>
        public bool SearchTextStockCountPredicate(WpStockCountEvent wpStockCountEvent, string searchText)
        {
            if (!string.IsNullOrEmpty(searchText))
            {
                var normalizedFilterText = searchText.Trim();

                var hasMatchingName = wpStockCountEvent.Branch?.Name?.Contains(normalizedFilterText, StringComparison.OrdinalIgnoreCase) == true;
                var hasMatchingLocationCode = wpStockCountEvent.Branch?.LocationCode?.Contains(normalizedFilterText, StringComparison.OrdinalIgnoreCase) == true;
                var hasMatchingId = wpStockCountEvent.Id.ToString() == normalizedFilterText;

                if (!hasMatchingName && !hasMatchingLocationCode && !hasMatchingId)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The task id is tested with a plain Contains and no comparison argument, so unlike the
        /// other predicates it is not told to ignore case.
        /// </summary>
        public bool SearchTextTaskPredicate(WpTask wpTask, string searchText)
        {
            if (!string.IsNullOrEmpty(searchText))
            {
                var normalizedFilterText = searchText.Trim();

                if (!wpTask.Id.Contains(normalizedFilterText))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Decides whether one order stays in the list. Every check must pass: status, supplier
        /// codes, payment method, document date range, trip date range, driver and trip of day. The
        /// first failing check rejects the order. searchText is not used by this base version.
        /// </summary>
        public virtual bool FilterPredicate(WpOrder order, List<string> selectedDocumentStatuses, ObservableCollection<BaseFilter> filters, string searchText)
        {
            var filterDocStatuses = selectedDocumentStatuses;
            var statusFilter = filters.OfType<MultiSelectionFilter>().FirstOrDefault(x => x.Name == "Status");
            if (statusFilter != null)
            {
                // With every status deselected, nothing can match, so every order is rejected
                // before any other check runs.
                var isAllUnselected = statusFilter.SelectionOptions.All(x => !x.IsSelected);
                if (isAllUnselected)
                {
                    return false;
                }
            }

            // Only a changed Status filter overrides the statuses passed in by the caller. An
            // untouched filter defers to selectedDocumentStatuses.
            if (statusFilter != null && statusFilter.IsTampered)
            {
                filterDocStatuses = statusFilter.SelectionOptions.Where(x => x.IsSelected).Select(x => x.Code).ToList();
            }

            var pred = this.OrderIntegrity.FilterByDocumentStatusPredicate(order, filterDocStatuses);
            if (!pred)
            {
                return false;
            }

            var supplierCodes = this.Session.CurrentUser.SupplierCodes;
            var orderSplitGroup = order.OrderSplitGroup;
            var shouldFilter = this.OrderIntegrity.ShouldFilterBySupplierCodePredicate(orderSplitGroup, supplierCodes);
            if (!shouldFilter)
            {
                return false;
            }

            var paymentMethodFilter = filters.OfType<MultiSelectionFilter>().FirstOrDefault(x => x.Name == "Payment Method");
            // The payment method check is skipped unless the user changed the filter. Selected
            // codes may include "" for the "(Blank)" option.
            if (paymentMethodFilter != null && paymentMethodFilter.IsTampered)
            {
                var filterPaymentMethods = paymentMethodFilter.SelectionOptions.Where(x => x.IsSelected).Select(x => x.Code).ToList();
                if (!this.OrderIntegrity.FilterByPaymentMethodPredicate(order, filterPaymentMethods))
                {
                    return false;
                }
            }

            var dateRangeFilter = filters.OfType<DateRangeFilter>().FirstOrDefault(x => x.Name == "Date Range");
            if (dateRangeFilter != null)
            {
                var startDate = dateRangeFilter.StartDate;
                var endDate = dateRangeFilter.EndDate;
                // Only a changed date range applies, and it needs a StartDate. The order's
                // DocumentDate, or CreatedAt when that is missing, is converted to the start
                // date's kind so both sides of the comparison are local or both are UTC.
                if (dateRangeFilter.IsTampered)
                {
                    var startDateKind = startDate.Value.Kind;
                    var docDateNullable = order.DocumentDate;
                    var docDate = docDateNullable ?? order.CreatedAt;
                    var docDateCompare = startDateKind == DateTimeKind.Local ? docDate.ToLocalTime() : docDate.ToUniversalTime();
                    if (!this.OrderIntegrity.FilterByDateRangePredicate(docDateCompare, startDate, endDate))
                    {
                        return false;
                    }
                }
            }

            var tripDateFilter = filters.OfType<DateRangeFilter>().FirstOrDefault(x => x.Name == "Trip Started Scheduled Date Range");
            // Unlike the document date range, the trip date range applies even when untouched, so
            // an order without a scheduled trip start is rejected whenever this filter exists. The
            // kind comes from the start date, or from the end date when the start is null.
            if (tripDateFilter != null)
            {
                var tripStartDate = tripDateFilter.StartDate;
                var tripEndDate = tripDateFilter.EndDate;

                var startDateKind = tripStartDate?.Kind ?? tripEndDate.Value.Kind;
                var tripStartDateCompare = startDateKind == DateTimeKind.Local ? order.TripStartedScheduledDate?.ToLocalTime() : order.TripStartedScheduledDate?.ToUniversalTime();

                if (tripStartDateCompare == null)
                {
                    return false;
                }

                if (!this.OrderIntegrity.FilterByDateRangePredicate(tripStartDateCompare.Value, tripStartDate, tripEndDate))
                {
                    return false;
                }
            }

            var driverFilter = filters.OfType<ListMultipleSelectionFilter>().FirstOrDefault(x => x.Name == AppResource.Driver);
            // Applied whenever the Driver filter exists. The order's driver email must equal a
            // selected code ignoring case, so deselecting every driver rejects every order. The
            // null check inside is always true here.
            if (driverFilter != null)
            {
                var selectedDriversEmails = driverFilter != null ? driverFilter.SelectionOptions.Where(i => i.IsSelected).Select(x => x.Code).ToList() : null;
                if (selectedDriversEmails != null && !selectedDriversEmails.Any(email => string.Compare(email, order.TripDriverEmail, ignoreCase: true) == 0))
                {
                    return false;
                }
            }

            var tripOfDayFilter = filters.OfType<ListMultipleSelectionFilter>().FirstOrDefault(x => x.Name == AppResource.TripOfDay);
            // Same rule for trip of day. The order's TripOfDay is turned into a string and
            // compared with the selected codes "1" to "10".
            if (tripOfDayFilter != null)
            {
                var selectedTripOfDays = tripOfDayFilter != null ? tripOfDayFilter.SelectionOptions.Where(i => i.IsSelected).Select(x => x.Code).ToList() : null;
                if (selectedTripOfDays != null && !selectedTripOfDays.Any(tripOfDay => string.Compare(tripOfDay, order.TripOfDay.ToString(), ignoreCase: true) == 0))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The base version only records the flag for items created later. Overrides may also
        /// update the items already listed.
        /// </summary>
        public virtual Task SetSelectAllItems(HistoryViewModel viewModel, bool isSelectedAll)
        {
            this.IsSelectAll = isSelectedAll;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Sets every document-selection row in ItemsRx to value and updates the view model's
        /// counters and location label. The query is re-evaluated on each use, which works because
        /// it reads the same rows each time.
        /// </summary>
        public void SelectAllCurrentHistoryDocumentSelectionItems(HistoryViewModel viewModel, bool value)
        {
            this.IsSelectAll = value;
            var result = viewModel.ItemsRx.OfType<HistoryDocumentSelectionItemViewModel>();
            result.ForEach(x => x.IsSelected = value);

            // This counts every selection row, all of which were just set to value. Deselecting
            // therefore reports 0 through the conditional below.
            var selectedOrdersCount = result.Count();
            var customerGroups = result.Select(order => order.CompanyName).Distinct();
            var customerGroupsCount = customerGroups.Count();

            // The location label switches to the "multiple" text only with more than two distinct
            // company names. Example: companies A, B and C give the multiple label with 3, while
            // two companies show the first company's name.
            var hasMultipleCustomerGroupsFromSelections = customerGroupsCount > 2;
            viewModel.SelectedDocumentsCount = value ? selectedOrdersCount : 0;
            viewModel.HasSelectedOrderItems = value && selectedOrdersCount > 0;
            viewModel.SelectedLocationString = hasMultipleCustomerGroupsFromSelections
                ? $"{AppResource.Multiple} {AppResource.Locations} + {customerGroupsCount}"
                : customerGroups.FirstOrDefault();
        }

        /// <summary>
        /// Recounts only rows that are actually selected, for use after individual rows are
        /// toggled.
        /// </summary>
        public void ComputeSelectedDocumentsCountForUi(HistoryViewModel viewModel)
        {
            var selectedOrdersCount = viewModel.ItemsRx.OfType<HistoryDocumentSelectionItemViewModel>().Where(x => x.IsSelected).Count();
            viewModel.SelectedDocumentsCount = selectedOrdersCount;
        }

        /// <summary>
        /// Opens the stock count details for the tapped row, marking it as coming from history so
        /// the details screen can tell where it was opened from.
        /// </summary>
        protected async Task SelectStockCountEventAsync(HistoryStockEventItemViewModel item)
        {
            var stockCountEvent = item.StockCountEvent;

            var branch = item.Branch;

            await this.Navigation.Navigate<StockCountDetailsViewModel, StockCountDetailsParameter>(new StockCountDetailsParameter
            {
                IsFromHistory = true,
                StockCountEvent = stockCountEvent,
                Branch = branch,
            });
        }

        /// <summary>
        /// Derived classes load older orders, by date and quantity limit, and cache them.
        /// </summary>
        abstract public Task<IList<WpOrder>> FetchAndCacheAsync(HistoryViewModel viewModel, Supplier supplier, DateTime fetchMoreOldestDate, IList<string> statuses, int limitQty);
        abstract public Task<IList<WpOrder>> FetchOrderBasedOnOrderId(HistoryViewModel viewModel, Supplier supplier, IList<string> statuses, string orderId);
        abstract public Task<IList<WpOrder>> FetchOrderBasedOnDocumentNumber(HistoryViewModel viewModel, Supplier supplier, IList<string> statuses, string documentNumber);

        public virtual Task AdditionalLoadAsync(HistoryViewModel viewModel)
        {
            return Task.CompletedTask;
        }

        abstract public void Initialize(HistoryViewModel viewModel);

        /// <summary>
        /// Must return the group names in display order. GenerateDocumentViewGroups keeps only
        /// cloud groups whose Name is in this list.
        /// </summary>
        abstract protected List<string> GetDocumentGroupConfigList();

        abstract public Task SelectItemAsync(HistoryViewModel viewModel, HistoryItemViewModel item);

        /// <summary>
        /// Resolves the tampered Status and Date Range filters into arguments for the derived
        /// fetch. When trips are requested, it then annotates the orders with trips and narrows
        /// them by driver, trip start date and trip of day. Without trips, none of the trip-based
        /// filters are applied here.
        /// </summary>
        public virtual async Task<IList<WpOrder>> FetchOrdersBasedOnFilters(HistoryViewModel viewModel, Supplier supplier, ObservableCollection<BaseFilter> filters, string searchText, string documentType, bool shouldFetchTrips)
        {
            var statInactiveFilter = filters.OfType<MultiSelectionFilter>().FirstOrDefault(x => x.Name == "Status" && x.IsTampered);
            // statuses is null when the Status filter is absent or untouched, so the fetch isn't
            // narrowed by status. When it was changed with nothing selected, every code is sent.
            // Otherwise only the selected codes are sent. Example: options a, b, c with only b
            // selected give ["b"].
            var statuses = (statInactiveFilter?.SelectionOptions.All(x => x.IsSelected == false) ?? true) ? statInactiveFilter?.SelectionOptions.Select(i => i.Code).ToList() : statInactiveFilter?.SelectionOptions.Where(i => i.IsSelected).Select(i => i.Code).ToList();

            var dateRange = filters.OfType<DateRangeFilter>().FirstOrDefault(x => x.Name == "Date Range" && x.IsTampered);
            var startDate = dateRange?.StartDate;
            var endDate = dateRange?.EndDate;

            // The search text is passed in the position of the derived method's orderId parameter.
            var result = await this.FetchOrdersBasedOnFilters(viewModel, supplier, statuses, startDate, endDate, searchText);

            if (shouldFetchTrips)
            {
                // Trips are fetched and cached for the current user, with 30 and false passed as
                // given. The orders are then annotated before the driver, date and trip number
                // filters read their trip fields.
                var trips = await this.TripService.FetchAndCacheTripsAndDriversAsync(supplier, this.Session.CurrentUser.Id, 30, false);
                this.TripAnnotationService.AnnotateOrdersWithTrip(supplier, result, trips);

                // Unlike FilterPredicate, the driver filter here applies only once the user has
                // changed it.
                var driverFilter = filters.OfType<ListMultipleSelectionFilter>().FirstOrDefault(x => x.Name == AppResource.Driver && x.IsTampered);
                var selectedDriversEmails = driverFilter != null ? driverFilter.SelectionOptions.Where(i => i.IsSelected).Select(x => x.Code).ToList() : null;
                if (selectedDriversEmails != null)
                {
                    result = result.Where(x => selectedDriversEmails.Any(email => string.Compare(email, x.TripDriverEmail, ignoreCase: true) == 0)).ToList();
                }

                var tripStartDateFilter = filters.OfType<DateRangeFilter>().FirstOrDefault(x => x.Name == "Trip Started Scheduled Date Range");
                if (tripStartDateFilter != null)
                {
                    var tripStartDate = tripStartDateFilter.StartDate;
                    var tripEndDate = tripStartDateFilter.EndDate;
                    result = this.FilterByTripStartedAtScheduled(result, tripStartDate, tripEndDate);
                }

                result = this.FilterByTripOfDay(filters, result);
            }

            return result;
        }

        /// <summary>
        /// Derived classes fetch orders for the resolved statuses and date bounds. Any of these may
        /// be null, meaning no restriction from that filter.
        /// </summary>
        abstract protected Task<IList<WpOrder>> FetchOrdersBasedOnFilters(HistoryViewModel viewModel, Supplier supplier, IList<string> statuses, DateTime? startDate, DateTime? endDate, string orderId);

        /// <summary>
        /// Repository counterpart of FetchOrdersBasedOnFilters. Status and date resolve the same
        /// way, and selected driver emails go into the query itself when the Driver filter was
        /// changed. Trip start date and trip of day are then applied to the returned list in
        /// memory.
        /// </summary>
        public virtual IList<WpOrder> GetOrdersBasedOnFilters(Supplier supplier, int? userId, ObservableCollection<BaseFilter> filters, string searchText)
        {
            var statInactiveFilter = filters.OfType<MultiSelectionFilter>().FirstOrDefault(x => x.Name == "Status" && x.IsTampered);
            var statuses = (statInactiveFilter?.SelectionOptions.All(x => x.IsSelected == false) ?? true) ? statInactiveFilter?.SelectionOptions.Select(i => i.Code).ToList() : statInactiveFilter?.SelectionOptions.Where(i => i.IsSelected).Select(i => i.Code).ToList();

            var dateRange = filters.OfType<DateRangeFilter>().FirstOrDefault(x => x.Name == "Date Range" && x.IsTampered);
            var startDate = dateRange?.StartDate;
            var endDate = dateRange?.EndDate;
            var driverFilter = filters.OfType<ListMultipleSelectionFilter>().FirstOrDefault(x => x.Name == AppResource.Driver && x.IsTampered);
            var selectedDriversEmails = driverFilter != null ? driverFilter.SelectionOptions.Where(i => i.IsSelected).Select(x => x.Code).ToList() : null;
            var result = this.OrderRepository.GetOrdersBasedOnFilter(supplier, userId, statuses, startDate, endDate, null, searchText, driversEmail: selectedDriversEmails);

            var tripStartDateFilter = filters.OfType<DateRangeFilter>().FirstOrDefault(x => x.Name == "Trip Started Scheduled Date Range");
            if (tripStartDateFilter != null)
            {
                var tripStartDate = tripStartDateFilter.StartDate;
                var tripEndDate = tripStartDateFilter.EndDate;
                result = this.FilterByTripStartedAtScheduled(result, tripStartDate, tripEndDate);
            }

            // Runs even when the Trip of Day filter is untouched. Its options all start selected,
            // so an untouched filter keeps only orders whose trip number is one of 1 to 10.
            result = this.FilterByTripOfDay(filters, result);
            return result;
        }

        /// <summary>
        /// Leaves the list unchanged when there is no Trip of Day filter. Otherwise it keeps orders
        /// whose TripOfDay text equals a selected code, ignoring case, and returns a new list.
        /// </summary>
        private IList<WpOrder> FilterByTripOfDay(ObservableCollection<BaseFilter> filters, IList<WpOrder> orders)
        {
            var tripOfDayFilter = filters.OfType<ListMultipleSelectionFilter>().FirstOrDefault(x => x.Name == AppResource.TripOfDay);
            var selectedTripOfDays = tripOfDayFilter != null ? tripOfDayFilter.SelectionOptions.Where(i => i.IsSelected).Select(x => x.Code).ToList() : null;
            if (tripOfDayFilter != null)
            {
                orders = orders.Where(x => selectedTripOfDays.Any(tripOfDay => string.Compare(tripOfDay, x.TripOfDay.ToString(), ignoreCase: true) == 0)).ToList();
            }

            return orders;
        }

        /// <summary>
        /// Without either bound the list is returned as is. Otherwise each order's scheduled trip
        /// start is converted to the kind of the start bound (or the end bound when the start is
        /// null), orders with no trip start are dropped, and the range test is left to
        /// OrderIntegrity.FilterByDateRangePredicate.
        /// </summary>
        private IList<WpOrder> FilterByTripStartedAtScheduled(IList<WpOrder> orders, DateTime? tripStartDate, DateTime? tripEndDate)
        {
            if (!tripStartDate.HasValue && !tripEndDate.HasValue)
            {
                return orders;
            }

            // Orders that fail are mapped to null and then removed by the Where, so the surviving
            // orders keep their original order.
            orders = orders.Select(order =>
             {
                 var startDateKind = tripStartDate?.Kind ?? tripEndDate.Value.Kind;
                 var tripStartDateCompare = startDateKind == DateTimeKind.Local ? order.TripStartedScheduledDate?.ToLocalTime() : order.TripStartedScheduledDate?.ToUniversalTime();

                 if (tripStartDateCompare == null)
                 {
                     return null;
                 }

                 if (!this.OrderIntegrity.FilterByDateRangePredicate(tripStartDateCompare.Value, tripStartDate, tripEndDate))
                 {
                     return null;
                 }

                 return order;
             }).Where(x => x != null).ToList();
            return orders;
        }
    }
}
