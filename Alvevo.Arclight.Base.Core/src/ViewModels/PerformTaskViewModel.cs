/*
 * Drives the task screen of a sales app. It decides which task tiles show for the signed-in user
 * and the selected customer, keeps a list of task items, and turns tile taps into task runs or
 * navigation to other screens. Loads start from ViewAppearing, the first Initialize on Drive, the
 * refresh command and MessagingCenter messages; each path runs UpdateSelectedUser and ReloadAsync,
 * which go through UpdateItems to the no-customer or customer builder and on to GetTaskItems and
 * GetTaskItemViewModel. Those builders write the shared Has... flags and replace TaskItems, then
 * UpdateUi raises notices for the computed group properties. Order events read the same flags and
 * items to record pending tasks before the list reloads, and a separate part starts and ends trips
 * and outputs a trip summary from sections picked in a popup.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Alvevo.TripSummary;
using Alvevo.Arclight.Base.Core.Models.Exceptions;
using Alvevo.Arclight.Base.Core.Models.Tasks;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Services.InAppConfiguration;
using Alvevo.Arclight.Base.Core.Services.Tasks;
using Alvevo.Arclight.Base.Core.ViewModels.Catalogs;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.SharedLibrary;
using Alvevo.SharedLibrary.ExtensionMethods;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class PerformTaskViewModel : BaseViewModel
    {
        /// <summary>
        /// Supplies the per-customer task lists, runs a task through PerformAsync, and reports for
        /// each task whether it is completed, waiting for upload or performable.
        /// GetTaskItemViewModel asks it each of these once per task when building items.
        /// </summary>
        private readonly ITaskManager _taskManager;
        /// <summary>
        /// Used to fetch the signed-in user and the customer again, to list branch users for van
        /// stock in, and to decide whether a customer is due for a visit on SelectedDate.
        /// </summary>
        private readonly IUserRepository _userRepository;
        /// <summary>
        /// Protected, so derived view models can use it too. It answers the journey plan and task
        /// availability checks, fetches task history for ReloadAsync and records pending document
        /// and take count tasks raised by order events.
        /// </summary>
        protected readonly ITaskRepository _taskRepository;
        /// <summary>
        /// Fetches branches from the server and resolves the branch that belongs to the current van
        /// sales rep or driver, which becomes BranchId.
        /// </summary>
        private readonly IBranchRepository _branchRepository;
        /// <summary>
        /// Produces the trip summary as a PDF stream or as a printed receipt. The Drive calls take
        /// only the supplier and user; the other calls also take BranchId and the chosen sections.
        /// </summary>
        private readonly IInventoryReportService _inventoryReport;
        private readonly IPdfExecutor _pdfExecutor;
        private readonly ICartService _cartService;
        /// <summary>
        /// Stores and returns the trip summary section checks per supplier, so a later popup opens
        /// with the checks last saved by ShowTripSummaryOutputSelection.
        /// </summary>
        private readonly IInAppConfigurationPreferenceService _inAppConfigurationPreferenceService;
        /// <summary>
        /// Holds local trip records and reaches the server for the last trip label, the ongoing
        /// trip check, and the start and end of a trip.
        /// </summary>
        private readonly ITripSummaryRepository _tripSummaryRepository;
        private readonly IPopupService _popupService;
        /// <summary>
        /// Fetches and caches journey plan tasks and rules for the selected date under version 2,
        /// and is asked in HasTaskToPerformForLvJourneyPlan whether any journey plan exists for the
        /// customer.
        /// </summary>
        private readonly IJourneyPlanRepository _journeyPlanRepository;

        /// <summary>
        /// Starts as DateTime.MinValue and becomes today when ViewAppearing runs. It feeds the
        /// visit check, the task history fetch and the journey plan fetch, but not the task list
        /// itself, which GetTaskItems builds for the device's current date.
        /// </summary>
        private DateTime _selectedDate;
        private SelectedUserItemViewModel _selectedUser;
        private bool _isSearching;
        private string _searchText;
        /// <summary>
        /// Each of the following flags backs one tile. They are written from task types by
        /// GetTaskItemViewModel and IsTaskVisibleBasedOnTaskType, from permissions by the
        /// no-customer and customer builders, and cleared by DisableAllTheTasks; each setter raises
        /// the group property its flag belongs to, so a group header follows its tiles.
        /// </summary>
        private bool _hasMinimumStockHoldingTask;
        private bool _hasCheckInTask;
        private bool _hasCheckOutTask;
        private bool _hasPhotoTask;
        private bool _hasNoteTask;
        private bool _hasRepordNdTask;
        private bool _hasReportForwardTask;
        private bool _hasStockCountTask;
        private bool _hasQuestionTask;
        private bool _hasPlanogramTask;
        private bool _hasPromoComplianceTask;
        private bool _hasShareOfShelfTask;
        private bool _hasConsumerSalesOrderTask;
        private bool _hasWarrantyTask;
        private bool _hasPriceCheckTask;
        private bool _hasPaymentTask;
        private bool _hasApprovalTask;
        private bool _hasSalesReturnTask;
        private bool _hasTakeCountTakeOrderTask;
        private bool _hasTripTask;
        private bool _hasVanSalesReportTask;
        private bool _hasVanSalesReturnTask;
        private bool _hasVanStockInTask;
        private bool _hasVanStockOutTask;
        private bool _hasVanTransferRequestTask;
        private bool _hasVanDropOffTask;
        private bool _hasNonCustomerLocationsTakeCountTask;
        private bool _hasStockCountAdvancedTask;
        private bool _hasTransferRequestTask;
        private bool _hasReturnTask;
        private bool _hasInvoiceTask;
        private bool _hasCollectPaymentTask;
        private bool _hasTakeOrderTask;
        /// <summary>
        /// Holds the display name of the last tapped tile. The item-based perform methods set it
        /// and then look their item up in TaskItems by this same name.
        /// </summary>
        private string _selectedTaskName;
        /// <summary>
        /// Set only in UpdateSelectedUser, from the journey plan, permission and task checks.
        /// </summary>
        private bool _hasRecommendedFlow;
        /// <summary>
        /// Null unless the current user is a van sales rep or driver with a resolvable branch.
        /// Outside Drive, the trip summary PDF and receipt produce nothing while it is null.
        /// </summary>
        private int? _branchId;
        private bool _showTripSummarySelectionPopup;
        /// <summary>
        /// True while the trip state loads from the server or a confirmed start or end runs. The
        /// trip summary and start/end commands skip their main path while it is set.
        /// </summary>
        private bool _isLoading;
        /// <summary>
        /// Decides whether the start/end button offers to start or to end a trip. It is first read
        /// from local data in InitializeTripSummaryAsync and flipped after each confirmed start or
        /// end.
        /// </summary>
        private bool _isStartTrip;
        private bool _isReloading;
        /// <summary>
        /// The selectable trip summary sections. The constructor hooks this initial instance;
        /// ShowTripSummaryPrintSelection hooks any instance it assigns itself.
        /// </summary>
        private ObservableCollection<TripSummarySelectionItemViewModel> _tripSummarySelection =
            new ObservableCollection<TripSummarySelectionItemViewModel>();
        private StartEndTripSummaryModel _startEndTripSummaryModel = new StartEndTripSummaryModel();
        /// <summary>
        /// Starts enabled so the output button works before any selection has been evaluated;
        /// TripSummarySelectionPropertyChanged turns it off when no section is checked.
        /// </summary>
        private bool _isTripSummaryOutputEnabled = true;
        private ObservableCollection<TaskItemViewModel> _taskItems = new ObservableCollection<TaskItemViewModel>();
        /// <summary>
        /// True until the first Initialize on Drive has forced a ViewAppearing load.
        /// </summary>
        private bool _isFirstLoad = true;
        /// <summary>
        /// Shows the Loading label until InitializeLastTripDate or the server call in
        /// InitializeTripSummaryAsync replaces it.
        /// </summary>
        private string _lastTripDateTime = AppResource.Loading;

        /// <summary>
        /// Only stores the services and hooks the selection collection. No data loads here; loading
        /// is left to Initialize and ViewAppearing.
        /// </summary>
        public PerformTaskViewModel(
            ITaskManager taskManager,
            IUserRepository userRepository,
            ITaskRepository taskRepository,
            IBranchRepository branchRepository,
            IInventoryReportService inventoryReport,
            IPdfExecutor pdfExecutor,
            ICartService cartService,
            IInAppConfigurationPreferenceService inAppConfigurationPreferenceService,
            ITripSummaryRepository tripSummaryRepository,
            IPopupService popupService,
            IJourneyPlanRepository journeyPlanRepository
        )
        {
            _taskManager = taskManager;
            _userRepository = userRepository;
            _taskRepository = taskRepository;
            _branchRepository = branchRepository;
            _inventoryReport = inventoryReport;
            _pdfExecutor = pdfExecutor;
            _cartService = cartService;
            _inAppConfigurationPreferenceService = inAppConfigurationPreferenceService;
            _tripSummaryRepository = tripSummaryRepository;
            _popupService = popupService;

            // Item handlers hang on this initial collection. The setter replaces it without moving
            // them.
            TripSummarySelection.CollectionChanged += TripSummarySelectionCollectionChanged;
            _journeyPlanRepository = journeyPlanRepository;
        }

        /// <summary>
        /// The setter raises both trip summary popup commands along with the collection, so
        /// bindings build fresh command objects over the new selection.
        /// </summary>
        public ObservableCollection<TripSummarySelectionItemViewModel> TripSummarySelection
        {
            get
            {
                return _tripSummarySelection;
            }
            set
            {
                // The comparison is by reference, so assigning a new collection with the same
                // items still raises changes.
                if (Equals(TripSummarySelection, value))
                {
                    return;
                }

                _tripSummarySelection = value;
                RaisePropertyChanged(() => ShowTripSummaryPrintSelectionCommand);
                RaisePropertyChanged(() => ShowTripSummaryOutputSelectionCommand);
                RaisePropertyChanged(() => TripSummarySelection);
            }
        }

        public StartEndTripSummaryModel StartEndTripSummaryModel
        {
            get
            {
                return _startEndTripSummaryModel;
            }
            set
            {
                if (Equals(_startEndTripSummaryModel, value))
                {
                    return;
                }

                _startEndTripSummaryModel = value;
                RaisePropertyChanged(() => StartEndTripSummaryModel);
            }
        }

        /// <summary>
        /// Fixed from the resource table; it has no setter and raises no change.
        /// </summary>
        public override string Title
        {
            get
            {
                return AppResource.Tasks;
            }
        }

        public DateTime SelectedDate
        {
            get
            {
                return _selectedDate;
            }
            set
            {
                // DateTime.Equals compares ticks and ignores Kind, so the same clock time with a
                // different Kind counts as unchanged and starts no refresh. Example: assigning
                // today twice in a row runs the background refresh only the first time.
                if (DateTime.Equals(_selectedDate, value))
                {
                    return;
                }

                _selectedDate = value;
                RaisePropertyChanged(() => SelectedDate);
                // A date change rebuilds the customer header and the UI in the background, because
                // visiting rules depend on the date.
                RunInBackground(() =>
                {
                    UpdateSelectedUser();
                    UpdateUi();
                });
            }
        }

        /// <summary>
        /// SwitchUsers returns at once when this is false, so in other app types the switch command
        /// does nothing.
        /// </summary>
        public bool CanSwitchUsers
        {
            get
            {
                return AppConfiguration.IsRepOrDrive;
            }
        }

        public SelectedUserItemViewModel SelectedUser
        {
            get
            {
                return _selectedUser;
            }
            set
            {
                if (Equals(_selectedUser, value))
                {
                    return;
                }

                // The search commands are raised as well, so their bindings pick up new command
                // objects whenever the customer header is rebuilt.
                _selectedUser = value;
                RaisePropertyChanged(() => SearchCommand);
                RaisePropertyChanged(() => ClearSearchCommand);
                RaisePropertyChanged(() => SelectedUser);
            }
        }

        /// <summary>
        /// Asks the repository on every read and caches nothing, so each check in
        /// UpdateSelectedUser reflects the repository's current state.
        /// </summary>
        public bool HasJourneyPlan =>
            _taskRepository.HasJourneyPlan();

        public bool HasTaskToPerform =>
            _taskRepository.HasTaskToPerform();

        /// <summary>
        /// Search clears this in its finally block, even when rebuilding the list throws.
        /// </summary>
        public bool IsSearching
        {
            get
            {
                return _isSearching;
            }
            set
            {
                if (_isSearching == value)
                {
                    return;
                }

                _isSearching = value;
                RaisePropertyChanged(() => IsSearching);
            }
        }

        public string SearchText
        {
            get
            {
                return _searchText;
            }
            set
            {
                if (string.Equals(_searchText, value))
                {
                    return;
                }

                _searchText = value;
                // The clear button's visibility is computed from the text, so it has to be raised
                // here or the button would keep its old state.
                RaisePropertyChanged(() => IsClearSearchButtonVisible);
                RaisePropertyChanged(() => SearchCommand);
                RaisePropertyChanged(() => ClearSearchCommand);
                RaisePropertyChanged(() => SearchText);
            }
        }

        /// <summary>
        /// Whitespace alone counts as text here, while UpdateItems treats it as no search. Example:
        /// two spaces show the clear button, yet the tiles stay unfiltered.
        /// </summary>
        public bool IsClearSearchButtonVisible =>
            !string.IsNullOrEmpty(SearchText);

        public bool IsTripSummaryOutputEnabled
        {
            get
            {
                return _isTripSummaryOutputEnabled;
            }
            set
            {
                if (_isTripSummaryOutputEnabled == value)
                {
                    return;
                }

                _isTripSummaryOutputEnabled = value;
                RaisePropertyChanged(() => IsTripSummaryOutputEnabled);
            }
        }

        public string EmptyTasksDisplayMessage
        {
            get
            {
                var hasCustomerSelected = HasSelectedUser;
                // Example: with no customer and the take count permission outside inventory mode,
                // hasBranch is true and the message asks for a customer to unlock all tasks; with
                // no customer, no take count and no trip permission, the plain select-customer
                // prompt shows.
                var hasBranch = HasStockTasks || CanReadTrips;

                // The customer prompt shows when a customer is selected or no stock or trip tile
                // exists. Otherwise the message says a customer unlocks the remaining tasks.
                return (hasCustomerSelected || !hasBranch)
                    ? AppResource.PleaseSelectACustomer
                    : AppResource.SelectCustomerToAccessAllTasksMessage;
            }
        }

        public bool HasMinimumStockHoldingTask
        {
            get
            {
                return _hasMinimumStockHoldingTask;
            }
            set
            {
                if (_hasMinimumStockHoldingTask == value)
                {
                    return;
                }

                _hasMinimumStockHoldingTask = value;

                // Minimum stock holding is one of the commercial tiles, so the group flag is
                // raised before the tile's own notice.
                RaisePropertyChanged(() => HasCommercialTasks);
                RaisePropertyChanged(() => HasMinimumStockHoldingTask);
            }
        }

        public bool HasManufactureTask
        {
            get
            {
                // Outside inventory mode this is false whatever the user's permissions; in
                // inventory mode it follows the stock item assembly permission.
                if (!IsInventory)
                {
                    return false;
                }

                return CanPerformStockItemAssembly;
            }
        }

        public bool IsInventoryRequestVisible
        {
            get
            {
                // The request tile is hidden in every mode.
                return false;
            }
        }

        public bool ToDisplayTasks
        {
            get
            {
                // Example: with no customer, no trip permission and the take count permission
                // outside inventory mode, HasStockTasks is true and the task area still shows.
                return HasStockTasks || HasSelectedUser || HasManufactureTask || CanReadTrips;
            }
        }

        /// <summary>
        /// The tile flags alone are not enough; the session must hold a customer for the attendance
        /// group to show.
        /// </summary>
        public bool HasAttendanceTasks =>
            HasSelectedUser
            && (HasCheckInTask || HasCheckOutTask);

        public bool HasCheckInTask
        {
            get
            {
                return _hasCheckInTask;
            }
            set
            {
                if (_hasCheckInTask == value)
                {
                    return;
                }

                _hasCheckInTask = value;

                RaisePropertyChanged(() => HasAttendanceTasks);
                RaisePropertyChanged(() => HasCheckInTask);
            }
        }

        public bool HasCheckOutTask
        {
            get
            {
                return _hasCheckOutTask;
            }
            set
            {
                if (_hasCheckOutTask == value)
                {
                    return;
                }

                _hasCheckOutTask = value;

                RaisePropertyChanged(() => HasAttendanceTasks);
                RaisePropertyChanged(() => HasCheckOutTask);
            }
        }

        /// <summary>
        /// Like the attendance group, this needs a session customer; any one of the six survey
        /// tiles then turns the group on.
        /// </summary>
        public bool HasSurveyTasks =>
            HasSelectedUser
            && (HasPhotoTask || HasNoteTask || HasRepordNndTask || HasReportForwardTask || HasStockCountTask || HasQuestionTask);

        public bool HasPhotoTask
        {
            get
            {
                return _hasPhotoTask;
            }
            set
            {
                if (_hasPhotoTask == value)
                {
                    return;
                }

                _hasPhotoTask = value;

                RaisePropertyChanged(() => HasSurveyTasks);
                RaisePropertyChanged(() => HasPhotoTask);
            }
        }

        public bool HasNoteTask
        {
            get
            {
                return _hasNoteTask;
            }
            set
            {
                if (_hasNoteTask == value)
                {
                    return;
                }

                _hasNoteTask = value;

                RaisePropertyChanged(() => HasSurveyTasks);
                RaisePropertyChanged(() => HasNoteTask);
            }
        }

        /// <summary>
        /// Backs the report_stock_availability task type, mapped both in GetTaskItemViewModel and
        /// in IsTaskVisibleBasedOnTaskType.
        /// </summary>
        public bool HasRepordNndTask
        {
            get
            {
                return _hasRepordNdTask;
            }
            set
            {
                if (_hasRepordNdTask == value)
                {
                    return;
                }

                _hasRepordNdTask = value;

                RaisePropertyChanged(() => HasSurveyTasks);
                RaisePropertyChanged(() => HasRepordNndTask);
            }
        }

        /// <summary>
        /// Backs the report_stock_share_of_shelf task type, mapped both in GetTaskItemViewModel and
        /// in IsTaskVisibleBasedOnTaskType.
        /// </summary>
        public bool HasReportForwardTask
        {
            get
            {
                return _hasReportForwardTask;
            }
            set
            {
                if (_hasReportForwardTask == value)
                {
                    return;
                }

                _hasReportForwardTask = value;

                RaisePropertyChanged(() => HasSurveyTasks);
                RaisePropertyChanged(() => HasReportForwardTask);
            }
        }

        /// <summary>
        /// Set from take_stock_count tasks in GetTaskItemViewModel. IsTaskVisibleBasedOnTaskType
        /// has no case for that type, so the version 2 hiding step never changes it.
        /// </summary>
        public bool HasStockCountTask
        {
            get
            {
                return _hasStockCountTask;
            }
            set
            {
                if (_hasStockCountTask == value)
                {
                    return;
                }

                _hasStockCountTask = value;

                RaisePropertyChanged(() => HasSurveyTasks);
                RaisePropertyChanged(() => HasStockCountTask);
            }
        }

        public bool HasQuestionTask
        {
            get
            {
                return _hasQuestionTask;
            }
            set
            {
                if (_hasQuestionTask == value)
                {
                    return;
                }

                _hasQuestionTask = value;

                RaisePropertyChanged(() => HasSurveyTasks);
                RaisePropertyChanged(() => HasQuestionTask);
            }
        }

        /// <summary>
        /// Unlike the attendance, survey and commercial groups, this group does not check for a
        /// selected customer.
        /// </summary>
        public bool HasDisplayTasks =>
            HasPlanogramTask || HasPromoComplianceTask || HasShareOfShelfTask;

        public bool HasPlanogramTask
        {
            get
            {
                return _hasPlanogramTask;
            }
            set
            {
                if (_hasPlanogramTask == value)
                {
                    return;
                }

                _hasPlanogramTask = value;

                RaisePropertyChanged(() => HasDisplayTasks);
                RaisePropertyChanged(() => HasPlanogramTask);
            }
        }

        public bool HasPromoComplianceTask
        {
            get
            {
                return _hasPromoComplianceTask;
            }
            set
            {
                if (_hasPromoComplianceTask == value)
                {
                    return;
                }

                _hasPromoComplianceTask = value;

                RaisePropertyChanged(() => HasDisplayTasks);
                RaisePropertyChanged(() => HasPromoComplianceTask);
            }
        }

        public bool HasShareOfShelfTask
        {
            get
            {
                return _hasShareOfShelfTask;
            }
            set
            {
                if (_hasShareOfShelfTask == value)
                {
                    return;
                }

                _hasShareOfShelfTask = value;

                RaisePropertyChanged(() => HasDisplayTasks);
                RaisePropertyChanged(() => HasShareOfShelfTask);
            }
        }

        public bool HasConsumerTasks => HasConsumerSalesOrderTask;

        public bool HasConsumerSalesOrderTask
        {
            get
            {
                return _hasConsumerSalesOrderTask;
            }
            set
            {
                if (_hasConsumerSalesOrderTask == value)
                {
                    return;
                }

                _hasConsumerSalesOrderTask = value;

                RaisePropertyChanged(() => HasConsumerTasks);
                RaisePropertyChanged(() => HasConsumerSalesOrderTask);
            }
        }

        public bool HasProductTasks => HasWarrantyTask || HasPriceCheckTask;

        public bool HasWarrantyTask
        {
            get
            {
                return _hasWarrantyTask;
            }
            set
            {
                if (_hasWarrantyTask == value)
                {
                    return;
                }

                _hasWarrantyTask = value;

                RaisePropertyChanged(() => HasProductTasks);
                RaisePropertyChanged(() => HasWarrantyTask);
            }
        }

        public bool HasPriceCheckTask
        {
            get
            {
                return _hasPriceCheckTask;
            }
            set
            {
                if (_hasPriceCheckTask == value)
                {
                    return;
                }

                _hasPriceCheckTask = value;

                RaisePropertyChanged(() => HasProductTasks);
                RaisePropertyChanged(() => HasPriceCheckTask);
            }
        }

        /// <summary>
        /// Needs a session customer plus any one of the five commercial tiles. The payment tile is
        /// set only on the customer path, from CanViewPaymentPage and the search text.
        /// </summary>
        public bool HasCommercialTasks =>
            HasSelectedUser
            && (HasPaymentTask || HasApprovalTask || HasSalesReturnTask || HasTakeCountTakeOrderTask || HasMinimumStockHoldingTask);

        public bool HasPaymentTask
        {
            get
            {
                return _hasPaymentTask;
            }
            set
            {
                if (_hasPaymentTask == value)
                {
                    return;
                }

                _hasPaymentTask = value;

                RaisePropertyChanged(() => HasCommercialTasks);
                // Payment also raises the search commands, so the search bar's command bindings
                // are rebuilt when the payment tile appears or disappears.
                RaisePropertyChanged(() => SearchCommand);
                RaisePropertyChanged(() => ClearSearchCommand);
                RaisePropertyChanged(() => HasPaymentTask);
            }
        }

        public bool HasApprovalTask
        {
            get
            {
                return _hasApprovalTask;
            }
            set
            {
                if (_hasApprovalTask == value)
                {
                    return;
                }

                _hasApprovalTask = value;

                RaisePropertyChanged(() => HasCommercialTasks);
                RaisePropertyChanged(() => HasApprovalTask);
            }
        }

        public bool HasSalesReturnTask
        {
            get
            {
                return _hasSalesReturnTask;
            }
            set
            {
                if (_hasSalesReturnTask == value)
                {
                    return;
                }

                _hasSalesReturnTask = value;

                RaisePropertyChanged(() => HasCommercialTasks);
                RaisePropertyChanged(() => HasSalesReturnTask);
            }
        }

        public bool HasTakeCountTakeOrderTask
        {
            get
            {
                return _hasTakeCountTakeOrderTask;
            }
            set
            {
                if (_hasTakeCountTakeOrderTask == value)
                {
                    return;
                }

                _hasTakeCountTakeOrderTask = value;

                RaisePropertyChanged(() => HasCommercialTasks);
                RaisePropertyChanged(() => HasTakeCountTakeOrderTask);
            }
        }

        /// <summary>
        /// None of these tiles needs a selected customer, and the drop-off flag is not part of the
        /// group.
        /// </summary>
        public bool HasVanSalesTasks =>
            HasTripTask || HasVanStockInTask || HasVanStockOutTask || HasVanTransferRequestTask || HasVanSalesReportTask || HasVanSalesReturnTask;

        public bool HasTripTask
        {
            get
            {
                return _hasTripTask;
            }
            set
            {
                if (_hasTripTask == value)
                {
                    return;
                }

                _hasTripTask = value;

                RaisePropertyChanged(() => HasVanSalesTasks);
                RaisePropertyChanged(() => HasTripTask);
            }
        }

        public bool HasVanSalesReportTask
        {
            get
            {
                return _hasVanSalesReportTask;
            }
            set
            {
                if (_hasVanSalesReportTask == value)
                {
                    return;
                }

                _hasVanSalesReportTask = value;

                RaisePropertyChanged(() => HasVanSalesTasks);
                RaisePropertyChanged(() => HasVanSalesReportTask);
            }
        }

        public bool HasVanSalesReturnTask
        {
            get
            {
                return _hasVanSalesReturnTask;
            }
            set
            {
                if (_hasVanSalesReturnTask == value)
                {
                    return;
                }

                _hasVanSalesReturnTask = value;

                RaisePropertyChanged(() => HasVanSalesTasks);
                RaisePropertyChanged(() => HasVanSalesReturnTask);
            }
        }

        public bool HasVanStockInTask
        {
            get
            {
                return _hasVanStockInTask;
            }
            set
            {
                if (_hasVanStockInTask == value)
                {
                    return;
                }

                _hasVanStockInTask = value;

                RaisePropertyChanged(() => HasVanSalesTasks);
                RaisePropertyChanged(() => HasVanStockInTask);
            }
        }

        public bool HasVanStockOutTask
        {
            get
            {
                return _hasVanStockOutTask;
            }
            set
            {
                if (_hasVanStockOutTask == value)
                {
                    return;
                }

                _hasVanStockOutTask = value;

                RaisePropertyChanged(() => HasVanSalesTasks);
                RaisePropertyChanged(() => HasVanStockOutTask);
            }
        }

        public bool HasVanTransferRequestTask
        {
            get
            {
                return _hasVanTransferRequestTask;
            }
            // The setter is private, so only this class's builders can turn the van transfer
            // request tile on or off.
            private set
            {
                if (_hasVanTransferRequestTask == value)
                {
                    return;
                }

                _hasVanTransferRequestTask = value;

                RaisePropertyChanged(() => HasVanSalesTasks);
                RaisePropertyChanged(() => HasVanTransferRequestTask);
            }
        }

        public bool HasVanDropOffTask
        {
            get
            {
                return _hasVanDropOffTask;
            }
            set
            {
                if (_hasVanDropOffTask == value)
                {
                    return;
                }

                _hasVanDropOffTask = value;

                RaisePropertyChanged(() => HasVanDropOffTask);
            }
        }

        /// <summary>
        /// In inventory mode only the manufacture tile counts as a stock task. In other modes only
        /// take count at non-customer locations does.
        /// </summary>
        public bool HasStockTasks
        {
            get
            {
                if (IsInventory)
                {
                    return HasManufactureTask;
                }

                return HasNonCustomerLocationsTakeCountTask;
            }
        }

        public bool HasNonCustomerLocationsTakeCountTask
        {
            get
            {
                return _hasNonCustomerLocationsTakeCountTask;
            }
            set
            {
                if (_hasNonCustomerLocationsTakeCountTask == value)
                {
                    return;
                }

                _hasNonCustomerLocationsTakeCountTask = value;

                // Outside inventory mode HasStockTasks is this flag, and the empty message,
                // ToDisplayTasks and the search bar all depend on HasStockTasks, so each of them
                // is raised here.
                RaisePropertyChanged(() => HasStockTasks);
                RaisePropertyChanged(() => EmptyTasksDisplayMessage);
                RaisePropertyChanged(() => ToDisplayTasks);
                RaisePropertyChanged(() => IsSearchBarVisible);
                RaisePropertyChanged(() => HasNonCustomerLocationsTakeCountTask);
            }
        }

        /// <summary>
        /// Its setter raises only its own notice, since no group property reads it.
        /// </summary>
        public bool HasStockCountAdvancedTask
        {
            get
            {
                return _hasStockCountAdvancedTask;
            }
            set
            {
                if (_hasStockCountAdvancedTask == value)
                {
                    return;
                }

                _hasStockCountAdvancedTask = value;

                RaisePropertyChanged(() => HasStockCountAdvancedTask);
            }
        }

        /// <summary>
        /// The consignment group shows only with a session customer and the transfer request tile,
        /// which comes from the stock request permission.
        /// </summary>
        public bool HasConsignmentTasks =>
            HasSelectedUser && HasTransferRequestTask;

        public bool HasTransferRequestTask
        {
            get
            {
                return _hasTransferRequestTask;
            }
            set
            {
                if (_hasTransferRequestTask == value)
                {
                    return;
                }

                _hasTransferRequestTask = value;

                RaisePropertyChanged(() => HasConsignmentTasks);
                RaisePropertyChanged(() => HasTransferRequestTask);
            }
        }

        /// <summary>
        /// Besides showing the tile, this gates the credit note branch of
        /// HandleDocumentSubmissionEvents, so a search that hides the return tile also stops
        /// returns being recorded as return tasks.
        /// </summary>
        public bool HasReturnTask
        {
            get
            {
                return _hasReturnTask;
            }
            set
            {
                if (_hasReturnTask == value)
                {
                    return;
                }

                _hasReturnTask = value;

                RaisePropertyChanged(() => HasReturnTask);
            }
        }

        /// <summary>
        /// Set to true whenever an invoice task is in the fetched list, whatever the search text,
        /// and it decides whether an invoice order becomes an invoice task in
        /// HandleDocumentSubmissionEvents.
        /// </summary>
        public bool HasInvoiceTask
        {
            get
            {
                return _hasInvoiceTask;
            }
            set
            {
                if (_hasInvoiceTask == value)
                {
                    return;
                }

                _hasInvoiceTask = value;

                RaisePropertyChanged(() => HasInvoiceTask);
            }
        }

        /// <summary>
        /// Follows the search text like other tiles and gates the payment status branch of
        /// HandleDocumentSubmissionEvents.
        /// </summary>
        public bool HasCollectPaymentTask
        {
            get
            {
                return _hasCollectPaymentTask;
            }
            set
            {
                if (_hasCollectPaymentTask == value)
                {
                    return;
                }

                _hasCollectPaymentTask = value;

                RaisePropertyChanged(() => HasCollectPaymentTask);
            }
        }

        /// <summary>
        /// DisableAllTheTasks leaves this flag untouched, so once set it stays set across rebuilds
        /// until the version 2 hiding step passes take_order with false.
        /// </summary>
        public bool HasTakeOrderTask
        {
            get
            {
                return _hasTakeOrderTask;
            }
            set
            {
                if (_hasTakeOrderTask == value)
                {
                    return;
                }

                _hasTakeOrderTask = value;

                RaisePropertyChanged(() => HasTakeOrderTask);
            }
        }

        public string SelectedTaskName
        {
            get
            {
                return _selectedTaskName;
            }
            set
            {
                if (string.Equals(_selectedTaskName, value))
                {
                    return;
                }

                _selectedTaskName = value;
                // Every command whose method finds its item by this name is raised, so bindings
                // swap in fresh command objects after each tap.
                RaisePropertyChanged(() => PerformCheckInCommand);
                RaisePropertyChanged(() => PerformCheckOutCommand);
                RaisePropertyChanged(() => PerformTakePhotoCommand);
                RaisePropertyChanged(() => PerformTakeNoteCommand);
                RaisePropertyChanged(() => PerformReportNndCommand);
                RaisePropertyChanged(() => PerformReportForwardStockCommand);
                RaisePropertyChanged(() => PerformStockCountTaskCommand);
                RaisePropertyChanged(() => PerformTakeCountTakeOrderCommand);
                RaisePropertyChanged(() => PerformPlanogramTaskCommand);
                RaisePropertyChanged(() => PerformShareOfShelfTaskCommand);
                RaisePropertyChanged(() => PerformPromoComplianceTaskCommand);
                RaisePropertyChanged(() => PerformStockCountAdvanceTaskCommand);
                RaisePropertyChanged(() => PerformCompetitorPricingTaskCommand);
                RaisePropertyChanged(() => PerformQuestionTaskCommand);
                RaisePropertyChanged(() => SelectedTaskName);
            }
        }

        public bool HasRecommendedFlow
        {
            get
            {
                return _hasRecommendedFlow;
            }
            set
            {
                if (_hasRecommendedFlow == value)
                {
                    return;
                }

                _hasRecommendedFlow = value;
                RaisePropertyChanged(() => HasRecommendedFlow);
            }
        }
        /// <summary>
        /// This reads the session, while SelectedUser is rebuilt only in UpdateSelectedUser, so the
        /// two can differ briefly after a customer change.
        /// </summary>
        public bool HasSelectedUser => Session.SelectedCustomer != null;

        public ObservableCollection<TaskItemViewModel> TaskItems
        {
            get
            {
                return _taskItems;
            }
            set
            {
                // ObservableCollection does not override Equals, so this compares references.
                // Every rebuild assigns a new collection, so every rebuild raises all of the
                // notices below.
                if (Equals(TaskItems, value))
                {
                    return;
                }

                _taskItems = value;
                RaisePropertyChanged(() => PerformCheckInCommand);
                RaisePropertyChanged(() => PerformCheckOutCommand);
                RaisePropertyChanged(() => PerformTakePhotoCommand);
                RaisePropertyChanged(() => PerformTakeNoteCommand);
                RaisePropertyChanged(() => PerformReportNndCommand);
                RaisePropertyChanged(() => PerformReportForwardStockCommand);
                RaisePropertyChanged(() => PerformStockCountTaskCommand);
                RaisePropertyChanged(() => PerformTakeCountTakeOrderCommand);
                RaisePropertyChanged(() => PerformPlanogramTaskCommand);
                RaisePropertyChanged(() => PerformShareOfShelfTaskCommand);
                RaisePropertyChanged(() => PerformPromoComplianceTaskCommand);
                RaisePropertyChanged(() => PerformStockCountAdvanceTaskCommand);
                RaisePropertyChanged(() => PerformCompetitorPricingTaskCommand);
                RaisePropertyChanged(() => PerformQuestionTaskCommand);
                RaisePropertyChanged(() => CheckInTaskItem);
                RaisePropertyChanged(() => CheckOutTaskItem);
                RaisePropertyChanged(() => TakePhotoTaskItem);
                RaisePropertyChanged(() => TakeNoteTaskItem);
                RaisePropertyChanged(() => ReportNndTaskItem);
                RaisePropertyChanged(() => ReportForwardStockTaskItem);
                RaisePropertyChanged(() => TakeCountTakeOrderTaskItem);
                RaisePropertyChanged(() => TakeCountTakeOrderTaskName);
                RaisePropertyChanged(() => StockCountTaskItem);
                RaisePropertyChanged(() => ReturnTaskItem);
                RaisePropertyChanged(() => CollectPaymentItem);
                RaisePropertyChanged(() => PlanogramTaskItem);
                RaisePropertyChanged(() => PromoComplianceTaskItem);
                RaisePropertyChanged(() => QuestionTaskItem);
                RaisePropertyChanged(() => ShareofShelfTaskItem);
                RaisePropertyChanged(() => StockCountAdvancedTaskItem);
                RaisePropertyChanged(() => PriceCheckTaskItem);
                RaisePropertyChanged(() => SearchCommand);
                RaisePropertyChanged(() => ClearSearchCommand);
                RaisePropertyChanged(() => TaskItems);
            }
        }

        public ICommand PerformCheckInCommand
        {
            get
            {
                // A new command object is built on every read. Raising a change for it makes
                // bindings pick up a fresh instance.
                return new Command(PerformCheckIn);
            }
        }

        public ICommand PerformCheckOutCommand
        {
            get
            {
                return new Command(PerformCheckOut);
            }
        }

        public ICommand PerformTakePhotoCommand
        {
            get
            {
                return new Command(PerformTakePhoto);
            }
        }

        public ICommand PerformTakeNoteCommand
        {
            get
            {
                return new Command(PerformTakeNote);
            }
        }

        public ICommand PerformReportNndCommand
        {
            get
            {
                return new Command(PerformReportNnd);
            }
        }

        public ICommand PerformReportForwardStockCommand
        {
            get
            {
                return new Command(PerformReportForwardStock);
            }
        }

        /// <summary>
        /// The tapped item arrives as the command parameter; a null parameter reaches PerformTask
        /// and is ignored there.
        /// </summary>
        public ICommand PerformTaskAsyncCommand
        {
            get
            {
                return new Command<TaskItemViewModel>(item =>
                {
                    PerformTask(item);
                });
            }
        }

        public ICommand PerformPaymentCommand
        {
            get
            {
                return new Command(PerformPayment);
            }
        }

        public ICommand PerformApprovalCommand
        {
            get
            {
                return new Command(PerformApproval);
            }
        }

        public ICommand PerformSalesReturnCommand
        {
            get
            {
                return new Command(PerformSalesReturn);
            }
        }

        public ICommand PerformMinimumStockHoldingCommand
        {
            get
            {
                return new Command(PerformMinimumStockHoldingTask);
            }
        }

        public ICommand PerformReadTripCommand
        {
            get
            {
                return new Command(PerformReadTrip);
            }
        }

        public ICommand PerformVanSalesReportCommand
        {
            get
            {
                return new Command(PerformVanSalesReport);
            }
        }

        public ICommand PerformVanSalesReturnCommand
        {
            get
            {
                return new Command(PerformVanSalesReturn);
            }
        }

        public ICommand PerformVanStockInCommand
        {
            get
            {
                return new Command(PerformVanStockIn);
            }
        }

        public ICommand PerformVanStockOutCommand
        {
            get
            {
                return new Command(PerformVanStockOut);
            }
        }

        public ICommand PerformVanTransferRequestCommand
        {
            get
            {
                return new Command(PerformVanTransferRequest);
            }
        }

        public ICommand PerformDropOffCommand
        {
            get
            {
                return new Command(PerformDropOff);
            }
        }

        public ICommand PerformNonCustomerLocationsTakeCountCommand
        {
            get
            {
                return new Command(PerformNonCustomerLocationsTakeCount);
            }
        }

        public ICommand PerformStockCountTaskCommand
        {
            get
            {
                return new Command(PerformStockCountTask);
            }
        }

        public ICommand PerformStockRequestCommand
        {
            get
            {
                return new Command(PerformStockRequest);
            }
        }

        public ICommand PerformTakeCountTakeOrderCommand
        {
            get
            {
                return new Command(PerformTakeCountTakeOrder);
            }
        }

        public ICommand SwitchUsersCommand
        {
            get
            {
                // The action ignores any command parameter and calls SwitchUsers, which checks
                // CanSwitchUsers itself.
                return new Command(() => { SwitchUsers(); });
            }
        }

        public ICommand PerformManufactureCommand
        {
            get
            {
                return new Command(PerformManufacture);
            }
        }

        public ICommand PerformPlanogramTaskCommand
        {
            get
            {
                return new Command(PerformPlanogramTask);
            }
        }

        public ICommand PerformShareOfShelfTaskCommand
        {
            get
            {
                return new Command(PerformShareOfShelfTask);
            }
        }

        public ICommand PerformPromoComplianceTaskCommand
        {
            get
            {
                return new Command(PerformPromoComplianceTask);
            }
        }

        public ICommand PerformAgingTaskCommand
        {
            get
            {
                return new Command(PerformAgingTask);
            }
        }

        public ICommand PerformStockCountAdvanceTaskCommand
        {
            get
            {
                return new Command(PerformStockCountAdvanceTask);
            }
        }

        public ICommand PerformCompetitorPricingTaskCommand
        {
            get
            {
                return new Command(PerformCompetitorPricingTask);
            }
        }

        public ICommand PerformWarrantyTaskCommand
        {
            get
            {
                return new Command(PerformWarrantyTask);
            }
        }

        public ICommand PerformQuestionTaskCommand
        {
            get
            {
                return new Command(PerformQuestionTask);
            }
        }

        public ICommand PerformConsumerSalesOrderTaskCommand
        {
            get
            {
                // The async lambda is awaited inside the command, so the command returns to its
                // caller at the first await of PerformConsumerSalesOrderTaskAsync.
                return new Command(async () => { await PerformConsumerSalesOrderTaskAsync(); });
            }
        }

        /// <summary>
        /// Each item accessor matches the localized generic name that GetTaskItemViewModel gives
        /// the item and returns the first match, or null when nothing matches or TaskItems is null.
        /// </summary>
        public TaskItemViewModel CheckInTaskItem =>
            TaskItems?.FirstOrDefault(i => i.GenericName == AppResource.CheckIn);

        public TaskItemViewModel CheckOutTaskItem =>
            TaskItems?.FirstOrDefault(i => i.GenericName == AppResource.CheckOut);

        public TaskItemViewModel TakePhotoTaskItem =>
            TaskItems?.FirstOrDefault(i => i.GenericName == AppResource.TakePhoto);

        public TaskItemViewModel TakeNoteTaskItem =>
            TaskItems?.FirstOrDefault(i => i.GenericName == AppResource.TakeNote);

        public TaskItemViewModel ReportNndTaskItem =>
            TaskItems?.FirstOrDefault(i => i.GenericName == AppResource.ReportNnd);

        public TaskItemViewModel ReportForwardStockTaskItem =>
            TaskItems?.FirstOrDefault(i => i.GenericName == AppResource.ReportForwardStock);

        /// <summary>
        /// Ad hoc take count / take order items are skipped, so this returns only the scheduled
        /// one.
        /// </summary>
        public TaskItemViewModel TakeCountTakeOrderTaskItem =>
            TaskItems?.FirstOrDefault(i => i.GenericName == AppResource.TakeCountTakeOrder && !i.IsAdhoc);

        /// <summary>
        /// With no scheduled item, the label comes from the cloud task configuration and may be
        /// null.
        /// </summary>
        public string TakeCountTakeOrderTaskName =>
            TakeCountTakeOrderTaskItem != null
                ? TakeCountTakeOrderTaskItem.Name
                : Settings.CloudSettings.Users?.AvailableTasks?.FirstOrDefault(t => t.TaskType == "take_count_take_order")?.TaskLabel;

        /// <summary>
        /// The end-of-trip flow reads this to choose between running a stock count and reporting a
        /// missing branch. It is non-null only when the list holds a take_stock_count item.
        /// </summary>
        public TaskItemViewModel StockCountTaskItem =>
            TaskItems?.FirstOrDefault(i => i.GenericName == AppResource.StockCount);

        public TaskItemViewModel ReturnTaskItem =>
            TaskItems?.FirstOrDefault(i => i.GenericName == AppResource.Return);

        public TaskItemViewModel CollectPaymentItem =>
            TaskItems?.FirstOrDefault(i => i.GenericName == AppResource.CollectPayment);

        public TaskItemViewModel PlanogramTaskItem =>
            TaskItems?.FirstOrDefault(i => i.GenericName == AppResource.Planogram);

        public TaskItemViewModel PromoComplianceTaskItem =>
            TaskItems?.FirstOrDefault(i => i.GenericName == AppResource.PromoCompliance);

        public TaskItemViewModel QuestionTaskItem =>
            TaskItems?.FirstOrDefault(i => i.GenericName == AppResource.Question);

        public TaskItemViewModel ShareofShelfTaskItem =>
            TaskItems?.FirstOrDefault(i => i.GenericName == AppResource.ShareOfShelf);

        public TaskItemViewModel StockCountAdvancedTaskItem =>
            TaskItems?.FirstOrDefault(i => i.GenericName == AppResource.StockCountAdvanced);

        public TaskItemViewModel PriceCheckTaskItem =>
            TaskItems?.FirstOrDefault(i => i.GenericName == AppResource.PriceCheck);

        public int? BranchId
        {
            get
            {
                return _branchId;
            }
            set
            {
                // Example: setting 5 then null raises HasBranch and CanGenerateTripSummary each
                // time. Setting null twice raises nothing.
                if (Nullable.Equals(BranchId, value))
                {
                    return;
                }

                _branchId = value;
                RaisePropertyChanged(() => HasBranch);
                RaisePropertyChanged(() => CanGenerateTripSummary);
                RaisePropertyChanged(() => BranchId);
            }
        }

        /// <summary>
        /// Computed from BranchId, so it is raised whenever BranchId changes and once more after
        /// branch resolution finishes.
        /// </summary>
        public bool HasBranch => BranchId != null;

        public bool CanGenerateTripSummary
        {
            get
            {
                // Example: in inventory mode a user with a branch, or one on Drive, still gets
                // false here.
                if (IsInventory)
                {
                    return false;
                }

                // Outside inventory mode a summary is allowed with a branch, on Drive, or with the
                // read_trip_summaries permission.
                return HasBranch || IsDrive || Session.CurrentUser.Can("read_trip_summaries");
            }
        }

        public bool IsDrive =>
            AppConfiguration.IsDrive;

        public bool IsFirstLoad
        {
            get
            {
                return _isFirstLoad;
            }
            set
            {
                if (_isFirstLoad == value)
                {
                    return;
                }

                _isFirstLoad = value;
                RaisePropertyChanged(() => IsFirstLoad);
            }
        }

        public bool IsDirect =>
            AppConfiguration.IsDirect;

        /// <summary>
        /// A null current user counts as no permission instead of failing.
        /// </summary>
        public bool CanReadTrips =>
            Session.CurrentUser?.Can("read_trips") ?? false;

        public bool ShowTripSummarySelectionPopup
        {
            get
            {
                return _showTripSummarySelectionPopup;
            }
            set
            {
                if (_showTripSummarySelectionPopup == value)
                {
                    return;
                }

                _showTripSummarySelectionPopup = value;
                // The dismiss command is rebuilt whenever the selection popup opens or closes.
                RaisePropertyChanged(() => DismissPopupCommand);
                RaisePropertyChanged(() => ShowTripSummarySelectionPopup);
            }
        }

        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            set
            {
                if (_isLoading == value)
                {
                    return;
                }

                _isLoading = value;

                RaisePropertyChanged(() => IsLoading);
            }
        }

        public bool IsStartTrip
        {
            get
            {
                return _isStartTrip;
            }
            set
            {
                if (_isStartTrip == value)
                {
                    return;
                }

                _isStartTrip = value;

                RaisePropertyChanged(() => IsStartTrip);
            }
        }

        public string LastTripDateTime
        {
            get
            {
                return _lastTripDateTime;
            }
            set
            {
                // Null and equal strings both count as unchanged, so no change is raised.
                if ((_lastTripDateTime == null && value == null) || string.Equals(_lastTripDateTime, value))
                {
                    return;
                }

                _lastTripDateTime = value;

                RaisePropertyChanged(() => LastTripDateTime);
            }
        }

        public bool IsReloading
        {
            get
            {
                return _isReloading;
            }
            set
            {
                if (_isReloading == value)
                {
                    return;
                }

                _isReloading = value;

                RaisePropertyChanged(() => IsReloading);
            }
        }

        /// <summary>
        /// Read from cloud settings on every access, so the refresh command, ViewAppearing and the
        /// reload follow the setting as it stands at that moment.
        /// </summary>
        public bool IsJourneyPlanVersion2Enable => Settings.CloudSettings.SettingsJourneyPlan.Version2;

        public ICommand SearchCommand
        {
            get
            {
                return new Command(() => { Search(); });
            }
        }

        public ICommand ClearSearchCommand
        {
            get
            {
                return new Command(() => { ClearSearch(); });
            }
        }

        public ICommand CreateTripSummaryPdfAsyncCommand
        {
            get
            {
                return new Command(async () => { await CreateTripSummaryPdfAsync(); });
            }
        }

        public ICommand CreateTripSummaryReceiptAsyncCommand
        {
            get
            {
                return new Command(async () => { await CreateTripSummaryReceiptAsync(); });
            }
        }

        public ICommand ShowTripSummaryPrintSelectionCommand
        {
            get
            {
                return new Command(ShowTripSummaryPrintSelection);
            }
        }

        public ICommand DismissPopupCommand
        {
            get
            {
                return new Command(() => { DismissPopup(); });
            }
        }

        public ICommand ShowTripSummaryOutputSelectionCommand
        {
            get
            {
                return new Command(ShowTripSummaryOutputSelection);
            }
        }

        public ICommand StartEndTripCommand
        {
            get
            {
                return new Command(async () => { await StartEndTripCommandFunction(); });
            }
        }

        public ICommand TripSummaryCommand
        {
            get
            {
                return new Command(TripSummaryCommandFunction);
            }
        }

        public ICommand RefreshCommand
        {
            get
            {
                // Refresh is enabled only when journey plan version 2 is on in cloud settings.
                return new Command(async () => await ReloadCommandFunctionAsync(), () => IsJourneyPlanVersion2Enable);
            }
        }

        public override Task Initialize()
        {
            // Subscribing comes first, so messages sent while the first load runs are already
            // handled.
            SubscribeToEvents();

            // On the Drive app the first Initialize forces the ViewAppearing load once.
            // IsFirstLoad then stops later Initialize calls from repeating it.
            if (IsDrive && IsFirstLoad)
            {
                ViewAppearing();
                IsFirstLoad = false;
            }

            // Trip Summary
            if (CanReadTrips)
            {
                // The last trip label is first filled from local storage.
                // InitializeTripSummaryAsync then runs without being awaited and overwrites it
                // with the server value when that arrives.
                InitializeLastTripDate();
                InitializeTripSummaryAsync();
            }

            // The Drive first load and the trip summary load are started but not awaited, so
            // callers of Initialize cannot wait for them.
            return Task.CompletedTask;
        }

        protected override void SubscribeToEvents()
        {
            // Each handler runs on a background thread. Reload and branch lookup run in sequence,
            // so the branch is resolved only after the task list has been refreshed for the new
            // customer.
            MessagingCenter.Subscribe<object, WpUser>(this, "SelectedUserChanged", (sender, user) =>
            {
                RunInBackground(async () =>
                {
                    UpdateSelectedUser();
                    await ReloadAsync();
                    await UpdateBranchIdAsync();

                    // The journey plan is fetched only for the single selected date, and only when
                    // version 2 is enabled in cloud settings.
                    if (Settings.CloudSettings.SettingsJourneyPlan.Version2)
                    { await _journeyPlanRepository.FetchAndCacheJourneyPlanTasksAndRulesAsync(CurrentSupplier, Session.CurrentUser.Id, new DateTime[] { SelectedDate }); }
                });
            });

            // Order events record a pending task first and reload afterwards, so the reload reads
            // the repository after the upsert and can show the new pending state.
            MessagingCenter.Subscribe<object, WpOrder>(this, "OrderPlaced", (sender, order) =>
            {
                RunInBackground(async () =>
                {
                    HandleDocumentSubmissionEvents(order);
                    await ReloadAsync();
                });
            });

            MessagingCenter.Subscribe<object, WpOrder>(this, "PendingOrderCreated", (sender, order) =>
            {
                RunInBackground(async () =>
                {
                    HandleDocumentSubmissionEvents(order);
                    await ReloadAsync();
                });
            });

            MessagingCenter.Subscribe<object, WpOrder>(this, "PendingOrderPlacedToCloud", (sender, order) =>
            {
                RunInBackground(async () =>
                {
                    HandleDocumentSubmissionEvents(order);
                    await ReloadAsync();
                });
            });

            // Task upload results only change the pending and completed badges, so the local list
            // is rebuilt without fetching history from the server.
            MessagingCenter.Subscribe<object, ITask>(this, "PendingTaskSubmittedToCloud", (sender, order) =>
            {
                RunInBackground(() =>
                {
                    UpdateItems();
                });
            });

            MessagingCenter.Subscribe<object, ITask>(this, "PendingTaskFailedToBeSubmittedToCloud", (sender, order) =>
            {
                RunInBackground(() =>
                {
                    UpdateItems();
                });
            });

            MessagingCenter.Subscribe<object, ITask>(this, "PendingTaskCreated", (sender, task) =>
            {
                RunInBackground(() =>
                {
                    UpdateItems();
                });
            });
        }

        /// <summary>
        /// Must name the same message keys and payload types as SubscribeToEvents; MessagingCenter
        /// matches on both, so a different type pair would leave that handler registered.
        /// </summary>
        protected override void UnsubscribeFromEvents()
        {
            MessagingCenter.Unsubscribe<object, WpUser>(this, "SelectedUserChanged");
            MessagingCenter.Unsubscribe<object, WpOrder>(this, "OrderPlaced");
            MessagingCenter.Unsubscribe<object, WpOrder>(this, "PendingOrderCreated");
            MessagingCenter.Unsubscribe<object, WpOrder>(this, "PendingOrderPlacedToCloud");
            MessagingCenter.Unsubscribe<object, ITask>(this, "PendingTaskSubmittedToCloud");
            MessagingCenter.Unsubscribe<object, ITask>(this, "PendingTaskFailedToBeSubmittedToCloud");
            MessagingCenter.Unsubscribe<object, ITask>(this, "PendingTaskCreated");
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();

            // SelectedDate is reset to today on every appearance. Its setter starts its own
            // background refresh when the date changes, so both refreshes can run together.
            RunInBackground(async () =>
            {
                SelectedDate = DateTime.Today;
                // The header is rebuilt before the reload because ReloadAsync and UpdateItems read
                // SelectedUser.User to choose between the customer and no-customer paths.
                UpdateSelectedUser();
                await ReloadAsync();
                // Branch lookup runs after the list reload, in the same order as the
                // SelectedUserChanged handler.
                await UpdateBranchIdAsync();

                if (IsJourneyPlanVersion2Enable)
                { await _journeyPlanRepository.FetchAndCacheJourneyPlanTasksAndRulesAsync(CurrentSupplier, Session.CurrentUser.Id, new DateTime[] { SelectedDate }); }
            });

            // This runs right away with the values from before the background reload. The reload
            // calls UpdateUi again through UpdateItems when it finishes.
            UpdateUi();
        }

        public async Task ReloadCommandFunctionAsync()
        {
            // IsReloading drives the pull-to-refresh spinner. When version 2 is off, the command's
            // CanExecute is false and nothing between these lines is reached.
            IsReloading = true;

            if (IsJourneyPlanVersion2Enable)
            {
                // The signed-in user and the customer are fetched again before the forced journey
                // plan fetch, so permissions and the customer record match the server.
                // SelectedUser.User is read without a null check, so a customer must be selected.
                await UpdateSelectedCustomerAndUserAsync(CurrentSupplier, Session.CurrentUser, SelectedUser.User);
                // Only the selected date is fetched, and the list is rebuilt after the fetch so it
                // reflects the new plan.
                await _journeyPlanRepository.FetchAndCacheJourneyPlanTasksAndRulesAsync(CurrentSupplier, Session.CurrentUser.Id, new DateTime[] { SelectedDate });
                await ReloadAsync();
            }

            IsReloading = false;
        }

        public override async Task ReloadAsync()
        {
            // Direct B2C sessions never show this task list.
            if (IsDirectB2C)
            {
                return;
            }

            // The list is first rebuilt from cached data, so it appears at once. It is rebuilt
            // again below after the customer's task history is fetched for the selected date.
            await RunInForegroundAsync(() =>
            {
                UpdateItems();
            });

            // Without a customer there is no history to fetch, and the first rebuild already
            // showed the customer-less tasks.
            if (SelectedUser?.User == null)
            {
                return;
            }

            // The fetch is keyed on supplier, signed-in user, customer and SelectedDate, so
            // changing the date and reloading brings that day's history.
            await _taskRepository.FetchAndCacheTaskHistoryBasedOnCustomerAsync(CurrentSupplier, Session.CurrentUser.Id, SelectedUser.User.Id, SelectedDate);

            // The second rebuild is not awaited, so code after an awaited ReloadAsync may run
            // before this rebuild has finished.
            RunInForeground(() =>
            {
                UpdateItems();
            });
        }

        /// <summary>
        /// The selectedUser parameter refreshes the session's current user, and selectedCustomer
        /// refreshes the session's selected customer. A null argument or a null fetch result leaves
        /// the session value as it was.
        /// </summary>
        private async Task UpdateSelectedCustomerAndUserAsync(Models.Alvevo.Supplier supplier, WpUser selectedUser, WpUser selectedCustomer)
        {
            // Each fetch runs only for a non-null argument; the signed-in user is refreshed first,
            // then the customer.
            if (selectedUser != null)
            {
                var updatedUser = await _userRepository.FetchAndCacheUserAsync(supplier, selectedUser.Id);

                if (updatedUser != null)
                {
                    Session.SetCurrentUser(updatedUser);
                }
            }

            if (selectedCustomer != null)
            {
                var updatedUser = await _userRepository.FetchAndCacheUserAsync(supplier, selectedCustomer.Id);

                if (updatedUser != null)
                {
                    Session.SetSelectedCustomer(updatedUser);
                }
            }
        }

        private async Task UpdateBranchIdAsync()
        {
            // The branch is resolved before and after the fetch. The UI gets a branch from cache
            // at once, and the second call picks up branches that only arrived from the server.
            GetBranchIdForDriverUser();

            // Only web exceptions are swallowed. Any other exception leaves the method, so the
            // second lookup and the HasBranch notice are skipped.
            try
            {
                // Lazy loading incase the data is corrupted, and the customer data is missing.
                await _branchRepository.FetchAndCacheBranchesAsync(Session.Supplier);
            }
            catch (Exception e) when (e.IsWebException())
            {
            }

            // Retry in case branches are fetched from server and the user is not refreshed.
            GetBranchIdForDriverUser();
            // BranchId's setter already raised HasBranch from the calling context; this raises it
            // once more through RunInForeground.
            RunInForeground(() =>
            {
                RaisePropertyChanged(() => HasBranch);
            });
        }

        public void GetBranchIdForDriverUser()
        {
            // This is reset first so a user who is neither a van sales rep nor a driver never
            // keeps a branch from an earlier user.
            BranchId = null;
            if (Session.CurrentUser.IsVanSalesRep || Session.CurrentUser.IsDriver)
            {
                var branch = _branchRepository
                    .GetBranchBasedOnUserAndAgentCode(CurrentSupplier, Session.CurrentUser);

                // Example: a driver whose branch stays 7 sees BranchId go 7, null, 7 across the
                // reset and the lookup, so HasBranch and CanGenerateTripSummary are raised twice
                // even though the branch did not change.
                BranchId = branch?.Id;
            }
        }

        /// <summary>
        /// Virtual, so derived view models can replace the rebuild; this version ends every
        /// non-inventory path with UpdateUi.
        /// </summary>
        public virtual void UpdateItems()
        {
            // Inventory mode has its own stock tasks and never builds this list.
            if (IsInventory)
            {
                return;
            }

            // isUserSearching ignores whitespace, but the search text itself is not trimmed here.
            // Search trims it before calling this.
            var isUserSearching = !string.IsNullOrWhiteSpace(SearchText);
            var searchText = SearchText ?? string.Empty;
            // ToLower uses the current culture, and the label checks lower-case the other side the
            // same way, so matching ignores case.
            searchText = searchText.ToLower();

            // This checks the view model's SelectedUser, while GetTaskItems inside the customer
            // path checks the session's customer and has its own branch for a session without one.
            if (SelectedUser?.User == null)
            {
                UpdateItemsWhenNoCustomerIsSelected(isUserSearching, searchText);
            }
            else
            {
                UpdateItemsWhenCustomerIsSelected(isUserSearching, searchText);
            }

            UpdateUi();
        }

        private void DisableAllTheTasks()
        {
            // Not every flag is cleared here: take order, approval, sales return, payment,
            // warranty, consumer sales order, transfer request, trip and non-customer take count
            // keep their values, and the no-customer and customer builders set several of them
            // again from permissions.
            HasCheckInTask = false;
            HasCheckOutTask = false;
            HasNoteTask = false;
            HasPhotoTask = false;
            HasTakeCountTakeOrderTask = false;
            HasRepordNndTask = false;
            HasReportForwardTask = false;
            HasReturnTask = false;
            HasInvoiceTask = false;
            HasCollectPaymentTask = false;
            HasMinimumStockHoldingTask = false;
            HasPlanogramTask = false;
            HasPromoComplianceTask = false;
            HasQuestionTask = false;
            HasShareOfShelfTask = false;
            HasStockCountTask = false;
            HasStockCountAdvancedTask = false;
            HasPriceCheckTask = false;
            HasVanSalesReportTask = false;
            HasVanSalesReturnTask = false;
            HasVanStockInTask = false;
            HasVanStockOutTask = false;
            HasVanTransferRequestTask = false;
            HasVanDropOffTask = false;
        }

        private void IsTaskVisibleBasedOnTaskType(string taskType, bool isVisible)
        {
            // Maps a cloud task type string to its flag; types with no case, such as
            // take_stock_count, change nothing. Example: passing check_out with false hides the
            // check-out tile.
            switch (taskType)
            {
                case "check_in":
                    HasCheckInTask = isVisible;
                    break;

                case "check_out":
                    HasCheckOutTask = isVisible;
                    break;

                case "send_attachments":
                    HasPhotoTask = isVisible;
                    break;

                case "send_notes":
                    HasNoteTask = isVisible;
                    break;

                case "report_stock_availability":
                    HasRepordNndTask = isVisible;
                    break;

                case "report_stock_share_of_shelf":
                    HasReportForwardTask = isVisible;
                    break;

                case "take_count_take_order":
                    HasTakeCountTakeOrderTask = isVisible;
                    break;

                case "take_order":
                    HasTakeOrderTask = isVisible;
                    break;

                case "return":
                    HasReturnTask = isVisible;

                    break;

                case "invoice":
                    HasInvoiceTask = isVisible;
                    break;

                case "collect_payment":
                    HasCollectPaymentTask = isVisible;
                    break;

                case "planogram":
                    HasPlanogramTask = isVisible;
                    break;

                case "promo_compliance":
                    HasPromoComplianceTask = isVisible;
                    break;

                case "question":
                    HasQuestionTask = isVisible;
                    break;

                case "share_of_shelf_advanced":
                    HasShareOfShelfTask = isVisible;
                    break;

                case "stock_count_advanced":
                    HasStockCountAdvancedTask = isVisible;
                    break;

                case "price_check":
                    HasPriceCheckTask = isVisible;
                    break;
            }
        }

        private void UpdateItemsWhenNoCustomerIsSelected(bool isUserSearching, string? searchText)
        {
            // Reset the tasks since if there's no assigned customer it will persist the last customer tasks
            DisableAllTheTasks();
            // The list is replaced by an empty one, so every item accessor returns null and the
            // item-based perform methods have no item to find.
            TaskItems = new ObservableCollection<TaskItemViewModel>();

            // Read once so the searching and non-searching branches use the same permission value.
            var canPerformStockCount = CanPerformStockCount;

            if (isUserSearching)
            {
                // Without a customer only take count and trips can match the search. Example:
                // searching "trip" shows the trip tile and hides take count unless its label also
                // contains "trip".
                HasNonCustomerLocationsTakeCountTask = canPerformStockCount && AppResource.TakeCount.ToLower().Contains(searchText);
                HasTripTask = CanReadTrips && AppResource.Trip.ToLower().Contains(searchText);
            }
            else
            {
                // Without a search, both tiles simply follow their permissions.
                HasNonCustomerLocationsTakeCountTask = canPerformStockCount;
                HasTripTask = CanReadTrips;
            }
        }

        private void UpdateItemsWhenCustomerIsSelected(bool isUserSearching, string? searchText)
        {
            // On the Drive app the task list is built only under journey plan version 2. Otherwise
            // the Drive app shows just the fixed tiles set below.
            if (!IsDrive || Settings.CloudSettings.SettingsJourneyPlan.Version2)
            {
                GetTaskItems(isUserSearching, searchText);
            }

            // The text arrives already lower-cased from UpdateItems; this repeats the step and
            // turns null into an empty string, which every label contains.
            searchText = searchText is not null ? searchText.ToLower() : string.Empty;

            // The payment tile is set from the permission first, then narrowed by the search text.
            // Its not-searching value is the permission itself.
            HasPaymentTask = CanViewPaymentPage;

            if (isUserSearching)
            {
                HasPaymentTask = HasPaymentTask && AppResource.Payment.ToLower().Contains(searchText);
                // Each line pairs a permission with a label match. Example: with the van stock out
                // permission and the search text stock, the van stock out tile shows only if its
                // localized label contains stock.
                HasNonCustomerLocationsTakeCountTask = CanPerformStockCount && AppResource.TakeCount.ToLower().Contains(searchText);
                HasSalesReturnTask = CanPerformSalesReturns && AppResource.SalesReturn.ToLower().Contains(searchText);
                HasVanSalesReportTask = CanPerformVanSalesReports && AppResource.VanSalesReport.ToLower().Contains(searchText);
                HasVanSalesReturnTask = CanPerformVanSalesReturns && AppResource.VanSalesReturn.ToLower().Contains(searchText);
                HasVanStockInTask = CanPerformVanSalesStockIn && AppResource.VanStockIn.ToLower().Contains(searchText);
                HasVanStockOutTask = CanPerformVanSalesStockOut && AppResource.VanStockOut.ToLower().Contains(searchText);
                HasVanTransferRequestTask = CanPerformVanSalesTransferRequest && AppResource.VanTransferRequest.ToLower().Contains(searchText);
                HasTransferRequestTask = CanPerformStockRequest && AppResource.TransferRequest.ToLower().Contains(searchText);
                HasMinimumStockHoldingTask = CanPerformMinimumStockHolding && AppResource.MinimumStockHolding.ToLower().Contains(searchText);
                HasWarrantyTask = CanReturnWarrantyItems && AppResource.Warranty.ToLower().Contains(searchText);
                HasTripTask = CanReadTrips && AppResource.Trip.ToLower().Contains(searchText);
                HasConsumerSalesOrderTask = CanCreateConsumerSalesOrders && AppResource.SalesOrder.ToLower().Contains(searchText);
            }
            else
            {
                // Without a search each tile follows its permission alone, and the payment tile
                // keeps the permission value set above.
                HasNonCustomerLocationsTakeCountTask = CanPerformStockCount;
                HasSalesReturnTask = CanPerformSalesReturns;
                HasVanSalesReportTask = CanPerformVanSalesReports;
                HasVanSalesReturnTask = CanPerformVanSalesReturns;
                HasVanStockInTask = CanPerformVanSalesStockIn;
                HasVanStockOutTask = CanPerformVanSalesStockOut;
                HasVanTransferRequestTask = CanPerformVanSalesTransferRequest;
                HasTransferRequestTask = CanPerformStockRequest;
                HasMinimumStockHoldingTask = CanPerformMinimumStockHolding;
                HasTripTask = CanReadTrips;
                HasWarrantyTask = CanReturnWarrantyItems;
                HasConsumerSalesOrderTask = CanCreateConsumerSalesOrders;
            }
        }

        private void HandleDocumentSubmissionEvents(WpOrder order)
        {
            var todayDate = DateTime.UtcNow.Date;

            // Orders from another day are ignored. An order with no creation date has a Date of
            // DateTime.MinValue, and that is treated as today. The comparison uses the UTC date,
            // so near midnight local time the "today" can differ from the device's date.
            if (order.CreatedAt.Date != DateTime.MinValue && order.CreatedAt.Date != todayDate)
            {
                return;
            }

            // The branches are exclusive and run in priority order. An order linked to a stock
            // count event always goes to take count / take order, even if it is also a credit note
            // or an invoice. Plain take_order is the fallback only when no other branch matched.
            if (order.HasStockCountEventId)
            {
                // The pending task is linked to both the order and its stock count event.
                UpsertPendingTakeCountTakeOrderTask(order.Id, order.StockCountEventId);
            }
            else if (HasReturnTask && (order.DocumentTypeSlug == "credit_note" || order.StatusSlug == Settings.CloudSettings.Ordering.GetSalesReturnInitialOrderStatus()))
            {
                UpsertPendingDocumentRelatedTask(order.Id, "return", true);
            }
            else if (HasInvoiceTask && order.DocumentTypeSlug == "invoice")
            {
                UpsertPendingDocumentRelatedTask(order.Id, "invoice", true);
            }
            else if (HasCollectPaymentTask && (order.StatusSlug == "payment" || order.StatusSlug == "payment-to-appro"))
            {
                UpsertPendingDocumentRelatedTask(order.Id, "collect_payment", true);
            }
            else if (HasTakeOrderTask)
            {
                // Example: a credit note arriving while HasReturnTask is false falls past the
                // return branch and, with HasTakeOrderTask true, is recorded here as take_order,
                // with the cloud insert flag false unlike the three branches above.
                UpsertPendingDocumentRelatedTask(order.Id, "take_order", false);
            }
        }

        private void GetTaskItems(bool isUserSearching, string? searchText)
        {
            // Read once, so the hiding step and the ad hoc rebuild below use the same setting.
            var journeyPlanVersion2Enable = Settings.CloudSettings.SettingsJourneyPlan.Version2;
            var hasSelectedCustomer = Session.SelectedCustomer != null;
            List<TaskItemViewModel> taskItemViewModels = new List<TaskItemViewModel>();

            if (hasSelectedCustomer)
            {
                // The list is built for the device's current date, not for SelectedDate.
                DateTime selectedTaskDate = DateTime.Now.Date;
                var tasks = _taskManager.GetTasks(selectedTaskDate, Session.SelectedCustomer, Session.CurrentUser);

                // Under journey plan version 2, any task already on screen whose type no longer
                // appears in the fresh task list has its visibility flag switched off before the
                // list is rebuilt. The match uses Contains on the task type string, so a type that
                // is a substring of another still counts as present.
                if (journeyPlanVersion2Enable && !TaskItems.IsNullOrEmpty())
                {
                    foreach (var item in TaskItems)
                    {
                        var taskType = item.Task.TaskType;

                        // Example: if the screen shows a planogram item and no fresh task type
                        // contains planogram, IsTaskVisibleBasedOnTaskType switches the planogram
                        // flag off.
                        if (!tasks.Any(i => i.TaskType.Contains(taskType)))
                        {
                            IsTaskVisibleBasedOnTaskType(taskType, false);
                        }
                    }
                }

                // This pass over the scheduled tasks sets the per-type flags and builds items;
                // under version 2 its result is discarded just below.
                var taskItemViewModel = GetTaskItemViewModel(tasks, isUserSearching, searchText);

                // fetch task items for lvjp ver2 adhoc task
                if (journeyPlanVersion2Enable)
                {
                    // Under journey plan version 2, the scheduled tasks only drive the hiding step
                    // above. Every flag is reset and the list is rebuilt from ad hoc tasks alone.
                    // GetTaskItemViewModel receives isAdhoc true, so its shouldBeVisible is always
                    // false and no per-type flag is set there.
                    DisableAllTheTasks();
                    taskItemViewModel.Clear();
                    var adhocTasks = _taskManager.GetTasks(selectedTaskDate, Session.SelectedCustomer, Session.CurrentUser, isAdhoc: true);
                    taskItemViewModel = GetTaskItemViewModel(adhocTasks, isUserSearching, searchText, true);
                    // With every flag now reset, this is the only place under version 2 that can
                    // turn the take count / take order group back on. It checks the app type, the
                    // task's enabled setting and the user's permission.
                    ShouldShowTakeCountTakeOrderTask();
                }

                // Outside version 2 the scheduled items, with their search-based flags, are the
                // whole list.
                taskItemViewModels.AddRange(taskItemViewModel);
            }
            else
            {
                // With no selected customer in the session, one empty item is added per enabled
                // task type. This only makes TaskItems non-empty; the empty items hold no stock
                // count task, so the stock count prompt after ending a trip reports a missing branch.
                foreach (var taskType in _taskRepository.GetAvailableEnabledTask())
                {
                    IsTaskVisibleBasedOnTaskType(taskType.TaskType, isVisible: true);
                    taskItemViewModels.Add(new TaskItemViewModel());
                }
            }

            // The list is built in a local list and assigned once, so bindings refresh a single
            // time instead of once per item.
            TaskItems = taskItemViewModels.ToObservableCollection();
        }

        private void ShouldShowTakeCountTakeOrderTask()
        {
            // The permission is read up front but only matters once the task entry exists and is
            // enabled for this app type.
            var canCreateStockCountTakeCountOrder = Session.CurrentUser.Can("create_stock_counts_and_sales_orders");
            var takeCountTakeOrderTaskType = Settings.CloudSettings.Users.AvailableTasks?.Where(t => t.TaskType == "take_count_take_order");
            var availableTasks = Settings.CloudSettings.Users.AvailableTasks;
            bool? taskEnabled = null;

            // No take count / take order entry in the cloud task list means the tile stays off.
            if (takeCountTakeOrderTaskType == null || !takeCountTakeOrderTaskType.Any())
            {
                return;
            }

            // Each app type has its own enabled flag. Any type other than Rep or Drive uses the
            // Direct flag. A null flag counts as disabled.
            switch (AppConfiguration.Type)
            {
                case AppType.Rep:
                    taskEnabled = takeCountTakeOrderTaskType.First().Enabled.Rep;
                    break;
                case AppType.Drive:
                    taskEnabled = takeCountTakeOrderTaskType.First().Enabled.Drive;
                    break;
                default:
                    taskEnabled = takeCountTakeOrderTaskType.First().Enabled.Direct;
                    break;
            }

            // Example: in the Rep app with an entry whose Rep flag is null, taskEnabled stays
            // null, this check returns, and the tile stays off.
            if (taskEnabled != true)
            {
                return;
            }

            if (canCreateStockCountTakeCountOrder && availableTasks is not null)
            {
                // Availability here is decided by the cloud entry, the app type and the permission
                // alone; the search text plays no part in this flag.
                HasTakeCountTakeOrderTask = true;
            }
        }

        /// <summary>
        /// Most of these are computed properties with no setter of their own, so they are raised
        /// all together after every list rebuild.
        /// </summary>
        protected virtual void UpdateUi()
        {
            // Group properties such as HasAttendanceTasks also depend on the session customer,
            // which no flag setter covers, so they are raised here after each rebuild.
            RaisePropertyChanged(() => HasSelectedUser);
            RaisePropertyChanged(() => IsSelectCustomerButtonVisible);
            RaisePropertyChanged(() => EmptyTasksDisplayMessage);
            RaisePropertyChanged(() => ToDisplayTasks);
            RaisePropertyChanged(() => HasRecommendedFlow);
            RaisePropertyChanged(() => CheckInTaskItem);
            RaisePropertyChanged(() => CheckOutTaskItem);
            RaisePropertyChanged(() => TakePhotoTaskItem);
            RaisePropertyChanged(() => TakeNoteTaskItem);
            RaisePropertyChanged(() => ReportNndTaskItem);
            RaisePropertyChanged(() => ReportForwardStockTaskItem);
            RaisePropertyChanged(() => TakeCountTakeOrderTaskItem);
            RaisePropertyChanged(() => HasAttendanceTasks);
            RaisePropertyChanged(() => HasSurveyTasks);
            RaisePropertyChanged(() => HasCommercialTasks);
            RaisePropertyChanged(() => HasVanSalesTasks);
            RaisePropertyChanged(() => HasTripTask);
            RaisePropertyChanged(() => HasStockTasks);
            RaisePropertyChanged(() => HasConsignmentTasks);
            RaisePropertyChanged(() => HasDisplayTasks);
            RaisePropertyChanged(() => HasPlanogramTask);
            RaisePropertyChanged(() => HasPromoComplianceTask);
            RaisePropertyChanged(() => HasQuestionTask);
            RaisePropertyChanged(() => HasBranch);
        }

        private void SwitchUsers()
        {
            if (!CanSwitchUsers)
            {
                return;
            }

            RunInBackground(async () =>
            {
                // The customer page is awaited; a null result leaves the session's customer as it
                // was, yet the three header notices are still raised.
                await EnsureSingleNavigationAsync(async () =>
                {
                    // Selecting a customer here only updates the session and the header. The task
                    // list reloads through the SelectedUserChanged message.
                    var user = await Navigation.GoToCustomersPageAsync();

                    if (user is not null)
                    {
                        Session.SetSelectedCustomer(user);
                    }

                    RaisePropertyChanged(() => HasSelectedUser);
                    RaisePropertyChanged(() => IsSelectCustomerButtonVisible);
                    RaisePropertyChanged(() => EmptyTasksDisplayMessage);
                });
            });
        }

        private bool ShouldBeVisited(WpUser user)
        {
            if (user is null)
            {
                return false;
            }

            // A missing customer is never counted as due for a visit.
            return _userRepository.ShouldUserBeVisited(CurrentSupplier, SelectedDate, user.Id);
        }

        private void UpdateSelectedUser()
        {
            var isVersion2Journeyplan = Settings.CloudSettings.SettingsJourneyPlan.Version2;
            var user = Session?.SelectedCustomer;
            // Compared with true, so a null setting counts as off.
            var canCreateTasksForNonscheduledCustomers = Settings.CloudSettings.Users.EnableTasksNonscheduledCustomers == true;
            var shouldBeVisitedByCustomer = ShouldBeVisited(user);
            // Without journey plan version 2, having a task is assumed to be true. Under version 2
            // it means a non-linear journey plan exists for the customer.
            var hasTask = isVersion2Journeyplan ? HasTaskToPerformForLvJourneyPlan() : true;
            // Under version 2 only the create_tasks permission counts; otherwise CanPerformTasks
            // also requires a task in the repository.
            var canCreateTask = isVersion2Journeyplan ? Session.CurrentUser.Can("create_tasks") : CanPerformTasks;

            // The recommended flow shows when there is no journey plan at all, or when version 2
            // is on, and only if the user may create tasks and has one.
            HasRecommendedFlow = (!_taskRepository.HasJourneyPlan() || isVersion2Journeyplan) && canCreateTask && hasTask;

            // Example for the classic journey plan: a customer not due today can still be worked
            // only when the EnableTasksNonscheduledCustomers cloud setting is true.
            bool canPerformTask = isVersion2Journeyplan ?
                canCreateTask && hasTask :
                HasJourneyPlan ?
                    canCreateTask && HasTaskToPerform && (ShouldBeVisited(user) || canCreateTasksForNonscheduledCustomers) :
                    canCreateTask && HasTaskToPerform;

            // A new header item is built on every call, carrying the session customer and the
            // computed canPerformTasks value.
            SelectedUser = SelectedUserItemViewModel.FromWpUser(
                this,
                user: user,
                
                canPerformTasks: canPerformTask);

            RaisePropertyChanged(() => HasSelectedUser);
            RaisePropertyChanged(() => IsSelectCustomerButtonVisible);
            RaisePropertyChanged(() => EmptyTasksDisplayMessage);
        }

        /// <summary>
        /// This does nothing when the current list has no take_count_take_order item, for example
        /// after a customer switch cleared TaskItems. The final boolean passed to the repository is
        /// always false here.
        /// </summary>
        private void UpsertPendingTakeCountTakeOrderTask(int? orderId, int? stockCountEventId)
        {
            // Unlike TakeCountTakeOrderTaskItem, this match does not skip ad hoc items, so under
            // version 2 the ad hoc take count item is the one updated.
            var takeCountTakeOrderTaskItem = TaskItems
                .FirstOrDefault(i => i.Task.TaskType == "take_count_take_order");

            if (takeCountTakeOrderTaskItem != null)
            {
                _taskRepository.UpsertPendingTakeCountTakeOrderTask(
                    task: takeCountTakeOrderTaskItem.Task,
                    Session.CurrentUser,
                    CurrentSupplier,
                    orderId,
                    stockCountEventId,
                    DateTime.Now,
                    false
                    );
            }
        }

        private void UpsertPendingDocumentRelatedTask(int? orderId, string taskType = "take_order", bool toInsertPendingTaskToCloud = false)
        {
            // FirstOrDefault reads item.Task without a null check. Every item in TaskItems is
            // expected to carry a Task when an order event arrives.
            var documentRelatedTaskItem = TaskItems.FirstOrDefault(i => i.Task.TaskType == taskType);

            if (documentRelatedTaskItem != null)
            {
                // The time recorded is the device's local time at the moment the event is handled.
                _taskRepository.UpsertPendingDocumentRelatedTask(
                    task: documentRelatedTaskItem.Task,
                    CurrentSupplier,
                    Session.CurrentUser,
                    orderId,
                    DateTime.Now,
                    false,
                    toInsertPendingTaskToCloud
                    );
            }
        }

        private void PerformTask(TaskItemViewModel item)
        {
            // A null item is ignored inside the background run, so nothing navigates and no dialog
            // shows.
            RunInBackground(async () =>
            {
                if (item != null)
                {
                    // A task that may not be performed, such as one already checked out, is
                    // silently ignored.
                    if (!item.CanPerform)
                    {
                        return;
                    }

                    // EnsureSingleNavigationAsync keeps double taps from opening the task screen
                    // twice.
                    await EnsureSingleNavigationAsync(async () =>
                    {
                        // The result is checked in a fixed order: success, internet failure, then
                        // any other exception. Example: a result that is neither successful nor an
                        // internet failure and carries a UserCanceledException shows nothing.
                        var result = await _taskManager.PerformAsync(item.Task);

                        if (result.IsSuccessful)
                        {
                            // A successful task is marked pending until the upload message updates
                            // it.
                            item.IsPendingUpload = true;

                            if (item.Task.TaskType == "check_out")
                            {
                                // After a successful check-out the item cannot be performed again
                                // in this list.
                                item.CanPerform = false;
                            }

                            // The toast text comes from the task manager for this task.
                            Dialog.ShowToast(_taskManager.GetSuccessfulMessage(item.Task));
                        }
                        else if (result.IsFailedDueToInternet)
                        {
                            // A task that failed only for lack of internet is still kept as
                            // pending, so the user is told it will upload later.
                            item.IsPendingUpload = true;
                            await Dialog.AlertAsync(AppResource.TaskFailedDueToInternetMessage, AppResource.NoInternet);
                        }
                        else if (result.Exception is not UserCanceledException)
                        {
                            await Dialog.AlertAsync(result.Exception.Message);
                        }
                    });
                }
            });
        }

        private void PerformCheckIn()
        {
            RunInBackground(() =>
            {
                // The name is set inside the background run and used at once for the lookup, so
                // the name and the lookup stay together.
                SelectedTaskName = AppResource.CheckIn;
                // First throws when no item has this generic name. The button for each of these is
                // expected to be visible only while its item exists.
                var item = TaskItems.First(i => i.GenericName == SelectedTaskName);
                // PerformTask schedules its own background run, so this run ends once the item is
                // handed over.
                PerformTask(item);
            });
        }

        private void PerformCheckOut()
        {
            RunInBackground(() =>
            {
                SelectedTaskName = AppResource.CheckOut;
                var item = TaskItems.First(i => i.GenericName == SelectedTaskName);
                PerformTask(item);
            });
        }

        private void PerformTakePhoto()
        {
            RunInBackground(() =>
            {
                SelectedTaskName = AppResource.TakePhoto;
                var item = TaskItems.First(i => i.GenericName == SelectedTaskName);
                PerformTask(item);
            });
        }

        private void PerformTakeNote()
        {
            RunInBackground(() =>
            {
                SelectedTaskName = AppResource.TakeNote;
                var item = TaskItems.First(i => i.GenericName == SelectedTaskName);
                PerformTask(item);
            });
        }

        private void PerformReportNnd()
        {
            RunInBackground(() =>
            {
                SelectedTaskName = AppResource.ReportNnd;
                var item = TaskItems.First(i => i.GenericName == SelectedTaskName);
                PerformTask(item);
            });
        }

        private void PerformReportForwardStock()
        {
            RunInBackground(() =>
            {
                SelectedTaskName = AppResource.ReportForwardStock;
                var item = TaskItems.First(i => i.GenericName == SelectedTaskName);
                PerformTask(item);
            });
        }

        private void PerformPayment()
        {
            // Unlike the item-based tiles, payment sets the name on the calling thread and
            // navigates through RunInForeground with an empty PaymentParameter.
            SelectedTaskName = AppResource.Payment;

            RunInForeground(async () =>
            {
                await EnsureSingleNavigationAsync(async () =>
                {
                    await Navigation.Navigate<PaymentViewModel, PaymentParameter>(new PaymentParameter());
                });
            });
        }

        private void PerformApproval()
        {
            SelectedTaskName = AppResource.Approval;

            RunInBackground(() =>
            {
            });
        }

        private void PerformSalesReturn()
        {
            SelectedTaskName = AppResource.SalesReturn;

            RunInBackground(async () =>
            {
                // The same cart name is passed to the catalog below, so the catalog opens the cart
                // prepared here.
                var cartName = "SalesReturn";

                // When the configured initial return status is one of the credit note statuses,
                // the cart is switched to the Credit Note document type. Otherwise the cart's
                // initial order status is set. The cart must be prepared before the catalog opens.
                if (WpOrderStatuses.CreditNoteStatusSlugs.Contains(Settings.CloudSettings.Ordering.GetSalesReturnInitialOrderStatus()))
                {
                    _cartService.UpdateCartDocumentType("Credit Note", cartName);
                }
                else
                {
                    _cartService.SetInitialOrderStatus(cartName);
                }

                await EnsureSingleNavigationAsync(async () =>
                {
                    await Navigation.Navigate<SalesReturnCatalogViewModel, CatalogParameter>(new CatalogParameter
                    {
                        CartName = cartName,
                    });
                });
            });
        }

        private void PerformMinimumStockHoldingTask()
        {
            SelectedTaskName = AppResource.MinimumStockHolding;

            RunInBackground(async () =>
            {
                var cartName = "MinimumStockHoldingCartName";

                // The cart's initial order status is set before the catalog opens with the same
                // cart name.
                _cartService.SetInitialOrderStatus(cartName);

                await EnsureSingleNavigationAsync(async () =>
                {
                    await Navigation.Navigate<MinimumStockHoldingCatalogViewModel, CatalogParameter>(new CatalogParameter
                    {
                        CartName = cartName,
                    });
                });
            });
        }

        private void PerformVanSalesReport()
        {
            SelectedTaskName = AppResource.VanSalesReport;

            RunInBackground(async () =>
            {
                await EnsureSingleNavigationAsync(async () =>
                {
                    // Van sales report, van sales return and consumer sales order all open this
                    // same catalog view model; only the cart name tells them apart.
                    await Navigation.Navigate<BoCatalogViewModel, CatalogParameter>(new CatalogParameter
                    {
                        CartName = "VanSalesReport",
                    });
                });
            });
        }

        private void PerformVanSalesReturn()
        {
            SelectedTaskName = AppResource.VanSalesReturn;

            RunInBackground(async () =>
            {
                await EnsureSingleNavigationAsync(async () =>
                {
                    await Navigation.Navigate<BoCatalogViewModel, CatalogParameter>(new CatalogParameter
                    {
                        CartName = "VanSalesReturn",
                    });
                });
            });
        }

        private void PerformVanStockIn()
        {
            // The branch user check runs on the calling thread before anything else, so a failed
            // check leaves SelectedTaskName at its previous value.
            var users = _userRepository.GetBranchUsers(CurrentSupplier);

            // Van stock in needs branch users in the local cache. Without them the user is asked
            // to download customer data and nothing opens.
            if (users.IsNullOrEmpty())
            {
                Dialog.Alert(
                    AppResource.DownloadAllCustomerDataErrorMessage,
                    AppResource.NoCustomerData);
                return;
            }

            SelectedTaskName = AppResource.VanStockIn;

            RunInBackground(async () =>
            {
                await EnsureSingleNavigationAsync(async () =>
                {
                    // The first constructor argument is passed as null; only the van stock in mode
                    // is given.
                    var parameter = new StockOperationCartParameter(
                        null,
                        Enums.InventoryMode.VanStockIn
                        );

                    await Navigation.Navigate<StockOperationCartViewModel, StockOperationCartParameter>(parameter);
                });
            });
        }

        private void PerformVanStockOut()
        {
            // Unlike van stock in, this opens without checking for cached branch users.
            SelectedTaskName = AppResource.VanStockOut;

            RunInBackground(async () =>
            {
                await EnsureSingleNavigationAsync(async () =>
                {
                    var parameter = new StockOperationCartParameter(
                        null,
                        Enums.InventoryMode.VanStockOut
                        );

                    await Navigation.Navigate<StockOperationCartViewModel, StockOperationCartParameter>(parameter);
                });
            });
        }

        private void PerformVanTransferRequest()
        {
            SelectedTaskName = AppResource.VanTransferRequest;

            RunInBackground(async () =>
            {
                await EnsureSingleNavigationAsync(async () =>
                {
                    // The locations screen opens in transfer request mode; the stock request tile
                    // uses the same mode on the inventory order cart instead.
                    await Navigation.Navigate<LocationsViewModel, LocationsParameter>(new LocationsParameter
                    {
                        Mode = Enums.InventoryMode.TransferRequest,
                    });
                });
            });
        }

        private void PerformDropOff()
        {
            SelectedTaskName = AppResource.DropOff;

            RunInBackground(() =>
            {
            });
        }

        private void PerformNonCustomerLocationsTakeCount()
        {
            SelectedTaskName = AppResource.TakeCount;

            // The take count screen opens with no parameter, through RunInForeground rather than
            // RunInBackground.
            RunInForeground(async () =>
            {
                await EnsureSingleNavigationAsync(async () =>
                {
                    await Navigation.Navigate<StockCountViewModel>();
                });
            });
        }

        private void PerformManufacture()
        {
            // Opens the stock item assembly page; the tile shows only in inventory mode with the
            // assembly permission.
            SelectedTaskName = AppResource.Manufacture;

            RunInForeground(async () =>
            {
                await EnsureSingleNavigationAsync(async () =>
                {
                    await Navigation.OpenStockItemAssemblyPageAsync();
                });
            });
        }

        private void PerformStockCountTask()
        {
            RunInBackground(() =>
            {
                // The end-of-trip flow reaches this method through PerformStockCountTaskCommand
                // after checking that StockCountTaskItem exists.
                SelectedTaskName = AppResource.StockCount;
                var item = TaskItems.First(i => i.GenericName == SelectedTaskName);
                PerformTask(item);
            });
        }

        private void PerformStockRequest()
        {
            SelectedTaskName = AppResource.StockRequest;

            RunInBackground(async () =>
            {
                await EnsureSingleNavigationAsync(async () =>
                {
                    // IsVanAction false and both branch pickers open mark this as a non-van
                    // transfer request, though the mode matches the van transfer request.
                    var parameter = new InventoryOrderCartParameter
                    {
                        Mode = Enums.InventoryMode.TransferRequest,
                        IsVanAction = false,
                        CanSelectFromBranch = true,
                        CanSelectToBranch = true,
                    };

                    await Navigation.Navigate<InventoryOrderCartViewModel, InventoryOrderCartParameter>(parameter);
                });
            });
        }

        private void PerformTakeCountTakeOrder()
        {
            RunInBackground(() =>
            {
                SelectedTaskName = AppResource.TakeCountTakeOrder;
                // First here matches any item with this generic name, ad hoc or not, unlike the
                // TakeCountTakeOrderTaskItem accessor.
                var item = TaskItems.First(i => i.GenericName == SelectedTaskName);
                PerformTask(item);
            });
        }

        private void PerformPlanogramTask()
        {
            // EnsureOneButtonPressed wraps the whole background run for the display, stock count
            // advanced, price check and question tiles, while the attendance and survey tiles call
            // RunInBackground directly.
            EnsureOneButtonPressed(() =>
            {
                RunInBackground(() =>
                {
                    SelectedTaskName = AppResource.Planogram;
                    var item = TaskItems.First(i => i.GenericName == SelectedTaskName);
                    PerformTask(item);
                });
            });
        }

        private void PerformShareOfShelfTask()
        {
            EnsureOneButtonPressed(() =>
            {
                RunInBackground(() =>
                {
                    SelectedTaskName = AppResource.ShareOfShelf;
                    var item = TaskItems.First(i => i.GenericName == SelectedTaskName);
                    PerformTask(item);
                });
            });
        }

        private void PerformPromoComplianceTask()
        {
            EnsureOneButtonPressed(() =>
            {
                RunInBackground(() =>
                {
                    SelectedTaskName = AppResource.PromoCompliance;
                    var item = TaskItems.First(i => i.GenericName == SelectedTaskName);
                    PerformTask(item);
                });
            });
        }

        private void PerformAgingTask()
        {
            SelectedTaskName = "Competitor Pricing";

            // Runs through RunInForeground and opens the aging screen with no parameter.
            RunInForeground(async () =>
            {
                await EnsureSingleNavigationAsync(async () =>
                {
                    await Navigation.Navigate<AgingViewModel>();
                });
            });
        }

        private void PerformStockCountAdvanceTask()
        {
            EnsureOneButtonPressed(() =>
            {
                RunInBackground(() =>
                {
                    SelectedTaskName = AppResource.StockCountAdvanced;
                    var item = TaskItems.First(i => i.GenericName == SelectedTaskName);
                    PerformTask(item);
                });
            });
        }

        private void PerformCompetitorPricingTask()
        {
            EnsureOneButtonPressed(() =>
            {
                RunInBackground(() =>
                {
                    // The competitor pricing command runs the price_check item, found by the
                    // PriceCheck generic name.
                    SelectedTaskName = AppResource.PriceCheck;
                    var item = TaskItems.First(i => i.GenericName == SelectedTaskName);
                    PerformTask(item);
                });
            });
        }

        private void PerformWarrantyTask()
        {
            SelectedTaskName = AppResource.Warranty;

            // The warranty screen opens with no parameter; its tile needs the warranty sales
            // return permission.
            RunInForeground(async () =>
            {
                await EnsureSingleNavigationAsync(async () =>
                {
                    await Navigation.Navigate<WarrantyTaskViewModel>();
                });
            });
        }

        private void PerformQuestionTask()
        {
            EnsureOneButtonPressed(() =>
            {
                RunInBackground(() =>
                {
                    SelectedTaskName = AppResource.Question;
                    var item = TaskItems.First(i => i.GenericName == SelectedTaskName);
                    PerformTask(item);
                });
            });
        }

        private async Task PerformConsumerSalesOrderTaskAsync()
        {
            // The customer choice and the catalog navigation run inside one guarded navigation, so
            // a second tap cannot start another pick while this one is open.
            await EnsureSingleNavigationAsync(async () =>
            {
                if (IsDirect)
                {
                    // In the Direct app the signed-in user is made the selected customer before
                    // choosing the consumer.
                    Session.SetSelectedCustomer(Session.CurrentUser);
                }

                // In the Direct app the session customer stays as the signed-in user after this
                // method ends.
                var user = await Navigation.GoToCustomersPageAsync();

                if (user != null)
                {
                    // The consumer is locked onto the cart. Backing out of the customer page
                    // without a choice opens no catalog.
                    _cartService.UpdateCartCustomer(user, "ConsumerSalesOrderCart");
                }
                else
                {
                    return;
                }

                // The catalog reads the same cart name the chosen customer was written to.
                await Navigation.Navigate<BoCatalogViewModel, CatalogParameter>(new CatalogParameter()
                {
                    CartName = "ConsumerSalesOrderCart",
                });
            });
        }

        private void Search()
        {
            // Trimmed here so leading or trailing spaces do not stop labels from matching.
            SearchText = SearchText?.Trim();

            RunInBackground(() =>
            {
                try
                {
                    // The finally block resets the screen state and IsSearching even when the
                    // rebuild throws.
                    UpdateItems();
                }
                finally
                {
                    CurrentState = Xamarin.Forms.StateSquid.State.None;
                    IsSearching = false;
                }
            });
        }

        public void ClearSearch()
        {
            // Setting an empty string still raises notices when the text was null, because
            // string.Equals treats null and empty as different.
            RunInBackground(() =>
            {
                SearchText = string.Empty;
                UpdateItems();
            });
        }

        private void ShowTripSummaryPrintSelection()
        {
            // The options are loaded only once per view model. Later opens keep the checks the
            // user left.
            if (TripSummarySelection.Count == 0)
            {
                // Loaded once per view model instance, keyed by the current supplier.
                var selectionOptions = _inAppConfigurationPreferenceService.GetTripSummarySelectionOptions(CurrentSupplier);

                // Saved options win. Otherwise the three summaries are checked by default and the
                // three lists are left unchecked.
                if (selectionOptions?.Count > 0)
                {
                    // Replacing the collection does not move the CollectionChanged handler from
                    // the constructor to the new one, so the new collection and its items are
                    // hooked here and the output button follows the loaded checks.
                    TripSummarySelection = selectionOptions.ToObservableCollection();
                    TripSummarySelection.CollectionChanged += TripSummarySelectionCollectionChanged;
                    foreach (var item in TripSummarySelection)
                    {
                        ((INotifyPropertyChanged)item).PropertyChanged += TripSummarySelectionPropertyChanged;
                    }
                    // Called once with a null event argument to set the output button from the
                    // loaded checks. Example: saved options with nothing checked disable the
                    // button right away.
                    TripSummarySelectionPropertyChanged(this, null);
                }
                else
                {
                    // The defaults go into the constructor's collection, whose CollectionChanged
                    // handler hooks each added item, so toggles on them re-evaluate the output
                    // button.
                    TripSummarySelection.Add(new TripSummarySelectionItemViewModel { IsChecked = true, TripSummarySelectionLabel = AppResource.SalesSummary });
                    TripSummarySelection.Add(new TripSummarySelectionItemViewModel { IsChecked = true, TripSummarySelectionLabel = AppResource.StocksSummary });
                    TripSummarySelection.Add(new TripSummarySelectionItemViewModel { IsChecked = true, TripSummarySelectionLabel = AppResource.PaymentCollectionSummary });
                    TripSummarySelection.Add(new TripSummarySelectionItemViewModel { IsChecked = false, TripSummarySelectionLabel = AppResource.InvoiceList });
                    TripSummarySelection.Add(new TripSummarySelectionItemViewModel { IsChecked = false, TripSummarySelectionLabel = AppResource.ReturnList });
                    TripSummarySelection.Add(new TripSummarySelectionItemViewModel { IsChecked = false, TripSummarySelectionLabel = AppResource.PaymentList });
                }
            }

            ShowTripSummarySelectionPopup = true;
            // The selection popup and the output popup are never shown together.
            IsPopupVisible = false;
        }

        private void ShowTripSummaryOutputSelection()
        {
            // The current checks are saved per supplier before moving on, so they come back next
            // time.
            _inAppConfigurationPreferenceService.SetTripSummarySelectionOptions(CurrentSupplier, TripSummarySelection);
            // The selection popup closes before the output popup opens, so only one of them shows
            // at a time.
            ShowTripSummarySelectionPopup = false;
            IsPopupVisible = true;
        }

        private void DismissPopup()
        {
            IsPopupVisible = false;

            // The selection flag is checked first, so its setter and the dismiss command notice
            // run only when that popup was open.
            if (ShowTripSummarySelectionPopup)
            {
                ShowTripSummarySelectionPopup = false;
            }
        }

        private async Task CreateTripSummaryPdfAsync()
        {
            // Loading shows before the work starts; HideLoading runs again in finally, so every
            // path, including the early return and a failure, ends with it hidden.
            Dialog.ShowLoading();
            try
            {
                // Drive builds its summary from the user alone. Other apps need a branch and the
                // chosen sections. Without a branch nothing is produced.
                if (IsDrive)
                {
                    var pdfStream = await _inventoryReport.GenerateDriveTripSummaryPdfAsync(Session.Supplier, Session.CurrentUser);

                    // Loading is hidden as soon as the stream is ready, before the PDF viewer is
                    // awaited.
                    Dialog.HideLoading();

                    await _pdfExecutor.ViewAsync(AppResource.TripSummary, pdfStream);
                }
                else
                {
                    if (BranchId == null)
                    {
                        // Example: a van sales rep without a resolvable branch reaches this with
                        // BranchId null; the method returns, finally hides loading, and neither an
                        // alert nor a PDF appears.
                        return;
                    }

                    var pdfStream = await _inventoryReport.GenerateTripSummaryPdfAsync(
                        Session.Supplier,
                        Session.CurrentUser,
                        (int)BranchId,
                        TripSummarySelection
                    );

                    Dialog.HideLoading();

                    await _pdfExecutor.ViewAsync(AppResource.TripSummary, pdfStream);
                }
            }
            catch (Exception ex)
            {
                // Any exception from generation or from the viewer is shown as a plain alert with
                // its message.
                Dialog.Alert(ex.Message);
            }
            finally
            {
                Dialog.HideLoading();
            }
        }

        private async Task CreateTripSummaryReceiptAsync()
        {
            // Drive receipts print over Bluetooth, so permission is checked and requested before
            // the loading spinner shows. A refusal ends with a toast.
            if (IsDrive)
            {
                // The permission service is resolved from the Xamarin.Forms DependencyService each
                // time a receipt is requested.
                var bluetoothService = DependencyService.Get<IBluetoothConnectPermissionService>();

                var hasPermission = await bluetoothService.CheckPermissions();

                // Permission is requested only when the check returns false.
                if (hasPermission == false)
                {
                    var requestResult = await bluetoothService.RequestPermissions();

                    if (requestResult == false)
                    {
                        Dialog.ShowToast("Please turn on the bluetooth permission for this app, to access printing feature.");
                        return;
                    }
                }
            }

            Dialog.ShowLoading();
            try
            {
                if (IsDrive)
                {
                    await _inventoryReport.GenerateDriveTripSummaryReceiptAsync(Session.Supplier, Session.CurrentUser);
                }
                else
                {
                    if (BranchId == null)
                    {
                        // Without a branch the method returns quietly; finally still hides
                        // loading.
                        return;
                    }

                    await _inventoryReport.GenerateTripSummaryReceiptAsync(
                        Session.Supplier,
                        Session.CurrentUser,
                        (int)BranchId,
                        TripSummarySelection
                    );
                }
            }
            catch (Exception ex)
            {
                Dialog.Alert(ex.Message);
            }
            finally
            {
                Dialog.HideLoading();
            }
        }

        /// <summary>
        /// Items added to the selection are subscribed so every check toggle re-evaluates the
        /// output button. Removed items are unsubscribed.
        /// </summary>
        public void TripSummarySelectionCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // New items are subscribed one by one; each must implement INotifyPropertyChanged, as
            // the cast requires.
            if (e.NewItems != null)
            {
                foreach (object newItem in e.NewItems)
                {
                    ((INotifyPropertyChanged)newItem).PropertyChanged += TripSummarySelectionPropertyChanged;
                }
            }

            if (e.OldItems != null)
            {
                // Removed items are unsubscribed the same way, so they no longer re-evaluate the
                // output button.
                foreach (object deletedItem in e.OldItems)
                {
                    ((INotifyPropertyChanged)deletedItem).PropertyChanged -= TripSummarySelectionPropertyChanged;
                }
            }
        }

        public void TripSummarySelectionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The output button stays disabled while no section is checked. Example: unchecking
            // the last of the six disables it, and checking any one enables it again.
            if (TripSummarySelection.Count(i => i.IsChecked) == 0)
            {
                IsTripSummaryOutputEnabled = false;
            }
            else if (!IsTripSummaryOutputEnabled)
            {
                IsTripSummaryOutputEnabled = true;
            }
        }

        private async void TripSummaryCommandFunction()
        {
            // The offline and agent code checks come before anything else, so the trip summary
            // never opens without a connection or an agent code. While a trip load is running, the
            // tap is ignored.
            if (Session.IsOfflineMode)
            {
                // Offline, the last trip label is replaced with the no-connection text as well as
                // showing the popup.
                LastTripDateTime = AppResource.NoInternetConnection;

                var confirmWithOptionPopupModel = new PopupModel(_popupService)
                {
                    PopupTemplate = PopupTemplate.Alert,
                    Title = AppResource.NoInternetConnection,
                    Message = AppResource.NoInternetConnectionMessage,
                    Cancel = AppResource.OK
                };

                await _popupService.DisplayPopup(confirmWithOptionPopupModel);
            }
            else if (Session.CurrentUser.AgentCodes.Count == 0)
            {
                var confirmWithOptionPopupModel = new PopupModel(_popupService)
                {
                    PopupTemplate = PopupTemplate.Alert,
                    Title = "No Agent Code",
                    Message = "Please set up an agent code to enable start trip.",
                    Cancel = AppResource.OK
                };

                await _popupService.DisplayPopup(confirmWithOptionPopupModel);
            }
            else if (!IsLoading)
            {
                // Navigation is guarded so repeated taps open the summary screen once.
                RunInBackground(async () =>
                {
                    await EnsureSingleNavigationAsync(async () =>
                    {
                        await Navigation.Navigate<TripSummaryViewModel>();
                    });
                });
            }
        }

        public void InitializeLastTripDate()
        {
            if (Session.IsOfflineMode)
            {
                LastTripDateTime = AppResource.NoInternetConnection;
                return;
            }

            // Reads the locally stored trips for the current supplier.
            var previousTripList = _tripSummaryRepository.GetAllLocalStartEndTripSummary(CurrentSupplier);

            // The first entry of the local list is taken as the most recent trip.
            if (previousTripList.Count != 0)
            {
                // The label text comes from the repository's DateTimeToString applied to the first
                // trip's start time.
                LastTripDateTime = _tripSummaryRepository.DateTimeToString(previousTripList.FirstOrDefault().TripStartDateTime);
            }
            else
            {
                LastTripDateTime = AppResource.TripSummaryNoRecordMessage;
            }
        }

        private void PerformReadTrip()
        {
            // Opens the trip listing with no parameter.
            SelectedTaskName = AppResource.Trip;

            RunInBackground(async () =>
            {
                await EnsureSingleNavigationAsync(async () =>
                {
                    await Navigation.Navigate<TripListingViewModel>();
                });
            });
        }

        public async Task StartEndTripCommandFunction()
        {
            // The offline and agent code checks mirror TripSummaryCommandFunction, label change
            // included.
            if (Session.IsOfflineMode)
            {
                LastTripDateTime = AppResource.NoInternetConnection;

                var confirmWithOptionPopupModel = new PopupModel(_popupService)
                {
                    PopupTemplate = PopupTemplate.Alert,
                    Title = AppResource.NoInternetConnection,
                    Message = AppResource.NoInternetConnectionMessage,
                    Cancel = AppResource.OK
                };

                await _popupService.DisplayPopup(confirmWithOptionPopupModel);
            }
            else if (Session.CurrentUser.AgentCodes.Count == 0)
            {
                var confirmWithOptionPopupModel = new PopupModel(_popupService)
                {
                    PopupTemplate = PopupTemplate.Alert,
                    Title = "No Agent Code",
                    Message = "Please set up an agent code to enable start trip.",
                    Cancel = AppResource.OK
                };

                await _popupService.DisplayPopup(confirmWithOptionPopupModel);
            }
            else if (!IsLoading)
            {
                // Title and message are chosen from IsStartTrip. Example: with IsStartTrip false,
                // the popup asks to start a trip, and a confirm runs the start branch.
                var confirmWithOptionPopupModel = new PopupModel(_popupService)
                {
                    PopupTemplate = PopupTemplate.General,
                    Title = (!IsStartTrip ? AppResource.StartATrip : AppResource.EndATrip),
                    Message = (!IsStartTrip ? AppResource.AreYouSureStartTripMessage : AppResource.AreYouSureEndTripMessage),
                    Cancel = AppResource.Cancel,
                    Accept = AppResource.Confirm
                };

                // IsStartTrip means a trip is ongoing, so confirming either starts or ends a trip
                // depending on it.
                var confirm = await _popupService.DisplayPopup(confirmWithOptionPopupModel);

                if (confirm)
                {
                    IsLoading = true;

                    // Agent codes are read once and passed to whichever repository call runs.
                    var agentCodes = Session.CurrentUser.AgentCodes;

                    if (!IsStartTrip)
                    {
                        // Starting a trip only records it locally through this call, then flags
                        // the trip as ongoing.
                        await _tripSummaryRepository.GetLocalStartEndTripSummary(Session.Supplier, agentCodes, DateTime.Now);

                        IsStartTrip = true;
                        IsLoading = false;
                    }
                    else
                    {
                        // Ending a trip sends the supplier, agent codes and local time to the
                        // repository and returns a model that tells whether a trip id came back.
                        var endTripModel = await _tripSummaryRepository.EndTripSummary(Session.Supplier, agentCodes, DateTime.Now);

                        // When the end call returns no trip id, the last trip label is fetched
                        // from the server again.
                        if (!endTripModel.IsTripIdAvailable)
                        {
                            LastTripDateTime = await _tripSummaryRepository.InitializeTripSummaryAsync(CurrentSupplier, DateTime.Now, agentCodes);
                        }

                        IsStartTrip = false;
                        IsLoading = false;

                        // The short delays let the previous popup close before the next one opens.
                        await Task.Delay(500);

                        var takeCount = new PopupModel(_popupService)
                        {
                            PopupTemplate = PopupTemplate.General,
                            Title = AppResource.StockCount,
                            Message = AppResource.AreYouSureStockCountMessage,
                            Cancel = AppResource.Later,
                            Accept = AppResource.Yes
                        };

                        // Later dismisses without a count; Yes leads on to the stock count check.
                        var takeCountConfirm = await _popupService.DisplayPopup(takeCount);

                        if (takeCountConfirm == true)
                        {
                            // A stock count runs only when the list has a stock count task. A list
                            // without one is reported as a missing branch.
                            if (StockCountTaskItem != null)
                            {
                                // Example: with a take_stock_count item in TaskItems,
                                // StockCountTaskItem is non-null, the command runs
                                // PerformStockCountTask, and its First finds that same item.
                                PerformStockCountTaskCommand.Execute(null);
                            }
                            else
                            {
                                await Task.Delay(500);

                                var emptyTakeCount = new PopupModel(_popupService)
                                {
                                    PopupTemplate = PopupTemplate.Alert,
                                    Title = AppResource.StockCount,
                                    Message = AppResource.BranchDoesntExist,
                                    Cancel = AppResource.OK
                                };

                                await _popupService.DisplayPopup(emptyTakeCount);
                            }
                        }
                    }
                }
            }
        }

        public async void InitializeTripSummaryAsync()
        {
            // An offline session only sets the label and leaves IsLoading false, so the trip
            // commands are not blocked.
            if (Session.IsOfflineMode)
            {
                LastTripDateTime = AppResource.NoInternetConnection;
                return;
            }

            // IsLoading blocks the start, end and summary commands until the server answers. The
            // ongoing flag is set from local data first so the button shows the right action right
            // away.
            IsLoading = true;

            // A placeholder label shows while the server call runs.
            LastTripDateTime = AppResource.Loading + " ...";

            // Read from local data before the server call, so the button can show its action
            // before the server answers.
            var isStartTrip = _tripSummaryRepository.IsTripOngoing(CurrentSupplier);
            IsStartTrip = isStartTrip;

            var agentCodes = Session.CurrentUser.AgentCodes;
            // The server label overwrites whatever InitializeLastTripDate set from local data.
            LastTripDateTime = await _tripSummaryRepository.InitializeTripSummaryAsync(CurrentSupplier, DateTime.Now, agentCodes);

            IsLoading = false;
        }

        public List<TaskItemViewModel> GetTaskItemViewModel(IList<ITask> tasks, bool isUserSearching, string? searchText, bool isAdhoc = false)
        {
            // Items are added in the order of the incoming tasks, and task types with no case add
            // nothing.
            List<TaskItemViewModel> taskItemViewModels = new List<TaskItemViewModel>();

            foreach (var task in tasks)
            {
                var isCompleted = _taskManager.IsCompleted(task);
                // A completed task is never also shown as pending upload, even if it still waits
                // in the upload queue.
                var isPendingUpload = _taskManager.IsPendingUpload(task) && !isCompleted;
                // Ad hoc items are never made visible through the per-type flags, whatever the
                // search text. Example: searching "photo" against the label "Take Photo" gives
                // true for a scheduled task and false for an ad hoc one. The label is lower-cased
                // and the search text is already lower-case, so matching ignores case.
                var shouldBeVisible = (!isUserSearching || task.TaskLabel.ToLower().Contains(searchText)) && !isAdhoc;

                switch (task.TaskType)
                {
                    // Flags are set per task, so with several tasks of one type the last one
                    // decides. Example: check_in tasks labelled Check In AM then Check In PM with
                    // search text pm leave the flag true; in reverse order it ends false.
                    case "check_in":
                        HasCheckInTask = shouldBeVisible;
                        taskItemViewModels.Add(new TaskItemViewModel
                        {
                            CanPerform = _taskManager.CanPerformTask(task),
                            GenericName = AppResource.CheckIn,
                            Name = task.TaskLabel,
                            Task = task,
                            IsCompleted = isCompleted,
                            IsPendingUpload = isPendingUpload,
                        });
                        break;

                    case "check_out":
                        HasCheckOutTask = shouldBeVisible;
                        taskItemViewModels.Add(new TaskItemViewModel
                        {
                            CanPerform = _taskManager.CanPerformTask(task),
                            GenericName = AppResource.CheckOut,
                            Name = task.TaskLabel,
                            Task = task,
                            IsCompleted = isCompleted,
                            IsPendingUpload = isPendingUpload,
                        });
                        break;

                    case "send_attachments":
                        HasPhotoTask = shouldBeVisible;
                        taskItemViewModels.Add(new TaskItemViewModel
                        {
                            CanPerform = _taskManager.CanPerformTask(task),
                            GenericName = AppResource.TakePhoto,
                            Name = task.TaskLabel,
                            Task = task,
                            IsCompleted = isCompleted,
                            IsPendingUpload = isPendingUpload,
                        });
                        break;

                    case "send_notes":
                        HasNoteTask = shouldBeVisible;
                        taskItemViewModels.Add(new TaskItemViewModel
                        {
                            CanPerform = _taskManager.CanPerformTask(task),
                            GenericName = AppResource.TakeNote,
                            Name = task.TaskLabel,
                            Task = task,
                            IsCompleted = isCompleted,
                            IsPendingUpload = isPendingUpload,
                        });
                        break;

                    case "report_stock_availability":
                        HasRepordNndTask = shouldBeVisible;
                        taskItemViewModels.Add(new TaskItemViewModel
                        {
                            CanPerform = _taskManager.CanPerformTask(task),
                            GenericName = AppResource.ReportNnd,
                            Name = task.TaskLabel,
                            Task = task,
                            IsCompleted = isCompleted,
                            IsPendingUpload = isPendingUpload,
                        });
                        break;

                    case "report_stock_share_of_shelf":
                        HasReportForwardTask = shouldBeVisible;
                        taskItemViewModels.Add(new TaskItemViewModel
                        {
                            CanPerform = _taskManager.CanPerformTask(task),
                            GenericName = AppResource.ReportForwardStock,
                            Name = task.TaskLabel,
                            Task = task,
                            IsCompleted = isCompleted,
                            IsPendingUpload = isPendingUpload,
                        });
                        break;

                    case "take_count_take_order":
                        HasTakeCountTakeOrderTask = shouldBeVisible;
                        taskItemViewModels.Add(new TaskItemViewModel
                        {
                            CanPerform = _taskManager.CanPerformTask(task),
                            GenericName = AppResource.TakeCountTakeOrder,
                            Name = task.TaskLabel,
                            Task = task,
                            IsCompleted = isCompleted,
                            IsPendingUpload = isPendingUpload,
                        });
                        break;

                    case "take_order":
                        // take_order and invoice set their flags unconditionally and add no list
                        // item. The flags only decide which document events in
                        // HandleDocumentSubmissionEvents create a pending task, so the search text
                        // must not hide them.
                        HasTakeOrderTask = true;
                        break;

                    // The take_stock_count type uses the StockCount generic name, which
                    // StockCountTaskItem and the stock count command look for.
                    case "take_stock_count":
                        HasStockCountTask = shouldBeVisible;
                        taskItemViewModels.Add(new TaskItemViewModel
                        {
                            CanPerform = _taskManager.CanPerformTask(task),
                            GenericName = AppResource.StockCount,
                            Name = task.TaskLabel,
                            Task = task,
                            IsCompleted = isCompleted,
                            IsPendingUpload = isPendingUpload,
                        });
                        break;

                    case "return":
                        HasReturnTask = shouldBeVisible;
                        taskItemViewModels.Add(new TaskItemViewModel
                        {
                            CanPerform = _taskManager.CanPerformTask(task),
                            GenericName = AppResource.Return,
                            Name = task.TaskLabel,
                            Task = task,
                            IsCompleted = isCompleted,
                            IsPendingUpload = isPendingUpload,
                        });
                        break;

                    case "invoice":
                        HasInvoiceTask = true;
                        break;

                    case "collect_payment":
                        HasCollectPaymentTask = shouldBeVisible;
                        taskItemViewModels.Add(new TaskItemViewModel
                        {
                            CanPerform = _taskManager.CanPerformTask(task),
                            GenericName = AppResource.CollectPayment,
                            Name = task.TaskLabel,
                            Task = task,
                            IsCompleted = isCompleted,
                            IsPendingUpload = isPendingUpload,
                        });
                        break;

                    case "planogram":
                        HasPlanogramTask = shouldBeVisible;
                        taskItemViewModels.Add(new TaskItemViewModel
                        {
                            CanPerform = _taskManager.CanPerformTask(task),
                            GenericName = AppResource.Planogram,
                            Name = task.TaskLabel,
                            Task = task,
                            IsCompleted = isCompleted,
                            IsPendingUpload = isPendingUpload,
                        });
                        break;

                    case "promo_compliance":
                        HasPromoComplianceTask = shouldBeVisible;
                        taskItemViewModels.Add(new TaskItemViewModel
                        {
                            CanPerform = _taskManager.CanPerformTask(task),
                            GenericName = AppResource.PromoCompliance,
                            Name = task.TaskLabel,
                            Task = task,
                            IsCompleted = isCompleted,
                            IsPendingUpload = isPendingUpload,
                        });
                        break;

                    case "question":
                        HasQuestionTask = shouldBeVisible;
                        taskItemViewModels.Add(new TaskItemViewModel
                        {
                            CanPerform = _taskManager.CanPerformTask(task),
                            GenericName = AppResource.Question,
                            Name = task.TaskLabel,
                            Task = task,
                            IsCompleted = isCompleted,
                            IsPendingUpload = isPendingUpload,
                        });
                        break;

                    case "share_of_shelf_advanced":
                        HasShareOfShelfTask = shouldBeVisible;
                        taskItemViewModels.Add(new TaskItemViewModel
                        {
                            CanPerform = _taskManager.CanPerformTask(task),
                            GenericName = AppResource.ShareOfShelf,
                            Name = task.TaskLabel,
                            Task = task,
                            IsCompleted = isCompleted,
                            IsPendingUpload = isPendingUpload,
                        });
                        break;

                    case "stock_count_advanced":
                        HasStockCountAdvancedTask = shouldBeVisible;
                        taskItemViewModels.Add(new TaskItemViewModel
                        {
                            CanPerform = _taskManager.CanPerformTask(task),
                            GenericName = AppResource.StockCountAdvanced,
                            Name = task.TaskLabel,
                            Task = task,
                            IsCompleted = isCompleted,
                            IsPendingUpload = isPendingUpload,
                        });
                        break;

                    case "price_check":
                        HasPriceCheckTask = shouldBeVisible;
                        taskItemViewModels.Add(new TaskItemViewModel
                        {
                            CanPerform = _taskManager.CanPerformTask(task),
                            GenericName = AppResource.PriceCheck,
                            Name = task.TaskLabel,
                            Task = task,
                            IsCompleted = isCompleted,
                            IsPendingUpload = isPendingUpload,
                        });
                        break;
                }
            }

            // The IsAdhoc mark is applied after the switch so every branch above stays shared.
            // TakeCountTakeOrderTaskItem skips items marked this way.
            if (isAdhoc)
            {
                foreach (var taskItem in taskItemViewModels)
                {
                    taskItem.IsAdhoc = true;
                }
            }

            return taskItemViewModels;
        }

        private bool HasTaskToPerformForLvJourneyPlan()
        {
            // Version 2 counts a task as available when any non-linear journey plan exists for the
            // selected customer. The 0 and default arguments go to the repository unchanged.
            return _journeyPlanRepository.GetJourneyPlan(CurrentSupplier, Session.SelectedCustomer, 0, default) != null;
        }

        /// <summary>
        /// Each permission property asks the current user on every read, so a refreshed user takes
        /// effect at the next rebuild.
        /// </summary>
        protected bool CanPerformSalesReturns => Session.CurrentUser.Can("create_credit_notes");

        protected bool CanPerformVanSalesReports => Session.CurrentUser.Can("create_van_sales_reports");

        protected bool CanPerformVanSalesReturns => Session.CurrentUser.Can("create_van_credit_notes");

        protected bool CanPerformVanSalesStockIn => Session.CurrentUser.Can("create_van_stock_ins");

        protected bool CanPerformVanSalesStockOut => Session.CurrentUser.Can("create_van_stock_outs");

        protected bool CanPerformStockItemAssembly => Session.CurrentUser.Can("create_stock_item_assemblies");

        protected bool CanPerformVanSalesTransferRequest => Session.CurrentUser.Can("create_van_transfer_requests");

        protected bool CanPerformStockRequest => Session.CurrentUser.Can("create_consignment_transfer_requests");

        protected bool CanPerformMinimumStockHolding => Session.CurrentUser.Can("update_minimum_stock_holdings");

        protected bool CanPerformStockCount => Session.CurrentUser.Can("create_stock_counts");

        /// <summary>
        /// This needs both the permission and a task in the repository.
        /// </summary>
        protected bool CanPerformTasks => Session.CurrentUser.Can("create_tasks") && HasTaskToPerform;

        protected bool CanReturnWarrantyItems => Session.CurrentUser.Can("create_sales_return_with_warranty");

        /// <summary>
        /// Needs both the permission and the site trip setting; a null anywhere in the settings
        /// chain counts as off.
        /// </summary>
        protected bool CanCreateTrips => Session.CurrentUser.Can("create_trips") && Settings.CloudSettings?.Site?.Trip?.Enabled == true;

        /// <summary>
        /// The payment page is never offered on Drive. It also needs delayed payment enabled in
        /// cloud settings and the payment calculator permission. A null in the settings or session
        /// chain counts as false.
        /// </summary>
        protected bool CanViewPaymentPage =>
            !IsDrive &&
            (Settings?.CloudSettings?.SettingsPayment?.EnableDelayedPayment == true) &&
            (Session?.CurrentUser?.Can("read_payment_calculator") == true);

        /// <summary>
        /// A null current user counts as no permission.
        /// </summary>
        protected bool CanCreateConsumerSalesOrders => Session.CurrentUser?.Can("create_consumer_sales_orders") ?? false;

        public bool IsSelectCustomerButtonVisible
        {
            get
            {
                // Inventory mode never shows the select-customer button; otherwise it shows
                // whenever the session holds no customer.
                if (IsInventory)
                {
                    return false;
                }

                return !HasSelectedUser;
            }
        }

        /// <summary>
        /// Tied only to inventory mode, unlike the select-customer button, which also depends on
        /// the session customer.
        /// </summary>
        public bool IsCustomerAvatarVisible
        {
            get
            {
                return !IsInventory;
            }
        }

        public bool IsSearchBarVisible
        {
            get
            {
                // Outside inventory mode the search bar shows whenever the task area does.
                if (IsInventory)
                {
                    return false;
                }

                return ToDisplayTasks;
            }
        }

        /// <summary>
        /// Hidden only in inventory mode.
        /// </summary>
        public bool IsHeaderTitleVisible
        {
            get
            {
                return !IsInventory;
            }
        }
    }
}
