/*
 * Shows a supplier's call-rate insight entries, newest first, as a bindable list. Initialize seeds
 * the list from the tasks passed in the navigation parameter. Both refresh commands force a
 * repository fetch and then rebuild the same collection in place. HasCallRate is derived from the
 * list and is raised explicitly after a setter call or a fetch.
 */
namespace Alvevo.Arclight.Base.Core.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Alvevo.Arclight.Base.Core.Models.Alvevo;
    using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
    using Alvevo.Arclight.Base.Core.Repositories;
    using Alvevo.Arclight.Base.Core.Resources;
    using Humanizer;
    using Xamarin.Forms;

    public class NativeInsightsCallRateViewModel : BaseViewModel<Parameters.NativeInsightsCallRateParameter>
    {
        private readonly INativeInsightsRepository _nativeInsightsRepository;
        private readonly IUserRepository _userRepository;
        private bool _isEmptyViewRefreshing;
        private ObservableCollection<CallRateModel> _callRateList = new ObservableCollection<CallRateModel>();

        public NativeInsightsCallRateViewModel(INativeInsightsRepository nativeInsightsRepository, IUserRepository userRepository)
        {
            this._nativeInsightsRepository = nativeInsightsRepository;
            this._userRepository = userRepository;
        }

        public override string Title => AppResource.InsightsTitleForCallRate;

        public bool IsEmptyViewRefreshing
        {
            get => this._isEmptyViewRefreshing;
            set
            {
                if (this._isEmptyViewRefreshing == value)
                {
                    return;
                }

                this._isEmptyViewRefreshing = value;
                this.RaisePropertyChanged(() => this.IsEmptyViewRefreshing);
            }
        }

        /// <summary>
        /// Computed on every read, so it changes only when a notification is raised for it, not on
        /// each Add.
        /// </summary>
        public bool HasCallRate => this.CallRateList != null && this.CallRateList.Count > 0;

        public ObservableCollection<CallRateModel> CallRateList
        {
            get => this._callRateList;
            set
            {
                // ObservableCollection uses reference equality, so assigning the same instance
                // raises nothing.
                if (Equals(this.CallRateList, value))
                {
                    return;
                }

                this._callRateList = value;
                // HasCallRate depends on the list, so replacing the collection must notify it as
                // well.
                this.RaisePropertyChanged(() => this.HasCallRate);
                this.RaisePropertyChanged(() => this.CallRateList);
            }
        }

        /// <summary>
        /// Each read of this property builds a new Command instance.
        /// </summary>
        public ICommand RefreshCommand => new Command(async () => { await this.RefreshDataAsync(); });

        public ICommand EmptyViewRefreshCommand => new Command(async () => { await this.RefreshDataAsync(); });

        public override Task Initialize()
        {
            this.InitializeCallRate();

            return base.Initialize();
        }

        public void InitializeCallRate()
        {
            var callRateInsights = this.InitialParameter.CallRateInsights;
            if (callRateInsights.IsNullOrEmpty())
            {
                return;
            }

            this.InitializeCallRateObservableCollection(callRateInsights);
        }

        public void InitializeCallRateObservableCollection(IList<WpTask> callRateInsights)
        {
            // Entries with a null Timestamp sort last under OrderByDescending. Their Date then
            // falls back to DateTime.MinValue.
            foreach (var callRate in callRateInsights.ToList().OrderByDescending(i => i.Timestamp))
            {
                this.CallRateList.Add(new CallRateModel
                {
                    Date = callRate.Timestamp ?? DateTime.MinValue,
                    Status = callRate.TaskType.Humanize(LetterCasing.Title),
                    CompanyName = this._userRepository.GetUser(Session.Supplier, callRate.CustomerUserId.GetValueOrDefault())?.ToString()
                });
            }
        }

        public async Task RefreshDataAsync()
        {
            // The loading indicator is shown only if a pull-to-refresh or an empty-view refresh
            // started this call.
            this.IsLoading = this.IsRefreshing || this.IsEmptyViewRefreshing;
            // Passing true forces the repository to fetch rather than reuse its cache.
            await this.FetchAndCacheCallRateAsync(true);
            this.IsRefreshing = false;
            this.IsEmptyViewRefreshing = false;
            this.IsLoading = false;
        }

        public async Task FetchAndCacheCallRateAsync(bool isForced = false)
        {
            var callRateInsights = await this._nativeInsightsRepository.FetchAndCacheCallRateAsync(this.CurrentSupplier, this.Session.CurrentUser, isForced);

            // The list is cleared first, so a null or empty result leaves it empty instead of
            // keeping stale entries.
            this.CallRateList.Clear();
            if (!callRateInsights.IsNullOrEmpty())
            {
                this.InitializeCallRateObservableCollection(callRateInsights);
            }

            // Clear and Add do not notify HasCallRate, so it is raised here after the rebuild.
            await this.RaisePropertyChanged(() => this.HasCallRate);
        }
    }
}
