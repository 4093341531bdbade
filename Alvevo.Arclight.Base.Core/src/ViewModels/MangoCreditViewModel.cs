/*
 * Shows the current user's delayed-payment credit account: available balance, amount on hold,
 * virtual account number, and the user's unpaid loan invoices sorted by due date. Initialize
 * subscribes to order and payment messages, then loads in the background; each reload refreshes
 * the user, fetches outstanding invoices and rebuilds Items from them. Toggling an item's
 * IsSelected re-raises the totals and the pay command. Pay asks the user for a payment method,
 * builds a loan-payment order from the selected invoices, runs the payment flow with optional
 * retries, then places the order. Tapping a row opens that invoice's order detail page.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.MangoCredit;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using Humanizer;
using Syncfusion.ListView.XForms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using ItemTappedEventArgs = Syncfusion.ListView.XForms.ItemTappedEventArgs;
using Resx = Alvevo.Arclight.Base.Core.Resources.AppResource;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class MangoCreditViewModel : BaseViewModel
    {
        #region Private Variables
        // repositories
        private readonly IMangoCreditProviderFactory _mangoCreditProviderFactory;
        private readonly IOrderRepository _orderRepository;
        private readonly IUserRepository _userRepository;
        private readonly IPaymentMethodFactory _paymentMethodFactory;

        // services
        private readonly ITransactionManager _transaction;
        private readonly IPaymentService _paymentService;

        // variables
        private bool _isBusy;
        /// <summary>
        /// Set by UpdatePageInformation. UpdateItems uses it to compute due dates, so it must be
        /// assigned before any items are built.
        /// </summary>
        private IMangoCreditProvider _mangoCreditProvider;
        private decimal _availableBalance;
        private string _virtualAccountNumber;
        private decimal _pendingApprovalAmount;
        private string _currencySymbol;
        /// <summary>
        /// Starts as an empty collection so the computed totals, counts and CanPay can be read
        /// before the first load.
        /// </summary>
        private ObservableCollection<MangoCreditLoanItemViewModel> _items = new ObservableCollection<MangoCreditLoanItemViewModel>();
        #endregion

        #region Constructor
        public MangoCreditViewModel(
            IMangoCreditProviderFactory mangoCreditProviderFactory,
            IOrderRepository orderRepository,
            IUserRepository userRepository,
            IPaymentMethodFactory paymentMethodFactory,
            ITransactionManager transaction,
            IPaymentService paymentService)
        {
            _mangoCreditProviderFactory = mangoCreditProviderFactory;
            _orderRepository = orderRepository;
            _userRepository = userRepository;
            _paymentMethodFactory = paymentMethodFactory;
            _transaction = transaction;
            _paymentService = paymentService;
        }
        #endregion

        #region Properties
        public override string Title => "Mango";

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy == value)
                {
                    return;
                }

                _isBusy = value;
                // PayCommand's CanExecute reads IsBusy. Its getter returns a new Command on every
                // read, so raising this change makes bindings fetch a fresh command whose
                // CanExecute is evaluated again.
                RaisePropertyChanged(() => PayCommand);
                RaisePropertyChanged(() => IsBusy);
            }
        }

        public string MangoCreditProviderLogoPath
        {
            get => MangoCreditProvider?.MangoCreditProviderLogoPath;
        }

        private IMangoCreditProvider MangoCreditProvider
        {
            get => _mangoCreditProvider;
            set
            {
                if (Equals(_mangoCreditProvider, value))
                {
                    return;
                }

                _mangoCreditProvider = value;
                // The logo path is read through the provider, so it is raised whenever the
                // provider changes.
                RaisePropertyChanged(() => MangoCreditProviderLogoPath);
                RaisePropertyChanged(() => MangoCreditProvider);
            }
        }

        public decimal AvailableBalance
        {
            get => _availableBalance;
            set
            {
                if (decimal.Equals(_availableBalance, value))
                {
                    return;
                }

                _availableBalance = value;
                RaisePropertyChanged(() => AvailableBalance);
            }
        }

        public string VirtualAccountNumber
        {
            get => _virtualAccountNumber;
            set
            {
                if (string.Equals(_virtualAccountNumber, value, StringComparison.Ordinal))
                {
                    return;
                }

                _virtualAccountNumber = value;
                // HasVirtualAccountNumber is derived from this value and has no setter of its own,
                // so it is raised here.
                RaisePropertyChanged(() => HasVirtualAccountNumber);
                RaisePropertyChanged(() => VirtualAccountNumber);
            }
        }

        public bool HasVirtualAccountNumber
        {
            get => !string.IsNullOrEmpty(VirtualAccountNumber);
        }

        public decimal PendingApprovalAmount
        {
            get => _pendingApprovalAmount;
            set
            {
                if (decimal.Equals(_pendingApprovalAmount, value))
                {
                    return;
                }

                _pendingApprovalAmount = value;
                RaisePropertyChanged(() => PendingApprovalAmount);
            }
        }

        /// <summary>
        /// True when at least one listed invoice is selected. Together with IsBusy, this gates
        /// PayCommand.
        /// </summary>
        public bool CanPay => Items.Any(i => i.IsSelected);

        public decimal TotalOutstanding
        {
            // Sums every listed invoice, selected or not; for example, invoices of 100.00 and
            // 50.00 give 150.00.
            get => Items.Sum(i => i.OutstandingAmount);
        }

        public decimal TotalAmountToPay
        {
            // Sums only the selected invoices; with the same two invoices and only the 50.00 one
            // selected, this gives 50.00. This is the total passed to payment method selection.
            get => Items.Where(i => i.IsSelected).Sum(i => i.OutstandingAmount);
        }

        public DateTime NextPaymentDue
        {
            // DefaultIfEmpty makes Min return DateTime.MinValue for an empty list instead of
            // throwing.
            get => Items.Select(i => i.DueDate).DefaultIfEmpty().Min();
        }

        public string CurrencySymbol
        {
            get => _currencySymbol;
            set
            {
                if (string.Equals(_currencySymbol, value, StringComparison.Ordinal))
                {
                    return;
                }

                _currencySymbol = value;
                RaisePropertyChanged(() => CurrencySymbol);
            }
        }

        public int TotalItemsCount => Items.Count;

        public int SelectedItemsCount => Items.Count(i => i.IsSelected);

        public ObservableCollection<MangoCreditLoanItemViewModel> Items
        {
            get => _items;
            set
            {
                if (Equals(Items, value))
                {
                    return;
                }

                _items = value;
                // These computed properties do not observe changes inside the collection, only
                // replacement of Items. UpdateItems therefore always assigns a whole new
                // collection, and selection changes are re-raised separately in
                // MonitorChangesToItems.
                RaisePropertyChanged(() => CanPay);
                RaisePropertyChanged(() => PayCommand);
                RaisePropertyChanged(() => TotalOutstanding);
                RaisePropertyChanged(() => TotalAmountToPay);
                RaisePropertyChanged(() => NextPaymentDue);
                RaisePropertyChanged(() => TotalItemsCount);
                RaisePropertyChanged(() => SelectedItemsCount);
                RaisePropertyChanged(() => Items);
            }
        }
        #endregion

        #region Commands
        public ICommand SelectItemCommand
        {
            get => new Command<ItemTappedEventArgs>(item => { SelectItem(item); });
        }

        public ICommand PayCommand
        {
            // The command can run only when no payment is in progress and at least one invoice is
            // selected.
            get => new Command(Pay, () => !IsBusy && CanPay);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns at once; loading continues in the background. The cached session user fills the
        /// page and list first, and ReloadAsync then replaces them with fresh data.
        /// </summary>
        public override Task Initialize()
        {
            // subscribe to events
            SubscribeToEvents();

            // start loading in the background
            RunInBackground(async () =>
            {
                UpdatePageInformation(Session.CurrentUser);
                UpdateItems();
                await ReloadAsync();
            });

            return Task.CompletedTask;
        }

        protected override void SubscribeToEvents()
        {
            // Any placed order or created or updated payment may change balances and invoices, so
            // both messages trigger a full reload.
            MessagingCenter.Subscribe<object, WpOrder>(this, "OrderPlaced", (sender, order) =>
            {
                RunInBackground(async () =>
                {
                    await ReloadAsync();
                });
            });

            MessagingCenter.Subscribe<object, WpOrder>(this, "PaymentCreatedOrUpdated", (sender, order) =>
            {
                RunInBackground(async () =>
                {
                    await ReloadAsync();
                });
            });
        }

        protected override void UnsubscribeFromEvents()
        {
            // These keys must match the ones used in SubscribeToEvents, or the handlers stay
            // registered.
            MessagingCenter.Unsubscribe<object, WpOrder>(this, "OrderPlaced");
            MessagingCenter.Unsubscribe<object, WpOrder>(this, "PaymentCreatedOrUpdated");
        }

        private void UpdatePageInformation(WpUser currentUser)
        {
            // The provider is chosen for the delayed payment mode and the given user. It also
            // supplies due dates in UpdateItems.
            MangoCreditProvider = _mangoCreditProviderFactory.GetMangoCreditProvider(Enums.PaymentMode.Delayed, currentUser);
            CurrencySymbol = Settings.CurrencySymbol;
            AvailableBalance = currentUser.MangoCreditEffectiveAvailableLimit;
            PendingApprovalAmount = currentUser.MangoCreditOnHoldLimit;
            VirtualAccountNumber = currentUser.MangoCreditVirtualAccountNumber;
        }

        private void UpdateItems()
        {
            var user = Session.CurrentUser;
            // Reads orders from the repository. ReloadAsync fetches outstanding loan invoices into
            // it before calling this method, while the first call from Initialize sees whatever
            // the repository held before that fetch.
            var payableDocuments = _orderRepository.GetOrders(CurrentSupplier, true, user.Id);
            var items = new ObservableCollection<MangoCreditLoanItemViewModel>();

            // Only invoices that pass ShouldAppearInList become rows.
            foreach (var o in payableDocuments.Where(o => ShouldAppearInList(o)))
            {
                // The due date is computed by the provider from the order's creation date.
                var item = new MangoCreditLoanItemViewModel()
                {
                    DocumentNumber = o.InvoiceId,
                    DueDate = MangoCreditProvider.GetNextPaymentDate(o.CreatedAt),
                    OutstandingAmount = o.Outstanding,
                    CurrencySymbol = CurrencySymbol,
                    Order = o
                };

                items.Add(item);
            }

            // Sorts by due date with the earliest first, then replaces Items so the dependent
            // totals are re-raised.
            items = items.OrderBy(o => o.DueDate).ToObservableCollection();
            Items = items;

            // Each rebuild creates new item instances, so selection watchers must be attached to
            // the new items.
            MonitorChangesToItems();
        }

        private void MonitorChangesToItems()
        {
            foreach (var item in Items)
            {
                // When a row's selection changes, the values that depend on the selection are
                // re-raised, including the command so its CanExecute is re-evaluated.
                OnChanged(item, () => item.IsSelected, () =>
                {
                    RaisePropertyChanged(() => PayCommand);
                    RaisePropertyChanged(() => CanPay);
                    RaisePropertyChanged(() => SelectedItemsCount);
                    RaisePropertyChanged(() => TotalAmountToPay);
                });
            }
        }

        private void Pay()
        {
            RunInBackground(async () =>
            {
                // This is a deferred query, so it is evaluated again each time it is enumerated
                // below and reflects the selection at that moment.
                var mangoCreditDocumentsToPay = Items.Where(i => i.IsSelected);
                var possiblePaymentMethods = _paymentService.GetPaymentMethods(Enums.PaymentMode.MangoCredit, Session.CurrentUser);
                var payingUser = Session.CurrentUser;
                var invoiceDueDates = mangoCreditDocumentsToPay.Select(d => d.DueDate);

                await EnsureSingleNavigationAsync(async () =>
                {
                    var result = await Navigation.Navigate<SelectPaymentMethodViewModel, SelectPaymentMethodParameter, SelectPaymentMethodResult>(new SelectPaymentMethodParameter
                    {
                        CurrencySymbol = CurrencySymbol,
                        PossiblePaymentMethods = possiblePaymentMethods,
                        PreferredPaymentMethod = possiblePaymentMethods.First(),
                        Total = TotalAmountToPay,
                        MangoCreditBalance = AvailableBalance,
                        PaymentMode = Enums.PaymentMode.MangoCredit,
                        InvoiceDueDates = invoiceDueDates,
                        PayingUser = payingUser
                    });

                    // A null result means no payment method was chosen, so nothing is paid and the
                    // selection is kept.
                    if (result == null)
                    {
                        return;
                    }

                    // Both lists come from the same query in the same order, so position i of each
                    // refers to the same invoice. For example, invoices A at 120.00 and B at 80.00
                    // give ["A","B"], [120.00, 80.00] and a payment amount of 200.00.
                    var knockedOffDocumentNumbers = mangoCreditDocumentsToPay.Select(i => i.DocumentNumber).ToList();
                    var knockedOffDocumentAmounts = mangoCreditDocumentsToPay.Select(i => i.OutstandingAmount).ToList();
                    // The order total is the sum of the knocked-off amounts, so it always matches
                    // the invoices listed on the order.
                    var committedOrder = GetLoanPaymentOrder(knockedOffDocumentAmounts.Sum(), payingUser, result.PaymentMethod, knockedOffDocumentNumbers, knockedOffDocumentAmounts);

                    // execute payment flow
                    var paymentFlowResult = await ExecutePaymentFlowAsync(committedOrder, result.PaymentMethod);

                    // The flow result carries an amended order, and only that order is placed.
                    // When the flow fails, or the user declines a retry, nothing is placed.
                    if (paymentFlowResult.IsSuccessful)
                    {
                        var amendedOrder = paymentFlowResult.Value;
                        var placeOrderResult = await _transaction.PlaceOrderAsync(amendedOrder);

                        if (placeOrderResult.IsSuccessful)
                        {
                            // Clearing the selection triggers the item watchers, which update the
                            // totals and disable PayCommand.
                            Items.ForEach(i => i.IsSelected = false);
                            await Dialog.AlertAsync(Resx.PaymentCompleteAndAwaitingForReview, Resx.PaymentComplete);
                        }
                        else
                        {
                            // Placement failed after a successful payment flow; the exception
                            // message is appended to the failure text.
                            await Dialog.AlertAsync($"{Resx.PaymentFailed.Transform(To.SentenceCase)}.\n\n{placeOrderResult.Exception.Message}", Resx.PaymentFailed);
                        }
                    }
                    else
                    {
                        await Dialog.AlertAsync($"{Resx.PaymentFailed.Transform(To.SentenceCase)}.\n\n{paymentFlowResult.Exception.Message}", Resx.PaymentFailed);
                    }
                });
            });
        }

        /// <summary>
        /// Builds the order that records a loan payment. The status slug marks it for approval, the
        /// knocked-off lists name the invoices it settles, and a single fee line carries the full
        /// amount as the order total.
        /// </summary>
        private WpOrder GetLoanPaymentOrder(decimal paymentAmount, WpUser payingUser, IPaymentMethod paymentMethod, List<string> knockedOffDocumentNumbers, List<decimal> knockedOffDocumentAmounts)
        {
            return new WpOrder
            {
                CustomFields = new Dictionary<string, string>(), // cannot save as null, save as empty collection
                CreatedBy = WpOrder.GetCreatedByString(payingUser),
                User = payingUser,
                UserId = payingUser.Id,
                PaymentMethodName = AppResourceUtil.TranslateToAmericanEnglishIfPossible(paymentMethod.Name),
                PaymentMethodSlug = paymentMethod.Slug,
                PaymentAmount = paymentAmount,
                StatusSlug = "loan-payment-to-approve",
                KnockedOffInvoiceIds = knockedOffDocumentNumbers,
                KnockedOffInvoiceAmounts = knockedOffDocumentAmounts,
                FeeLines = new List<WpFeeLine>
                {
                    new WpFeeLine
                    {
                        Title = "Payment Amount",
                        Total = paymentAmount
                    }
                }
            };
        }

        /// <summary>
        /// Keeps running the payment flow while it fails and the user confirms a retry. Success
        /// returns at once; a declined retry returns the last failed result, and Pay reports it to
        /// the user.
        /// </summary>
        private async Task<TransactionResult<WpOrder>> ExecutePaymentFlowAsync(WpOrder committedOrder, IPaymentMethod paymentMethod)
        {
            TransactionResult<WpOrder> result;
            bool isRetry;

            do
            {
                result = await _transaction.ExecutePaymentFlowAsync(committedOrder, paymentMethod);
                // The confirm dialog is shown only on failure, with the exception message added to
                // the retry prompt.
                isRetry = result.IsSuccessful ? false : await Dialog.ConfirmAsync(message: $"{Resx.RetryPaymentConfirmationMessage}\n\n{result.Exception.Message}", title: Resx.PaymentFailed);
            } while (isRetry);

            return result;
        }

        private static bool ShouldAppearInList(WpOrder order)
        {
            // Keeps only orders with the loan-invoice status and a positive outstanding amount;
            // for example, an invoice with 0.00 outstanding is left out.
            return order.StatusSlug == "loan-invoice" &&
                order.Outstanding > 0.00M;
        }

        /// <summary>
        /// The order of steps matters: the user is refreshed before the page fields are read from
        /// it, and invoices are fetched into the repository before UpdateItems reads them.
        /// </summary>
        public override async Task ReloadAsync()
        {
            await UpdateCurrentUserAsync();
            UpdatePageInformation(Session.CurrentUser);
            await _orderRepository.FetchAndCacheUserOutstandingLoanInvoicesAsync(CurrentSupplier, Session.CurrentUser.Id);
            UpdateItems();
        }

        private async Task UpdateCurrentUserAsync()
        {
            // always fetch latest user: overwrites data cached from login, cannot rely on expiry
            await _userRepository.FetchAndCacheUserAsync(Session.Supplier, Session.CurrentUser.Id);
            // The user is read back from the repository after the fetch and stored in the session,
            // so later reads of Session.CurrentUser see the fresh limits.
            var freshCurrentUser = _userRepository.GetUser(Session.Supplier, Session.CurrentUser.Id);
            Session.SetCurrentUser(freshCurrentUser); // save it in session
        }

        private void SelectItem(ItemTappedEventArgs item)
        {
            RunInBackground(async () =>
            {
                // The tapped row's data is expected to be a loan item; its Order is passed to the
                // detail page.
                var loanItem = item.ItemData as MangoCreditLoanItemViewModel;

                await EnsureSingleNavigationAsync(async () =>
                {
                    var parameters = new OrderParameter(loanItem.Order);
                    await Navigation.GoToOrderDetailPageAsync(parameters);
                });
            });
        }
        #endregion
    }
}
