/*
 * Loads and shows insights in one of three modes, chosen by the navigation parameter. "sales"
 * shows a chart plus top customers and products, "collection" shows a chart only, and "call_rate"
 * lists this month's check-ins. Initialize first fills everything from repository getters, which
 * read local data. Only when the device has internet and the session is not offline does it run a
 * second, forced pass that fetches from the server, caches, and falls back to local data on web
 * exceptions. After each pass UpdateUI re-raises the Has* flags. Once the view appears, outside
 * call-rate mode, changing SelectedInsightTypeOption reselects the chart and recomputes the
 * current period total.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.NativeInsights;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.SharedLibrary.ExtensionMethods;
using MvvmCross.Commands;
using Xamarin.Essentials.Interfaces;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
	public class NativeInsightsViewModel : BaseViewModel<NativeInsightsParameter>
	{
		/// <summary>
		/// GetCurrentTotalSalesBasedOnInsightsType matches these exact strings, while chart lookup
		/// compares them to NativeInsightsDateType ignoring case, so "Month" finds a "month" chart.
		/// </summary>
		const string MonthInsightsChart = "Month";
		const string QuarterInsightsChart = "Quarter";

		readonly IConnectivity _connectivity;
		readonly INativeInsightsRepository _nativeInsightsRepository;
		readonly ITaskRepository _taskRepository;
		readonly IUserRepository _userRepository;

		bool isBusy;
		bool hasInternetConnection;
		ObservableCollection<string> insightsTypeOptions = new ObservableCollection<string>();
		NativeInsightsChart insights;
		NativeInsightsChartData selectedInsightsChart;
		string selectedInsightTypeOption;
		decimal currentTotalSales;
		int currentMonthNumber;
		int currentQuarterNumber;
		int currentYearNumber;
		string currentTotalSalesTitle;
		ObservableCollection<TopInsightCustomerProductItemViewModel> topProductsList = new ObservableCollection<TopInsightCustomerProductItemViewModel>();
		ObservableCollection<TopInsightCustomerProductItemViewModel> topCustomersList = new ObservableCollection<TopInsightCustomerProductItemViewModel>();
		ObservableCollection<ScheduledCustomerItemViewModel> callRateList = new ObservableCollection<ScheduledCustomerItemViewModel>();

		/// <summary>
		/// Set-once guard that ViewAppeared checks so the option subscription is not wired more
		/// than once while it is true.
		/// </summary>
		bool hasViewAppeared;

		public NativeInsightsViewModel(
			IConnectivity connectivity,
			INativeInsightsRepository nativeInsightsRepository,
			ITaskRepository taskRepository,
			IUserRepository userRepository)
		{
			_connectivity = connectivity;
			_nativeInsightsRepository = nativeInsightsRepository;
			_taskRepository = taskRepository;
			_userRepository = userRepository;
		}

		/// <summary>
		/// Null when there is no parameter; Title then falls back to the plain heading, and neither
		/// load pass loads anything.
		/// </summary>
		public string Mode => InitialParameter?.NativeInsightsMode;

		public override string Title
		{
			get
			{
				switch (Mode)
				{
					case "sales":
						return $"{AppResource.Insights} ({AppResource.Sales})";
					case "collection":
						return $"{AppResource.Insights} ({AppResource.Collection})";
					case "call_rate":
						return $"{AppResource.Insights} ({AppResource.CallRate})";
					default:
						return AppResource.Insights;
				}
			}
		}

		public bool IsBusy
		{
			get => isBusy;
			set
			{
				if (isBusy == value)
					return;

				isBusy = value;
				RaisePropertyChanged(() => IsBusy);
			}
		}

		public bool HasInternetConnection
		{
			get => hasInternetConnection;
			set
			{
				if (hasInternetConnection == value)
					return;

				hasInternetConnection = value;
				RaisePropertyChanged(() => HasInternetConnection);
			}
		}

		public string CurrencySymbol => Settings.CurrencySymbol;

		public NativeInsightsChart Insights
		{
			get => insights;
			set
			{
				if (Equals(insights, value))
					return;

				// HasInsights is raised before Insights so bindings on the flag refresh together
				// with the chart.
				insights = value;
				RaisePropertyChanged(() => HasInsights);
				RaisePropertyChanged(() => Insights);
			}
		}

		public bool HasInsights => Insights != null;

		public NativeInsightsChartData SelectedInsightsChart
		{
			get => selectedInsightsChart;
			set
			{
				if (Equals(selectedInsightsChart, value))
					return;

				selectedInsightsChart = value;
				RaisePropertyChanged(() => SelectedInsightsChart);
			}
		}

		public string SelectedInsightTypeOption
		{
			get => selectedInsightTypeOption;
			set
			{
				// Reassigning the same option raises nothing, so the option subscription in
				// ViewAppeared does not fire either.
				if (string.Equals(selectedInsightTypeOption, value, StringComparison.Ordinal))
					return;

				selectedInsightTypeOption = value;
				RaisePropertyChanged(() => SelectedInsightTypeOption);
			}
		}

		public ObservableCollection<string> InsightsTypeOptions
		{
			get => insightsTypeOptions;
			set
			{
				// ObservableCollection does not override Equals, so this is reference equality and
				// a new collection with identical items still replaces the old one.
				if (Equals(InsightsTypeOptions, value))
					return;

				insightsTypeOptions = value;
				RaisePropertyChanged(() => InsightsTypeOptions);
			}
		}

		public decimal CurrentTotalSales
		{
			get => currentTotalSales;
			set
			{
				if (decimal.Equals(currentTotalSales, value))
					return;

				currentTotalSales = value;
				RaisePropertyChanged(() => CurrentTotalSales);
			}
		}

		public int CurrentMonthNumber
		{
			get => currentMonthNumber;
			set
			{
				if (currentMonthNumber == value)
					return;

				currentMonthNumber = value;
				RaisePropertyChanged(() => CurrentMonthNumber);
			}
		}

		public int CurrentQuarterNumber
		{
			get => currentQuarterNumber;
			set
			{
				if (currentQuarterNumber == value)
					return;

				currentQuarterNumber = value;
				RaisePropertyChanged(() => CurrentQuarterNumber);
			}
		}

		public int CurrentYearNumber
		{
			get => currentYearNumber;
			set
			{
				if (currentYearNumber == value)
					return;

				currentYearNumber = value;
				RaisePropertyChanged(() => CurrentYearNumber);
			}
		}

		public string CurrentTotalSalesTitle
		{
			get => currentTotalSalesTitle;
			set
			{
				if (string.Equals(currentTotalSalesTitle, value, StringComparison.Ordinal))
					return;

				currentTotalSalesTitle = value;
				RaisePropertyChanged(() => CurrentTotalSalesTitle);
			}
		}

		public ObservableCollection<TopInsightCustomerProductItemViewModel> TopCustomersList
		{
			get => topCustomersList;
			set
			{
				if (Equals(TopCustomersList, value))
					return;

				topCustomersList = value;
				RaisePropertyChanged(() => HasTopCustomers);
				RaisePropertyChanged(() => TopCustomersList);
			}
		}

		public ObservableCollection<TopInsightCustomerProductItemViewModel> TopProductsList
		{
			get => topProductsList;
			set
			{
				if (Equals(TopProductsList, value))
					return;

				topProductsList = value;
				RaisePropertyChanged(() => HasTopProducts);
				RaisePropertyChanged(() => TopProductsList);
			}
		}

		/// <summary>
		/// HasTopCustomers and HasTopProducts are computed, so their setters and UpdateUI raise
		/// them explicitly.
		/// </summary>
		public bool HasTopCustomers => !TopCustomersList.IsNullOrEmpty();

		public bool HasTopProducts => !TopProductsList.IsNullOrEmpty();

		public ObservableCollection<ScheduledCustomerItemViewModel> CallRateList
		{
			get => callRateList;
			set
			{
				if (Equals(CallRateList, value))
					return;

				callRateList = value;
				RaisePropertyChanged(() => HasCallRateList);
				RaisePropertyChanged(() => CallRateList);
			}
		}

		public bool HasCallRateList => !CallRateList.IsNullOrEmpty();

		public bool HasViewAppeared
		{
			get => hasViewAppeared;
			set
			{
				if (hasViewAppeared == value)
					return;

				hasViewAppeared = value;
				RaisePropertyChanged(() => HasViewAppeared);
			}
		}

		/// <summary>
		/// Neither pass is awaited: Initialize returns at once and the cached and forced passes are
		/// handed to RunInBackground.
		/// </summary>
		public override Task Initialize()
		{
			FirstLoad();

			if (_connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet && !Session.IsOfflineMode)
			{
				SecondLoad();
			}

			return Task.CompletedTask;
		}

		public override void ViewAppeared()
		{
			base.ViewAppeared();

			if (HasViewAppeared)
				return;

			// Call-rate mode has no chart or type options, so it needs no subscription.
			if (Mode != "call_rate")
			{
				// Turns this view model's own PropertyChanged events into an observable filtered
				// down to SelectedInsightTypeOption changes.
				Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
						ev => PropertyChanged += ev,
						ev => PropertyChanged -= ev)
					.Where(x => x.EventArgs.PropertyName == nameof(SelectedInsightTypeOption))
					.Subscribe(option =>
					{
						// Reads Insights directly, so a chart must already be loaded when the
						// option changes; the first chart whose date type matches the option is
						// taken, or null if none matches.
						SelectedInsightsChart = Insights.NativeInsightsCharts.FirstOrDefault(i => i.NativeInsightsDateType.EqualsIgnoreCase(SelectedInsightTypeOption));
						GetCurrentTotalSalesBasedOnInsightsType();
						// Raised explicitly because the setters stay silent when the new value
						// equals the old one.
						RaisePropertyChanged(() => CurrentTotalSales);
						RaisePropertyChanged(() => SelectedInsightsChart);
					});
			}
		}

		/// <summary>
		/// Cached pass: every loader runs with isForced false and reads only repository getters.
		/// </summary>
		public void FirstLoad()
		{
			RunInBackground(async () =>
			{
				switch (Mode)
				{
					case "sales":
						await InitializeForInsightsSalesAsync();
						break;
					case "collection":
						await InitializeForInsightsChartAsync();
						break;
					case "call_rate":
						await InitializeCallRateCheckInsAsync();
						break;
				}

				UpdateUI();
			}, false, false);
		}

		/// <summary>
		/// Forced pass: each loader fetches from the server and caches, then rebuilds from the
		/// result or from local data.
		/// </summary>
		public void SecondLoad()
		{
			RunInBackground(async () =>
			{
				switch (Mode)
				{
					case "sales":
						await InitializeForInsightsSalesAsync(isForced: true);
						break;
					case "collection":
						await InitializeForInsightsChartAsync(isForced: true);
						break;
					case "call_rate":
						await InitializeCallRateCheckInsAsync(isForced: true);
						break;
				}

				UpdateUI();
			}, false, false);
		}

		/// <summary>
		/// A reload always runs the forced pass, without the connectivity check that Initialize
		/// makes.
		/// </summary>
		public override Task ReloadAsync()
		{
			SecondLoad();

			return Task.CompletedTask;
		}

		/// <summary>
		/// Runs one after another: the chart, then top customers, then top products.
		/// </summary>
		async Task InitializeForInsightsSalesAsync(bool isForced = false)
		{
			await InitializeForInsightsChartAsync(isForced);
			await InitializeTopCustomersAsync(isForced);
			await InitializeTopProductsAsync(isForced);
		}

		async Task InitializeTopCustomersAsync(bool isForced)
		{
			await InitializeTopCustomersOrProductsAsync(false, isForced);
		}

		async Task InitializeTopProductsAsync(bool isForced)
		{
			await InitializeTopCustomersOrProductsAsync(true, isForced);
		}

		/// <summary>
		/// toLoadProductItems chooses products (true) or customers (false). Only web exceptions
		/// fall back to local data; any other exception propagates.
		/// </summary>
		async Task InitializeTopCustomersOrProductsAsync(bool toLoadProductItems, bool isForced)
		{
			var itemsList = new List<NativeInsightsTopCustomerProductItem>();

			if (isForced)
			{
				try
				{
					var items = toLoadProductItems ?
						await _nativeInsightsRepository.FetchAndCacheTopProductsAsync(CurrentSupplier, Session.CurrentUser, isForced)
						: await _nativeInsightsRepository.FetchAndCacheTopCustomersAsync(CurrentSupplier, Session.CurrentUser, isForced);

					itemsList = items.ToList();
				}
				catch (Exception e) when (e.IsWebException())
				{
					itemsList = toLoadProductItems ?
								_nativeInsightsRepository.GetTopProducts(CurrentSupplier, Session.CurrentUser).ToList() :
								_nativeInsightsRepository.GetTopCustomers(CurrentSupplier, Session.CurrentUser).ToList();
				}
			}
			else
			{
				itemsList = toLoadProductItems ?
							_nativeInsightsRepository.GetTopProducts(CurrentSupplier, Session.CurrentUser).ToList() :
							_nativeInsightsRepository.GetTopCustomers(CurrentSupplier, Session.CurrentUser).ToList();
			}

			// Gives a 1-based rank in repository order: the first item gets 1, the second 2.
			var counter = 0;

			var viewModels = new List<TopInsightCustomerProductItemViewModel>();
			itemsList.ForEach(item =>
			{
				var teamLead = ToTopInsightCustomerProductItemViewModel(++counter, item, toLoadProductItems);
				viewModels.Add(teamLead);
			});

			// Products and customers share this conversion and differ only in which list receives
			// the result.
			if (toLoadProductItems)
			{
				TopProductsList = viewModels.ToObservableCollection();
				return;
			}

			TopCustomersList = viewModels.ToObservableCollection();
		}

		/// <summary>
		/// The window is the current month. The midnight built from the UTC date has unspecified
		/// kind, so ToUniversalTime treats it as local. The end is the last day at the same time of
		/// day, not its end; a 30-day month gives day 1 to day 30.
		/// </summary>
		async Task InitializeCallRateCheckInsAsync(bool isForced = false)
		{
			var now = DateTime.UtcNow.Date;
			var fromTimestamp = new DateTime(now.Year, now.Month, 1).ToUniversalTime();
			var toTimestamp = fromTimestamp.AddMonths(1).AddDays(-1).ToUniversalTime();

			// Builds the list from local data first and collects customer ids whose users are not
			// stored locally.
			ConvertToScheduledCustomerItemViewModels(fromTimestamp, toTimestamp, out var missingIds);

			if (isForced)
			{
				// Fetches check-ins together with the users that were missing, then rebuilds so
				// the new users can be matched.
				await FetchAndCacheCallRateItemsAsync(fromTimestamp, toTimestamp, missingIds);

				ConvertToScheduledCustomerItemViewModels(fromTimestamp, toTimestamp, out _);
			}
		}

		/// <summary>
		/// Reads the current user's check-ins in the window. If looking up their customers returns
		/// nothing, every id is reported missing and CallRateList is left as it was. Otherwise
		/// check-ins with unknown customers are skipped and their ids reported.
		/// </summary>
		void ConvertToScheduledCustomerItemViewModels(DateTime fromTimestamp, DateTime toTimestamp, out List<int> missingIds)
		{
			missingIds = new List<int>();
			var datas = _taskRepository.GetRepresentativeCheckInList(CurrentSupplier, Session.CurrentUser.Id, null, false, fromTimestamp, toTimestamp);
			// A check-in without a customer id maps to 0.
			var customerIds = datas.Select(i => i.CustomerUserId.GetValueOrDefault()).Distinct().ToList();

			if (_userRepository.GetUsersByIds(CurrentSupplier, customerIds).IsNullOrEmpty())
			{
				missingIds.AddRange(customerIds);

				return;
			}

			var items = new List<ScheduledCustomerItemViewModel>();
			var missingIdsList = new List<int>();
			datas.ForEach(item =>
			{
				// A null view model only ever comes with a missing id here, so the else branch
				// never adds null.
				var viewModel = ToScheduledCustomerItemViewModel(item, out var missingId);
				if (viewModel is null && missingId.HasValue)
				{
					missingIdsList.Add(missingId.Value);

					// Returning from the lambda skips only this item, as continue would in a loop.
					return; // continue
				}

				items.Add(viewModel);
			});

			CallRateList = items.ToObservableCollection();
			missingIds.AddRange(missingIdsList);
		}

		/// <summary>
		/// Returns null and the customer id when that user is not stored locally; otherwise builds
		/// a row marked visited and not selectable.
		/// </summary>
		ScheduledCustomerItemViewModel ToScheduledCustomerItemViewModel(WpTask userItem, out int? missingCustomerId)
		{
			missingCustomerId = null;

			var user = _userRepository.GetUser(CurrentSupplier, userItem.CustomerUserId.GetValueOrDefault());
			if (user is null)
			{
				missingCustomerId = userItem.CustomerUserId.GetValueOrDefault();

				return null;
			}

			// Only UTC timestamps are converted; local or unspecified ones are used as they are,
			// so ShouldVisitDate is taken as a local date.
			var timestamp = userItem.Timestamp.GetValueOrDefault().Kind == DateTimeKind.Utc ?
							userItem.Timestamp.GetValueOrDefault().ToLocalTime() :
							userItem.Timestamp.GetValueOrDefault();

			return new ScheduledCustomerItemViewModel
			{
				User = user,
				IsVisited = true,
				CompanyName = !string.IsNullOrWhiteSpace(user.CompanyName) ? user.CompanyName : user.GetFullName(),
				CustomerUserId = user?.Id ?? 0,
				CheckedInUtcDateTime = userItem.Timestamp.GetValueOrDefault().ToUniversalTime(),
				ShouldVisitDate = timestamp.Date,
				IsEnabled = false,
				ShouldBeVisited = false,
				IsUploaded = userItem.IsUploaded
			};
		}

		async Task FetchAndCacheCallRateItemsAsync(DateTime fromTimestamp, DateTime toTimestamp, IList<int> missingCustomerIds)
		{
			var representativeUserId = Session.CurrentUser.Id;
			// Check-ins are always fetched; users are fetched in parallel only when some ids were
			// missing.
			var tasks = missingCustomerIds.IsNullOrEmpty() ?
			new Task[]
			{
				_taskRepository.FetchAndCacheRepresentativeCheckInsAsync(CurrentSupplier, representativeUserId, fromTimestamp, toTimestamp)
			} :
			new Task[]
			{
				_taskRepository.FetchAndCacheRepresentativeCheckInsAsync(CurrentSupplier, representativeUserId, fromTimestamp, toTimestamp),
				_userRepository.FetchAndCacheUsersAsync(CurrentSupplier, missingCustomerIds)
			};

			try
			{
				await Task.WhenAll(tasks);
			}
			catch (Exception e) when (e.IsWebException())
			{
			}
		}

		TopInsightCustomerProductItemViewModel ToTopInsightCustomerProductItemViewModel(int indexNumber, NativeInsightsTopCustomerProductItem item, bool isTopProductItem)
		{
			return new TopInsightCustomerProductItemViewModel
			{
				IndexNumber = indexNumber,
				Name = item.ItemName,
				CurrencySymbol = Settings.CurrencySymbol,
				TotalAmount = item.SalesAmount,
				GrowthState = !string.IsNullOrEmpty(item.GrowthState) ? item.GrowthState : "Remain",
				GrowthValue = item.GrowthValue,
				IsProduct = isTopProductItem,
			};
		}

		/// <summary>
		/// Sets the current period numbers and options before loading, because the total for the
		/// selected option reads them.
		/// </summary>
		async Task InitializeForInsightsChartAsync(bool isForced = false)
		{
			InitializeCurrentMonthYearQuarter();

			InitializeForInsightsTypeOptions();

			await InitialzeForSalesInsightsAsync(isForced);
		}

		void InitializeCurrentMonthYearQuarter()
		{
			var now = DateTime.Now;

			CurrentMonthNumber = now.Month;
			CurrentYearNumber = now.Year;
			// Integer division maps months to quarters: 1 to 3 become 1, 4 becomes 2, 12 becomes
			// 4.
			CurrentQuarterNumber = (now.Month + 2) / 3;
		}

		void InitializeForInsightsTypeOptions()
		{
			var options = new List<string>();
			options.Add(MonthInsightsChart);
			options.Add(QuarterInsightsChart);

			InsightsTypeOptions = options.ToObservableCollection();
		}

		/// <summary>
		/// Mode "sales" loads the sales chart; any other mode reaching here loads the collection
		/// chart.
		/// </summary>
		async Task InitialzeForSalesInsightsAsync(bool isForced = false)
		{
			NativeInsightsChart insights = null;

			if (isForced)
			{
				try
				{
					insights = Mode == "sales" ?
						await _nativeInsightsRepository.FetchAndCacheSalesNativeInsightsChartAsync(CurrentSupplier, Session.CurrentUser, isForced) :
						await _nativeInsightsRepository.FetchAndCacheCollectionNativeInsightsChartAsync(CurrentSupplier, Session.CurrentUser, isForced);
				}
				catch (Exception e) when (e.IsWebException())
				{
					insights = Mode == "sales" ?
								  _nativeInsightsRepository.GetNativeInsightsChart(CurrentSupplier, Session.CurrentUser, "sales") :
								  _nativeInsightsRepository.GetNativeInsightsChart(CurrentSupplier, Session.CurrentUser, "collection");
				}
			}
			else
			{
				insights = Mode == "sales" ?
							 _nativeInsightsRepository.GetNativeInsightsChart(CurrentSupplier, Session.CurrentUser, "sales") :
							 _nativeInsightsRepository.GetNativeInsightsChart(CurrentSupplier, Session.CurrentUser, "collection");
			}

			// When no chart is found, the selection and totals keep their earlier values.
			Insights = insights;
			if (Insights != null)
			{
				// Starts on the month chart. Setting the option may also trigger the subscription,
				// and the explicit call below still covers the case where the option was already
				// Month or no subscription exists yet.
				SelectedInsightsChart = insights.NativeInsightsCharts.FirstOrDefault(i => i.NativeInsightsDateType.EqualsIgnoreCase("month"));
				SelectedInsightTypeOption = MonthInsightsChart;
				GetCurrentTotalSalesBasedOnInsightsType();
			}
		}

		/// <summary>
		/// Looks up the selected chart's value for the current month or quarter. A missing value
		/// gives 0; an option other than Month or Quarter gives 0 and an empty title.
		/// </summary>
		void GetCurrentTotalSalesBasedOnInsightsType()
		{
			var now = DateTime.Now;
			var totalSales = decimal.Zero;
			var totalSalesTitle = string.Empty;

			switch (SelectedInsightTypeOption)
			{
				case MonthInsightsChart:
					// Data values are matched by period number, so a month chart holds values for
					// periods 1 to 12.
					var currentMonthTotalSales = SelectedInsightsChart.NativeInsightsChartDataValues.FirstOrDefault(i => i.InsightsPeriodValue == CurrentMonthNumber);
					totalSales = currentMonthTotalSales?.InsightsItemValue ?? decimal.Zero;
					// The month title is the full month name from the current culture.
					totalSalesTitle = now.ToString("MMMM");
					break;
				case QuarterInsightsChart:
					var currentQuarterTotalSales = SelectedInsightsChart.NativeInsightsChartDataValues.FirstOrDefault(i => i.InsightsPeriodValue == CurrentQuarterNumber);
					totalSales = currentQuarterTotalSales?.InsightsItemValue ?? decimal.Zero;
					// The quarter title comes from the data point's own name and is null when no
					// value matched.
					totalSalesTitle = currentQuarterTotalSales?.InsightsItemName;
					break;
			}

			CurrentTotalSales = totalSales;
			CurrentTotalSalesTitle = totalSalesTitle;
		}

		/// <summary>
		/// Re-raises the flags that are computed from other properties after a pass completes,
		/// including ones whose setters did not change.
		/// </summary>
		void UpdateUI()
		{
			RaisePropertyChanged(() => HasInsights);
			RaisePropertyChanged(() => HasTopCustomers);
			RaisePropertyChanged(() => HasTopProducts);
			RaisePropertyChanged(() => HasCallRateList);
		}
	}
}
