/*
 * Keeps the state and commands for three areas of the history screen: picking documents to return
 * to the caller, a popup listing the products bought in the loaded orders, and the customer
 * statement and ageing details. For document picking, the history strategy changes item selection
 * and counts, and ConfirmSelectedDocuments gathers the selected orders from ItemsRx and closes
 * with an OrdersResult. The product popup builds Products from ItemsRx, keeps a separate
 * DisplayProducts copy that search filters, and then loads images in the background. The upsert
 * actions write incoming orders into _sourceCache, and payment orders also trigger a refetch of
 * their knocked-off invoices and credit notes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.HistoryItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Services.HistoryStrategy;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using DynamicData;
using MvvmCross.Base;
using Newtonsoft.Json;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using ItemTappedEventArgs = Syncfusion.ListView.XForms.ItemTappedEventArgs;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class HistoryViewModel
        : BasePriceViewModelWithResult<HistoryParameter,
            OrdersResult>
    {
        private int _selectedDocumentsCount;
        public int SelectedDocumentsCount
        {
            get => _selectedDocumentsCount;
            set
            {
                if (_selectedDocumentsCount == value)
                {
                    return;
                }

                _selectedDocumentsCount = value;
                
                // IsCreatePickListVisible is derived from this count, so it is re-raised here;
                // otherwise the pick-list control would keep its old visibility when the count
                // changes.
                RaisePropertyChanged(() => IsCreatePickListVisible);
                RaisePropertyChanged(() => SelectedDocumentsCount);
            }
        }

        /// <summary>
        /// Needs at least two selected documents and a current document view whose code is not
        /// "ready_for_planning": with a count of 1 it is hidden, and with a count of 2 under any
        /// other code it is shown. SelectedDocumentView must be non-null when this is read.
        /// </summary>
        public bool IsCreatePickListVisible => SelectedDocumentsCount > 1 && SelectedDocumentView.Code != "ready_for_planning";

        private string _selectedLocationString;
        public string SelectedLocationString
        {
            get => _selectedLocationString;
            set
            {
                if (string.Equals(_selectedLocationString, value, StringComparison.Ordinal))
                {
                    return;
                }

                _selectedLocationString = value;
                RaisePropertyChanged(() => SelectedLocationString);
            }
        }

        /// <summary>
        /// Counts every item in ItemsRx, not only selectable ones, and nothing raises it when
        /// ItemsRx changes, so UpdateUiForSelectAllDocumentSelection raises it by hand.
        /// </summary>
        public string CurrentTotalDocumentsCount => ItemsRx.Count.ToString();

        private bool _isSelectAllDocumentSelectionVisible;
        public bool IsSelectAllDocumentSelectionVisible
        {
            get => _isSelectAllDocumentSelectionVisible;
            set
            {
                if (_isSelectAllDocumentSelectionVisible == value)
                {
                    return;
                }

                _isSelectAllDocumentSelectionVisible = value;
                RaisePropertyChanged(() => IsSelectAllDocumentSelectionVisible);
            }
        }

        public bool IsSelectAllDocumentSelectionActive
        {
            get => isSelectAllDocumentSelectionActive;
            set
            {
                if (isSelectAllDocumentSelectionActive == value)
                {
                    return;
                }

                // The backing field is updated before the strategy is called, so a strategy that
                // reads this property sees the new value.
                isSelectAllDocumentSelectionActive = value;
                RaisePropertyChanged(() => IsSelectAllDocumentSelectionActive);
                // The history strategy selects or deselects all document selection items. The
                // equality check above stops a repeated value from running this again.
                _historyStrategy.SelectAllCurrentHistoryDocumentSelectionItems(this, value);
            }
        }

        /// <summary>
        /// A new Command is built on each read, and it cannot execute while the loading bar is
        /// visible, so the user cannot confirm during a load.
        /// </summary>
        public ICommand ConfirmSelectedDocumentsCommand => new Command(ConfirmSelectedDocuments, () => !IsLoadingBarVisible);
        
        private void ConfirmSelectedDocuments()
        {
            RunInBackground(async () =>
            {
                // The location type comes from the code of the current view group, not from the
                // selected orders.
                var locationType = _orderIntegrity.GetLocationTypeBasedOnCode(SelectedDocumentViewGroup.Code);
                // This is a deferred query: the ToList below runs it once for the empty check, and
                // the result holds the query itself, so it runs again whenever SelectedOrders is
                // enumerated later.
                var selectedOrders =
                    ItemsRx.OfType<HistoryDocumentSelectionItemViewModel>()
                        .Where(x => x.IsSelected)
                        .Select(x => x.Order);

                // With nothing selected the view stays open and no result is returned.
                if (!selectedOrders.ToList().Any())
                {
                    return;
                }

                var result = new OrdersResult
                {
                    SelectedOrders = selectedOrders,
                    LocationType = locationType
                };

                // Closes this view model and hands the selected orders and location type back to
                // the one that opened it.
                await Navigation.Close(this, result);
                return;
            });
        }

        private void UpdateUiForSelectAllDocumentSelection()
        {
            // The strategy recomputes the selection count first, so the two raises below report
            // current values; both are raised even if the count setter saw no change.
            _historyStrategy.ComputeSelectedDocumentsCountForUi(this);
            
            RaisePropertyChanged(() => CurrentTotalDocumentsCount);
            RaisePropertyChanged(() => SelectedDocumentsCount);
        }

        private bool _isProductCentricViewAvailable;
        public bool IsProductCentricViewAvailable
        {
            get => _isProductCentricViewAvailable;
            set
            {
                if (_isProductCentricViewAvailable == value)
                {
                    return;
                }

                _isProductCentricViewAvailable = value;
                RaisePropertyChanged(() => IsProductCentricViewAvailable);
            }
        }

        private string _productCentricViewTitle;
        public string ProductCentricViewTitle
        {
            get => _productCentricViewTitle;
            set
            {
                if (string.Equals(_productCentricViewTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _productCentricViewTitle = value;
                RaisePropertyChanged(() => ProductCentricViewTitle);
            }
        }

        private string _productCentricSearchText;
        public string ProductCentricSearchText
        {
            get => _productCentricSearchText;
            set
            {
                if (string.Equals(_productCentricSearchText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _productCentricSearchText = value;
                // The search command is re-raised so bindings fetch a fresh instance along with
                // the new text.
                RaisePropertyChanged(() => SearchProductCentricViewCommand);
                RaisePropertyChanged(() => ProductCentricSearchText);
            }
        }

        private ObservableCollection<LineItemViewModel> _products;
        public ObservableCollection<LineItemViewModel> Products
        {
            get => _products;
            set
            {
                // ObservableCollection does not override Equals, so this is a reference check:
                // assigning the same instance does nothing, and a new collection with equal
                // contents still counts as a change.
                if (Equals(Products, value))
                {
                    return;
                }

                _products = value;

                // Each of these commands is rebuilt on read, and the ones that read Products are
                // re-raised so bound views take new instances once the list is replaced.
                RaisePropertyChanged(() => ClearProductCentricSearchTextCommand);
                RaisePropertyChanged(() => SearchProductCentricViewCommand);
                RaisePropertyChanged(() => ShowProductCentricPopupCommand);
                RaisePropertyChanged(() => Products);
            }
        }

        private ObservableCollection<LineItemViewModel> _displayProducts;
        public ObservableCollection<LineItemViewModel> DisplayProducts
        {
            get => _displayProducts;
            set
            {
                if (Equals(DisplayProducts, value))
                {
                    return;
                }

                _displayProducts = value;
                RaisePropertyChanged(() => DisplayProducts);
            }
        }

        public ICommand ClearProductCentricSearchTextCommand => new Command(() =>
            {
                // Clearing resets the text and shows a fresh copy of the full list.
                // DisplayProducts is always a separate collection, so filtering never changes
                // Products.
                ProductCentricSearchText = string.Empty;
                DisplayProducts = new ObservableCollection<LineItemViewModel>(Products);
            });

        public ICommand SearchProductCentricViewCommand
        {
            get
            {
                return new Command(() =>
                {
                    // The text is read when the command runs, not when the command is created, so
                    // the latest typed value is used.
                    var toSearch = ProductCentricSearchText;

                    // A product matches when its display name or SKU, each formatted through
                    // SearchStringFormat, contains the text in any letter case; for example "abc"
                    // matches a SKU of "XABC1". An empty text matches every product, because
                    // string.Contains returns true for an empty string.
                    var matchedProducts = Products.Where(x =>
                        string.Format(SearchStringFormat, x.ProductDisplayName).Contains(
                            toSearch,
                            StringComparison.OrdinalIgnoreCase)
                        || (string.Format(SearchStringFormat, x.ProductSku).Contains(
                            toSearch,
                            StringComparison.OrdinalIgnoreCase)));

                    DisplayProducts =
                        new ObservableCollection<LineItemViewModel>(matchedProducts);
                });
            }
        }

        public ICommand SelectProductCommand => new Command<ItemTappedEventArgs>(
            async item =>
            {
                await SelectProductAsync(item);
            });

        private async Task SelectProductAsync(ItemTappedEventArgs item)
        {
            var selectedLineItemVm = item.ItemData as LineItemViewModel;

            // With no user to query, the debtor code sent to the price view is an empty string.
            var debtorCode = UserToQuery == null ? string.Empty : UserToQuery.DebtorCode;
            
            // Opens the price view read-only for the tapped line's variation and product, with
            // price history and order viewing on, and carries over the line's name and quantity.
            await Navigation.Navigate<PriceViewModel, PriceParameter>(
                    new PriceParameter(selectedLineItemVm.SelectedVariation, selectedLineItemVm.Product)
                    {
                        CanEditPrice = false,
                        ShouldShowPriceHistory = true,
                        CanViewOrder = true,
                        DebtorCode = debtorCode,
                        CurrencySymbol = CurrencySymbol,
                        ProductName = selectedLineItemVm.ProductDisplayName,
                        Quantity = selectedLineItemVm.Quantity
                    });
        }

        public ICommand ShowProductCentricPopupCommand => new Command(ShowProductsPopup);

        private void ShowProductsPopup()
        {
            // The popup is shown and the search text reset before the list is built, so the old
            // filter does not carry over.
            CurrentBottomPopup = PopupType.ProductCentricView;
            IsPopupVisible = true;
            ProductCentricSearchText = string.Empty;
            ProductCentricViewTitle = $"{AppResource.ProductCentricView} ({SelectedDocumentView.Name})";

            // Products is rebuilt from the current ItemsRx each time the popup opens, and
            // DisplayProducts starts as an unfiltered copy of it.
            Products = GenerateProducts(ItemsRx);
            DisplayProducts = new ObservableCollection<LineItemViewModel>(Products);

            // Images load in the background after the list is set, so the popup fills first and
            // thumbnails appear as they arrive.
            UpdateProductImages();
        }

        private ObservableCollection<LineItemViewModel> GenerateProducts(ReadOnlyObservableCollection<HistoryItemViewModel> historyItems)
        {
            // Only order items whose LineItems is not null are used; other history item types are
            // dropped by OfType.
            var historyOrders = historyItems.OfType<HistoryOrderItemViewModel>().Where(x => x.Order.LineItems != null);

            // CanViewPrice is read once into a local, so every line in this pass gets the same
            // value for all three price flags.
            var canViewPrice = CanViewPrice;
            
            // select first unique product: https://stackoverflow.com/a/1382806/2013400
            return historyOrders
                .SelectMany(x => x.Order.LineItems, (historyIvm, wpLine) => new LineItemViewModel(
                    _productIntegrity,
                    _lineItemPriceExecutor,
                    wpLine,
                    CurrencySymbol,
                    historyIvm.Date,
                    canViewPrice,
                    canViewPrice,
                    canViewPrice,
                    historyIvm.IsAttachmentOrRemarksVisible
                ))
                .DistinctBy(x=>x.ProductSku)
                .OrderByDescending(item => item.LastPurchasedDate)
                .ThenBy(item => item.ProductDisplayName)
                .ToObservableCollection();
        }

        private void UpdateProductImages()
        {
            // Lines without a ProductId cannot be matched to a fetched product, so they are left
            // out of the request and keep their current image.
            var productIds = Products
                .Where(x => x.ProductId.HasValue)
                .Select(x => x.ProductId.Value)
                .ToList();
            RunInBackground(async () =>
            {
                _productRepository.GetProducts(CurrentSupplier, productIds);
                // The products are fetched for the current supplier and cached, then matched to
                // the lines by id.
                var cachedProducts = await _productRepository.FetchAndCacheProductsAsync(CurrentSupplier, productIds);
                // Lines with no fetched match keep their existing Product and ImageUrl. Lines that
                // do match get both the full product and its small thumbnail.
                foreach (var product in Products)
                {
                    var wpProduct = cachedProducts.FirstOrDefault(x => x.Id == product.ProductId);
                    if (wpProduct != null)
                    {
                        product.Product = wpProduct;
                        product.ImageUrl = wpProduct.GetSmallThumbnailImageUrl();
                    }
                }
            });
        }

        public ICommand ShowCustomerDetailsCommand => new Command(ShowCustomerDetails);

        public void ShowCustomerDetails()
        {
            // Switches the shared bottom popup to customer details. Any other popup using
            // CurrentBottomPopup is replaced.
            CurrentBottomPopup = PopupType.CustomerDetails;
            IsPopupVisible = true;
        }

        /// <summary>
        /// Both commands only forward to the matching command on SelectedCustomer, passing no
        /// parameter.
        /// </summary>
        public ICommand SendEmailCommand => new Command(
            () => { SelectedCustomer.SendEmailCommand.Execute(null); });

        public ICommand CallPhoneCommand => new Command(
            () => { SelectedCustomer.CallPhoneCommand.Execute(null); });

        public ICommand SelectUserCommand => new Command(async () =>
        {
            await SelectUserAsync();
        });

        private async Task SelectUserAsync()
        {
            // The session switches to the selected customer before the toast and the close, so the
            // screens shown after closing see the new customer.
            Session.SetSelectedCustomer(SelectedCustomer.User);
            Dialog.ShowToast(string.Format(AppResource.CustomerSwitchedTo, SelectedCustomer.User.CompanyName));

            // The close runs through EnsureSingleNavigationAsync, so a repeated tap does not start
            // a second navigation.
            await EnsureSingleNavigationAsync(async () => { await Navigation.Close(this); });
        }

        public ICommand GeneratePdfCommand => new Command(GeneratePdf);

        private void GeneratePdf()
        {
            RunInBackground(async () =>
            {
                await EnsureSingleNavigationAsync(async () =>
                {
                    // The letterhead image URL comes from cloud settings and is passed to both PDF
                    // builds.
                    var letterHeadImageUrl = Settings.CloudSettings.SettingsSite.DocumentsLetterHead.Url;
                    var user = UserToQuery;
                    // Two PDFs are built from the same statement documents one after the other,
                    // differing only in the boolean flag, and the stream built with false is
                    // passed as the no-credit-info version. Both go to the PDF viewer under the
                    // ageing report title.
                    var noCreditInfoStream = await _ageingReport.GeneratePdfContentsAsync(StatementDocuments, user, false, letterHeadImageUrl);
                    var pdfStream = await _ageingReport.GeneratePdfContentsAsync(StatementDocuments, user, true, letterHeadImageUrl);

                    await _pdfExecutor.ViewAsync(AppResource.AgeingReport, noCreditInfoStream, pdfStream);
                });
            });
        }

        public ICommand GenerateDirectAgeingPdfCommand => new Command(GenerateDirectAgeingPdf);

        public ICommand GoToMonthlyStatementCommand => new Command(GoToMonthlyStatement);

        private void GoToMonthlyStatement()
        {
            // The loading bar is turned on here and off inside the background task just before
            // navigating, so it only covers the hand-off to the background thread.
            ShowLoadingBar = true;
            RunInBackground(async () =>
            {
                ShowLoadingBar = false;

                // The monthly statement screen receives the customer being queried, not the
                // session's current user.
                await Navigation.Navigate<MonthlyStatementViewModel, MonthlyStatementParameter>(
                        new MonthlyStatementParameter(UserToQuery));
            });
        }

        private IList<StatementDocument> _statementDocuments;
        public IList<StatementDocument> StatementDocuments
        {
            get => _statementDocuments;
            set
            {
                if (Equals(StatementDocuments, value))
                {
                    return;
                }

                _statementDocuments = value;
                RaisePropertyChanged(() => StatementDocuments);
            }
        }

        private bool _ableToSelectUser;
        public bool AbleToSelectUser
        {
            get => _ableToSelectUser;
            set
            {
                if (_ableToSelectUser == value)
                {
                    return;
                }

                _ableToSelectUser = value;
                RaisePropertyChanged(() => AbleToSelectUser);
            }
        }

        private decimal _totalOutstanding;
        public decimal TotalOutstanding
        {
            get => _totalOutstanding;
            set
            {
                if (decimal.Equals(_totalOutstanding, value))
                {
                    return;
                }

                _totalOutstanding = value;
                RaisePropertyChanged(() => TotalOutstanding);
            }
        }

        private DateTime _lastSync;
        public DateTime LastSync
        {
            get => _lastSync;
            set
            {
                if (DateTime.Equals(_lastSync, value))
                {
                    return;
                }

                _lastSync = value;
                RaisePropertyChanged(() => LastSync);
            }
        }

        private string _creditTerms;
        public string CreditTerms
        {
            get => _creditTerms;
            set
            {
                if (string.Equals(_creditTerms, value, StringComparison.Ordinal))
                {
                    return;
                }

                _creditTerms = value;
                RaisePropertyChanged(() => CreditTerms);
            }
        }

        private decimal _creditLimit;
        public decimal CreditLimit
        {
            get => _creditLimit;
            set
            {
                if (decimal.Equals(_creditLimit, value))
                {
                    return;
                }

                _creditLimit = value;
                RaisePropertyChanged(() => CreditLimit);
            }
        }

        private string _ageingReportHtml;
        public string AgeingReportHtml
        {
            get => _ageingReportHtml;
            set
            {
                if (string.Equals(_ageingReportHtml, value, StringComparison.Ordinal))
                {
                    return;
                }

                _ageingReportHtml = value;
                RaisePropertyChanged(() => AgeingReportHtml);
            }
        }

        /// <summary>
        /// Reads the session's current user rather than UserToQuery, so it stays the same whichever
        /// customer the screen is showing.
        /// </summary>
        public string DirectCustomerDebtorCode => Session.CurrentUser.DebtorCode;

        private decimal _totalDirectCustomerOutstanding;
        public decimal TotalDirectCustomerOutstanding
        {
            get => _totalDirectCustomerOutstanding;
            set
            {
                if (decimal.Equals(_totalDirectCustomerOutstanding, value))
                {
                    return;
                }

                _totalDirectCustomerOutstanding = value;
                RaisePropertyChanged(() => TotalDirectCustomerOutstanding);
            }
        }

        private bool IsAgeingReportGenerateFromApiEnabled => Settings.CloudSettings.SettingsPayment.EnableAgeingReportGenerateFromApi;

        /// <summary>
        /// Always false, so anything bound to it stays hidden.
        /// </summary>
        public bool IsDirectCreditTermsAndLimitVisible => false;

        private DateTime _directCustomerLastSync;
        public DateTime DirectCustomerLastSync
        {
            get => _directCustomerLastSync;
            set
            {
                if (DateTime.Equals(_directCustomerLastSync, value))
                {
                    return;
                }

                _directCustomerLastSync = value;
                RaisePropertyChanged(() => DirectCustomerLastSync);
            }
        }

        /// <summary>
        /// Handler for order events: the order is added to _sourceCache, or replaces the entry with
        /// the same key, which updates any list built from the cache.
        /// </summary>
        private Action<object, WpOrder> UpsertToOrderSourceCacheAction => (sender, order) =>
        {
            _sourceCache.AddOrUpdate(order);
        };

        private Action<object, WpOrder> UpsertPaymentOrderAndUpdateKnockedOffInvoicesAndCreditNotes =>
            (sender, order) =>
            {
                // The payment order is written to the cache right away, and the related documents
                // are refreshed later in the background without holding up the handler.
                _sourceCache.AddOrUpdate(order);

                RunInBackground(async () =>
                {
                    await UpdateKnockedOffInvoicesAndCreditNotesAsync(order);
                });
            };

        private async Task UpdateKnockedOffInvoicesAndCreditNotesAsync(WpOrder order)
        {
            // A payment lists the invoices and credit notes it settles. Each one is fetched again
            // so its status in the cache matches the server after the payment.
            var invoiceIds = order.KnockedOffInvoiceIds;
            var creditNoteIds = order.KnockedOffCreditNoteIds;

            var invoicesToUpdate = new List<WpOrder>();
            // A null or empty id list skips the fetch, and then no AddOrUpdate call is made for
            // invoices.
            if (!invoiceIds.IsNullOrEmpty())
            {
                foreach (var invoiceId in invoiceIds)
                {
                    // refresh the status of invoice
                    var updatedInvoice = await _orderRepository
                        .FetchAndCacheInvoiceOrdersAsync(CurrentSupplier, new List<string>{ invoiceId });
                    if (updatedInvoice != null)
                    {
                        invoicesToUpdate.Add(updatedInvoice);
                    }
                }
                // All refreshed invoices are written in one AddOrUpdate call, so the cache
                // publishes them as a single change instead of one per invoice.
                _sourceCache.AddOrUpdate(invoicesToUpdate);
            }

            var creditNotesToUpdate = new List<WpOrder>();
            if (!creditNoteIds.IsNullOrEmpty())
            {
                // refresh the status of credit notes
                foreach (var creditNoteId in creditNoteIds)
                {
                    // Credit notes follow the same pattern, one fetch per id with nulls skipped,
                    // and run only after the invoice refresh has finished.
                    var updatedCreditNote = await _orderRepository
                        .FetchAndCacheCreditNoteOrderAsync(CurrentSupplier, creditNoteId);
                    if (updatedCreditNote != null)
                    {
                        creditNotesToUpdate.Add(updatedCreditNote);
                    }
                }
                // All refreshed credit notes are written to the cache in one call.
                _sourceCache.AddOrUpdate(creditNotesToUpdate);
            }
        }
    }
}
