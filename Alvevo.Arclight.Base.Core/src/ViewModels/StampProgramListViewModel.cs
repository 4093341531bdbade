/*
 * Backs a two-segment list of stamp programs. Initialize shows the progress bar and starts a
 * background load. The load fetches programs filtered by account and tier into StampList, then
 * fetches the customer's participated stamps, then calls RefreshStampList to mark participation
 * and pick the rows for the selected segment. Switching segments later reruns the same refresh on
 * the StampList already held in memory. ReloadAsync simply repeats Initialize.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Syncfusion.XForms.Buttons;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class StampProgramListViewModel : BaseViewModel
    {
        private readonly IUserIntegrityService _userIntegrityService;

        public StampProgramListViewModel(IUserIntegrityService userIntegrityService)
        {
            _userIntegrityService = userIntegrityService;
            // RefreshStampList treats segment index 0 as current and upcoming campaigns and index
            // 1 as past ones.
            this.ItemCollection = ConstantValues.GetDocumentGroupList(PopupType.StampPrograms);
            BindEvents();
        }

        /// <summary>
        /// Holds the full eligible list from the last load. FilteredStampList is always rebuilt
        /// from this list, never fetched directly.
        /// </summary>
        private List<StampProgramItem> StampList { get; } = new List<StampProgramItem>();
        private bool _isProgressBarVisible;
        private int _selectedDocumentViewGroupIndex;
        private ObservableCollection<StampProgramItem> _filteredStampList = new ObservableCollection<StampProgramItem>();
        private WpConsumerParticipatedStampsContainer _participatedStamps;

        private void BindEvents()
        {
            // Because the setter returns early when the value is unchanged, tapping the segment
            // that is already selected does not trigger a refresh.
            this.OnChanged(() => SelectedDocumentViewGroupIndex, () =>
            {
                OnChangingDocumentViewGroupIndex();
            });
        }

        #region Lifecycle

        /// <summary>
        /// Returns false only when the refresh throws, after HandleException has run.
        /// </summary>
        private bool OnChangingDocumentViewGroupIndex()
        {
            try
            {
                // Update the UI based on the selected tab.
                return RefreshStampList();
            }
            catch (System.Exception ex)
            {
                HandleException(ex);
            }

            return false;
        }

        #endregion

        #region Properties

        public bool IsProgressBarVisible
        {
            get => _isProgressBarVisible;
            private set
            {
                if (_isProgressBarVisible == value)
                    return;

                _isProgressBarVisible = value;

                RaisePropertyChanged(() => IsProgressBarVisible);
            }
        }
        public override string Title => AppResource.StampProgram;

        public int SelectedDocumentViewGroupIndex
        {
            get => _selectedDocumentViewGroupIndex;
            set
            {
                if (_selectedDocumentViewGroupIndex == value)
                    return;

                _selectedDocumentViewGroupIndex = value;

                RaisePropertyChanged(() => SelectedDocumentViewGroupIndex);
            }
        }

        public ObservableCollection<SfSegmentItem> ItemCollection { get; }

        public ObservableCollection<StampProgramItem> FilteredStampList
        {
            get => _filteredStampList;
            private set
            {
                // RefreshStampList assigns a new collection each time, so this check passes and
                // the change is raised on every refresh.
                if (Equals(FilteredStampList, value))
                    return;

                _filteredStampList = value;
                RaisePropertyChanged(() => FilteredStampList);
            }
        }

        /// <summary>
        /// Each loaded value is also copied to Session.ParticipatedStamps by
        /// InvokeParticipatedStampApiAsync.
        /// </summary>
        WpConsumerParticipatedStampsContainer ParticipatedStamps
        {
            get => _participatedStamps;
            set
            {
                if (Equals(_participatedStamps, value))
                    return;

                _participatedStamps = value;
                RaisePropertyChanged(() => ParticipatedStamps);
            }
        }

        #endregion

        #region Routines
        public override Task Initialize()
        {
            IsProgressBarVisible = true;
            UpdateUiStamp();

            // Initialize returns a completed task at once, so awaiting it or ReloadAsync does not
            // wait for this load. The stamp list must load first, because the participated call
            // does nothing while StampList is empty. The progress bar is cleared outside the try
            // block, so it hides even after an error.
            RunInBackground(async () =>
            {
                try
                {
                    await InvokeStampListApiAsync();
                    await InvokeParticipatedStampApiAsync();

                    RefreshStampList();
                }
                catch (System.Exception ex)
                {
                    await HandleExceptionAsync(ex);
                }

                IsProgressBarVisible = false;

                UpdateUiStamp();
            });

            return Task.CompletedTask;
        }

        private async Task<bool> InvokeParticipatedStampApiAsync()
        {
            try
            {
                // When no programs were loaded, ParticipatedStamps and the session copy keep
                // whatever value they held before.
                if (StampList.Count <= 0)
                    return false;

                var user = Session.CurrentUser;
                ParticipatedStamps = await FetchService.GetConsumerParticipatedStamp(CurrentSupplier, user);
                Session.ParticipatedStamps = ParticipatedStamps;
            }
            catch (System.Exception)
            {
                // The exception reaches the catch in Initialize, which skips RefreshStampList for
                // that load.
                throw;
            }
            return true;
        }

        private async Task<bool> InvokeStampListApiAsync()
        {
            try
            {
                // GetStampListFromApiAsync handles its own errors and returns an empty list. A
                // failed fetch therefore still clears StampList.
                var retData = await GetStampListFromApiAsync();
                StampList.Clear();
                StampList.AddRange(retData);
                return true;
            }
            catch (System.Exception e)
            {
                await HandleExceptionAsync(e);
                return false;
            }
        }

        private async Task<List<StampProgramItem>> GetStampListFromApiAsync()
        {
            try
            {
                var user = Session.SelectedCustomer;

                // Get customer tier
                string tierName = GetCustomerTierName();

                // With no selected customer, 0 is sent to the API and used for the eligibility
                // check.
                var customerId = user?.Id ?? 0;

                var ret = await FetchService.GetStampPrograms(CurrentSupplier, customerId, 10000);

                // A null response or null Data becomes an empty list, so the filters below always
                // run on a list.
                var list = ret?.Data ?? new List<StampProgramItem>();

                var listsList = list
                    .Where(i => i.IsEligibleToAccountId(customerId))
                    .ToList();


                // Client side filtering the tier
                var filtered = listsList
                    .Where(i => i.IsEligibleToTier(tierName))
                    .ToList();

                return filtered;
            }
            catch (System.Exception ex)
            {
                await HandleExceptionAsync(ex, false);
                return new List<StampProgramItem>();
            }
        }

        /// <summary>
        /// Returns "Premium" when the customer is flagged premium or their last tier change was
        /// premium-approved. Otherwise it returns "General", which includes the case with no
        /// selected customer.
        /// </summary>
        private string GetCustomerTierName()
        {
            var customer = Session.SelectedCustomer;

            var isTierPremium = customer?.IsPremium ?? false;
            if (isTierPremium == true)
                return "Premium";

            // .Result blocks the background thread until the tier-change task finishes. A null
            // task leaves lastTierChange null, which falls through to "General".
            var lastTierChange = _userIntegrityService.GetLastTierChanging(CurrentSupplier, customer)?.Result;
            if (lastTierChange?.IsPremiumApproved == true)
                return "Premium";

            return "General";
        }

        private bool RefreshStampList()
        {
            foreach (var item in StampList)
            {
                // Participation is recomputed on every refresh, so a segment switch reflects the
                // latest ParticipatedStamps.
                item.IsParticipated = RewardService.IsParticipated(item, ParticipatedStamps);
            }

            // Any index other than 0 or 1 leaves FilteredStampList as it was, though the items
            // still get participation and Source updated.
            if (SelectedDocumentViewGroupIndex == 0)
            {
                // Show Current and Upcoming Campaigns
                var list = StampList.Where(i => i.IsPast == false);
                FilteredStampList = new ObservableCollection<StampProgramItem>(list);
            }
            else if (SelectedDocumentViewGroupIndex == 1)
            {
                // Show Past Campaigns
                var list = StampList.Where(i => i.IsPast == true);
                FilteredStampList = new ObservableCollection<StampProgramItem>(list);
            }

            foreach (var item in FilteredStampList)
            {
                new StampDetailPageParameter(item, this);

                // Each visible item gets a reference back to this view model.
                item.Source = this;
            }


            return UpdateUiStamp();
        }

        /// <summary>
        /// Raises both notifications even when nothing changed, which forces the bindings to
        /// re-read. It always returns true, so RefreshStampList reports success through it.
        /// </summary>
        public bool UpdateUiStamp()
        {
            RaisePropertyChanged(() => FilteredStampList);
            RaisePropertyChanged(() => IsProgressBarVisible);

            return true;
        }

        #endregion

        public override Task ReloadAsync()
        {
            return Initialize();
        }
    }
}
