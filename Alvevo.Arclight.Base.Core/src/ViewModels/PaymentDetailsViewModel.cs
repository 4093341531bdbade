/*
 * Backs a payment details screen for one payment order. It shows the invoices being settled
 * (paying-for items) and the credit notes and new payment used (paying-with items), and lets the
 * user confirm, approve, reject, print, open the PDF or share a payment link. Initialize builds
 * both item lists from the order's parallel knocked-off id and amount lists, then fills them in
 * from the local order repository or the API. Confirm and the approve/reject paths clone the
 * order, place it through the transaction manager and pass each result to
 * HandleTransactionResultAsync, which refreshes cached invoices, broadcasts MessagingCenter
 * messages and navigates away. What is shown depends on the Mode from the navigation parameter,
 * cloud settings and the current user's capabilities, while IsBusy and IsProcessingPayment gate
 * commands and back navigation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.MangoCredit;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.Razer;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Models.WordPress.Containers;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.SharedLibrary.ExtensionMethods;
using DynamicData;
using Humanizer;
using MvvmCross.ViewModels;
using Plugin.Media.Abstractions;
using Stormlion.PhotoBrowser;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;

namespace Alvevo.Arclight.Base.Core.ViewModels;

/// <summary>
/// Reads nearly everything from InitialParameter: Mode, PaymentOrder, platform fee,
/// proof-of-payment file and sender. The parameter must therefore be set before any bound property
/// is read.
/// </summary>
public class PaymentDetailsViewModel : BaseViewModel<PaymentDetailsParameter>
{
    /// <summary>
    /// Attaches the proof-of-payment image addon to a confirmed payment and reads that addon's URL
    /// back for display.
    /// </summary>
    private readonly ICheckoutAddonService _checkoutAddonService;

    private readonly IOrderRepository _orderRepository;
    private readonly IPaymentMethodFactory _paymentMethodFactory;
    /// <summary>
    /// Places orders online or inserts them offline. Every result it returns here goes through
    /// HandleTransactionResultAsync.
    /// </summary>
    private readonly ITransactionManager _transaction;
    private readonly IPrintingService _printing;
    private readonly IPdfExecutor _pdfExecutor;
    private readonly IInvoicePaymentService _invoicePayment;
    private readonly ISharingService _sharing;
    /// <summary>
    /// Resolves the payment method for an order and generates shareable payment links.
    /// </summary>
    private readonly IPaymentService _payment;
    /// <summary>
    /// Supplies the display status name for a slug once a DuitNowPaymentMethod payment has been
    /// committed.
    /// </summary>
    private readonly IOrderIntegrityService _orderIntegrity;

    /// <summary>
    /// CanReject is computed from this field, so the setter raises change notifications for both
    /// properties.
    /// </summary>
    private bool _canApprove;
    private string _currencySymbol;
    private bool _isBusy;
    private string _info;
    /// <summary>
    /// True only while Confirm's background work runs. It stops a second submission and makes
    /// OnBack swallow the back action.
    /// </summary>
    private bool _isProcessingPayment;
    /// <summary>
    /// Both item collections start empty so Print, Confirm and the knockoff code can enumerate them
    /// before Initialize's background work finishes.
    /// </summary>
    private ObservableCollection<DocumentItemViewModel> _payingForDocumentItems = new();
    private ObservableCollection<DocumentItemViewModel> _payingWithDocumentItems = new();
    private string _payingForDocumentItemsCountText;
    private string _payingWithDocumentItemsCountText;
    private string _remark;
    /// <summary>
    /// Compared with _totalPayment in Confirm before a pro-forma invoice payment is allowed.
    /// </summary>
    private decimal _totalKnockedOff;
    private decimal _totalPayment;
    private bool _showPaymentLink;
    private bool _showFinancingConfirm;
    /// <summary>
    /// Set by Confirm when a pro-forma payment does not settle exactly. Cleared by
    /// DismissInvalidPaymentAmountPopup.
    /// </summary>
    private bool _shouldShowInvalidPaymentAmountPopup;


    public PaymentDetailsViewModel(
        ICheckoutAddonService checkoutAddonService,
        IOrderRepository orderRepository,
        IPaymentMethodFactory paymentMethodFactory,
        ITransactionManager transaction,
        IPrintingService printing,
        IPdfExecutor pdfExecutor,
        IInvoicePaymentService invoicePayment,
        ISharingService sharing,
        IPaymentService payment,
        IOrderIntegrityService orderIntegrity)
    {
        _checkoutAddonService = checkoutAddonService;
        _orderRepository = orderRepository;
        _paymentMethodFactory = paymentMethodFactory;
        _transaction = transaction;
        _printing = printing;
        _pdfExecutor = pdfExecutor;
        _invoicePayment = invoicePayment;
        _sharing = sharing;
        _payment = payment;
        _orderIntegrity = orderIntegrity;
    }

    public bool CanApprove
    {
        get => _canApprove;
        set
        {
            if (_canApprove == value)
            {
                return;
            }

            _canApprove = value;

            // Raised first because the view binds CanReject separately, and it would otherwise
            // keep its old value.
            RaisePropertyChanged(nameof(CanReject));
            RaisePropertyChanged(nameof(CanApprove));
        }
    }

    /// <summary>
    /// These mode-derived flags raise no change notifications because Mode comes from the initial
    /// parameter and does not change for the page's lifetime.
    /// </summary>
    public bool CanConfirm => Mode == Mode.Confirmation;
    public bool CanEditRemark => Mode == Mode.Confirmation;
    public bool CanPrint => Mode != Mode.Confirmation && UserHaveCapabilityViewPDF;
    /// <summary>
    /// The PDF action also needs the order to carry a PDF URL, which DisplayPdfFileAsync passes to
    /// the PDF executor.
    /// </summary>
    public bool CanDisplayPdf => Mode != Mode.Confirmation && PaymentOrder.HasPdfUrl && UserHaveCapabilityViewPDF;
    public bool CanReject => CanApprove;
    public bool HasMenu => Mode != Mode.Confirmation && UserHaveCapabilityViewPDF;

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
            RaisePropertyChanged(nameof(CurrencySymbol));
        }
    }

    public string DocumentNumber => PaymentOrder.GetPaymentNumber();

    public string ExternalDocumentNumber => PaymentOrder.ExternalDocumentNumber;

    /// <summary>
    /// Each command getter builds a new Command whose canExecute reads IsBusy. Raising change
    /// notifications for the command names makes bindings fetch fresh instances that reflect the
    /// new value.
    /// </summary>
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

            // Only commands created with a !IsBusy predicate are listed. Print, PDF and dismiss
            // commands stay enabled while busy.
            RaisePropertyChanged(nameof(ApproveCommand));
            RaisePropertyChanged(nameof(ConfirmCommand));
            RaisePropertyChanged(nameof(RejectCommand));
            RaisePropertyChanged(nameof(GeneratePaymentLinkCommand));
            RaisePropertyChanged(nameof(FinancingConfirmCommand));
            RaisePropertyChanged(nameof(ShareLockPaymentLinkCommand));
            RaisePropertyChanged(nameof(ShareEditablePaymentLinkCommand));
            RaisePropertyChanged(nameof(IsBusy));
        }
    }

    public string Info
    {
        get => _info;
        set
        {
            if (string.Equals(_info, value, StringComparison.Ordinal))
            {
                return;
            }

            _info = value;
            RaisePropertyChanged(nameof(Info));
        }
    }

    /// <summary>
    /// ConfirmCommand's predicate checks only IsBusy, so re-entry during processing is blocked
    /// inside Confirm itself rather than by the command.
    /// </summary>
    public bool IsProcessingPayment
    {
        get => _isProcessingPayment;
        set
        {
            if (_isProcessingPayment == value)
            {
                return;
            }

            _isProcessingPayment = value;
            RaisePropertyChanged(nameof(ConfirmCommand));
            RaisePropertyChanged(nameof(IsProcessingPayment));
        }
    }

    public Mode Mode => InitialParameter.Mode;

    /// <summary>
    /// True when either knocked-off id list is non-null and non-empty. A payment that settles no
    /// invoice or credit note gets no lock link.
    /// </summary>
    public bool IsLockPaymentLinkVisible =>
        (PaymentOrder.KnockedOffInvoiceIds is { } && PaymentOrder.KnockedOffInvoiceIds.Any()) ||
        (PaymentOrder.KnockedOffCreditNoteIds is { } && PaymentOrder.KnockedOffCreditNoteIds.Any());

    public ObservableCollection<DocumentItemViewModel> PayingForDocumentItems
    {
        get => _payingForDocumentItems;
        set
        {
            // Compares by reference, so assigning a new collection with the same items still
            // notifies. Changes inside the collection raise nothing here.
            if (Equals(PayingForDocumentItems, value))
            {
                return;
            }

            _payingForDocumentItems = value;

            RaisePropertyChanged(nameof(ConfirmCommand));
            RaisePropertyChanged(nameof(PayingForDocumentItems));
        }
    }

    public string PayingForDocumentItemsCountText
    {
        get => _payingForDocumentItemsCountText;
        set
        {
            if (string.Equals(_payingForDocumentItemsCountText, value, StringComparison.Ordinal))
            {
                return;
            }

            _payingForDocumentItemsCountText = value;
            RaisePropertyChanged(nameof(PayingForDocumentItemsCountText));
        }
    }

    public ObservableCollection<DocumentItemViewModel> PayingWithDocumentItems
    {
        get => _payingWithDocumentItems;
        set
        {
            if (Equals(PayingWithDocumentItems, value))
            {
                return;
            }

            _payingWithDocumentItems = value;

            RaisePropertyChanged(nameof(PayingWithDocumentItems));
        }
    }

    public string PayingWithDocumentItemsCountText
    {
        get => _payingWithDocumentItemsCountText;
        set
        {
            if (string.Equals(_payingWithDocumentItemsCountText, value, StringComparison.Ordinal))
            {
                return;
            }

            _payingWithDocumentItemsCountText = value;
            RaisePropertyChanged(nameof(PayingWithDocumentItemsCountText));
        }
    }

    /// <summary>
    /// Points at the order held by the parameter. The write paths call Clone and change the result,
    /// so the displayed order's remark, id and status stay as loaded.
    /// </summary>
    private WpOrder PaymentOrder => InitialParameter.PaymentOrder;

    /// <summary>
    /// False when no payment method can be resolved for the order.
    /// </summary>
    public bool IsApprovalRequired => GetPaymentMethod(PaymentOrder)?.IsApprovalRequired() ?? false;

    public bool IsPendingPaymentApprovalVisible => Settings.CloudSettings.SettingsPayment.ShowPendingApprovalDetails;

    /// <summary>
    /// Null when the caller passed no fee. TotalPayment then adds zero.
    /// </summary>
    public decimal? PlatformFeeAmount => InitialParameter.PlatformFeeAmount;

    public bool HasPlatformFee => PlatformFeeAmount != null;

    public string Remark
    {
        get => _remark;
        set
        {
            if (string.Equals(_remark, value, StringComparison.Ordinal))
            {
                return;
            }

            _remark = value;
            RaisePropertyChanged(nameof(Remark));
        }
    }

    /// <summary>
    /// Builds a new item view model on every read from the order's user.
    /// </summary>
    public SelectedUserItemViewModel SelectedUser =>
        SelectedUserItemViewModel.FromWpUser(this, PaymentOrder.User);

    public bool ShouldShowDocumentNumber => Mode == Mode.DefaultView && !string.IsNullOrWhiteSpace(DocumentNumber);

    public bool ShouldShowExternalDocumentNumber =>
        Mode == Mode.DefaultView && PaymentOrder.HasExternalDocumentNumber;

    public bool ShouldShowStatus => Mode == Mode.DefaultView;

    /// <summary>
    /// In DefaultView any non-blank receipt number is shown. In other modes the app document number
    /// generation setting must also be on.
    /// </summary>
    public bool ShouldShowTemporaryReceiptNumber =>
        Mode == Mode.DefaultView
            ? !string.IsNullOrWhiteSpace(TemporaryReceiptNumber)
            : !string.IsNullOrWhiteSpace(TemporaryReceiptNumber) &&
              Settings.CloudSettings.SettingsPayment.EnableAppDocumentNumberGeneration;

    /// <summary>
    /// Timestamps appear only in the default and payment views, and only when the formatted string
    /// is not blank.
    /// </summary>
    public bool ShouldShowCreatedAt =>
        !string.IsNullOrWhiteSpace(CreatedAt) && (Mode == Mode.DefaultView || Mode == Mode.PaymentView);

    public bool ShouldShowUpdatedAt =>
        !string.IsNullOrWhiteSpace(UpdatedAt) && (Mode == Mode.DefaultView || Mode == Mode.PaymentView);

    public string CreatedAt => InitialParameter.PaymentOrder.GetCreatedAtDateTimeString();

    public string UpdatedAt => InitialParameter.PaymentOrder.GetUpdatedAtDateTimeString();

    public string Status => PaymentOrder.Status;

    public string StatusSlug => PaymentOrder.StatusSlug;

    /// <summary>
    /// Only InitialParameter is null-checked. A null PaymentOrder would still throw.
    /// </summary>
    public string TemporaryReceiptNumber => InitialParameter?.PaymentOrder.TemporaryReceiptNumber;

    /// <summary>
    /// Holds the sum of the invoice knocked-off amounts set by InitializeDocumentItems. Credit note
    /// amounts are not included.
    /// </summary>
    public decimal TotalKnockedOff
    {
        get => _totalKnockedOff;
        set
        {
            if (_totalKnockedOff.Equals(value))
            {
                return;
            }

            _totalKnockedOff = value;

            RaisePropertyChanged(nameof(ConfirmCommand));
            RaisePropertyChanged(nameof(TotalKnockedOff));
        }
    }

    /// <summary>
    /// Holds the payment amount plus any platform fee. For example, 500 with a fee of 5 gives 505.
    /// </summary>
    public decimal TotalPayment
    {
        get => _totalPayment;
        set
        {
            if (_totalPayment.Equals(value))
            {
                return;
            }

            _totalPayment = value;

            RaisePropertyChanged(nameof(ConfirmCommand));
            RaisePropertyChanged(nameof(TotalPayment));
        }
    }

    public override string Title
    {
        get
        {
            // Confirmation and payment-link modes share one title. Other modes show either the
            // pending label or the payment id.
            if (Mode is Mode.Confirmation or Mode.GeneratePaymentLink)
            {
                return AppResource.PaymentConfirmation;
            }

            return InitialParameter.IsPendingOrder
                ? AppResource.PendingPayment
                : $"{AppResource.Payment} #{PaymentOrder.Id}";
        }
    }

    public bool ShowPaymentLink
    {
        get => _showPaymentLink;
        set
        {
            if (_showPaymentLink == value)
            {
                return;
            }

            _showPaymentLink = value;
            RaisePropertyChanged(nameof(ShowPaymentLink));
        }
    }

    public bool ShowFinancingConfirm
    {
        get => _showFinancingConfirm;
        set
        {
            if (_showFinancingConfirm == value)
            {
                return;
            }

            _showFinancingConfirm = value;
            RaisePropertyChanged(nameof(ShowFinancingConfirm));
        }
    }

    public bool IsGeneratePaymentLinkMode => Mode == Mode.GeneratePaymentLink;

    public bool ShouldShowInvalidPaymentAmountPopup
    {
        get => _shouldShowInvalidPaymentAmountPopup;
        set
        {
            if (_shouldShowInvalidPaymentAmountPopup == value)
            {
                return;
            }

            _shouldShowInvalidPaymentAmountPopup = value;
            RaisePropertyChanged(nameof(ShouldShowInvalidPaymentAmountPopup));
        }
    }

    /// <summary>
    /// When true, payments and status changes are stored locally through OfflineInsertOrderAsync.
    /// HandleTransactionResultAsync then treats success as a pending order, not an online one.
    /// </summary>
    public bool ShouldDelayedUploadDocuments => Settings.CloudSettings.SettingsCart.EnableDelayedUploadDocuments &&
                                                !Session.IsOfflineMode;

    public bool UserHaveCapabilityViewPrice
    {
        get
        {
            // Skips the capability check when prices are not hidden by default and the supplier is
            // not on Cloud2. Otherwise the current user needs the named capability.
            if (!Settings.CloudSettings.Users.HidePricesByDefault && !CurrentSupplier.IsOnCloud2)
            {
                return true;
            }

            return Session.CurrentUser.Can("read_document_prices");
        }
    }

    /// <summary>
    /// Uses the same rule as the price capability but checks the PDF capability. It gates CanPrint,
    /// CanDisplayPdf and HasMenu.
    /// </summary>
    public bool UserHaveCapabilityViewPDF
    {
        get
        {
            if (!Settings.CloudSettings.Users.HidePricesByDefault && !CurrentSupplier.IsOnCloud2)
            {
                return true;
            }

            return Session.CurrentUser.Can("read_document_pdfs");
        }
    }

    #region Commands

    /// <summary>
    /// Each read returns a new Command. This is why IsBusy raises change notifications for these
    /// property names instead of keeping one instance and re-evaluating it.
    /// </summary>
    public ICommand ApproveCommand =>
        new Command(Approve, () => !IsBusy);

    public ICommand ConfirmCommand =>
        new Command(Confirm, () => !IsBusy);

    /// <summary>
    /// Print and PDF commands have no canExecute predicate, so they stay usable while other work is
    /// busy.
    /// </summary>
    public ICommand PrintCommand =>
        new Command(() => { Print(); });

    public ICommand PdfCommand =>
        new Command(async () => { await DisplayPdfFileAsync(); });

    public ICommand RejectCommand =>
        new Command(Reject, () => !IsBusy);

    public ICommand GeneratePaymentLinkCommand =>
        new Command(GeneratePaymentLink, () => !IsBusy);

    public ICommand FinancingConfirmCommand =>
        new Command(FinancingConfirm, () => !IsBusy);

    public ICommand ShareLockPaymentLinkCommand =>
        new Command(ShareLockPaymentLink, () => !IsBusy);

    public ICommand ShareEditablePaymentLinkCommand =>
        new Command(ShareEditablePaymentLink, () => !IsBusy);

    public ICommand DismissInvalidPaymentAmountPopup =>
        new Command(() => { ShouldShowInvalidPaymentAmountPopup = false; });

    #endregion

    private void Confirm()
    {
        // Drops the tap if an earlier confirmation is still in flight. Without this check a double
        // tap could place two payments.
        if (IsProcessingPayment)
        {
            return;
        }

        // note: check if payment is properly settled and
        // that user has no option to override or leave any amounts unsettled
        var isPayingForProFormaInvoice =
            (PaymentOrder.KnockedOffInvoiceStatusSlug ?? "").Contains("proforma-invoice");
        // True when any paying-for invoice still has an outstanding amount after this payment.
        var hasUnsettledItems = PayingForDocumentItems.Any(i => !i.IsNotOutstanding);

        // The exact-settlement rule applies only when the knocked-off invoice status slug contains
        // "proforma-invoice". A null slug counts as empty, so other payments skip it. Because
        // TotalPayment includes the platform fee, knocked off 500 against a payment of 500 plus
        // fee 5 gives 505 and opens the popup.
        if (isPayingForProFormaInvoice)
        {
            if (hasUnsettledItems || TotalKnockedOff != TotalPayment)
            {
                ShouldShowInvalidPaymentAmountPopup = true;

                return;
            }
        }

        RunInBackground(async () =>
        {
            try
            {
                // Set inside the background work and reset in finally, so every exit path
                // re-enables confirmation.
                IsProcessingPayment = true;

                // Remark, addon and id changes below go to the clone. The displayed PaymentOrder
                // is left as loaded.
                var paymentOrder = PaymentOrder.Clone();
                paymentOrder.PaymentRemark = Remark;

                var proofOfPaymentImageFile = InitialParameter.ProofOfPaymentImageFile;
                if (proofOfPaymentImageFile is { })
                {
                    // The image path is stored as an addon on the clone before any payment flow
                    // runs, so the provider and the placed order both carry it.
                    _checkoutAddonService.SetPaymentProofImageAddon(paymentOrder, proofOfPaymentImageFile.Path);
                }

                var paymentMethod = GetPaymentMethod(paymentOrder);

                // Provider flow for IMangoCreditProvider methods. On success, one order is placed
                // per paying-for item from a clone of that item's invoice order, stamped with the
                // method name, slug and the user's available credit limit. Items whose Order was
                // never loaded are skipped.
                if (paymentMethod is IMangoCreditProvider mangoCreditProvider)
                {
                    var result = await mangoCreditProvider.ExecutePaymentFlowAsync(paymentOrder);

                    if (result.IsSuccessful)
                    {
                        foreach (var item in PayingForDocumentItems)
                        {
                            paymentOrder.Id = 0;
                            var clonedPaymentOrder = item.Order?.Clone();

                            if (clonedPaymentOrder is { })
                            {
                                clonedPaymentOrder.PaymentMethodName = mangoCreditProvider.Name.TranslateToAmericanEnglishIfPossible();
                                clonedPaymentOrder.PaymentMethodSlug = mangoCreditProvider.Slug;
                                clonedPaymentOrder.MangoCreditLimitAvailable = Session.CurrentUser.MangoCreditAvailableLimit;

                                // The payment value date is copied only when the method is also an
                                // invoice financing provider.
                                if (paymentMethod is IInvoiceFinancingProvider)
                                {
                                    clonedPaymentOrder.PaymentValueDate = paymentOrder.PaymentValueDate;
                                }

                                await _transaction.PlaceOrderAsync(clonedPaymentOrder);
                            }
                        }
                    }

                    // When the method is also UobPaymentMethod, the payment clone itself is placed
                    // and that result is reported. Otherwise the provider's own result is reported
                    // with the awaiting-review message, so a failed or cancelled flow still
                    // reaches the failure handling.
                    if (result.IsSuccessful && paymentMethod is UobPaymentMethod)
                    {
                        var resultWithValue = await _transaction.PlaceOrderAsync(paymentOrder);

                        var successfulMessage =
                            string.Format(AppResource.PaymentSuccessfullyCreatedMessage, resultWithValue.Value?.Id);

                        await HandleTransactionResultAsync(resultWithValue, paymentOrder, successfulMessage,
                            AppResource.PaymentCreated);
                    }
                    else
                    {
                        var successfulMessage =
                            string.Format(AppResource.PaymentCompleteAndAwaitingForReview);

                        await HandleTransactionResultAsync(result, paymentOrder, successfulMessage,
                            AppResource.PaymentCreated);
                    }

                    // Returns so the generic placement at the end of Confirm does not place the
                    // payment a second time.
                    return;
                }

                // Runs the provider flow first. The payment is placed as a new order (Id zeroed)
                // only after the flow succeeds. On failure the provider result is handled, so a
                // cancellation returns quietly and failures raise an alert.
                if (paymentMethod is BaseRazerPaymentMethod)
                {
                    var result = await paymentMethod.ExecutePaymentFlowAsync(paymentOrder);
                    var successfulMessage = string.Empty;

                    if (result.IsSuccessful)
                    {
                        paymentOrder.Id = 0;
                        var resultWithValue = await _transaction.PlaceOrderAsync(paymentOrder);
                        successfulMessage =
                            string.Format(AppResource.PaymentSuccessfullyCreatedMessage, resultWithValue.Value?.Id);

                        await HandleTransactionResultAsync(resultWithValue, paymentOrder, successfulMessage,
                            AppResource.PaymentCreated);
                    }
                    else
                    {
                        successfulMessage =
                            string.Format(AppResource.PaymentSuccessfullyCreatedMessage, result.Value?.Id);

                        await HandleTransactionResultAsync(result, paymentOrder, successfulMessage,
                            AppResource.PaymentCreated);
                    }

                    return;
                }

                // Reverses the order of the other branches. The payment is placed first with
                // status slug "payment-on-going" and a blank status name. The payment flow then
                // runs on the order returned by that placement.
                if (paymentMethod is DuitNowPaymentMethod)
                {
                    paymentOrder.Id = 0;
                    paymentOrder.StatusSlug = "payment-on-going";
                    paymentOrder.Status = string.Empty;

                    var resultWithValue = await _transaction.PlaceOrderAsync(paymentOrder, false);

                    if (resultWithValue.IsSuccessful)
                    {
                        var committedPaymentOrder = resultWithValue.Value;
                        var result = await paymentMethod.ExecutePaymentFlowAsync(committedPaymentOrder);
                        var successfulMessage =
                            string.Format(AppResource.PaymentSuccessfullyCreatedMessage, result.Value?.Id);

                        // Reports the payment flow's result but passes the placed order as the
                        // original, so the offline branch would knock off against that order.
                        await HandleTransactionResultAsync(result, committedPaymentOrder, successfulMessage,
                            AppResource.PaymentCreated);
                    }
                    else
                    {
                        var successfulMessage =
                            string.Format(AppResource.PaymentSuccessfullyCreatedMessage, resultWithValue.Value?.Id);

                        await HandleTransactionResultAsync(resultWithValue, paymentOrder, successfulMessage,
                            AppResource.PaymentCreated);
                    }

                    return;
                }

                // Any other method is placed as a new order. In delayed-upload mode it is only
                // inserted locally.
                paymentOrder.Id = 0;

                var result2 = ShouldDelayedUploadDocuments
                    ? await _transaction.OfflineInsertOrderAsync(paymentOrder, false)
                    : await _transaction.PlaceOrderAsync(paymentOrder);

                var successfulMessage2 =
                    string.Format(AppResource.PaymentSuccessfullyCreatedMessage, result2.Value?.Id);

                await HandleTransactionResultAsync(result2, paymentOrder, successfulMessage2,
                    AppResource.PaymentCreated);
            }
            catch (Exception e)
            {
                // Shows the exception message, then rethrows to RunInBackground. The finally block
                // still clears IsProcessingPayment so the user can try again.
                await Dialog.AlertAsync(AppResource.SomethingWentWrong + "\n\n" + e.Message);
                throw;
            }
            finally
            {
                IsProcessingPayment = false;
            }
        }, true);
    }

    /// <summary>
    /// Checks outcomes in this order: cancelled (silent, false), online success, internet failure
    /// or delayed-upload success, generic failure, then insufficient amount. Any other result
    /// returns true. Branches that leave the page return whatever Navigation.Close returns.
    /// </summary>
    private async Task<bool> HandleTransactionResultAsync(TransactionResult<WpOrder> result, WpOrder originalOrder,
        string successfulMessage, string successfulTitle = null)
    {
        if (result.IsCancelled)
        {
            return false;
        }

        if (result.IsSuccessful && !ShouldDelayedUploadDocuments)
        {
            // note: fetching outstanding invoice amount of knocked off invoices from API
            // so that the outstanding of payment being knocked off can be updated
            var invoiceIds = PayingForDocumentItems
                .Concat(PayingWithDocumentItems.Where(i => !i.IsNewPayment))
                .Where(i => i.Order != null)
                .Select(i => i.Order.Id)
                .ToList();

            await _orderRepository.FetchAndCacheOrders(Session.Supplier, invoiceIds);

            var committedPaymentOrder = result.Value;

            // Other pages subscribed to "PaymentCreatedOrUpdated" receive the order returned by
            // the transaction, not the local clone.
            MessagingCenter.Send<object, WpOrder>(this, "PaymentCreatedOrUpdated",
                committedPaymentOrder);

            if (InitialParameter.ClosePaymentPageAfterPlacingPayment)
            {
                MessagingCenter.Send<object>(this,
                    "ShouldCloseViewsAfterPlacingOrder");
            }

            // Confirm passes a title, so the user gets a blocking alert. Approve and reject pass
            // none, so they get a toast.
            if (!string.IsNullOrWhiteSpace(successfulTitle))
            {
                await Dialog.AlertAsync(successfulMessage, successfulTitle);
            }
            else
            {
                Dialog.ShowToast(successfulMessage);
            }

            var committedPaymentMethod = GetPaymentMethod(committedPaymentOrder);

            // For GFinPaymentMethod the page stays open after the message. No details page is
            // opened.
            if (committedPaymentMethod is GFinPaymentMethod)
            {
                return true;
            }

            // A DuitNowPaymentMethod payment was placed as "payment-on-going". Here its knockoff
            // is applied locally and it is shown with the "payment" slug and matching display
            // name.
            if (committedPaymentMethod is DuitNowPaymentMethod)
            {
                committedPaymentOrder = ProcessPaymentKnockoff(committedPaymentOrder);
                committedPaymentOrder.StatusSlug = "payment";
                committedPaymentOrder.Status = _orderIntegrity.GetStatusName("payment");
            }

            // Opens a fresh details page for the order returned by the transaction, keeping the
            // same sender, then closes this page.
            var parameter = new PaymentDetailsParameter
            {
                PaymentOrder = committedPaymentOrder,
                Sender = InitialParameter?.Sender
            };

            await Navigation.GoToPaymentDetailPageAsync(parameter);
            return await Navigation.Close(this);
        }

        // The payment is kept locally as a pending order when the upload failed for lack of
        // internet or was deferred on purpose.
        if (result.IsFailedDueToInternet ||
            (result.IsSuccessful && ShouldDelayedUploadDocuments))
        {
            // Outstanding amounts are reduced locally unless the payment is awaiting approval.
            // Approval-pending payments therefore do not change balances yet.
            if (originalOrder.StatusSlug != "payment-to-appro")
            {
                originalOrder = ProcessPaymentKnockoff(originalOrder);
            }

            MessagingCenter.Send<object, WpOrder>(this, "PendingOrderCreated",
                originalOrder);

            if (ShouldDelayedUploadDocuments)
            {
                // Delayed mode reopens the payment as a pending order page before closing this
                // one.
                await Navigation.Navigate<PaymentDetailsViewModel, PaymentDetailsParameter>(
                    new PaymentDetailsParameter
                    {
                        PaymentOrder = originalOrder,
                        IsPendingOrder = true
                    });
                await Navigation.Close(this);
                return await Navigation.Close(this);
            }
            else
            {
                await Dialog.AlertAsync(AppResource.OrderPlacingFailedDueToInternetMessage);
                return await Navigation.Close(this);
            }
        }

        if (result.IsFailed)
        {
            // Stays on the page so the user can retry. The exception message is appended when
            // present.
            await Dialog.AlertAsync(AppResource.SomethingWentWrong + "\n\n" + result.Exception?.Message);
            return false;
        }

        if (result.IsFailedDueToInsufficientPaymentAmount)
        {
            await Dialog.AlertAsync(
                string.Format(AppResource.PaymentAmountLessThanNotAllowedByPaymentProvider, 1),
                AppResource.InvalidPaymentAmount);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Reloads the sender passed in the parameter, if any.
    /// </summary>
    private async Task RefreshSenderAsync()
    {
        var sender = InitialParameter.Sender;
        if (sender is not null)
        {
            await sender.ReloadAsync();
        }
    }

    /// <summary>
    /// Subtracts this payment's knocked-off amounts from the local invoice outstanding and
    /// credit-note unapplied totals. Only items with a loaded Order are included, and the
    /// new-payment row is excluded. The same instance is returned so callers can reassign in one
    /// step.
    /// </summary>
    private WpOrder ProcessPaymentKnockoff(WpOrder paymentOrder)
    {
        var invoicesToBeSubtracted = PayingForDocumentItems
            .Where(i => i.Order != null)
            .Select(i => i.Order)
            .ToList();

        var creditNotesToBeSubtracted = PayingWithDocumentItems
            .Where(i => !i.IsNewPayment && i.Order != null)
            .Select(i => i.Order)
            .ToList();

        _invoicePayment.UpdateInvoicesOutstandingInLocalDatabase(CurrentSupplier, invoicesToBeSubtracted,
            paymentOrder.KnockedOffInvoiceIds, paymentOrder.KnockedOffInvoiceAmounts);

        _invoicePayment.UpdateCreditNotesUnappliedAmountInLocalDatabase(CurrentSupplier, creditNotesToBeSubtracted,
            paymentOrder.KnockedOffCreditNoteIds, paymentOrder.KnockedOffCreditNoteAmounts);

        return paymentOrder;
    }

    /// <summary>
    /// Returns at once and does the setup in the background, so the page can appear before the
    /// repository and API lookups complete.
    /// </summary>
    public override Task Initialize()
    {
        RunInBackground(async () =>
        {
            // Approval needs the capability, the default view, an order whose slug is
            // "payment-to-appro" and a non-pending order.
            CanApprove = Session.CurrentUser.Can("approve_payments") &&
                         Mode == Mode.DefaultView &&
                         PaymentOrder.StatusSlug == "payment-to-appro" &&
                         !InitialParameter.IsPendingOrder;

            // Must be set before InitializeDocumentItems because each new item copies
            // CurrencySymbol.
            CurrencySymbol = PaymentOrder.CurrencySymbol;

            Remark = PaymentOrder.PaymentRemark;

            InitializeDocumentItems();
            await UpdateDocumentItemsAsync();
        });

        return Task.CompletedTask;
    }

    private void Print()
    {
        RunInBackground(async () =>
        {
            // An item with a default Date has not been filled in from its invoice yet, so the
            // lookups are retried before printing. Items that still cannot be resolved print
            // without those details.
            if (PayingForDocumentItems.Any(d => d.Date == default))
            {
                Dialog.ShowToast(AppResource.DownloadingFromCloud + "...");
                await UpdateDocumentItemsAsync();
            }

            Dialog.ShowToast(AppResource.Printing);

            var payingForDocumentItems =
                PayingForDocumentItems.Select(ConvertToDocumentItem);

            var payingWithDocumentItems =
                PayingWithDocumentItems.Select(ConvertToDocumentItem);

            var res = await _printing.PrintPaymentReceiptAsync(PaymentOrder, payingForDocumentItems,
                payingWithDocumentItems);

            if (!res)
            {
                Dialog.Alert(AppResource.PrintingFailedMessage, AppResource.PrintingFailed);
            }
            else
            {
                Dialog.ShowToast(AppResource.PrintingComplete);
            }
        });
    }

    /// <summary>
    /// Flattens a row view model into the plain DocumentItem the printing service takes. The method
    /// name, slug and icon are null when the row has no payment method.
    /// </summary>
    private DocumentItem ConvertToDocumentItem(DocumentItemViewModel item)
    {
        return new DocumentItem
        {
            CanSelect = item.CanSelect,
            PaymentDate = item.PaymentDate,
            ChequeNumber = item.ChequeNumber,
            CurrencySymbol = item.CurrencySymbol,
            Date = item.Date,
            DocumentNumber = item.DocumentNumber,
            DueDate = item.DueDate,
            ValueDate = item.ValueDate,
            IsNewPayment = item.IsNewPayment,
            IsOverdue = item.IsOverdue,
            IsSelected = item.IsSelected,
            KnockedOffAmount = item.KnockedOffAmount,
            Order = item.Order,
            OutstandingAmount = item.OutstandingAmount,
            PaymentMethodName = item.PaymentMethod?.Name,
            PaymentMethodSlug = item.PaymentMethod?.Slug,
            SvgIconPath = item.PaymentMethod?.SvgIconPath,
            ProofOfPaymentImageFile = item.ProofOfPaymentImageFile,
            ProofOfPaymentImageUrl = item.ProofOfPaymentImageUrl,
            DocumentDescription = item.DocumentDescription,
            EarlyPaymentDiscountPercentage = item.EarlyPaymentDiscountPercentage,
            DocumentTotal = item.DocumentTotal,
            DiscountedAmount = item.DiscountedAmount,
            IsHaveDocument = item.IsHaveDocument,
            DisplayDocumentDetails = item.DisplayDocumentDetails
        };
    }

    /// <summary>
    ///     Initializes paying for and paying with document items.
    /// </summary>
    private void InitializeDocumentItems()
    {
        var p = PaymentOrder;

        var clonedPayingFor = new List<DocumentItemViewModel>();

        // Reads Count directly, so KnockedOffInvoiceIds must not be null. Ids and amounts are
        // paired by index, so both lists have to stay in the same order.
        for (var i = 0; i < p.KnockedOffInvoiceIds.Count; i++)
        {
            var documentNumber = p.KnockedOffInvoiceIds.SafeGet(i);
            var knockedOffAmount = p.KnockedOffInvoiceAmounts.SafeGet(i);

            // Null when PayingFor is absent or no entry has the same document number.
            var externalDocumentNumber =
                p.PayingFor?.FirstOrDefault(pf => pf.DocumentNumber == documentNumber)?.ExternalDocumentNumber;

            // Invoice rows start without Order, dates or outstanding amounts.
            // UpdateDocumentItemsAsync fills these in afterwards.
            clonedPayingFor.Add(new DocumentItemViewModel
            {
                CurrencySymbol = CurrencySymbol,
                DocumentNumber = documentNumber,
                ExternalDocumentNumber = externalDocumentNumber,
                KnockedOffAmount = knockedOffAmount,
                ParentViewModel = this
            });
        }

        var payingWith = new List<DocumentItemViewModel>();

        // Same index pairing as the invoices. Here KnockedOffCreditNoteIds must not be null.
        for (var i = 0; i < p.KnockedOffCreditNoteIds.Count; i++)
        {
            var documentNumber = p.KnockedOffCreditNoteIds.SafeGet(i);
            var knockedOffAmount = p.KnockedOffCreditNoteAmounts.SafeGet(i);
            var discountedAmount = p.InvoiceEarlyPaymentDiscounts.SafeGet(i);

            var externalDocumentNumber =
                p.PayingWith?.FirstOrDefault(pw => pw.DocumentNumber == documentNumber)?.ExternalDocumentNumber;

            payingWith.Add(new DocumentItemViewModel
            {
                CurrencySymbol = CurrencySymbol,
                DocumentNumber = documentNumber,
                ExternalDocumentNumber = externalDocumentNumber,
                KnockedOffAmount = knockedOffAmount,
                DiscountedAmount = discountedAmount,
                ParentViewModel = this,
                IsCreditNoteApprovalRequired = true
            });
        }


        // The new-payment row is added only when the order names a payment method.
        // GetPaymentMethod must then return a method, since Name and SvgIconPath are read without
        // a null check.
        if (!string.IsNullOrWhiteSpace(p.PaymentMethodSlug) || !string.IsNullOrWhiteSpace(p.PaymentMethodName))
        {
            var paymentMethod = GetPaymentMethod(p);

            payingWith.Add(new DocumentItemViewModel
            {
                PaymentDate = p.ChequeDate,
                ChequeNumber = p.ChequeNumber,
                ExternalDocumentNumber = p.ExternalDocumentNumber,
                CurrencySymbol = CurrencySymbol,
                HasCompleteData = true,
                IsNewPayment = true,
                KnockedOffAmount = p.PaymentAmount - p.UnappliedAmount,
                OutstandingAmount = p.UnappliedAmount,
                ParentViewModel = this,
                PaymentMethod = paymentMethod,
                PaymentMethodName = paymentMethod.Name,
                SvgIconPath = paymentMethod.SvgIconPath,
                ValueDate = p.PaymentValueDate,
                ProofOfPaymentImageFile = InitialParameter.ProofOfPaymentImageFile,
                ProofOfPaymentImageUrl = GetProofOfPaymentImageUrl(p)
            });
        }

        PayingForDocumentItems = clonedPayingFor.ToObservableCollection();
        PayingWithDocumentItems = payingWith.ToObservableCollection();

        // Humanizer's ToQuantity pluralizes the item word by count and prefixes the number.
        PayingForDocumentItemsCountText = AppResource.Item.ToQuantity(PayingForDocumentItems.Count);
        PayingWithDocumentItemsCountText = AppResource.Item.ToQuantity(PayingWithDocumentItems.Count);

        TotalKnockedOff = p.KnockedOffInvoiceAmounts.Sum();
        // The platform fee is added here but not to the new-payment row, so the row and this total
        // can differ by the fee.
        TotalPayment = p.PaymentAmount + PlatformFeeAmount.GetValueOrDefault(0);
    }

    /// <summary>
    /// May return null. Callers that tolerate a missing method use the null-conditional operator.
    /// </summary>
    private IPaymentMethod GetPaymentMethod(WpOrder paymentOrder)
    {
        return _payment.GetPaymentMethod(paymentOrder);
    }

    /// <summary>
    /// Uses the service's delayed-payment key as the addon field, falling back to the literal
    /// "Proof Of Payment" when the key is null or empty. Returns null when the order has no such
    /// addon.
    /// </summary>
    private string GetProofOfPaymentImageUrl(WpOrder paymentOrder)
    {
        var key = _checkoutAddonService.DelayedPaymentProofKey;

        var field = string.IsNullOrEmpty(key)
            ? "Proof Of Payment"
            : key;

        var upload = _checkoutAddonService.GetCheckoutAddOn(paymentOrder, field);

        return upload?.Url;
    }

    /// <summary>
    /// Fills in each row from its invoice or credit note, first from the local repository and then
    /// from the API. Fetch errors are swallowed and unresolved rows are skipped, leaving Order null
    /// and Date default.
    /// </summary>
    private async Task UpdateDocumentItemsAsync()
    {
        foreach (var payingForDocumentItem in PayingForDocumentItems)
        {
            var invoiceOrder = _orderRepository.GetInvoiceOrder(CurrentSupplier, payingForDocumentItem.DocumentNumber);

            if (invoiceOrder == null)
            {
                try
                {
                    invoiceOrder = await _orderRepository.FetchAndCacheInvoiceOrdersAsync(CurrentSupplier, new List<string> { payingForDocumentItem.DocumentNumber });

                }
                catch
                {
                    // do nothing
                }

                if (invoiceOrder == null)
                {
                    continue;
                }
            }

            payingForDocumentItem.CurrencySymbol = invoiceOrder.CurrencySymbol ?? CurrencySymbol;
            payingForDocumentItem.Date = invoiceOrder.GetDocumentDate();
            payingForDocumentItem.DueDate = invoiceOrder.GetDueDate();
            payingForDocumentItem.HasCompleteData = true;
            payingForDocumentItem.IsOverdue = invoiceOrder.IsOverdue();
            payingForDocumentItem.Order = invoiceOrder;
            // Base outstanding is the invoice outstanding minus the row's current discount.
            // Invoice rows start with no discount, so the first run uses the raw outstanding.
            payingForDocumentItem.OutstandingAmount = invoiceOrder.Outstanding - payingForDocumentItem.DiscountedAmount;

            // In confirmation or awaiting approval, the row shows what would remain after this
            // payment. For example, outstanding 1000, total 1000 and a 2% discount give 20
            // discounted; with 500 knocked off, 480 remains.
            if (Mode == Mode.Confirmation || PaymentOrder.StatusSlug == "payment-to-appro")
            {
                payingForDocumentItem.DocumentTotal = invoiceOrder.DocumentTotal;

                var earlyPaymentDiscountItems = _invoicePayment.GetEarlyPaymentDiscountItems(
                    invoiceOrder.User.PriceTags,
                    invoiceOrder.GetDocumentDate());
                // Takes the first discount flagged as applied. If there is none the percentage is
                // 0, and so is the discount.
                var earlyPaymentDiscountItem = earlyPaymentDiscountItems?.FirstOrDefault(i => i.IsApplied);

                payingForDocumentItem.EarlyPaymentDiscountPercentage =
                    earlyPaymentDiscountItem?.DiscountValue ?? 0;
                payingForDocumentItem.DiscountedAmount = invoiceOrder.DocumentTotal *
                                                         (payingForDocumentItem.EarlyPaymentDiscountPercentage / 100);
                // Starts from the invoice's raw outstanding amount, so a repeated run subtracts
                // the discount only once.
                payingForDocumentItem.OutstandingAmount =
                    invoiceOrder.Outstanding - payingForDocumentItem.DiscountedAmount -
                    payingForDocumentItem.KnockedOffAmount;
            }
        }

        foreach (var payingWithDocumentItem in PayingWithDocumentItems)
        {
            if (payingWithDocumentItem.IsNewPayment)
            {
                // Only a cheque payment re-evaluates invoice discounts, using the cheque date as
                // the payment date.
                var isCheque = payingWithDocumentItem.PaymentMethod is ChequePaymentMethod;
                var isNotConfirmationPage = Mode != Mode.Confirmation &&
                                            PaymentOrder.StatusSlug != "payment-to-appro";

                // isNotConfirmationPage is false exactly in confirmation mode or when the payment
                // awaits approval, so this block runs only then. Its values replace those from the
                // first loop.
                if (isCheque && !isNotConfirmationPage)
                {
                    foreach (var payingForDocumentItem in PayingForDocumentItems)
                    {
                        var invoice = payingForDocumentItem.Order;
                        if (invoice == null)
                        {
                            continue;
                        }

                        var paymentDate = payingWithDocumentItem.PaymentDate;

                        // Resets to the raw outstanding first so the subtraction below starts from
                        // the invoice value and not an already reduced one.
                        payingForDocumentItem.OutstandingAmount = invoice.Outstanding;

                        var earlyPaymentDiscountItems = _invoicePayment.GetEarlyPaymentDiscountItems(
                            invoice.User.PriceTags,
                            invoice.GetDocumentDate(),
                            true,
                            paymentDate);

                        var earlyPaymentDiscountItem = earlyPaymentDiscountItems?.FirstOrDefault(i => i.IsApplied);

                        payingForDocumentItem.EarlyPaymentDiscountPercentage =
                            earlyPaymentDiscountItem?.DiscountValue ?? 0;
                        payingForDocumentItem.DiscountedAmount = invoice.DocumentTotal *
                                                                 (payingForDocumentItem.EarlyPaymentDiscountPercentage /
                                                                  100);
                        payingForDocumentItem.OutstandingAmount = payingForDocumentItem.OutstandingAmount -
                                                                  payingForDocumentItem.DiscountedAmount -
                                                                  payingForDocumentItem.KnockedOffAmount;
                    }
                }
            }
            else
            {
                // The local lookup uses Session.Supplier and the credit-note query. The API
                // fallback uses CurrentSupplier and the invoice fetch.
                var invoiceOrder =
                    _orderRepository.GetCreditNoteOrder(Session.Supplier, payingWithDocumentItem.DocumentNumber);

                if (invoiceOrder == null)
                {
                    try
                    {
                        invoiceOrder = await _orderRepository.FetchAndCacheInvoiceOrdersAsync(CurrentSupplier, new List<string> { payingWithDocumentItem.DocumentNumber });

                    }
                    catch
                    {
                        // do nothing
                    }

                    if (invoiceOrder == null)
                    {
                        continue;
                    }
                }

                payingWithDocumentItem.CurrencySymbol = invoiceOrder.CurrencySymbol ?? CurrencySymbol;
                payingWithDocumentItem.Date = invoiceOrder.GetDocumentDate();
                payingWithDocumentItem.HasCompleteData = true;
                payingWithDocumentItem.Order = invoiceOrder;
                // For a credit note, outstanding means its unapplied amount. In confirmation or
                // approval it is reduced by this payment's use: unapplied 300 with 200 knocked off
                // shows 100.
                payingWithDocumentItem.OutstandingAmount = invoiceOrder.UnappliedAmount;

                if (Mode == Mode.Confirmation || PaymentOrder.StatusSlug == "payment-to-appro")
                {
                    payingWithDocumentItem.OutstandingAmount -= payingWithDocumentItem.KnockedOffAmount;
                }
            }
        }
    }

    /// <summary>
    /// Changes the status only after the user confirms. Approval sets the slug to "payment".
    /// </summary>
    private void Approve()
    {
        RunInBackground(async () =>
        {
            var confirmationMessage = await Dialog.ConfirmAsync(AppResource.ConfirmApprovePaymentMessage,
                AppResource.Approve);
            if (!confirmationMessage)
            {
                return;
            }

            await UpdatePaymentOrderStatusAsync("payment", AppResource.SuccessfullyApproved);
        });
    }

    /// <summary>
    /// Same flow as Approve but sets the slug to "payment-rejected".
    /// </summary>
    private void Reject()
    {
        RunInBackground(async () =>
        {
            var confirmationMessage = await Dialog.ConfirmAsync(AppResource.ConfirmRejectPaymentMessage,
                AppResource.Reject);
            if (!confirmationMessage)
            {
                return;
            }

            await UpdatePaymentOrderStatusAsync("payment-rejected", AppResource.SuccessfullyRejected);
        });
    }

    /// <summary>
    /// Keeps the order's existing Id, unlike Confirm, so the placement carries the same payment
    /// with a new status and the current remark. Timestamps are converted to UTC before sending.
    /// </summary>
    private async Task UpdatePaymentOrderStatusAsync(string statusSlug, string successfulMessage)
    {
        var paymentOrder = PaymentOrder.Clone();
        paymentOrder.StatusSlug = statusSlug;
        paymentOrder.PaymentRemark = Remark;
        paymentOrder.CreatedAt = paymentOrder.CreatedAt.ToUniversalTime();
        paymentOrder.UpdatedAt = paymentOrder.UpdatedAt.ToUniversalTime();

        var result = ShouldDelayedUploadDocuments
            ? await _transaction.OfflineInsertOrderAsync(paymentOrder, false)
            : await _transaction.PlaceOrderAsync(paymentOrder);

        // Passes no title, so success shows a toast and then reopens the updated payment.
        await HandleTransactionResultAsync(result, paymentOrder, successfulMessage);
    }

    public async Task SelectItemAsync(DocumentItemViewModel documentItem)
    {
        // The new-payment row and rows whose invoice never loaded have no order page to open.
        if (documentItem.IsNewPayment)
        {
            return;
        }

        if (documentItem.Order == null)
        {
            return;
        }

        // Wrapped so repeated taps open only one order page.
        await EnsureSingleNavigationAsync(async () =>
        {
            var parameter = new OrderParameter(documentItem.Order);
            await Navigation.GoToOrderDetailPageAsync(parameter);
        });
    }

    private async Task DisplayPdfFileAsync()
    {
        await EnsureSingleNavigationAsync(async () =>
        {
            await _pdfExecutor.ViewAsync(AppResource.PaymentPdf, PaymentOrder.PdfUrl, null, null);
        });
    }

    /// <summary>
    /// Shows the uploaded image through the addon URL on the displayed order, not the local file.
    /// The URL may be null when no addon exists.
    /// </summary>
    public void ShowProofOfPaymentImage()
    {
        var url = GetProofOfPaymentImageUrl(PaymentOrder);

        ShowImage(url);
    }

    private void ShowImage(string url)
    {
        // Opens a one-photo browser for the given URL.
        var photos = new PhotoBrowser
        {
            Photos = new List<Photo>
            {
                new Photo { URL = url }
            }
        };

        photos.Show();
    }

    private void GeneratePaymentLink()
    {
        // The flag selects which content the shared popup shows. It is set before the popup
        // becomes visible.
        ShowPaymentLink = true;
        IsPopupVisible = true;
    }

    private void FinancingConfirm()
    {
        ShowFinancingConfirm = true;
        IsPopupVisible = true;
    }

    /// <summary>
    /// Builds the payment link payload from the displayed order's amount, resolved method slug
    /// (null if none) and knocked-off invoice and credit note ids. isEditable is passed through as
    /// given.
    /// </summary>
    private WpGeneratePaymentLinkContainer CreateWpGeneratePaymentLinkContainer(bool isEditable)
    {
        var paymentAmount = PaymentOrder.PaymentAmount;
        var methodSlug = GetPaymentMethod(PaymentOrder)?.Slug;
        var invoiceIds = PaymentOrder.KnockedOffInvoiceIds;
        var creditNoteIds = PaymentOrder.KnockedOffCreditNoteIds;
        var container = new WpGeneratePaymentLinkContainer
        {
            Payment = new WpPayment
            {
                Amount = paymentAmount,
                MethodSlug = methodSlug,
                InvoiceIds = invoiceIds,
                CreditNoteIds = creditNoteIds,
                IsEditable = isEditable
            }
        };

        return container;
    }

    private void ShareLink(string title, bool isEditable)
    {
        RunInBackground(async () =>
        {
            var payload = CreateWpGeneratePaymentLinkContainer(isEditable);
            // The link is generated for the session supplier and the selected customer, so a
            // customer must be selected when sharing.
            var linkUri = await _payment.GeneratePaymentLinkAsync(Session.Supplier, Session.SelectedCustomer.Id, payload);
            var linkWithTextContentToBeShared = AppResource.PaymentLinkAdditionalText + " \n" + linkUri;

            await _sharing.ShareTextAsync(linkWithTextContentToBeShared, title);
            // Hides the popup only after the share sheet call returns.
            IsPopupVisible = false;
        });
    }

    private void ShareLockPaymentLink()
    {
        ShareLink(AppResource.LockPaymentLink, false);
    }

    private void ShareEditablePaymentLink()
    {
        ShareLink(AppResource.EditablePaymentLink, true);
    }

    /// <summary>
    /// Clears both content flags first, so a plain popup never shows the payment-link or financing
    /// content.
    /// </summary>
    public override void ShowPopup()
    {
        ShowPaymentLink = false;
        ShowFinancingConfirm = false;

        base.ShowPopup();
    }



    /// <summary>
    /// Returning true means the back action was handled. An open popup is closed first, and back is
    /// ignored while a payment is being processed.
    /// </summary>
    public override bool OnBack()
    {
        if (IsPopupVisible)
        {
            IsPopupVisible = false;
            return true;
        }

        if (IsProcessingPayment)
        {
            return true;
        }

        return false;
    }
}
