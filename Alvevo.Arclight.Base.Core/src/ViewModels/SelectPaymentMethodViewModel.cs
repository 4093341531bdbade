/*
 * A view model that lets the user choose how to pay an amount, then closes its navigation with a
 * result describing that choice. Initialize copies the incoming parameter into bindable properties
 * and, in the background, builds the option list from the parameter's possible payment methods.
 * When the parameter asks for it and credit notes are visible, a credit-note option is placed
 * first. Choosing an ordinary option closes with its amount, method and value date. Confirming
 * credit notes closes with the summed outstanding amount and the ticked notes. Credit notes are
 * refetched from the cloud and then reread from the repository.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Input;
using System.Threading.Tasks;
using Xamarin.Forms;
using Humanizer;
using MvvmCross.ViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.SharedLibrary.ExtensionMethods;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.MangoCredit;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class SelectPaymentMethodViewModel : BaseViewModel<SelectPaymentMethodParameter, SelectPaymentMethodResult>
    {
        #region Constants

        /// <summary>
        /// The preferred method's name is compared with this string to preselect the credit-note
        /// option, while the option itself is shown with AppResource.CreditNotes as its name.
        /// </summary>
        const string CreditNoteString = "Credit Note";

        #endregion

        #region Fields

        string _currencySymbol;
        string _headerText;
        bool _isBusy;
        /// <summary>
        /// Created up front so UpdateItems can call AddRange before anything else assigns the
        /// collection.
        /// </summary>
        ObservableCollection<PaymentMethodItemViewModel> _items = new ObservableCollection<PaymentMethodItemViewModel>();
        IPaymentMethod _selectedPaymentMethod;
        readonly IOrderRepository _orderRepository;
        bool _isMangoCreditPaymentMode;
        bool _isInstantSelection;
        decimal _mangoCreditBalance;
        decimal _total;
        /// <summary>
        /// Starts empty so HasCreditNotes and the selection sums read zero until
        /// GetVisibleCreditNotes assigns a real list.
        /// </summary>
        ObservableCollection<DocumentItemViewModel> _creditNoteItems = new ObservableCollection<DocumentItemViewModel>();

        #endregion

        #region Constructors

        public SelectPaymentMethodViewModel(IOrderRepository orderRepository)
        {
            _orderRepository = orderRepository;
        }

        #endregion

        #region Properties

        public override string Title => AppResource.SelectPaymentMethod;

        public string CurrencySymbol
        {
            get => _currencySymbol;
            set => SetProperty(ref _currencySymbol, value);
        }

        public string HeaderText
        {
            get => _headerText;
            set => SetProperty(ref _headerText, value);
        }

        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        public ObservableCollection<PaymentMethodItemViewModel> Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }

        public IPaymentMethod SelectedPaymentMethod
        {
            get => _selectedPaymentMethod;
            set => SetProperty(ref _selectedPaymentMethod, value);
        }

        public bool IsMangoCreditPaymentMode
        {
            get => _isMangoCreditPaymentMode;
            set => SetProperty(ref _isMangoCreditPaymentMode, value);
        }

        /// <summary>
        /// AmountToDisplay is derived from Total, so a real change here must raise it as well.
        /// </summary>
        public decimal Total
        {
            get => _total;
            set
            {
                if (SetProperty(ref _total, value))
                {
                    RaisePropertyChanged(nameof(AmountToDisplay));
                }
            }
        }

        /// <summary>
        /// Item rows copy this value once in ToPaymentMethodItemViewModel, so a later change to
        /// Total does not update rows that already exist.
        /// </summary>
        public decimal AmountToDisplay => Total;

        public decimal MangoCreditBalance
        {
            get => _mangoCreditBalance;
            set => SetProperty(ref _mangoCreditBalance, value);
        }

        public bool IsInstantSelection
        {
            get => _isInstantSelection;
            set => SetProperty(ref _isInstantSelection, value);
        }

        /// <summary>
        /// Read from settings on every get, and no change notification is raised for it.
        /// </summary>
        public bool IsPendingPaymentApprovalVisible
        {
            get
            {
                return Settings.CloudSettings.SettingsPayment.ShowPendingApprovalDetails;
            }
        }

        /// <summary>
        /// A new command object is created on every read of the property.
        /// </summary>
        public ICommand SelectItemCommand => new Command<PaymentMethodItemViewModel>((item) => {
            SelectItem(item);
        });

        /// <summary>
        /// Only replacing the whole collection raises these derived members; ticking a single note
        /// goes through CreditNoteItemSelectionChanged instead.
        /// </summary>
        public ObservableCollection<DocumentItemViewModel> CreditNoteItems
        {
            get => _creditNoteItems;
            set
            {
                if (SetProperty(ref _creditNoteItems, value))
                {
                    RaisePropertyChanged(nameof(HasCreditNotes));
                    RaisePropertyChanged(nameof(SelectedCreditNoteItems));
                    RaisePropertyChanged(nameof(SelectedCreditNoteItemsCount));
                    RaisePropertyChanged(nameof(SelectedCreditNoteItemsCountString));
                    RaisePropertyChanged(nameof(CanConfirmCreditNoteSelection));
                    RaisePropertyChanged(nameof(TotalSelectedCreditNoteItemsAmount));
                }
            }
        }

        public bool HasCreditNotes => CreditNoteItems.Count > 0;

        /// <summary>
        /// Each read filters CreditNoteItems again and builds a new collection, so the count and
        /// total below also re-filter on every read.
        /// </summary>
        public ObservableCollection<DocumentItemViewModel> SelectedCreditNoteItems => CreditNoteItems.Where(i => i.IsSelected).ToObservableCollection();

        public int SelectedCreditNoteItemsCount => SelectedCreditNoteItems.Count;

        /// <summary>
        /// Humanizer with ShowQuantityAs.None returns only the pluralised word, so the count is
        /// prepended here; if the resource word were "item", 1 gives "1 item" and 3 gives "3
        /// items".
        /// </summary>
        public string SelectedCreditNoteItemsCountString => $"{SelectedCreditNoteItemsCount} {(AppResource.Item).ToQuantity(SelectedCreditNoteItemsCount, ShowQuantityAs.None)}";

        /// <summary>
        /// Sums the unapplied amounts copied from the orders; for example, ticked notes of 30 and
        /// 12.5 give 42.5.
        /// </summary>
        public decimal TotalSelectedCreditNoteItemsAmount => SelectedCreditNoteItems.Sum(i => i.OutstandingAmount);

        public bool CanConfirmCreditNoteSelection => SelectedCreditNoteItemsCount > 0;

        public ICommand ConfirmCreditNotesSelectionAsyncCommand => new Command(async () => {
            await ConfirmCreditNotesSelectionAsync();
        });

        public ICommand DismissPopupCommand => new Command(() => {
            DismissPopup();
        });

        #endregion

        #region Overridden methods

        public override Task Initialize()
        {
            // Only this line guards against a null parameter; the lines below read
            // InitialParameter directly, so initialization expects it to be set.
            SelectedPaymentMethod = InitialParameter?.PreferredPaymentMethod;
            CurrencySymbol = InitialParameter.CurrencySymbol;
            Total = InitialParameter.Total;
            MangoCreditBalance = InitialParameter.MangoCreditBalance;
            // Delayed mode shows the "payment needed" header, and every other mode shows the
            // amount to be paid.
            HeaderText = InitialParameter.PaymentMode == PaymentMode.Delayed
                ? AppResource.PaymentNeeded
                : AppResource.AmountToBePaid;
            // These flags come from a single mode value, so at most one of them can be true.
            IsMangoCreditPaymentMode = InitialParameter.PaymentMode == PaymentMode.MangoCredit;
            IsInstantSelection = InitialParameter.PaymentMode == PaymentMode.Prompt;

            // The list is built in the background, so Initialize returns at once and the page can
            // show before any options are present.
            RunInBackground(async () =>
            {
                UpdateItems();
                if (InitialParameter.ToAddCreditNotesAsOption)
                {
                    // The cloud fetch only refreshes the cache; GetVisibleCreditNotes then rereads
                    // it so CreditNoteItems reflects newly fetched notes. If the credit-note option
                    // was absent because the cache was empty at first, it is added now.
                    await FetchAndCacheDataFromCloudAsync();
                    if (Items.Any(i => i.IsCreditNotePaymentMethodOption))
                    {
                        GetVisibleCreditNotes();
                    }
                    else
                    {
                        AddCreditNoteAsOption();
                    }
                }
            });

            return Task.CompletedTask;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The credit-note option, if any, is added before the regular methods, which keep the
        /// order given in the parameter.
        /// </summary>
        void UpdateItems()
        {
            AddCreditNoteAsOption();
            ObservableCollection<PaymentMethodItemViewModel> toAdd = (InitialParameter.PossiblePaymentMethods.Select(ToPaymentMethodItemViewModel)).ToObservableCollection();
            Items.AddRange(toAdd);
        }

        /// <summary>
        /// Returns early when the parameter does not request credit notes or none are visible, so
        /// no option and no handler are added. Initialize calls this again only when no credit-note
        /// option exists, so at most one option and one handler are ever added.
        /// </summary>
        void AddCreditNoteAsOption()
        {
            if (InitialParameter.ToAddCreditNotesAsOption == false)
            {
                return;
            }
            GetVisibleCreditNotes();
            if (!HasCreditNotes)
            {
                return;
            }
            Items.Add(new PaymentMethodItemViewModel(Dialog)
            {
                Name = AppResource.CreditNotes,
                IsEnabled = true,
                IsSelected = SelectedPaymentMethod?.Name == CreditNoteString,
                IsCreditNotePaymentMethodOption = true,
            });

            // Registers a handler that refreshes the count text and the total whenever
            // SelectedCreditNoteItemsCount is reported as changed.
            OnChanged(this, () => SelectedCreditNoteItemsCount, () =>
            {
                RaisePropertyChanged(nameof(SelectedCreditNoteItemsCountString));
                RaisePropertyChanged(nameof(TotalSelectedCreditNoteItemsAmount));
            }, false);
        }

        /// <summary>
        /// The session's selected customer is held in a variable named supplier. When it is null,
        /// CreditNoteItems is left untouched.
        /// </summary>
        void GetVisibleCreditNotes()
        {
            var supplier = Session.SelectedCustomer;

            if (supplier == null)
            {
                return;
            }

            var currentUser = Session.CurrentUser;
            var creditNotesOrders = _orderRepository.GetVisibleCreditNotes(CurrentSupplier, currentUser, supplier, AppConfiguration.IsRep)
                                                    .Select(ToCreditNoteItemViewModel)
                                                    .ToList();
            // Assigning a new collection fires the setter's notifications. Because the item view
            // models are rebuilt, any earlier ticks are lost.
            CreditNoteItems = creditNotesOrders.ToObservableCollection();
        }

        /// <summary>
        /// Builds one row for a payment method. Invoice-financing providers also get a default,
        /// minimum and maximum value date derived from the due dates.
        /// </summary>
        PaymentMethodItemViewModel ToPaymentMethodItemViewModel(IPaymentMethod paymentMethod)
        {
            bool isMangoCreditProvider = paymentMethod is IMangoCreditProvider;

            bool isInvoiceFinancingProvider = paymentMethod is IInvoiceFinancingProvider;

            DateTime? valueDate = default;
            DateTime? minValueDate = default;
            DateTime? maxValueDate = default;

            if (isInvoiceFinancingProvider)
            {
                var provider = paymentMethod as IInvoiceFinancingProvider;
                var possibleDueDates = GetInvoiceDueDates(provider);
                valueDate = provider.GetDefaultValueDate(possibleDueDates);
                minValueDate = provider.GetMinValueDate(possibleDueDates);
                maxValueDate = provider.GetMaxValueDate(possibleDueDates);
            }

            // The row is enabled according to the method's own rule for the mode, the paying user
            // and the total. It is preselected when its name matches the preferred method.
            return new PaymentMethodItemViewModel(Dialog)
            {
                Amount = AmountToDisplay,
                CanModifyAmount = paymentMethod.CanModifyAmount(InitialParameter.PaymentMode),
                IsPriority = isMangoCreditProvider,
                IsInvoiceFinancingProvider = isInvoiceFinancingProvider,
                ValueDate = valueDate,
                MinValueDate = minValueDate,
                MaxValueDate = maxValueDate,
                Description = paymentMethod.Description,
                SvgIconPath = paymentMethod.SvgIconPath,
                IsInstantSelection = IsInstantSelection,
                IsEnabled = paymentMethod.IsEnabledFor(InitialParameter.PaymentMode, 
                                                       InitialParameter.PayingUser, 
                                                       InitialParameter.Total),
                Name = paymentMethod.Name,
                PaymentMethod = paymentMethod,
                IsSelected = SelectedPaymentMethod?.Name == paymentMethod.Name
            };
        }

        /// <summary>
        /// If the parameter has no due dates (null or empty), a single date is used: the provider's
        /// next payment date computed from today's date at midnight.
        /// </summary>
        IEnumerable<DateTime> GetInvoiceDueDates(IInvoiceFinancingProvider invoiceFinancingProvider)
        {
            if (InitialParameter.InvoiceDueDates.IsNullOrEmpty())
            {
                IEnumerable<DateTime> dueDates = new List<DateTime>()

                {
                    invoiceFinancingProvider.GetNextPaymentDate(DateTime.Now.Date)
                };

                return dueDates;
            }

            return InitialParameter.InvoiceDueDates;
        }

        /// <summary>
        /// Items whose CanConfirm is false are ignored. Otherwise the view closes with the row's
        /// amount, method and value date, which the user may have edited.
        /// </summary>
        public void SelectItem(PaymentMethodItemViewModel item)
        {
            RunInBackground(async () =>
            {
                if (item.CanConfirm == false)
                {
                    return;
                }

                await Navigation.Close(this, new SelectPaymentMethodResult
                {
                    Amount = item.Amount,
                    PaymentMethod = item.PaymentMethod,
                    ValueDate = item.ValueDate,
                });

            });
        }

        /// <summary>
        /// Whether a note can be ticked depends on the current user having the "knock_off_payments"
        /// permission. The outstanding amount is taken from the order's unapplied amount.
        /// </summary>
        DocumentItemViewModel ToCreditNoteItemViewModel(WpOrder order)
        {
            var documentItem = new DocumentItemViewModel
            {
                CanSelect = Session.CurrentUser.Can("knock_off_payments"),
                CurrencySymbol = order.CurrencySymbol,
                Date = order.GetDocumentDate(),
                DocumentNumber = order.GetCreditNoteNumber(),
                Order = order,
                OutstandingAmount = order.UnappliedAmount,
                IsHaveDocument = true,
            };

            // Each note's IsSelected change is routed to CreditNoteItemSelectionChanged, so the
            // selection-dependent members are refreshed.
            OnChanged(documentItem, () => documentItem.IsSelected, CreditNoteItemSelectionChanged, false);

            return documentItem;
        }

        /// <summary>
        /// Raising SelectedCreditNoteItemsCount here is the change that the handler registered in
        /// AddCreditNoteAsOption watches in order to refresh the count text and total.
        /// </summary>
        void CreditNoteItemSelectionChanged()
        {
            RaisePropertyChanged(() => SelectedCreditNoteItems);
            RaisePropertyChanged(() => SelectedCreditNoteItemsCount);
            RaisePropertyChanged(() => CanConfirmCreditNoteSelection);
        }

        /// <summary>
        /// The result carries the summed outstanding amount and the ticked notes, but no
        /// PaymentMethod.
        /// </summary>
        async Task ConfirmCreditNotesSelectionAsync()
        {
            await Navigation.Close(this, new SelectPaymentMethodResult
            {
                Amount = TotalSelectedCreditNoteItemsAmount,
                SelectedCreditNotes = SelectedCreditNoteItems
            });
        }

        /// <summary>
        /// Uses the parameter's paying user, not the session's selected customer that
        /// GetVisibleCreditNotes reads. A null user skips the fetch.
        /// </summary>
        async Task FetchAndCacheDataFromCloudAsync()
        {
            WpUser supplier = InitialParameter.PayingUser;

            if (supplier == null)
            {
                return;
            }

            try
            {
                await _orderRepository.FetchAndCacheCustomerUnappliedCreditNotesFromCachedApiV4Async(CurrentSupplier, supplier.Id);
            }
            catch (Exception exception) when (exception.IsWebException())
            {
                return;
            }
        }

        /// <summary>
        /// Only hides the popup; ticked credit notes stay selected.
        /// </summary>
        void DismissPopup()
        {
            IsPopupVisible = false;
        }

        #endregion
    }
}
