/*
 * Sets up the document history screen for trips. Initialize configures the view model and builds
 * document groups limited to the "trip" group code, then attaches the matching document views to
 * each group. Orders are fetched through the order repository for the signed-in representative, or
 * for the selected customer when searching by document number. Each fetched order becomes a
 * selectable row, and toggling a row recomputes the selection count and a location summary on the
 * view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.SharedLibrary.Utils;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.Services;
using MvvmCross.Navigation;
using System.Collections.ObjectModel;
using Alvevo.Arclight.Base.Core.ItemViewModels.HistoryItemViewModels;

namespace Alvevo.Arclight.Base.Core.Services.HistoryStrategy
{
    public class TripHistoryStrategy : BaseHistoryStrategy
    {
        /// <summary>
        /// The only code GetDocumentGroupConfigList returns, so GenerateDocumentViewGroups keeps
        /// only cloud groups whose code is "trip".
        /// </summary>
        private const string TripName = "trip";
        private const string DefaultDocumentColorBadge = "3E9DF0";
        private readonly IOrderRepository _orderRepository;
        private readonly ISettingsService _settings;
        private readonly ISessionService _session;

        public TripHistoryStrategy(
            ICheckoutAddonService checkoutAddonService,
            IMvxNavigationService navigation,
            IOrderRepository orderRepository,
            IOrderIntegrityService orderIntegrity,
            ISettingsService settings,
            ISessionService session,
            IUserRepository userRepository,
            IFilterService filterService,
            ITripService tripService,
            ITripAnnotationService tripAnnotationService)
            : base(checkoutAddonService,
                   navigation,
                   session,
                   settings,
                   orderIntegrity,
                   orderRepository,
                   userRepository,
                   filterService,
                   tripService,
                   tripAnnotationService)
        {
            _orderRepository = orderRepository;
            _settings = settings;
            _session = session;
        }

        /// <summary>
        /// Clears HasSelectedCustomer, so document-number searches query by representative until a
        /// customer is selected. Document groups are initialized before filters.
        /// </summary>
        public override void Initialize(HistoryViewModel viewModel)
        {
            viewModel.HasSelectedCustomer = false;
            viewModel.TitleProxy = AppResource.Documents;
            viewModel.IsSelectAllDocumentSelectionVisible = true;
            InitializeDocumentGroups(viewModel);
            InitializeFilters(viewModel);
        }

        protected override List<string> GetDocumentGroupConfigList()
        {
            return new List<string> { TripName };
        }

        /// <summary>
        /// Walks the config list rather than the cloud groups, so the output follows config order,
        /// codes with no cloud group are dropped, and repeated cloud codes resolve to the first
        /// match. A null DocumentViewCodes becomes an empty list so that GetDocuments can query it.
        /// </summary>
        protected override List<DocumentViewGroup> GenerateDocumentViewGroups(IList<WpCloudDocumentViewGroup> groups, List<string> documentConfigList)
        {
            var result = new List<DocumentViewGroup>();

            foreach (var item in documentConfigList)
            {
                var foundViewGroup = groups.FirstOrDefault(x => x.Code == item);

                if (foundViewGroup != null)
                {
                    result.Add(new DocumentViewGroup
                    {
                        Name = foundViewGroup.Name,
                        Code = foundViewGroup.Code,
                        DocumentViewCodes = foundViewGroup.DocumentViewCodes ?? new List<string>()
                    });
                }
            }

            return result;
        }

        /// <summary>
        /// Fills each group in place and returns the same list instance.
        /// </summary>
        protected override List<DocumentViewGroup> SetDocuments(IList<WpCloudDocumentView> docTypes, List<DocumentViewGroup> documentViewGroups)
        {
            foreach (var documentViewGroup in documentViewGroups)
            {
                var documents = GetDocuments(docTypes, documentViewGroup.DocumentViewCodes);
                documentViewGroup.Documents = documents;
            }
            return documentViewGroups;
        }

        /// <summary>
        /// Keeps the available views whose code appears in viewCodes, in availableViewCodes order.
        /// Example: views A, B, C with codes [C, A] yield A then C. A group with no codes gets an
        /// empty list.
        /// </summary>
        private static IList<CloudDocumentViewItemViewModel> GetDocuments(IList<WpCloudDocumentView> availableViewCodes, IList<string> viewCodes)
        {
            return availableViewCodes
                .Where(x => viewCodes.Any(c => x.Code == c))
                .Select(x => new CloudDocumentViewItemViewModel(x))
                .ToList();
        }

        /// <summary>
        /// Always queries with "ready-for-pickup" included, then strips those orders again if the
        /// caller did not ask for that status. Example: [completed] fetches [completed,
        /// ready-for-pickup] and returns only completed orders, while [ready-for-pickup, completed]
        /// is passed through and returned unchanged. Because filtering follows the fetch, the
        /// result can hold fewer than limitQty orders.
        /// </summary>
        public override async Task<IList<WpOrder>> FetchAndCacheAsync(HistoryViewModel viewModel, Supplier supplier, DateTime fetchMoreOldestDate, IList<string> statuses, int limitQty)
        {
            var representativeId = _session.CurrentUser.Id;

            var readyForPickupStatusFound = statuses.Any(s => s == "ready-for-pickup");

            // A copy, so adding the extra status never changes the caller's list.
            var statusesPassed = statuses.ToList();
            if (!readyForPickupStatusFound)
            {
                statusesPassed.Add("ready-for-pickup");

            }

            var result = await _orderRepository.FetchAndCacheRepresentativeOrdersBeforeDateFromCachedApiV4CreatedAtMaxAsync(supplier, fetchMoreOldestDate, representativeId, statusesPassed, limitQty);
            if (readyForPickupStatusFound)
            {
                return result;
            }
            else
            {
                var filteredResult = result.Where(order => order.StatusSlug != "ready-for-pickup").ToList();
                return filteredResult;
            }
        }

        public override async Task<IList<WpOrder>> FetchOrderBasedOnOrderId(HistoryViewModel viewModel, Supplier supplier, IList<string> statuses, string orderId)
        {
            var representativeId = _session.CurrentUser.Id;
            return await OrderRepository.FetchAndCacheRepresentativeOrdersBasedOnOrderIdFromCachedApiV4Async(supplier, representativeId, statuses, orderId);
        }

        /// <summary>
        /// Uses the selected customer's id when HasSelectedCustomer is set, otherwise the signed-in
        /// representative's id.
        /// </summary>
        public override async Task<IList<WpOrder>> FetchOrderBasedOnDocumentNumber(HistoryViewModel viewModel, Supplier supplier, IList<string> statuses, string documentNumber)
        {
            if (viewModel.HasSelectedCustomer)
            {
                var customerId = viewModel.UserToQuery.Id;
                return await OrderRepository.FetchAndCacheCustomerOrderBasedOnDocumentNumberFromCachedApiV4Async(supplier, customerId, statuses, documentNumber);
            }
            else
            {
                var representativeId = Session.CurrentUser.Id;
                return await OrderRepository.FetchAndCacheRepresentativeOrdersBasedOnDocumentNumberFromCachedApiV4Async(supplier, representativeId, statuses, documentNumber);
            }
        }

        /// <summary>
        /// Only WpOrder items are supported; any other IHistoryData throws. The status colour comes
        /// from the selected document's status list. GenerateAnnotation is called with 0 for the
        /// document annotation and 1 for the history annotation, and each call yields text and a
        /// colour.
        /// </summary>
        public override HistoryItemViewModel ToItemViewModel(IHistoryData historyDataItem, CloudDocumentViewItemViewModel selectedDocument, IList<WpUser> representatives, string currencySymbol, bool hasSelectedCustomer, ObservableCollection<BaseFilter> filters)
        {
            if (historyDataItem is WpOrder order)
            {
                var status = order.StatusSlug;
                var statusesList = selectedDocument.Statuses;
                var color = OrderIntegrity.GetStatusColor(statusesList, status);

                var annotations = selectedDocument.Annotations;
                var documentAnnotationTuple = GenerateAnnotation(0, annotations, order);
                var displayDocumentAnnotation = documentAnnotationTuple.Item1;
                var documentAnnotationColor = documentAnnotationTuple.Item2;
                var historyAnnotationTuple = GenerateAnnotation(1, annotations, order);
                var displayHistoryAnnotation = historyAnnotationTuple.Item1;
                var historyAnnotationColor = historyAnnotationTuple.Item2;

                var representativeName = OrderIntegrity.GetRepresentativeNameFromOrder(order, representatives);

                // Distinct document colours are shown only when no customer is selected.
                var distinctDocumentColor = !hasSelectedCustomer;

                return new HistoryDocumentSelectionItemViewModel(order, representativeName, color, displayDocumentAnnotation, displayHistoryAnnotation, documentAnnotationColor, historyAnnotationColor, distinctDocumentColor, currencySymbol, false, IsSelectAll);
            }
            throw new Exception("TripHistoryStrategy ToItemViewModel: item vm not implemented");
        }


        /// <summary>
        /// Toggles the tapped row, then recounts every selected row in ItemsRx instead of keeping a
        /// running count. Locations are distinct CompanyName values: one shows that name, none
        /// gives null, and several show the Multiple and Locations texts with the count, so three
        /// companies end in "+ 3".
        /// </summary>
        public override Task SelectItemAsync(HistoryViewModel viewModel, HistoryItemViewModel item)
        {
            (item as HistoryDocumentSelectionItemViewModel).IsSelected = !(item as HistoryDocumentSelectionItemViewModel).IsSelected;
            var selectedDocuments = viewModel.ItemsRx.OfType<HistoryDocumentSelectionItemViewModel>().Where(x => x.IsSelected);
            var selectedDocumentCount = selectedDocuments.Count();
            var selectedDocumentLocations = selectedDocuments.Select(order => order.CompanyName).Distinct();
            var selectedDocumentLocationCount = selectedDocumentLocations.Count();
            var hasMultipleLocations = selectedDocumentLocationCount > 1;

            viewModel.SelectedDocumentsCount = selectedDocumentCount;
            viewModel.HasSelectedOrderItems = selectedDocumentCount > 0;

            if (hasMultipleLocations)
            {
                viewModel.SelectedLocationString = $"{AppResource.Multiple} {AppResource.Locations} + {selectedDocumentLocationCount}";
            }
            else
            {
                viewModel.SelectedLocationString = selectedDocumentLocations.FirstOrDefault();
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// An order passes only if the base filters accept it and its fields match the search text.
        /// </summary>
        public override bool FilterPredicate(WpOrder wpOrder, List<string> selectedDocumentStatuses, ObservableCollection<BaseFilter> filters, string searchText)
        {
            if (!base.FilterPredicate(wpOrder, selectedDocumentStatuses, filters, searchText))
            {
                return false;
            }

            if (!SearchTextPredicate(wpOrder, searchText, true))
            {
                return false;
            }

            return true;

        }

        /// <summary>
        /// Filter-based fetching is scoped to the signed-in representative whether or not a
        /// customer is selected, and its last argument is null.
        /// </summary>
        override protected async Task<IList<WpOrder>> FetchOrdersBasedOnFilters(HistoryViewModel viewModel, Supplier supplier, IList<string> statuses, DateTime? startDate, DateTime? endDate, string orderId)
        {
            var representativeId = Session.CurrentUser.Id;
            return await OrderRepository.FetchAndCacheRepresentativeOrdersBasedOnFiltersFromCachedApiV4Async(supplier, representativeId, statuses, startDate, endDate, orderId, null);
        }
    }
}
