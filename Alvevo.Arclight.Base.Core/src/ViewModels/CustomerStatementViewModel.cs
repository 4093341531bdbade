/*
 * Drives a customer statement screen by loading statement documents and splitting them by type
 * into invoices, credit notes, debit notes and payments, with totals and an outstanding balance.
 * The documents come from one of two sources, chosen on every call by the cloud setting
 * IsAgeingReportGenerateFromApiEnabled: a locally cached API result, or HTML ageing-report content
 * taken from a post. FetchDataFromCloudAsync refreshes the chosen source, and UpdateItemsAsync
 * then rebuilds every list from it. Totals are computed on each read, so each collection setter
 * raises change notifications for the totals that depend on it. GeneratePdf reads the same source
 * to produce one or two PDF streams.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using MvvmCross.ViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
  public class CustomerStatementViewModel : BaseViewModel<CustomerStatementParameter>
  {
    private readonly IAgeingReportService _ageingReport;
    private readonly IPostRepository _postRepository;
    private readonly ISyncerRunRepository _syncerRunRepository;
    private readonly IPdfExecutor _pdfExecutor;

    private bool _isBusy;
    private DateTime _lastSync;
    private string _ageingReportHtml;
    private bool _isCreditTermsAndLimitVisible;
    /// <summary>
    /// The collections start empty rather than null, so the Total and Has properties give 0 and
    /// false before the first UpdateItemsAsync finishes.
    /// </summary>
    private ObservableCollection<StatementItemViewModel> _items = new ObservableCollection<StatementItemViewModel>();
    private ObservableCollection<StatementItemViewModel> _invoices = new ObservableCollection<StatementItemViewModel>();
    private ObservableCollection<StatementItemViewModel> _creditNotes = new ObservableCollection<StatementItemViewModel>();
    private ObservableCollection<StatementItemViewModel> _debitNotes = new ObservableCollection<StatementItemViewModel>();
    private ObservableCollection<StatementItemViewModel> _payments = new ObservableCollection<StatementItemViewModel>();

    public CustomerStatementViewModel(
      IAgeingReportService ageingReport,
      IPostRepository postRepository,
      ISyncerRunRepository syncerRunRepository,
      IPdfExecutor pdfExecutor)
    {
      _ageingReport = ageingReport;
      _postRepository = postRepository;
      _syncerRunRepository = syncerRunRepository;
      _pdfExecutor = pdfExecutor;
    }

    public override string Title => AppResource.Statement;

    public bool IsBusy
    {
      get { return _isBusy; }
      set
      {
        if (_isBusy == value) return;
        _isBusy = value;
        RaisePropertyChanged(() => IsBusy);
      }
    }

    public DateTime LastSync
    {
      get { return _lastSync; }
      set
      {
        if (DateTime.Equals(_lastSync, value)) return;
        _lastSync = value;
        RaisePropertyChanged(() => LastSync);
      }
    }

    public string AgeingReportHtml
    {
      get { return _ageingReportHtml; }
      set
      {
        if (string.Equals(_ageingReportHtml, value, StringComparison.Ordinal)) return;
        _ageingReportHtml = value;
        RaisePropertyChanged(() => AgeingReportHtml);
      }
    }

    /// <summary>
    /// Each of these reads goes through SelectedUser, which builds a new wrapper from the
    /// navigation parameter on every access.
    /// </summary>
    public string DebtorCode => SelectedUser.User.DebtorCode;

    public decimal CreditLimit => SelectedUser.User.CreditLimit;

    public string CreditTerms => SelectedUser.User.CreditTermDisplay;

    public bool IsCreditTermsAndLimitVisible
    {
      get { return _isCreditTermsAndLimitVisible; }
      set
      {
        if (_isCreditTermsAndLimitVisible == value) return;
        _isCreditTermsAndLimitVisible = value;
        RaisePropertyChanged(() => IsCreditTermsAndLimitVisible);
      }
    }

    /// <summary>
    /// These sums are not cached. They stay current on screen only because UpdateItemsAsync
    /// replaces whole collections, and the setters then raise notifications for the totals.
    /// </summary>
    public decimal TotalInvoices => Invoices.Sum(i => i.DocumentAmount);

    public decimal TotalCreditNotes => CreditNotes.Sum(i => i.DocumentAmount);

    public decimal TotalDebitNotes => DebitNotes.Sum(i => i.DocumentAmount);

    /// <summary>
    /// Only payments flagged IsEffective count. A payment with IsEffective false is listed but does
    /// not reduce the balance.
    /// </summary>
    public decimal TotalEffectivePayments => Payments.Where(p => p.IsEffective).Sum(i => i.DocumentAmount);
    /// <summary>
    /// Worked example: invoices 1000, credit notes 200, effective payments 300 and debit notes 50
    /// give 1000 - 200 - 300 + 50 = 550.
    /// </summary>
    public decimal TotalOutstanding => TotalInvoices - TotalCreditNotes - TotalEffectivePayments + TotalDebitNotes;

    public string CurrencySymbol => Settings.CurrencySymbol;

    /// <summary>
    /// This is true if any single invoice is overdue, whatever the amounts or the overall balance.
    /// </summary>
    public bool IsOutstanding => Invoices.Any(i => i.DocumentIsOverdue);

    public ObservableCollection<StatementItemViewModel> Items
    {
      get { return _items; }
      set
      {
        // ObservableCollection does not override Equals, so this is a reference check. Adding to
        // or removing from the existing collection raises none of these notifications; only
        // assigning a new instance does.
        if (Equals(Items, value)) return;
        _items = value;
        RaisePropertyChanged(() => HasItems);
        RaisePropertyChanged(() => Items);
      }
    }

    public ObservableCollection<StatementItemViewModel> Invoices
    {
      get { return _invoices; }
      set
      {
        if (Equals(Invoices, value)) return;
        _invoices = value;
        // TotalOutstanding and IsOutstanding are raised here because both are derived from
        // Invoices.
        RaisePropertyChanged(() => TotalInvoices);
        RaisePropertyChanged(() => TotalOutstanding);
        RaisePropertyChanged(() => IsOutstanding);
        RaisePropertyChanged(() => HasInvoices);
        RaisePropertyChanged(() => Invoices);
      }
    }

    public ObservableCollection<StatementItemViewModel> CreditNotes
    {
      get { return _creditNotes; }
      set
      {
        if (Equals(CreditNotes, value)) return;
        _creditNotes = value;
        RaisePropertyChanged(() => TotalCreditNotes);
        RaisePropertyChanged(() => TotalOutstanding);
        RaisePropertyChanged(() => HasCreditNotes);
        RaisePropertyChanged(() => CreditNotes);
      }
    }

    public ObservableCollection<StatementItemViewModel> DebitNotes
    {
      get { return _debitNotes; }
      set
      {
        if (Equals(DebitNotes, value)) return;
        _debitNotes = value;
        RaisePropertyChanged(() => TotalDebitNotes);
        RaisePropertyChanged(() => TotalOutstanding);
        RaisePropertyChanged(() => HasDebitNotes);
        RaisePropertyChanged(() => DebitNotes);
      }
    }

    public ObservableCollection<StatementItemViewModel> Payments
    {
      get { return _payments; }
      set
      {
        if (Equals(Payments, value)) return;
        _payments = value;
        RaisePropertyChanged(() => TotalEffectivePayments);
        RaisePropertyChanged(() => TotalOutstanding);
        RaisePropertyChanged(() => HasPayments);
        RaisePropertyChanged(() => Payments);
      }
    }

    /// <summary>
    /// FromWpUser runs on every read, so callers that use SelectedUser twice get two separate
    /// objects.
    /// </summary>
    public SelectedUserItemViewModel SelectedUser => SelectedUserItemViewModel.FromWpUser(this, InitialParameter.User);

    public bool HasItems => Items.Any();

    public bool HasInvoices => Invoices.Any();

    public bool HasCreditNotes => CreditNotes.Any();

    public bool HasDebitNotes => DebitNotes.Any();

    public bool HasPayments => Payments.Any();

    /// <summary>
    /// The flag is read from settings at each use, so fetch, list update and PDF generation each
    /// decide independently which source to use.
    /// </summary>
    private bool IsAgeingReportGenerateFromApiEnabled => Settings.CloudSettings.SettingsPayment.EnableAgeingReportGenerateFromApi;

    /// <summary>
    /// A new Command is created each time the binding reads this property.
    /// </summary>
    public ICommand GeneratePdfCommand => new Command(() => { GeneratePdf(); });

    public ICommand GoToMonthlyStatementCommand => new Command(() => { GoToMonthlyStatement(); });

    public override Task Initialize()
    {
      // Initialize does not await this work. The first UpdateItemsAsync shows whatever is already
      // cached locally, then an unforced fetch runs, and a second update shows the fetched data.
      RunInBackground(async () =>
      {
        await UpdateItemsAsync();
        await FetchDataFromCloudAsync(isForced: false);
        await UpdateItemsAsync();
      });

      return base.Initialize();
    }

    private async Task FetchDataFromCloudAsync(bool isForced)
    {
      // On the API path the method returns early, so syncer runs and posts are not fetched.
      if (IsAgeingReportGenerateFromApiEnabled)
      {
        await _ageingReport.FetchAndCacheStatementDocumentsFromApiAsync(Session.CurrentUser, isForced);
        return;
      }
      // Syncer runs are fetched before posts. GetLastSyncTime later reads the latest successful
      // run from this cache.
      await _syncerRunRepository.FetchAndReplaceAllCacheSyncerRunsAsync(CurrentSupplier, DateTime.Today, isForced: isForced);
      await _postRepository.FetchAndCachePostsAsync(CurrentSupplier, InitialParameter.Mode, InitialParameter.User.Id);
    }

    public override async Task ReloadAsync()
    {
      // isForced true is passed through to both fetch paths, so a reload is not skipped the way
      // the initial unforced fetch may be.
      await FetchDataFromCloudAsync(isForced: true);
      await UpdateItemsAsync();
    }

    private async Task UpdateItemsAsync()
    {
      if (IsAgeingReportGenerateFromApiEnabled)
      {
        // On this path AgeingReportHtml is left as it was, so credit-terms visibility for non-reps
        // depends on whatever HTML was set earlier, or null.
        LastSync = _ageingReport.GetLastSyncTimeFromApi(Session.CurrentUser.Id);
      }
      else
      {
        var post = _postRepository.GetPost(Session.Supplier, InitialParameter.Mode, InitialParameter.User.Id);

        // If there is no post, AgeingReportHtml becomes null and LastSync falls back to the syncer
        // time alone.
        AgeingReportHtml = post?.Content.Rendered;
        LastSync = GetLastSyncTime(post);
      }

      var items = IsAgeingReportGenerateFromApiEnabled
        ? _ageingReport.GetStatementDocumentsFromLocalDatabase(Session.SelectedCustomer)
        : await _ageingReport.GetStatementDocumentsAsync(AgeingReportHtml);

      var itemViewModels = items.Select(i => ToItemViewModel(i)).ToObservableCollection();

      // Types are matched by exact, case-sensitive string. A document with any other type appears
      // only in Items and does not enter any total.
      var invoices = itemViewModels.Where(i => i.DocumentType == "Invoice").ToObservableCollection();

      var creditNotes = itemViewModels.Where(i => i.DocumentType == "Credit Note").ToObservableCollection();
      var debitNotes = itemViewModels.Where(i => i.DocumentType == "Debit Note").ToObservableCollection();

      var payments = itemViewModels.Where(i => i.DocumentType == "Payment").ToObservableCollection();

      // The five collections are assigned one after another. Bindings may briefly see Items
      // updated while the typed lists still hold the previous data.
      Items = itemViewModels;
      Invoices = invoices;
      CreditNotes = creditNotes;
      DebitNotes = debitNotes;
      Payments = payments;

      // This runs after AgeingReportHtml is updated, so the HTML check sees the current post
      // content.
      IsCreditTermsAndLimitVisible = GetCreditTermsAndLimitVisibility();
    }

    private bool GetCreditTermsAndLimitVisibility()
    {
      //Forcing display of credit terms and limit for reps
      if (AppConfiguration.IsRep)
      {
        return true;
      }

      // string.Contains is ordinal and case-sensitive, so only the exact text "Credit limit"
      // matches. Null HTML yields false.
      return AgeingReportHtml?.Contains("Credit limit") ?? false;
    }

    private DateTime GetLastSyncTime(WpPost post)
    {
      // A missing time becomes DateTime.MinValue so that Max picks the other one. Example: post
      // modified at 10:00 and last successful run at 11:30 gives 11:30. If both are missing, the
      // result is MinValue.
      var wordpressLastSync = post?.ModifiedAt ?? DateTime.MinValue;

      var wooCommerceLastSync = _syncerRunRepository.GetLatestSuccessfulSyncerRunStartTime(CurrentSupplier, "Debtor Syncer") ?? DateTime.MinValue;

      return new[] { wordpressLastSync, wooCommerceLastSync }.Max();
    }

    /// <summary>
    /// CurrencySymbol is copied from settings at conversion time. DocumentIsEffective becomes
    /// IsEffective, which TotalEffectivePayments filters on.
    /// </summary>
    private StatementItemViewModel ToItemViewModel(StatementDocument statementDocument)
    {
      return new StatementItemViewModel
      {
        DocumentAmount = statementDocument.DocumentAmount,
        DocumentDate = statementDocument.DocumentDate,
        DocumentIsOverdue = statementDocument.DocumentIsOverdue,
        DocumentNumber = statementDocument.DocumentNumber,
        DocumentType = statementDocument.DocumentType,
        DocumentDays = statementDocument.DocumentDays,
        CurrencySymbol = CurrencySymbol,
        IsEffective = statementDocument.DocumentIsEffective
      };
    }

    private void GeneratePdf()
    {
      RunInBackground(async () =>
      {
        await EnsureSingleNavigationAsync(async () =>
        {
          // The PDF is built from the same source as the on-screen list: the local database on the
          // API path, and the parsed AgeingReportHtml otherwise.
          var statementDocuments = IsAgeingReportGenerateFromApiEnabled
            ? _ageingReport.GetStatementDocumentsFromLocalDatabase(Session.SelectedCustomer)
            : await _ageingReport.GetStatementDocumentsAsync(AgeingReportHtml);

          // The letterhead URL is read from site settings at the moment the PDF is built.
          var letterHeadImageUrl = Settings.CloudSettings.SettingsSite.DocumentsLetterHead.Url;
          // The version without credit information is always generated. The credit version is
          // built only when credit terms are visible; otherwise null is passed to the viewer.
          var noCreditInfoStream = await _ageingReport.GeneratePdfContentsAsync(statementDocuments, SelectedUser.User, false, letterHeadImageUrl);
          var creditInfoStream = IsCreditTermsAndLimitVisible
              ? await _ageingReport.GeneratePdfContentsAsync(statementDocuments, SelectedUser.User, true, letterHeadImageUrl)
              : null;

          await _pdfExecutor.ViewAsync(AppResource.AgeingReport, noCreditInfoStream, creditInfoStream);
        });
      });
    }

    private void GoToMonthlyStatement()
    {
      RunInBackground(async () => 
      {
        // The monthly statement receives the user from SelectedUser rather than the raw
        // InitialParameter.User.
        await Navigation.Navigate<MonthlyStatementViewModel, MonthlyStatementParameter>(new MonthlyStatementParameter { User = SelectedUser.User });
      });
    }
  }
}
