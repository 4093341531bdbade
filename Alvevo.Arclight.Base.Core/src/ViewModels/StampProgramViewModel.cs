/*
 * Backs a stamp-card page. It loads a supplier's stamp program and the current customer's
 * participation in it, lays the program's milestones out as rows of up to four circular tiles, and
 * lets the customer join the program or open a reward popup from a tile. Initialize must run its
 * steps in order because each API call takes the previous result as input, and every result lands
 * in a property that raises change notifications. Fetched milestones are written back into
 * InitialParameter.Updated, so Milestones, TileCount, Title and Description all read from that
 * shared parameter object. After a successful join, Initialize runs again and the sender page is
 * asked to reload.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    /// <summary>
    /// The page parameter type fixes InitialParameter. Most read-only values here fall back to
    /// empty, zero or a literal when its Updated program is null.
    /// </summary>
    public class StampProgramViewModel : BaseViewModel<StampDetailPageParameter>
    {
        /// <summary>
        /// Service responsible for communicating with the API.
        /// </summary>
        private readonly IFetchService _fetchService;

        public StampProgramViewModel(IFetchService fetchService)
        {
            _fetchService = fetchService;
        }

        public string Description => InitialParameter?.Updated?.Description ?? string.Empty;

        /// <summary>
        /// Each read builds a new Command. The lambda awaits ParticipateStampInBackGroundAsync,
        /// which itself hands its work to RunInBackground.
        /// </summary>
        public Command ParticipateStampCommand =>
            new Command(async () => await ParticipateStampInBackGroundAsync());

        #region -- Private Helpers --

        /// <summary>
        /// The current instance of a supplier's customer.
        /// </summary>
        private WpUser _currentCustomer;
        private WpUser CurrentCustomer
        {
            get => _currentCustomer;
            set
            {
                if (Equals(_currentCustomer, value))
                    return;
                _currentCustomer = value;
                RaisePropertyChanged(() => CurrentCustomer);
            }
        }

        /// <summary>
        /// Stores boolean value that indicates whether the loggedIn
        /// supplier customer can start the stamp.
        /// </summary>
        private bool _canStartStamp;
        public bool CanStartStamp
        {
            get => _canStartStamp;
            private set
            {
                if (_canStartStamp == value) return;
                _canStartStamp = value;
                RaisePropertyChanged(() => CanStartStamp);
            }
        }

        /// <summary>
        /// Stores boolean value that indicates whether the congratulation
        /// message should be shown.
        /// </summary>
        private bool _isCongratulationVisible;
        public bool IsCongratulationVisible
        {
            get => _isCongratulationVisible;
            private set
            {
                if (_isCongratulationVisible == value)
                    return;

                _isCongratulationVisible = value;
                // IsWhatIsInsideVisible is derived from this flag, so both names are raised
                // whenever it changes, and the two popup sections are always opposite.
                RaisePropertyChanged(() => IsWhatIsInsideVisible);
                RaisePropertyChanged(() => IsCongratulationVisible);
            }
        }

        public bool IsWhatIsInsideVisible => !IsCongratulationVisible;

        /// <summary>
        /// Passing a null milestone and false takes the early branch in
        /// ShowStampProgramPopupInBackground. That branch only hides the popup and leaves
        /// StampRewardList and IsCongratulationVisible as they were.
        /// </summary>
        public ICommand ClosePopupCommand => new Command(() =>
        {
            ShowStampProgramPopupInBackground(milestone: null, updatedDate: ConstantValues.NullDate, isVisible: false);
        });

        /// <summary>
        /// Stores the stampProgram object received by navigatedPageParameter.
        /// </summary>
        private StampProgramItem _stampProgram;
        private StampProgramItem StampProgram
        {
            get => _stampProgram;
            set
            {
                if (Equals(_stampProgram, value))
                    return;
                _stampProgram = value;
                RaisePropertyChanged(() => StampProgram);
            }
        }

        /// <summary>
        /// Stores the milestones model of the fetched stamp program.
        /// </summary>
        private List<WpMilestone> Milestones
        {
            // With no Updated program, the getter returns a fresh empty list on each read and the
            // setter discards the value. Equals compares list references, so assigning the same
            // list instance does nothing.
            get => InitialParameter?.Updated?.Milestones ?? new List<WpMilestone>();
            set
            {
                if (Equals(Milestones, value))
                    return;

                // Writes into the shared parameter object, so the milestones fetched in Initialize
                // replace the ones the page was opened with.
                if (InitialParameter?.Updated != null)
                    InitialParameter.Updated.Milestones = value ?? new List<WpMilestone>();

                RaisePropertyChanged(() => Milestones);
            }
        }

        public int TileCount => InitialParameter?.Updated?.MaximumStampNumber ?? 0;

        /// <summary>
        /// Determines the number of rows to be drawn.
        /// Computed using maximumStampNumber retrieved from by api.
        /// </summary>
        public int RowCount
        {
            get
            {
                var tileNumber = TileCount;
                // Ceiling division by four tiles per row. TileCount 10 gives 10/4 = 2 with
                // remainder 2, so 3 rows. TileCount 8 gives exactly 2 rows, and TileCount 0 gives
                // 0 rows, so no tiles are built.
                var rowCount = tileNumber / 4;
                if (tileNumber % 4 == 0)
                    return rowCount;

                rowCount++;
                return rowCount;
            }
        }

        /// <summary>
        /// Stores the collection of rows to be drawn.
        /// </summary>
        private ObservableCollection<MilestoneRowItem> _rows;
        public ObservableCollection<MilestoneRowItem> Rows
        {
            get => _rows;
            private set
            {
                if (Equals(Rows, value))
                    return;
                _rows = value;
                RaisePropertyChanged(() => Rows);
            }
        }

        /// <summary>
        /// Falls back to a fixed literal rather than a resource string when no program was passed.
        /// </summary>
        public override string Title => InitialParameter?.Updated?.Title ?? "Stamp Program Name";

        /// <summary>
        /// Holds the coupon items of the milestone whose popup was last opened.
        /// ShowStampProgramPopupInBackground replaces it as a whole.
        /// </summary>
        private ObservableCollection<ConsumerStampCouponItem> _stampRewardList;
        public ObservableCollection<ConsumerStampCouponItem> StampRewardList
        {
            get => _stampRewardList;
            private set
            {
                if (Equals(StampRewardList, value))
                    return;
                _stampRewardList = value;
                RaisePropertyChanged(() => StampRewardList);
            }
        }

        private bool _isStampProgramPopupVisible;
        public bool IsStampProgramPopupVisible
        {
            get => _isStampProgramPopupVisible;
            set
            {
                if (_isStampProgramPopupVisible == value)
                    return;
                _isStampProgramPopupVisible = value;
                RaisePropertyChanged(() => IsStampProgramPopupVisible);
            }
        }

        /// <summary>
        /// Builds the tap command for one tile. A tile whose milestone lookup found nothing gets a
        /// command that does nothing, so tapping it cannot open the popup.
        /// </summary>
        private ICommand GetShowStampProgramPopupCommand(WpMilestone milestone, DateTime updatedDate)
        {
            if (milestone == null)
                return new Command(() => { });

            return new Command(() => ShowStampProgramPopupInBackground(milestone, updatedDate, true));
        }

        /// <summary>
        /// The customer's participation state.
        /// </summary>
        private WpConsumerParticipatedStamp _participated;
        private WpConsumerParticipatedStamp Participated
        {
            get => _participated;
            set
            {
                if (Equals(_participated, value))
                    return;
                _participated = value;
                RaisePropertyChanged(() => Participated);
            }
        }

        /// <summary>
        /// Stores the sortedStampProgramLogs that retrieved by api.
        /// </summary>
        private List<WpStampProgramLog> _sortedStampProgramLogs;
        private List<WpStampProgramLog> SortedStampProgramLogs
        {
            get => _sortedStampProgramLogs;
            set
            {
                if (Equals(SortedStampProgramLogs, value))
                    return;
                _sortedStampProgramLogs = value;
                RaisePropertyChanged(() => SortedStampProgramLogs);
            }
        }

        /// <summary>
        /// Stores the Stamp ID based on nullable passing paramater.
        /// </summary>
        private int StampId => InitialParameter?.Updated?.Id ?? 0;

        /// <summary>
        /// Stores the value whether this page is used for participating stamp or not.
        /// </summary>
        private bool _isParticipatingStamp;
        /// <summary>
        /// Set only after a successful participation, and UpdateUi checks it to ask the sending
        /// page to reload. It is only ever assigned true here, so every later UpdateUi call in this
        /// view model also triggers that reload.
        /// </summary>
        private bool IsParticipatingStamp
        {
            get => _isParticipatingStamp;
            set
            {
                if (_isParticipatingStamp == value) return;
                _isParticipatingStamp = value;
                RaisePropertyChanged(() => IsParticipatingStamp);
            }
        }

        #endregion

        #region -- Overrides --

        /// <summary>
        /// Returns an already completed task. The loading itself is the delegate handed to
        /// RunInBackground, so awaiting the returned task does not by itself wait for that
        /// delegate.
        /// </summary>
        public override Task Initialize()
        {
            RunInBackground(() =>
            {
                try
                {
                    // Get required parameters.
                    CurrentCustomer = Session.SelectedCustomer;

                    // Order matters here. The program fetch needs CurrentCustomer's id, Milestones
                    // copies the fetched program's milestones, and the participation fetch is
                    // given StampProgram. A failed fetch yields null, and the later steps fall
                    // back to empty lists.
                    StampProgram = GetStampProgramFromApi();
                    Milestones = GetMilestones();
                    Participated = GetParticipatedStampFromApi();

                    // Participation logs supply the dates shown on tiles. With no participation
                    // the list is empty, and every tile gets NullDate.
                    SortedStampProgramLogs = Participated?.GetSortedStampProgramLogs() ?? new List<WpStampProgramLog>();

                    // Must follow the participation fetch, since CanUserStartStamp reads
                    // Participated.
                    CanStartStamp = CanUserStartStamp();

                    // Rows are rebuilt only once Milestones and SortedStampProgramLogs hold the
                    // fresh data. UpdateUi then re-raises the bound properties.
                    RefreshMilestones();
                    UpdateUi();
                }
                catch (Exception ex)
                {
                    HandleException(ex);
                }
            });

            return  Task.CompletedTask;
        }

        #endregion

        #region -- Private Helpers --

        private StampProgramItem GetStampProgramFromApi()
        {
            try
            {
                // Without a selected customer, the consumer id sent is 0. Any exception is
                // reported through HandleException and turned into a null program, which leaves
                // Milestones empty.
                var consumerId = CurrentCustomer?.Id ?? 0;
                var result = _fetchService.GetStampProgramByIdAndAccountId(CurrentSupplier, StampId, consumerId);
                return result?.Result?.Data;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        private List<WpMilestone> GetMilestones()
        {
            return StampProgram?.Milestones ?? new List<WpMilestone>();
        }

        /// <summary>
        /// Determines whether this user can start participating athe current stamp program or not.
        /// </summary>
        /// <returns><c>true</c>, if user can start the stamp, <c>false</c> otherwise.</returns>
        private bool CanUserStartStamp()
        {
            // Checks run from program to participation. No Updated program allows starting; a past
            // or upcoming program forbids it; no participation record allows it; a past record
            // forbids it; an empty ParticipationStatus allows it; otherwise the answer is
            // IsCompleted. For example, a current program whose record has a status but is not
            // completed returns false.
            var canStart = true;

            // If the `stampProgram` is past, then the supplier prevents consumer participation
            // to set the stamp again.
            if (InitialParameter?.Updated == null)
                return canStart;

            if (InitialParameter.Updated.IsPast)
                return false;

            // If the `stampProgram` is upcoming, then the supplier prevents
            // this consumer to participate this stamp for now.
            if (InitialParameter.Updated.IsUpcoming)
                return false;

            // Consumer cannot participate a stamp if its state (parcipated object) is past.
            if (Participated == null)
                return canStart;

            if (Participated.IsPast)
                return false;

            // If the consumer has just started the stamp (stamp program is not yet attached),
            // consumer can continue to collect such stamp.
            if (string.IsNullOrEmpty(Participated.ParticipationStatus))
                return true;

            // If the consumer's statement has been completed, the user can attach the next stamp
            //program if any.
            return Participated.IsCompleted;
        }

        /// <summary>
        /// Sends the freshly fetched StampProgram, not InitialParameter.Updated. Errors become
        /// null, which CanUserStartStamp treats as not yet participating.
        /// </summary>
        private WpConsumerParticipatedStamp GetParticipatedStampFromApi()
        {
            try
            {
                var result = _fetchService.GetConsumerParticipatedStamp(CurrentSupplier, StampProgram, CurrentCustomer);
                return result?.Result;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        /// <summary>
        /// Always returns true. Each call assigns a new collection, so Rows raises its change
        /// notification every time.
        /// </summary>
        private bool RefreshMilestones()
        {
            Rows = CreateCircleRowsFromMilestones();
            return true;
        }

        /// <summary>
        /// Builds rows of up to four tiles for TileCount tiles. Tile n gets a circle if some
        /// milestone has StampNumber n, or failing that if any milestone has a StampNumber above n,
        /// so tiles after the last milestone get no circle. On an error, it reports the exception
        /// and returns the rows built so far.
        /// </summary>
        private ObservableCollection<MilestoneRowItem> CreateCircleRowsFromMilestones()
        {
            var circleRows = new ObservableCollection<MilestoneRowItem>();

            try
            {
                var milestones = Milestones;
                // With no milestones, no rows are built even when TileCount is positive.
                if (milestones.Count <= 0) return circleRows;

                // Sorting by StampNumber makes the FirstOrDefault calls below pick the lowest
                // matching milestone.
                milestones = milestones.OrderBy(i => i.StampNumber).ToList();
                // Only logs since the stamp count last dropped to zero are used, and they come
                // back with the highest Id first.
                var sortedStampProgramLogs = GetLastCycleProgramLogs(SortedStampProgramLogs ?? new List<WpStampProgramLog>(),
                    i => i.Id, isAscending: false);
                var tileIndex = 0;

                for (var rowIndex = 0; rowIndex < RowCount; rowIndex++)
                {
                    var mRow = new MilestoneRowItem(rowIndex);
                    for (var tileExists = 0; tileExists < 4; tileExists++)
                    {
                        // Tiles are numbered from 1 while tileIndex counts from 0. For example,
                        // the third tile of the second row has tileIndex 6 and number 7.
                        var actualTileNumber = tileIndex + 1;
                        var sortingPredicate = CompareTileNumberWithMilestoneNumber(actualTileNumber, Operators.Equals);
                        // The LessThan case matches milestones whose StampNumber is greater than
                        // the tile number, so it finds a later milestone that this tile leads up
                        // to.
                        var lessThenPredicate = CompareTileNumberWithMilestoneNumber(actualTileNumber, Operators.LessThan);
                        // A stamped tile gets a log's date and an unstamped one gets NullDate. The
                        // popup later uses that date to decide whether to show the congratulation
                        // section.
                        var stampProgramLogDate = GetStampProgramLogDate(tileIndex, sortedStampProgramLogs);

                        var mEntityMilestone = milestones?.FirstOrDefault(sortingPredicate);
                        var showPopupCommand = GetShowStampProgramPopupCommand(mEntityMilestone, stampProgramLogDate);

                        // Computed from the exact match only. When the fallback branch below is
                        // taken, this is false and the popup command is the no-op one, so such
                        // filler tiles are never shown as rewards or as redeemed.
                        var isMilestoneReward = mEntityMilestone?.IsReward == true;

                        if (mEntityMilestone != null)
                        {
                            // A milestone counts as redeemed on its tile only when it is also a
                            // reward.
                            var isMilestoneRewardRedeemed = mEntityMilestone.IsFullyRedeemed && isMilestoneReward;
                            var milestoneTile = new MilestoneItem(tileExists, actualTileNumber, isMilestoneReward,
                                                    isMilestoneRewardRedeemed, stampProgramLogDate, showPopupCommand);
                            mRow.CircleList.Add(milestoneTile);
                        }
                        else
                        {
                            mEntityMilestone = milestones?.FirstOrDefault(lessThenPredicate);
                            if (mEntityMilestone != null)
                            {
                                var isRewardRedeemed = mEntityMilestone.IsFullyRedeemed && isMilestoneReward;
                                var milestoneTile = new MilestoneItem(tileExists, actualTileNumber, isMilestoneReward, 
                                                        isRewardRedeemed, stampProgramLogDate, showPopupCommand);
                                mRow.CircleList.Add(milestoneTile);
                            }
                        }
                        tileIndex++;

                        // Stops the row early at the last tile, so with TileCount 10 the third row
                        // holds only two tiles. RowCount supplies exactly enough rows for the
                        // outer loop to end there.
                        if (tileIndex >= TileCount)
                            break;
                    }
                    circleRows.Add(mRow);
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            return circleRows;
        }

        /// <summary>
        /// Filter program logs only on the last cycle.
        /// </summary>
        /// <returns>The last cycle program logs.</returns>
        /// <param name="sortedStampProgramLogs">Sorted stamp program logs.</param>
        /// <param name="orderByClause">Order by clause.</param>
        /// <param name="isAscending">If set to <c>true</c> is ascending.</param>
        private static List<WpStampProgramLog> GetLastCycleProgramLogs(List<WpStampProgramLog> sortedStampProgramLogs, Func<WpStampProgramLog, object> orderByClause, bool isAscending)
        {
            // Walks the logs from the highest Id down, keeping each one and stopping after the
            // first whose StampProgression is 0 or less, which is itself kept. For example, Ids 1
            // to 5 with progressions 1, 2, 0, 1, 2 yield Ids 5, 4 and 3. A null input becomes an
            // empty list, and an empty input is returned as is.
            if (sortedStampProgramLogs == null)
                sortedStampProgramLogs = new List<WpStampProgramLog>();

            if (sortedStampProgramLogs.Count <= 0)
                return sortedStampProgramLogs;

            var programLogs = new List<WpStampProgramLog>();
            // The input is re-sorted here, so the order the caller passes in does not matter.
            sortedStampProgramLogs = sortedStampProgramLogs.OrderByDescending(i => i.Id).ToList();

            foreach (var t in sortedStampProgramLogs)
            {
                var stampProgression = t.StampProgression;
                programLogs.Add(t);
                if (stampProgression <= 0)
                    break;
            }

            // The caller chooses the final order. With a null clause, the highest-Id-first order
            // from the walk is kept.
            if (orderByClause != null)
            {
                programLogs = isAscending ? 
                    programLogs.OrderBy(orderByClause).ToList() : programLogs.OrderByDescending(orderByClause).ToList();
            }

            return programLogs;
        }

        private static DateTime GetStampProgramLogDate(int tileIndex, List<WpStampProgramLog> sortedStampProgramLogs)
        {
            var date = ConstantValues.NullDate;
            if (sortedStampProgramLogs.Count <= 0) return date;

            // Keeps logs whose StampProgression exceeds the zero-based tile index, meaning at
            // least tileIndex + 1 stamps had been collected. It returns the CreatedAt of the log
            // with the highest progression, with the higher Id breaking ties. With progressions 2,
            // 1 and 0, tiles 0 and 1 both get the date of the progression-2 log, and tile 2 gets
            // NullDate.
            var programLogs = sortedStampProgramLogs.Where(i => i.StampProgression > tileIndex)
                .OrderByDescending(i => i.StampProgression).ThenByDescending(i => i.Id).ToList();

            if (programLogs.Count <= 0) return date;

            date = programLogs[0].CreatedAt;
            return date;
        }

        private static Func<WpMilestone, bool> CompareTileNumberWithMilestoneNumber(int tileNumber,
            Operators comparingOperator)
        {
            switch (comparingOperator)
            {
                case Operators.Equals:
                    return (i) => i.StampNumber == tileNumber;
                case Operators.LessThan:
                    return (i) => i.StampNumber > tileNumber;
                // The MoreThan case, and any other value, matches milestones whose StampNumber is
                // below the tile number.
                case Operators.MoreThan:
                default:
                    return (i) => i.StampNumber < tileNumber;
            }
        }

        /// <summary>
        /// Shows or hides the stamp program popup in background.
        /// </summary>
        /// <param name="milestone">Milestone.</param>
        /// <param name="updatedDate">Updated date.</param>
        /// <param name="isVisible">If set to <c>true</c> is visible.</param>
        private void ShowStampProgramPopupInBackground(WpMilestone milestone, DateTime updatedDate, bool isVisible)
        {
            // When hiding, or when no milestone is given, only the visibility flag is set to
            // isVisible, and the reward list is left untouched. A milestone that is not a reward
            // returns without changing anything, so its popup never opens.
            RunInBackground(() =>
            {
                if (!isVisible || milestone == null)
                {
                    IsStampProgramPopupVisible = isVisible;
                    return;
                }

                if (!milestone.IsReward)
                    return;

                // If the updated date is greater than null date, then
                // it means user is just participated latent coupons.
                IsCongratulationVisible = updatedDate > ConstantValues.NullDate;

                var coupons =  milestone.Coupons ?? new List<WpConsumerStampCoupon>();
                var currencySymbol = Settings?.CurrencySymbol ?? string.Empty;

                var listOfCoupons = new List<ConsumerStampCouponItem>();
                for (var i = 0; i < coupons.Count; i++)
                {
                    // Each coupon item gets its position in the list and the settings' currency
                    // symbol, which is empty when settings are missing.
                    var item = new ConsumerStampCouponItem(coupons[i], i, currencySymbol);
                    listOfCoupons.Add(item);
                }

                // The new list is raised before the visibility flag, so bindings already see this
                // milestone's coupons when the popup is shown.
                StampRewardList = new ObservableCollection<ConsumerStampCouponItem>(listOfCoupons);
                IsStampProgramPopupVisible = isVisible;
            });
        }

        /// <summary>
        /// Participates the supplier stamp in background.
        /// </summary>
        private async Task ParticipateStampInBackGroundAsync()
        {
            RunInBackground(async () =>
            {
                try
                {
                    Dialog.ShowLoading();
                    var stampProgram = InitialParameter?.Updated;
                    var result = await _fetchService.ParticipateStampAsync(CurrentSupplier, CurrentCustomer, stampProgram);
                    // A null result shows no alert and changes no state, but Initialize still runs
                    // again. A result with an empty Code counts as success; otherwise the server's
                    // Message is shown, or a generic error text when the Message is empty.
                    if (result != null)
                    {
                        var code = result?.Code ?? string.Empty;
                        var message = result?.Message ?? string.Empty;

                        if (string.IsNullOrEmpty(code))
                        {
                            await Dialog.AlertAsync(AppResource.ParticipateStampSuccessMessage);
                        }
                        else if (!string.IsNullOrEmpty(message))
                        {
                            await Dialog.AlertAsync(message);
                        }
                        else
                        {
                            await Dialog.AlertAsync(AppResource.ErrorMessageParticipatingStamp);
                        }
                    }

                    // These are set only when participation succeeded. IsParticipatingStamp makes
                    // UpdateUi ask the sender page to reload after Initialize.
                    if (result != null && string.IsNullOrEmpty(result.Code))
                    {
                        // Cleared at once, so the value is false before Initialize recomputes it
                        // from fresh data. IsParticipated is written onto the shared parameter
                        // object.
                        CanStartStamp = false;

                        stampProgram.IsParticipated = true;

                        IsParticipatingStamp = true;
                    }
                    // Runs after success and failure alike, to refresh the program, participation
                    // and tiles.
                    await Initialize();
                }
                catch (Exception e)
                {
                    HandleException(e);
                }

                // Placed after the catch, so the loading indicator is hidden even when the call or
                // an alert throws.
                Dialog.HideLoading();
            });
        }

        /// <summary>
        /// Raises CanStartStamp and Rows again even though their setters already did. After a
        /// successful participation, it also asks the page that navigated here to reload, without
        /// awaiting that call's task.
        /// </summary>
        private void UpdateUi()
        {
            RaisePropertyChanged(() => CanStartStamp);
            RaisePropertyChanged(() => Rows);

            if (IsParticipatingStamp)
            {
                InitialParameter?.Sender?.ReloadAsync();
            }
        }
        #endregion

        /// <summary>
        /// Reloading just reruns Initialize, which refetches everything and rebuilds Rows.
        /// </summary>
        public override Task ReloadAsync() => Initialize();
    }
}
