/*
 * Supplies a document-history screen with the groups, order queries and selection rules for guided
 * stock-in and stock-out operations. Initialize copies the inventory mode from the view model's
 * initial parameter, and GetDocumentGroupConfigList reads that mode to choose its three group
 * codes. GenerateDocumentViewGroups and SetDocuments turn those codes into groups that hold
 * document views, and pickup statuses from the stock settings are added to stock-out-to-customer
 * groups. Order lookups query by the signed-in user's Id as representative, except a
 * document-number search while a customer is selected. Toggling a selection recounts the selected
 * rows and their company names, and the filter hides orders that are fully transferred.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.HistoryItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Navigation;

namespace Alvevo.Arclight.Base.Core.Services.HistoryStrategy
{
    public class StockOperationHistoryStrategy : BaseHistoryStrategy
    {
        /// <summary>
        /// Group codes that are matched against the Code of the cloud document view groups; the
        /// stock-in codes come first, then the stock-out codes.
        /// </summary>
        private const string GuidedStockInFromCustomerCode = "guided_stock_in_from_customer";
        private const string GuidedStockInFromSupplierCode = "guided_stock_in_from_supplier";
        private const string GuidedStockInFromLocationCode = "guided_stock_in_from_location";
        private const string GuidedStockOutToCustomerCode = "guided_stock_out_to_customer";
        private const string GuidedStockOutToLocationCode = "guided_stock_out_to_location";
        public const string GuidedStockOutToCustomerInvoiceCode = "guided_stock_out_to_customer_invoice";
        /// <summary>
        /// Hex colour with no leading '#', given to every pickup status that GetDocuments adds.
        /// </summary>
        private const string DefaultDocumentColorBadge = "3E9DF0";
        private readonly Repositories.IOrderRepository _orderRepository;
        private readonly ISettingsService _settings;
        private readonly ISessionService _session;
        /// <summary>
        /// Set only in Initialize; until then it keeps the enum's zero value, which
        /// GetDocumentGroupConfigList treats like VanStockIn.
        /// </summary>
        private InventoryMode inventoryStockMode;

        public StockOperationHistoryStrategy(
            ICheckoutAddonService checkoutAddonService,
            IMvxNavigationService navigation,
            Repositories.IOrderRepository orderRepository,
            IOrderIntegrityService orderIntegrity,
            ISettingsService settings,
            ISessionService session,
            Repositories.IUserRepository userRepository,
            IFilterService filterService,
            ITripService tripService,
            ITripAnnotationService tripAnnotationService)
            : base(checkoutAddonService, navigation, session, settings, orderIntegrity,
                orderRepository, userRepository, filterService, tripService, tripAnnotationService)
        {
            _orderRepository = orderRepository;
            _settings = settings;
            _session = session;
        }

        public override void Initialize(HistoryViewModel viewModel)
        {
            var initialParameter = viewModel.InitialParameter;
            viewModel.IsInventoryStockOperation = initialParameter.IsInventoryStockOperation;
            // Stored before the group and filter setup below, so the mode is already set when the
            // group list is read.
            inventoryStockMode = initialParameter.InventoryStockMode;
            // With this false, FetchOrderBasedOnDocumentNumber searches by representative unless
            // something else later sets it.
            viewModel.HasSelectedCustomer = false;
            viewModel.TitleProxy = AppResource.Documents;
            viewModel.IsSelectAllDocumentSelectionVisible = true;
            InitializeDocumentGroups(viewModel);
            InitializeFilters(viewModel);
        }

        protected override List<string> GetDocumentGroupConfigList()
        {
            // A zero mode or VanStockIn gives the stock-in groups; any other mode gives the
            // stock-out groups.
            if (inventoryStockMode == 0 || inventoryStockMode == InventoryMode.VanStockIn)
            {
                return new List<string>
                {
                    GuidedStockInFromCustomerCode,
                    GuidedStockInFromSupplierCode,
                    GuidedStockInFromLocationCode
                };
            }

            return new List<string>
            {
                GuidedStockOutToCustomerCode,
                GuidedStockOutToLocationCode,
                GuidedStockOutToCustomerInvoiceCode
            };
        }

        protected override List<DocumentViewGroup> GenerateDocumentViewGroups(IList<WpCloudDocumentViewGroup> groups,
            List<string> documentConfigList)
        {
            // The result follows the order of documentConfigList, not the cloud order; codes with
            // no cloud group are left out, and if two groups share a code only the first is used.
            var viewGroups = new List<DocumentViewGroup>();

            foreach (var item in documentConfigList)
            {
                var group = groups.FirstOrDefault(x => x.Code == item);

                if (group != null)
                    viewGroups.Add(new DocumentViewGroup
                    {
                        Name = group.Name,
                        Code = group.Code,
                        DocumentViewCodes = group.DocumentViewCodes ?? new List<string>()
                    });
            }

            return viewGroups;
        }

        protected override List<DocumentViewGroup> SetDocuments(IList<WpCloudDocumentView> docTypes,
            List<DocumentViewGroup> documentViewGroups)
        {
            foreach (var group in documentViewGroups)
            {
                // Only the stock-out-to-customer and customer-invoice groups take the extra pickup
                // statuses.
                var shouldAddAditionalStatuses = MustAlwaysAddReadyForPickupStatus(group);
                // The stock settings are read again on each call, so changed settings apply the
                // next time documents are built.
                var items = GetDocuments(docTypes, group.DocumentViewCodes, shouldAddAditionalStatuses, _settings.CloudSettings.SettingsStock);
                group.Documents = items;
            }

            return documentViewGroups;
        }

        private static bool MustAlwaysAddReadyForPickupStatus(DocumentViewGroup group)
        {
            return group.Code == GuidedStockOutToCustomerCode || group.Code == GuidedStockOutToCustomerInvoiceCode;
        }

        private static IList<CloudDocumentViewItemViewModel> GetDocuments(IList<WpCloudDocumentView> availableViewCodes,
            IList<string> viewCodes, bool shouldAddAditionalStatuses, WpCloudSettingsStock stockSetting)
        {
            // Keeps each available view whose code is in the group's list, in the order of
            // availableViewCodes, and wraps it in an item view model.
            var output = availableViewCodes
                .Where(x => viewCodes.Any(c => x.Code == c))
                .Select(x => new CloudDocumentViewItemViewModel(x)).ToList();

            if (!shouldAddAditionalStatuses)
                return output;

            var enableOrderStatusesToPickup = stockSetting.EnableOrderStatusesToPickup;
            // This query is lazy, so each Contains below runs it again over the current statuses.
            // A slug added earlier in the loop is therefore seen, and a slug listed twice in the
            // settings is added only once.
            var existedStatuses = output.SelectMany(doc => doc.Statuses)
                .Select(status => status.Slug);

            // With no pickup statuses configured, the views go back unchanged.
            if (enableOrderStatusesToPickup.IsNullOrEmpty())
                return output;

            // Example: settings hold "ready" and "picked", and one view already has "ready". Then
            // "ready" is skipped for all views and "picked" is added to every view, that one
            // included. Each added slug is a single status instance shared by all views, shown by
            // default and coloured with the default badge.
            enableOrderStatusesToPickup.ForEach(status =>
            {
                if (existedStatuses.Contains(status))
                    return;

                var docViewStatus = new WpCloudDocumentViewStatus
                {
                    Slug = status,
                    ShouldShowByDefault = true,
                    ColorHex = DefaultDocumentColorBadge
                };

                output.ForEach(o =>
                {
                    o.Statuses.Add(docViewStatus);
                });
            });
            return output;
        }

        public override async Task<IList<WpOrder>> FetchAndCacheAsync(
            HistoryViewModel viewModel,
            Supplier supplier,
            DateTime fetchMoreOldestDate,
            IList<string> statuses,
            int limitQty)
        {
            // Uses the current user as representative and asks for up to limitQty orders created
            // before fetchMoreOldestDate, filtered by the given statuses.
            var repId = _session.CurrentUser.Id;

            return await _orderRepository
                .FetchAndCacheRepresentativeOrdersBeforeDateFromCachedApiV4CreatedAtMaxAsync(supplier,
                    fetchMoreOldestDate, repId, statuses, limitQty);
        }

        public override async Task<IList<WpOrder>> FetchOrderBasedOnOrderId(HistoryViewModel viewModel,
            Supplier supplier, IList<string> statuses, string orderId)
        {
            var repId = _session.CurrentUser.Id;

            return await OrderRepository
                .FetchAndCacheRepresentativeOrdersBasedOnOrderIdFromCachedApiV4Async(supplier, repId,
                    statuses, orderId);
        }

        public override async Task<IList<WpOrder>> FetchOrderBasedOnDocumentNumber(HistoryViewModel viewModel,
            Supplier supplier, IList<string> statuses, string documentNumber)
        {
            IList<WpOrder> orders;

            // With a customer selected the search runs by that customer's Id; otherwise it runs by
            // the current user as representative.
            if (viewModel.HasSelectedCustomer)
            {
                var customerId = viewModel.UserToQuery.Id;

                orders = await OrderRepository
                    .FetchAndCacheCustomerOrderBasedOnDocumentNumberFromCachedApiV4Async(supplier, customerId,
                        statuses, documentNumber);
            }
            else
            {
                var repId = Session.CurrentUser.Id;

                orders = await OrderRepository
                    .FetchAndCacheRepresentativeOrdersBasedOnDocumentNumberFromCachedApiV4Async(supplier, repId,
                        statuses, documentNumber);
            }

            return orders;
        }

        public override HistoryItemViewModel ToItemViewModel(IHistoryData historyDataItem,
            CloudDocumentViewItemViewModel selectedDocument, IList<WpUser> representatives,
            string currencySymbol, bool hasSelectedCustomer, ObservableCollection<BaseFilter> filters)
        {
            // Only WpOrder items are handled; any other history data throws below.
            if (historyDataItem is WpOrder order)
            {
                var annotations = selectedDocument.Annotations;
                var statuses = selectedDocument.Statuses;
                var status = order.StatusSlug;
                // The row colour comes from the selected document's status list for the order's
                // status slug.
                var statusColorHex = OrderIntegrity.GetStatusColor(statuses, status);
                // Annotation index 0 fills the top line of the row and index 1 fills the bottom
                // line, each with its own colour.
                var (topAnnotationString, topAnnotationHtmlColor) = GenerateAnnotation(0, annotations, order, filters);
                var (bottomAnnotationString, bottomAnnotationHtmlColor) =
                    GenerateAnnotation(1, annotations, order, filters);
                var representativeName = OrderIntegrity.GetRepresentativeNameFromOrder(order, representatives);
                // The representative's name is shown only while no customer is selected, because a
                // customer's history would otherwise repeat it.
                var displayRepresentativeName = !hasSelectedCustomer;
                var isBulkStatusChange = IsBulkStatusChange;

                return new HistoryDocumentSelectionItemViewModel(order, representativeName,
                    statusColorHex, topAnnotationString, bottomAnnotationString, topAnnotationHtmlColor,
                    bottomAnnotationHtmlColor, displayRepresentativeName, currencySymbol, isBulkStatusChange,
                    IsSelectAll);
            }

            throw new Exception("StockOperation ToItemViewModel: item vm not implemented");
        }

        /// <summary>
        /// Flips the tapped row's IsSelected, which assumes the item is a
        /// HistoryDocumentSelectionItemViewModel, and then recomputes the selection summary from
        /// every selected row in ItemsRx.
        /// </summary>
        public override Task SelectItemAsync(HistoryViewModel viewModel, HistoryItemViewModel item)
        {
            ((HistoryDocumentSelectionItemViewModel)item).IsSelected =
                !((HistoryDocumentSelectionItemViewModel)item).IsSelected;
            // The query is lazy and is run again by each Count and Distinct below, so it always
            // reflects the toggle just made.
            var selected = viewModel.ItemsRx.OfType<HistoryDocumentSelectionItemViewModel>()
                .Where(x => x.IsSelected);
            var selectedDocumentsCount = selected.Count();
            // The company name stands for the location. Example: two selected rows of company "A"
            // give one distinct value; rows of "A" and "B" give two.
            var distinctLocations = selected.Select(order => order.CompanyName).Distinct();
            var distinctLocationsCount = distinctLocations.Count();
            var multipleLocation = distinctLocationsCount > 1;

            viewModel.SelectedDocumentsCount = selectedDocumentsCount;
            viewModel.HasSelectedOrderItems = selectedDocumentsCount > 0;

            // With two or more locations the text is Multiple, Locations and the count joined,
            // such as "+ 2"; otherwise it is the single company name, or null when nothing is
            // selected.
            if (multipleLocation)
                viewModel.SelectedLocationString =
                    $"{AppResource.Multiple} {AppResource.Locations} + {distinctLocationsCount}";
            else viewModel.SelectedLocationString = distinctLocations.FirstOrDefault();

            return Task.CompletedTask;
        }

        public override bool FilterPredicate(WpOrder wpOrder, List<string> selectedDocumentStatuses,
            ObservableCollection<BaseFilter> filters, string searchText)
        {
            // The base filter runs first, then the search text check with its flag set to true.
            // Orders that pass both are still hidden once they are fully transferred.
            var result = base.FilterPredicate(wpOrder, selectedDocumentStatuses, filters, searchText);

            if (!result) return false;
            if (!SearchTextPredicate(wpOrder, searchText, true)) return false;

            return !wpOrder.IsFullyTransferred;
        }

        protected override async Task<IList<WpOrder>> FetchOrdersBasedOnFilters(HistoryViewModel viewModel,
            Supplier supplier, IList<string> statuses, DateTime? startDate,
            DateTime? endDate, string orderId)
        {
            // Asks for the current representative's orders by status, optional start and end dates
            // and an order Id.
            var repId = Session.CurrentUser.Id;

            return await OrderRepository
                .FetchAndCacheRepresentativeOrdersBasedOnFiltersFromCachedApiV4Async(supplier, repId, statuses,
                    startDate, endDate, orderId);
        }
    }
}
