/*
 * Backs a trip summary screen for one trip. It takes the trip's orders from the navigation
 * parameter and splits them into sales order, invoice, return and payment lists, each with a count
 * and a total. Two segmented views show the data: a summary, and a per-document list whose source,
 * totals and visible rows switch with DocumentViewIndex. Each time the view appears, the branch of
 * a van sales user is resolved from cached branches and then again after a refresh; outside drive
 * mode this branch decides whether output can be produced. Output follows a fixed order: the print
 * selection popup builds or restores the section checkboxes, the output step saves them for the
 * supplier, and then the PDF or receipt command hands the orders and selection to the inventory
 * report service.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Acr.UserDialogs;
using Syncfusion.XForms.Buttons;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.SettingsPortal;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services.InAppConfiguration;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.SharedLibrary.ExtensionMethods;
using MvvmCross.Plugins.Messenger;
using Acr.UserDialogs;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.Arclight.Base.Core.Services;
using System.Text.Json;




namespace Alvevo.Arclight.Base.Core.ViewModels
{
   
    public class TripSummaryDetailViewModel : BaseViewModel<TripSummaryParameter>
    {
        private readonly ITripSummaryRepository _tripSummaryRepository;
        private readonly IInAppConfigurationPreferenceService _inAppConfigurationPreferenceService;
        /// <summary>
        /// Produces both the PDF and the receipt forms of the trip summary, in drive and non-drive
        /// variants.
        /// </summary>
        private readonly IInventoryReportService _inventoryReport;
        private readonly IPdfExecutor _pdfExecutor;
        private readonly IBranchRepository _branchRepository;
        private readonly ISettingsService _settingsService;
        private readonly IPaymentMethodFactory _paymentMethodFactory;
        #region Fields

        /// <summary>
        /// Page size for the document list: DocumentToDisplayItemSource receives at most this many
        /// orders from DocumentItemSource.
        /// </summary>
        private int _numItemToDisplay = 20;
        private string _tripId;
        private string _currencySymbol;
        private string _status;
        private string _createdBy;
        private DateTime _tripStartDateTime;
        private int _totalDocument;
        private int _totalSalesOrder;
        private int _totalInvoice;
        private int _totalReturn;
        private int _totalPayment;
        private decimal _totalDocumentAmount;
        private decimal _totalSalesOrderAmount;
        private decimal _totalInvoiceAmount;
        private decimal _totalReturnAmount;
        private decimal _totalPaymentAmount;
        /// <summary>
        /// Starts at 1 and is set back to 1 whenever the document tab changes.
        /// </summary>
        private int _currentDocumentItemSourceLoadingIndex = 1;
        private int _selectedSummaryViewIndex;
        private int _documentViewIndex;
        private int? _branchId;
        /// <summary>
        /// Starts true to match SelectedSummaryViewIndex 0, which is the Summary segment.
        /// </summary>
        private bool _isSummary = true;
        private bool _isMenuVisible;
        private bool _showTripSummarySelectionPopup;
        /// <summary>
        /// Starts true because the default selection list has checked entries;
        /// TripSummarySelectionPropertyChanged turns it off when nothing is checked.
        /// </summary>
        private bool _isTripSummaryOutputEnabled = true;
        private PopupType _currentBottomPopup;
        /// <summary>
        /// Created empty so that ShowTripSummaryPrintSelectionCommandFunction can use its Count of
        /// 0 to tell that the options have not been loaded yet.
        /// </summary>
        private ObservableCollection<TripSummarySelectionItemViewModel> _tripSummarySelection = new ObservableCollection<TripSummarySelectionItemViewModel>();
        private IList<WpOrder> _tripSummaryOrder;
        private IList<WpOrder> _salesOrder;
        private IList<WpOrder> _invoiceOrder;
        private IList<WpOrder> _returnOrder;
        private IList<WpOrder> _paymentOrder;
        private ObservableCollection<SfSegmentItem> _itemCollection;
        private ObservableCollection<SfSegmentItem> _documentNames;
        private ObservableCollection<WpOrder> _documentItemSource;
        /// <summary>
        /// Created empty so the list binding has a non-null source before the background load fills
        /// it.
        /// </summary>
        private ObservableCollection<WpOrder> _documentToDisplayItemSource = new ObservableCollection<WpOrder>();


        #endregion

        #region Constructor
        /// <summary>
        /// Every dependency comes from the container; the constructor only stores them and builds
        /// the fixed segment labels.
        /// </summary>
        public TripSummaryDetailViewModel(ITripSummaryRepository tripSummaryRepository, IInAppConfigurationPreferenceService inAppConfigurationPreferenceService, IInventoryReportService inventoryReportService,IPdfExecutor pdfExecutor,IBranchRepository branchRepository, ISettingsService settingsService, IPaymentMethodFactory paymentMethodFactory)
        {
            _tripSummaryRepository = tripSummaryRepository;
            _inAppConfigurationPreferenceService = inAppConfigurationPreferenceService;
            _inventoryReport = inventoryReportService;
            _pdfExecutor = pdfExecutor;
            _branchRepository = branchRepository;
            _settingsService = settingsService;
            _paymentMethodFactory = paymentMethodFactory;
            // Two segments whose positions feed SelectedSummaryViewIndex: 0 is Summary and 1 is
            // Document.
            ItemCollection = new ObservableCollection<SfSegmentItem>
            {
                new SfSegmentItem {Text = AppResource.Summary},
                new SfSegmentItem {Text = AppResource.Document}
            };

            // The order of these four labels must match the branches in DocumentViewIndex: 0 sales
            // order, 1 invoice, 2 return, 3 payment.
            DocumentNames = new ObservableCollection<SfSegmentItem>
            {
                new SfSegmentItem {Text = AppResource.SalesOrder},
                new SfSegmentItem {Text = AppResource.Invoice},
                new SfSegmentItem {Text = AppResource.Return},
                new SfSegmentItem {Text = AppResource.Payment}

            };

            // Hooks the initial empty collection so that items added later, such as the default
            // options, get their PropertyChanged wired through
            // TripSummarySelectionCollectionChanged.
            TripSummarySelection.CollectionChanged += TripSummarySelectionCollectionChanged;
           
        }
        #endregion

        #region Properties
        /// <summary>
        /// Title is computed from TripID, so the TripID setter raises a change for Title as well.
        /// </summary>
        public override string Title => $"{AppResource.TripID} {TripID}";
        public string TripID
        {
            get => _tripId;
            set
            {
                if (string.Equals(_tripId, value))
                    return;

                _tripId = value;
                this.RaisePropertyChanged(() => Title);
                this.RaisePropertyChanged(() => TripID);
            }
        }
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
                this.RaisePropertyChanged(() => CurrencySymbol);
            }
        }

        public string Status
        {
            get => _status;
            set
            {
                if (string.Equals(_status, value))
                {
                    return;
                }
                _status = value;
                this.RaisePropertyChanged(() => Status);
            }
        }
        public string CreatedBy
        {
            get => _createdBy;
            set
            {
                if (string.Equals(_createdBy, value))
                {
                    return;
                }
                _createdBy = value;
                this.RaisePropertyChanged(() => CreatedBy);
            }
        }
        public DateTime TripStartDateTime
        {
            get => _tripStartDateTime;
            set
            {
                if (DateTime.Equals(_tripStartDateTime, value))
                {
                    return;
                }

                _tripStartDateTime = value;

                this.RaisePropertyChanged(() => TripStartDateTime);
            }
        }
        /// <summary>
        /// Holds the count for whichever document tab is selected. DocumentViewIndex copies one of
        /// the four per-type totals into it.
        /// </summary>
        public int TotalDocument
        {
            get => _totalDocument;
            set
            {
                if (_totalDocument == value)
                {
                    return;
                }

                _totalDocument = value;

                this.RaisePropertyChanged(() => TotalDocument);
            }
        }
        public int TotalSalesOrder
        {
            get => _totalSalesOrder;
            set
            {
                if (_totalSalesOrder == value)
                {
                    return;
                }

                _totalSalesOrder = value;

                this.RaisePropertyChanged(() => TotalSalesOrder);
            }
        }
        public int TotalInvoice
        {
            get => _totalInvoice;
            set
            {
                if (_totalInvoice == value)
                {
                    return;
                }

                _totalInvoice = value;

                this.RaisePropertyChanged(() => TotalInvoice);
            }
        }
        public int TotalReturn
        {
            get => _totalReturn;
            set
            {
                if (_totalReturn == value)
                {
                    return;
                }

                _totalReturn = value;

                this.RaisePropertyChanged(() => TotalReturn);
            }
        }

        public int TotalPayment
        {
            get => _totalPayment;
            set
            {
                if (_totalPayment == value)
                {
                    return;
                }

                _totalPayment = value;

                this.RaisePropertyChanged(() => TotalPayment);
            }
        }

        /// <summary>
        /// This is the amount counterpart of TotalDocument, copied from the selected type's amount
        /// when the tab changes.
        /// </summary>
        public decimal TotalDocumentAmount
        {
            get => _totalDocumentAmount;
            set
            {
                if (decimal.Equals(_totalDocumentAmount, value))
                {
                    return;
                }

                _totalDocumentAmount = value;
                this.RaisePropertyChanged(() => TotalDocumentAmount);
            }
        }

        public decimal TotalSalesOrderAmount
        {
            get => _totalSalesOrderAmount;
            set
            {
                if (decimal.Equals(_totalSalesOrderAmount, value))
                {
                    return;
                }

                _totalSalesOrderAmount = value;
                this.RaisePropertyChanged(() => TotalSalesOrderAmount);
            }
        }

        public decimal TotalInvoiceAmount
        {
            get => _totalInvoiceAmount;
            set
            {
                if (decimal.Equals(_totalInvoiceAmount, value))
                {
                    return;
                }

                _totalInvoiceAmount = value;
                this.RaisePropertyChanged(() => TotalInvoiceAmount);
            }
        }

        public decimal TotalReturnAmount
        {
            get => _totalReturnAmount;
            set
            {
                if (decimal.Equals(_totalReturnAmount, value))
                {
                    return;
                }

                _totalReturnAmount = value;
                this.RaisePropertyChanged(() => TotalReturnAmount);
            }
        }

        /// <summary>
        /// This holds the sum of PaymentAmount over PaymentOrder, not of DocumentTotal.
        /// </summary>
        public decimal TotalPaymentAmout
        {
            get => _totalPaymentAmount;
            set
            {
                if (decimal.Equals(_totalPaymentAmount, value))
                {
                    return;
                }

                _totalPaymentAmount = value;
                this.RaisePropertyChanged(() => TotalPaymentAmout);
            }
        }

        public int NumItemToDisplay
        {
            get => _numItemToDisplay;
            set
            {
                if (_numItemToDisplay == value)
                {
                    return;
                }

                _numItemToDisplay = value;

                this.RaisePropertyChanged(() => NumItemToDisplay);
            }
        }

        public int CurrentDocumentItemSourceLoadingIndex
        {
            get => _currentDocumentItemSourceLoadingIndex;
            set
            {
                if (_currentDocumentItemSourceLoadingIndex == value)
                {
                    return;
                }

                _currentDocumentItemSourceLoadingIndex = value;

                this.RaisePropertyChanged(() => CurrentDocumentItemSourceLoadingIndex);
            }
        }
        /// <summary>
        /// Any index other than 0 counts as the Document view, so IsSummary is false for 1 or any
        /// larger value.
        /// </summary>
        public int SelectedSummaryViewIndex
        {
            get => _selectedSummaryViewIndex;
            set
            {
                if (_selectedSummaryViewIndex == value)
                {
                    return;
                }

                _selectedSummaryViewIndex = value;
                this.RaisePropertyChanged(() => SelectedSummaryViewIndex);

                if (_selectedSummaryViewIndex == 0)
                {
                    IsSummary = true;
                }
                else
                {
                    IsSummary = false;
                }
            }
        }

        /// <summary>
        /// Switching tabs resets the loading index and rebuilds both list sources from the matching
        /// pre-filtered list, so no filtering happens here.
        /// </summary>
        public int DocumentViewIndex
        {
            get => _documentViewIndex;
            set
            {
                if (_documentViewIndex == value)
                {
                    return;
                }

                _documentViewIndex = value;

                this.RaisePropertyChanged(() => DocumentViewIndex);

                CurrentDocumentItemSourceLoadingIndex = 1;
                // Index 0 selects sales orders, 1 invoices and 2 returns. Every other value, not
                // only 3, falls to the payment branch.
                if (_documentViewIndex == 0)
                {
                    TotalDocument = TotalSalesOrder;
                    TotalDocumentAmount = TotalSalesOrderAmount;
                    DocumentItemSource = SalesOrder.ToObservableCollection();
                }
                else if (_documentViewIndex == 1)
                {
                    TotalDocument = TotalInvoice;
                    TotalDocumentAmount = TotalInvoiceAmount;
                    DocumentItemSource = InvoiceOrder.ToObservableCollection();
                }
                else if (_documentViewIndex == 2)
                {
                    TotalDocument = TotalReturn;
                    TotalDocumentAmount = TotalReturnAmount;
                    DocumentItemSource = ReturnOrder.ToObservableCollection();
                }

                else
                {
                    TotalDocument = TotalPayment;
                    TotalDocumentAmount = TotalPaymentAmout;
                    DocumentItemSource = PaymentOrder.ToObservableCollection();
                }
                // Only the first NumItemToDisplay rows are shown. For example, 35 invoices give
                // TotalDocument 35 but 20 visible rows at the default page size.
                DocumentToDisplayItemSource = new ObservableCollection<WpOrder>(DocumentItemSource.Take(this.NumItemToDisplay));
            }
        }
        /// <summary>
        /// HasBranch and CanGenerateTripSummary are both computed from BranchId, so both are raised
        /// whenever it changes.
        /// </summary>
        public int? BranchId
        {
            get => _branchId;
            set
            {
                if (_branchId == value)
                {
                    return;
                }

                _branchId = value;
                this.RaisePropertyChanged(() => HasBranch);
                this.RaisePropertyChanged(() => CanGenerateTripSummary);
                this.RaisePropertyChanged(() => BranchId);

            }
        }

        public bool HasBranch => BranchId.HasValue;

        /// <summary>
        /// Drive mode does not need a branch, which matches the drive paths of the PDF and receipt
        /// methods: they never read BranchId.
        /// </summary>
        public bool CanGenerateTripSummary => this.HasBranch || this.IsDrive;
        public bool IsDrive => this.AppConfiguration.IsDrive;
        public bool IsDirect => this.AppConfiguration.IsDirect;
        public bool IsSummary
        {
            get => _isSummary;
            set
            {
                if (_isSummary == value)
                {
                    return;
                }

                _isSummary = value;
                this.RaisePropertyChanged(() => IsSummary);
            }
        }
        public bool IsMenuVisible
        {
            get => _isMenuVisible;
            set
            {
                if (_isMenuVisible == value)
                {
                    return;
                }

                _isMenuVisible = value;
                this.RaisePropertyChanged(() => IsMenuVisible);
            }
        }

        public bool ShowTripSummarySelectionPopup
        {
            get => _showTripSummarySelectionPopup;
            set
            {
                if (_showTripSummarySelectionPopup == value)
                {
                    return;
                }

                _showTripSummarySelectionPopup = value;
                this.RaisePropertyChanged(() => ShowTripSummarySelectionPopup);
            }
        }


        public bool IsTripSummaryOutputEnabled
        {
            get => _isTripSummaryOutputEnabled;
            set
            {
                if (_isTripSummaryOutputEnabled == value)
                {
                    return;
                }

                _isTripSummaryOutputEnabled = value;
                this.RaisePropertyChanged(() => IsTripSummaryOutputEnabled);
            }
        }

        public PopupType CurrentBottomPopup
        {
            get => _currentBottomPopup;
            set
            {
                if (_currentBottomPopup == value) return;

                _currentBottomPopup = value;
                RaisePropertyChanged(() => CurrentBottomPopup);
            }
        }

        #endregion
        
        #region Observable Collection
        /// <summary>
        /// The command properties are raised together with the collection because each getter
        /// returns a new Command instance.
        /// </summary>
        public ObservableCollection<TripSummarySelectionItemViewModel> TripSummarySelection
        {
            get => _tripSummarySelection;
            set
            {
                if (Equals(this.TripSummarySelection, value)) return;

                _tripSummarySelection = value;
                this.RaisePropertyChanged(() => this.ShowTripSummaryPrintSelectionCommand);
                this.RaisePropertyChanged(() => this.ShowTripSummaryOutputSelectionCommand);
                this.RaisePropertyChanged(() => this.TripSummarySelection);
            }
        }
        /// <summary>
        /// Holds the full, unfiltered order list of the trip, as passed in the parameter. The four
        /// typed lists are built from it.
        /// </summary>
        public IList<WpOrder> TripSummaryOrder
        {
            get => _tripSummaryOrder;
            set
            {
                if (Equals(this.TripSummaryOrder, value)) return;

                _tripSummaryOrder = value;

                this.RaisePropertyChanged(() => this.TripSummaryOrder);
            }
        }
        public IList<WpOrder> SalesOrder
        {
            get => _salesOrder;
            set
            {
                if (Equals(this.SalesOrder, value)) return;

                _salesOrder = value;

                this.RaisePropertyChanged(() => this.SalesOrder);
            }
        }
        public IList<WpOrder> InvoiceOrder
        {
            get => _invoiceOrder;
            set
            {
                if (Equals(this.InvoiceOrder, value)) return;

                _invoiceOrder = value;
                this.RaisePropertyChanged(() => this.InvoiceOrder);
            }
        }
        public IList<WpOrder> ReturnOrder
        {
            get => _returnOrder;
            set
            {
                if (Equals(this.ReturnOrder, value)) return;
                _returnOrder = value;
                this.RaisePropertyChanged(() => this.ReturnOrder);
            }
        }

        public IList<WpOrder> PaymentOrder
        {
            get => _paymentOrder;
            set
            {
                if (Equals(this.PaymentOrder, value)) return;

                _paymentOrder = value;
                this.RaisePropertyChanged(() => this.PaymentOrder);
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Each command getter builds a new Command every time it is read. The async lambdas run
        /// fire-and-forget, so any exception must be handled inside the called methods.
        /// </summary>
        public ICommand CreateTripSummaryPdfAsyncCommand => new Command(async () => await CreateTripSummaryPdfAsync());
        public ICommand CreateTripSummaryReceiptAsyncCommand => new Command(async () => await CreateTripSummaryReceiptAsync());
        public ICommand ShowTripSummaryPrintSelectionCommand => new Command(this.ShowTripSummaryPrintSelectionCommandFunction);
        public ICommand ShowTripSummaryOutputSelectionCommand => new Command(this.ShowTripSummaryOutputSelection);
        public ICommand DismissPopupCommand => new Command(() => this.DismissPopup());
        public ICommand ShowMenuCommand => new Command(this.ShowMenuCommandFunction);
        public ObservableCollection<SfSegmentItem> ItemCollection
        {
            get => _itemCollection;
            set
            {
                if (Equals(this.ItemCollection, value)) return;

                _itemCollection = value;

                this.RaisePropertyChanged(() => ItemCollection);
            }
        }

        public ObservableCollection<SfSegmentItem> DocumentNames
        {
            get => _documentNames;
            set
            {
                if (Equals(this.DocumentNames, value)) return;

                _documentNames = value;

                this.RaisePropertyChanged(() => DocumentNames);
            }
        }
        /// <summary>
        /// Holds the complete list for the selected document type. DocumentToDisplayItemSource
        /// holds only its first page.
        /// </summary>
        public ObservableCollection<WpOrder> DocumentItemSource
        {
            get => _documentItemSource;
            set
            {

                if (Equals(this.DocumentItemSource, value)) return;
                _documentItemSource = value;

                this.RaisePropertyChanged(() => this.DocumentItemSource);
            }
        }

        /// <summary>
        /// Holds the rows the view actually shows: a new collection holding at most
        /// NumItemToDisplay items from DocumentItemSource.
        /// </summary>
        public ObservableCollection<WpOrder> DocumentToDisplayItemSource
        {
            get => _documentToDisplayItemSource;
            set
            {
                if (Equals(this.DocumentToDisplayItemSource, value)) return;

                _documentToDisplayItemSource = value;

                this.RaisePropertyChanged(() => DocumentToDisplayItemSource);
            }
        }



        #endregion

        #region View Lifecycle
        /// <summary>
        /// The load runs in the background and a completed task is returned right away, so the
        /// properties fill in after Initialize has finished.
        /// </summary>
        public override Task Initialize()
        {
            RunInBackground(() =>
            {
                GetAllTripSummaryOrder();
            });

            return Task.CompletedTask;
        }

        /// <summary>
        /// The branch is resolved again on every appearance rather than once, so a branch cached
        /// meanwhile is picked up.
        /// </summary>
        public override void ViewAppearing()
        {
            base.ViewAppearing();

            RunInBackground(async () =>
            {
                await this.UpdateBranchIdAsync();
            });
        }
        #endregion

        #region Functions
        /// <summary>
        /// Requires InitialParameter with a non-null TripSummaryOrder; the foreach over a null list
        /// throws. The work is synchronous and the Task is always already completed.
        /// </summary>
        public Task GetAllTripSummaryOrder()
        {
            TripID = this.InitialParameter.TripID;
            TripSummaryOrder = InitialParameter.TripSummaryOrder;

            // This changes the order objects themselves: WpOrder is a reference type, since
            // assigning to a member of the foreach variable compiles. The parameter's list
            // therefore also carries the display names and local times afterwards.
            foreach (var item in TripSummaryOrder)
            {
                item.Status = this.GetStatusDisplayName(item.StatusSlug);
                item.CreatedAt = item.CreatedAt.ToLocalTime();
            }

            // The four filters are independent of each other, so one order may land in several
            // lists or in none. Each list is sorted newest first by the converted CreatedAt.
            SalesOrder = TripSummaryOrder
                .Where(i => WpOrderStatuses.SalesOrderStatusSlugs.Contains(i.StatusSlug))
                .OrderByDescending(i => i.CreatedAt)
                .ToList();

            InvoiceOrder = TripSummaryOrder
                .Where(i => i.DocumentTypeSlug == "invoice")
                .OrderByDescending(i => i.CreatedAt)
                .ToList();

            // An order counts as a return if it is a credit note, or if its status equals the
            // initial sales return status from the cloud ordering settings.
            ReturnOrder = TripSummaryOrder
               .Where(i => i.DocumentTypeSlug == "credit_note" ||
               i.StatusSlug == Settings.CloudSettings.Ordering.GetSalesReturnInitialOrderStatus())
               .OrderByDescending(i => i.CreatedAt)
               .ToList();

            PaymentOrder = TripSummaryOrder
                .Where(i => i.StatusSlug == "payment" || i.StatusSlug == "payment-to-appro")
                .OrderByDescending(i => i.CreatedAt)
                .ToList();



            // An empty list gives a count of 0 here and, below, a sum of 0, so a trip with no
            // payments shows 0 and 0.00.
            TotalSalesOrder = SalesOrder.Count();
            TotalInvoice = InvoiceOrder.Count();
            TotalReturn = ReturnOrder.Count();
            TotalPayment = PaymentOrder.Count();


            // The document view opens on the sales order tab, so its count, amount and list start
            // from the sales order values. The field _documentViewIndex stays at its default of 0,
            // which matches.
            TotalDocument = TotalSalesOrder;

            TotalSalesOrderAmount = SalesOrder.Select(i => i.DocumentTotal).Sum();
            TotalInvoiceAmount = InvoiceOrder.Select(i => i.DocumentTotal).Sum();
            TotalReturnAmount = ReturnOrder.Select(i => i.DocumentTotal).Sum();
            // Payments are totalled by PaymentAmount, while the other three types use
            // DocumentTotal.
            TotalPaymentAmout = PaymentOrder.Select(i => i.PaymentAmount).Sum();

            TotalDocumentAmount = TotalSalesOrderAmount;

            DocumentItemSource = SalesOrder.ToObservableCollection();
            // The first page is built here directly, because the DocumentViewIndex setter does not
            // run while the index stays at 0.
            DocumentToDisplayItemSource = new ObservableCollection<WpOrder>(this.DocumentItemSource.Take(this.NumItemToDisplay));




            Status = InitialParameter.Status;
            CreatedBy = InitialParameter.CreatedBy;
            TripStartDateTime = InitialParameter.TripStartDateTime;
            // The currency symbol comes from the settings service, not from the trip parameter.
            CurrencySymbol = _settingsService.CurrencySymbol;

            return Task.CompletedTask;
        }
        /// <summary>
        /// Looks up the first custom order status whose Slug matches. If there is no match, the
        /// slug itself is returned; for example, an unconfigured "payment" stays "payment".
        /// </summary>
        private string GetStatusDisplayName(string slug)
        {
            var status = Settings.SettingsPortal.CustomOrderStatuses.FirstOrDefault(s => s.Slug == slug);

            return status != null ? status.Name : slug;
        }
        public void ShowMenuCommandFunction()
        {
            this.IsMenuVisible = true;
        }
        /// <summary>
        /// Opens the first popup step. The selection options are only built while the collection is
        /// empty, so later opens reuse the same checkbox states.
        /// </summary>
        public void ShowTripSummaryPrintSelectionCommandFunction()
        {
            if (TripSummarySelection.Count == 0)
            {
                // Restores the options previously saved for the current supplier by
                // ShowTripSummaryOutputSelection.
                IList<TripSummarySelectionItemViewModel> tripSummarySelection = _inAppConfigurationPreferenceService.GetTripSummarySelectionOptions(this.CurrentSupplier);
                if (tripSummarySelection != null && tripSummarySelection.Count() > 0)
                {
                    TripSummarySelection = tripSummarySelection.ToObservableCollection();
                    // The restored list is a new collection, so CollectionChanged is hooked on it
                    // too. Its existing items never raise Add, so they are subscribed one by one
                    // in the loop below.
                    TripSummarySelection.CollectionChanged += TripSummarySelectionCollectionChanged;
                    foreach (var item in TripSummarySelection)
                    {
                        ((INotifyPropertyChanged)item).PropertyChanged += TripSummarySelectionPropertyChanged;
                    }
                    // Runs the enable check once by hand so IsTripSummaryOutputEnabled matches the
                    // restored checkboxes; the null event args are never read.
                    TripSummarySelectionPropertyChanged(this, null);
                }
                else
                {
                    // When nothing is saved, six defaults are added: the three summaries checked
                    // and the three lists unchecked. Each Add raises CollectionChanged, which
                    // subscribes the item.
                    TripSummarySelection.Add(new TripSummarySelectionItemViewModel()
                    {
                        IsChecked = true,
                        TripSummarySelectionLabel = AppResource.SalesSummary
                    });
                    TripSummarySelection.Add(new TripSummarySelectionItemViewModel()
                    {
                        IsChecked = true,
                        TripSummarySelectionLabel = AppResource.StocksSummary
                    });
                    TripSummarySelection.Add(new TripSummarySelectionItemViewModel()
                    {
                        IsChecked = true,
                        TripSummarySelectionLabel = AppResource.PaymentCollectionSummary
                    });
                    TripSummarySelection.Add(new TripSummarySelectionItemViewModel()
                    {
                        IsChecked = false,
                        TripSummarySelectionLabel = AppResource.InvoiceList
                    });
                    TripSummarySelection.Add(new TripSummarySelectionItemViewModel()
                    {
                        IsChecked = false,
                        TripSummarySelectionLabel = AppResource.ReturnList
                    });
                    TripSummarySelection.Add(new TripSummarySelectionItemViewModel()
                    {
                        IsChecked = false,
                        TripSummarySelectionLabel = AppResource.PaymentList
                    });


                }
            }
            // Closes the menu and opens the shared bottom popup on the document selection step.
            this.IsMenuVisible = false;
            CurrentBottomPopup = PopupType.TripSummaryDocumentSelection;
            this.IsPopupVisible = true;
        }
        /// <summary>
        /// Second popup step: saves the current checkbox states for the supplier, so the next open
        /// restores them, then switches the popup to the output choice.
        /// </summary>
        private void ShowTripSummaryOutputSelection()
        {
            this._inAppConfigurationPreferenceService.SetTripSummarySelectionOptions(CurrentSupplier, TripSummarySelection);

            CurrentBottomPopup = PopupType.TripSummaryDocumentPrintout;
        }
        /// <summary>
        /// Clears both popup flags so neither the bottom popup nor the selection popup stays open.
        /// </summary>
        private void DismissPopup()
        {
            this.IsPopupVisible = false;
            this.ShowTripSummarySelectionPopup = false;
        }

        /// <summary>
        /// Keeps the PropertyChanged subscriptions in step with the collection: added items are
        /// subscribed and removed items are unsubscribed.
        /// </summary>
        public void TripSummarySelectionCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (INotifyPropertyChanged newItem in (IEnumerable)e.NewItems)
                {
                    newItem.PropertyChanged += TripSummarySelectionPropertyChanged;
                }
            }

            if (e.OldItems != null)
            {
                foreach (INotifyPropertyChanged oldItem in (IEnumerable)e.OldItems)
                {
                    oldItem.PropertyChanged -= TripSummarySelectionPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Runs on any property change of any option, not just IsChecked, and counts the checked
        /// options again each time. For example, unchecking all six gives 0 and disables output;
        /// checking one again enables it.
        /// </summary>
        public void TripSummarySelectionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
          

            var count = TripSummarySelection.Count(i => i.IsChecked);
            if (count == 0)
            {
                this.IsTripSummaryOutputEnabled = false;
            }
            else if (!this.IsTripSummaryOutputEnabled)
            {
                this.IsTripSummaryOutputEnabled = true;
            }

        }
        /// <summary>
        /// Shows the loading dialog for the whole operation. The finally block hides it on every
        /// exit, including the early return and the error path.
        /// </summary>
        private async Task CreateTripSummaryPdfAsync()
        {
            Dialog.ShowLoading();
            try
            {
                if (IsDrive)
                {

                    // The drive variant gets neither a branch nor the section selection, only the
                    // supplier, the user and the orders.
                    Stream file = await _inventoryReport.GenerateDriveTripSummaryPdfAsync(Session.Supplier, Session.CurrentUser, TripSummaryOrder);

                    // Loading is hidden before the viewer opens, so it does not stay over the PDF
                    // while ViewAsync is awaited.
                    Dialog.HideLoading();

                    await _pdfExecutor.ViewAsync(AppResource.TripSummary, file);
                }
                else
                {

                    // Without a branch the popup is closed and no PDF is produced.
                    if (!this.BranchId.HasValue)
                    {
                        this.IsPopupVisible = false;
                        return;
                    }

                    // The non-drive variant needs a branch, which UpdateBranchIdAsync must already
                    // have set, and the user's section selection.
                    Stream file = await _inventoryReport.GenerateTripSummaryPdfAsync(Session.Supplier, Session.CurrentUser, this.BranchId.Value, TripSummarySelection, TripSummaryOrder);

                    // The popup closes only after generation has succeeded. If an exception is
                    // thrown, the alert appears and the popup stays open.
                    this.IsPopupVisible = false;
                    Dialog.HideLoading();
                    await _pdfExecutor.ViewAsync(AppResource.TripSummary, file);

                }
            }
            catch (Exception ex)
            {
                // Any failure, including one from the viewer, is reported only as an alert with
                // the exception message.
                Dialog.Alert(ex.Message);
            }
            finally
            {
                Dialog.HideLoading();
            }
        }

        /// <summary>
        /// Works like CreateTripSummaryPdfAsync, but nothing is returned or shown; the report
        /// service does the whole output.
        /// </summary>
        private async Task CreateTripSummaryReceiptAsync()
        {
            Dialog.ShowLoading();
            try
            {
                // In drive mode no branch is needed, and the popup is left open after the receipt
                // is produced.
                if (IsDrive)
                {

                    await _inventoryReport.GenerateDriveTripSummaryReceiptAsync(Session.Supplier, Session.CurrentUser, TripSummaryOrder);
                }
                else
                {

                    // Without a branch, the popup is closed and no receipt is produced. The
                    // finally block still hides the loading dialog.
                    if (!this.BranchId.HasValue)
                    {
                        this.IsPopupVisible = false;
                        return;
                    }

                    await _inventoryReport.GenerateTripSummaryReceiptAsync(Session.Supplier, Session.CurrentUser, this.BranchId.Value, TripSummarySelection, TripSummaryOrder);



                    // Reached only after the receipt call succeeds. An exception skips this line
                    // and goes to the alert.
                    this.IsPopupVisible = false;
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
        /// Resolves the branch from what is cached first, so the screen has a value right away,
        /// then resolves it again after a refresh from the server.
        /// </summary>
        private async Task UpdateBranchIdAsync()
        {
            this.GetBranchIdForDriverUser();

            try
            {
                // Network failures are swallowed so that the branch resolved from the cache stays
                // in effect. Any other exception ends this method.
                await this._branchRepository.FetchAndCacheBranchesAsync(this.Session.Supplier);
            }
            catch (Exception ex) when (ex.IsWebException())
            {
                // continue
            }

            // Runs a second time because the refresh may have cached the branch that the first
            // lookup could not find.
            this.GetBranchIdForDriverUser();
            // HasBranch is raised on the UI thread because this method runs in the background.
            this.RunInForeground(() =>
            {
                this.RaisePropertyChanged(() => this.HasBranch);
            });
        }
        /// <summary>
        /// Resets BranchId first, so a user who is not a van sales rep always ends with no branch,
        /// and so does a rep whose lookup finds nothing.
        /// </summary>
        private void GetBranchIdForDriverUser()
        {
            this.BranchId = null;
            

            if (Session.CurrentUser.IsVanSalesRep)
            {
                // The agent code is the user's first one, or null when AgentCodes is null or
                // empty.
                if (this._branchRepository.GetBranchBasedOnAgentCode(this.Session.Supplier, this.Session.CurrentUser.AgentCodes?.FirstOrDefault()) == null)
                {
                    var branchId = this.Session.CurrentUser.BranchId;
                    this._branchRepository.GetBranch(this.Session.Supplier, branchId);
                }

                // The final branch comes from the user together with the agent code; the
                // null-conditional yields null when no branch is found.
                this.BranchId = this._branchRepository.GetBranchBasedOnUserAndAgentCode(this.CurrentSupplier, this.Session.CurrentUser)?.Id;
            }

            // Raised here as well as from the BranchId setter, so bindings refresh even when
            // BranchId ends up unchanged.
            this.RaisePropertyChanged(() => this.HasBranch);

        }
        #endregion


    }
}
