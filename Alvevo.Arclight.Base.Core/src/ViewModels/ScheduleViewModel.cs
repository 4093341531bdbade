/*
 * Builds the current user's visit schedule as one date-ordered list of
 * ScheduledCustomerItemViewModel rows, mixing journey-plan customers with ad hoc check-ins. The
 * first window is two Sunday-to-Saturday weeks: the week holding SelectedDate and the week after
 * it. Each load runs in three steps: build rows from local data, fetch and cache the same range
 * from the repositories, then build the rows again. FirstDate and LastDate mark the edges of the
 * window, and LoadTopMoreItems and LoadBottomMoreItems widen it one week at a time. Tapping a row
 * opens either the tasks screen or the customer history, depending on the repository's visit rule.
 */
namespace Alvevo.Arclight.Base.Core.ViewModels
{
    #region Using Directives

    using Alvevo.Arclight.Base.Core.ItemViewModels;
    using Alvevo.Arclight.Base.Core.Models.Alvevo;
    using Alvevo.Arclight.Base.Core.Models.Tasks;
    using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
    using Alvevo.Arclight.Base.Core.Repositories;
    using Alvevo.Arclight.Base.Core.Resources;
    using Alvevo.Arclight.Base.Core.Utils;
    using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
    using MvvmCross.ViewModels;
    using Syncfusion.ListView.XForms;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Xamarin.Forms;

    #endregion Using Directives

    public class ScheduleViewModel : BaseViewModel<ScheduleParemeter>
    {
        #region Fields

        private readonly ITaskRepository _taskRepository;
        private readonly IUserRepository _userRepository;
        private readonly IJourneyPlanRepository _journeyPlanRepository;

        /// <summary>
        /// Starts empty rather than null, so row lookups and appends work before the first load
        /// finishes.
        /// </summary>
        private ObservableCollection<ScheduledCustomerItemViewModel> _groupedItems = new ObservableCollection<ScheduledCustomerItemViewModel>();
        private bool _shouldShowUserDetails;
        private DateTime _selectedDate;
        private int _selectedDateItemIndex;
        private DateTime _lastDate;
        private DateTime _firstDate;
        private bool _isIndicatorTopIsVisible;
        private bool _isIndicatorBottomIsVisible;
        private bool _toScrollToSelectedItem;
        private bool _toRefreshItems;
        private SelectedUserItemViewModel _selectedCustomerToViewInfo;
        private IList<DateTime> _currentWeekDates;

        #endregion Fields

        #region Constructors

        public ScheduleViewModel(ITaskRepository taskRepository, IUserRepository userRepository, IJourneyPlanRepository journeyPlanRepository)
        {
            _taskRepository = taskRepository;
            _userRepository = userRepository;
            _journeyPlanRepository = journeyPlanRepository;
        }

        #endregion Constructors

        #region Properties

        public override string Title => AppResource.Schedule;

        /// <summary>
        /// This is rebuilt from Session.SelectedCustomer on every read, and no change notification
        /// is raised for it.
        /// </summary>
        public SelectedUserItemViewModel SelectedUser => SelectedUserItemViewModel.FromWpUser(this, Session?.SelectedCustomer);

        /// <summary>
        /// The guard uses reference equality on the collection. Assigning a new collection raises a
        /// change notification, but adding rows to the existing collection does not go through this
        /// setter.
        /// </summary>
        public ObservableCollection<ScheduledCustomerItemViewModel> GroupedItems
        {
            get => _groupedItems;
            set
            {
                if (Equals(GroupedItems, value))
                {
                    return;
                }

                _groupedItems = value;

                RaisePropertyChanged(() => GroupedItems);
            }
        }

        public bool ShouldShowUserDetails
        {
            get => _shouldShowUserDetails;
            set
            {
                if (_shouldShowUserDetails == value)
                {
                    return;
                }

                _shouldShowUserDetails = value;

                RaisePropertyChanged(() => ShouldShowUserDetails);
            }
        }

        public DateTime SelectedDate
        {
            get => _selectedDate;
            set
            {
                if (DateTime.Equals(_selectedDate, value))
                {
                    return;
                }

                _selectedDate = value;

                RaisePropertyChanged(() => SelectedDate);
            }
        }

        /// <summary>
        /// This is the position in GroupedItems that the view scrolls to. It is set to 0 when no
        /// row matches, so it stays a valid index whenever the list is not empty.
        /// </summary>
        public int SelectedDateItemIndex
        {
            get => _selectedDateItemIndex;
            set
            {
                if (_selectedDateItemIndex == value)
                {
                    return;
                }

                _selectedDateItemIndex = value;

                RaisePropertyChanged(() => SelectedDateItemIndex);
            }
        }

        /// <summary>
        /// This is always the Saturday at the end of the loaded window. LoadBottomMoreItems adds
        /// one day to it to reach the next Sunday.
        /// </summary>
        public DateTime LastDate
        {
            get => _lastDate;
            set
            {
                if (DateTime.Equals(_lastDate, value))
                {
                    return;
                }

                _lastDate = value;

                RaisePropertyChanged(() => LastDate);
            }
        }

        /// <summary>
        /// This is always the Sunday at the start of the loaded window. LoadTopMoreItems subtracts
        /// one day from it to reach the previous Saturday.
        /// </summary>
        public DateTime FirstDate
        {
            get => _firstDate;
            set
            {
                if (DateTime.Equals(_firstDate, value))
                {
                    return;
                }

                _firstDate = value;

                RaisePropertyChanged(() => FirstDate);
            }
        }

        /// <summary>
        /// These three flags come straight from the navigation parameter. SelectCustomerToViewInfo
        /// combines them to decide whether tasks can be done for a tapped customer.
        /// </summary>
        public bool CanPerformTasks => InitialParameter.CanPerformTasks;

        public bool HasJourneyPlan => InitialParameter.HasJourneyPlan;

        public bool HasTaskToPerform => InitialParameter.HasTaskToPerform;

        public bool IsIndicatorTopIsVisible
        {
            get => _isIndicatorTopIsVisible;
            set
            {
                if (_isIndicatorTopIsVisible == value)
                {
                    return;
                }

                _isIndicatorTopIsVisible = value;

                RaisePropertyChanged(() => IsIndicatorTopIsVisible);
            }
        }

        public bool IsIndicatorBottomIsVisible
        {
            get => _isIndicatorBottomIsVisible;
            set
            {
                if (_isIndicatorBottomIsVisible == value)
                {
                    return;
                }

                _isIndicatorBottomIsVisible = value;

                RaisePropertyChanged(() => IsIndicatorBottomIsVisible);
            }
        }

        /// <summary>
        /// This is a one-way signal to the view to scroll to SelectedDateItemIndex.
        /// LoadBottomMoreItems sets it to false so that appending rows does not move the view back.
        /// </summary>
        public bool ToScrollToSelectedItem
        {
            get => _toScrollToSelectedItem;
            set
            {
                if (_toScrollToSelectedItem == value)
                {
                    return;
                }

                _toScrollToSelectedItem = value;

                RaisePropertyChanged(() => ToScrollToSelectedItem);
            }
        }

        public bool ToRefreshItems
        {
            get => _toRefreshItems;
            set
            {
                if (_toRefreshItems == value)
                {
                    return;
                }

                _toRefreshItems = value;

                RaisePropertyChanged(() => ToRefreshItems);
            }
        }

        public SelectedUserItemViewModel SelectedCustomerToViewInfo
        {
            get => _selectedCustomerToViewInfo;
            set
            {
                if (Equals(_selectedCustomerToViewInfo, value))
                {
                    return;
                }

                _selectedCustomerToViewInfo = value;

                RaisePropertyChanged(() => SelectedCustomerToViewInfo);
            }
        }

        public IList<DateTime> CurrentWeekDates
        {
            get => _currentWeekDates;
            set
            {
                if (Equals(_currentWeekDates, value))
                {
                    return;
                }

                _currentWeekDates = value;

                RaisePropertyChanged(() => CurrentWeekDates);
            }
        }

        #endregion Properties

        #region Commands

        /// <summary>
        /// Each of these expression-bodied properties creates a new Command object every time it is
        /// read.
        /// </summary>
        public ICommand SelectCustomerToViewInfoCommand => new Command<ScheduledCustomerItemViewModel>((item) =>
        {
            SelectCustomerToViewInfo(item);
        });

        public ICommand DismissPopupCommand => new Command(() =>
        {
            DismissPopup();
        });

        public ICommand LoadItemsBasedOnSelectedDateCommand => new Command(async () =>
        {
            await LoadItemsBasedOnSelectedDateAsync();
        });

        public ICommand ShowUserDetailsCommand => new Command(ShowUserDetails);

        public ICommand LoadMoreItemsCommand => new Command<object>((item) =>
        {
            LoadBottomMoreItems(item);
        });

        public ICommand GoToCustomerHistoryCommand => new Command<ScheduledCustomerItemViewModel>(async (item) =>
        {
            await GoToCustomerHistoryAsync(item);
        });

        #endregion Commands

        #region Methods

        /// <summary>
        /// Subscribes before loading, so a pending-task message that arrives during the first load
        /// still triggers a reload. The loading is handed to RunInBackground, and the method itself
        /// completes at once.
        /// </summary>
        public async override Task Initialize()
        {
            SubscribeToEvents();

            RunInBackground(async () =>
            {
                // SelectedDate comes from the parameter when one is given, otherwise today.
                // CurrentWeekDates is always today's week, even when the parameter date is in
                // another week.
                SelectedDate = InitialParameter?.SelectedDate ?? DateTime.Now.Date;
                CurrentWeekDates = GetWeekDates(DateTime.Now.Date);
                await LoadItemsToPageAsync();
            });

            await Task.CompletedTask;
        }

        protected override void SubscribeToEvents()
        {
            // When a pending task is created, the schedule jumps back to today and the whole
            // two-week window is reloaded. ToRefreshItems then tells the view to redraw.
            MessagingCenter.Subscribe<object, ITask>(this, "PendingTaskCreated", (sender, task) =>
             {
                 RunInBackground(async () =>
                 {
                     SelectedDate = DateTime.Now.Date;
                     CurrentWeekDates = GetWeekDates(DateTime.Now.Date);
                     await LoadItemsToPageAsync();
                     ToRefreshItems = true;
                 });
             });
        }

        protected override void UnsubscribeFromEvents()
        {
            MessagingCenter.Unsubscribe<object, ITask>(this, "PendingTaskCreated");
        }

        /// <summary>
        /// The window is derived from SelectedDate. For example, a Wednesday the 10th gives Sunday
        /// the 7th through Saturday the 20th, which is 14 dates.
        /// </summary>
        private async Task LoadItemsToPageAsync()
        {
            var dates = GetVisibleDates(SelectedDate);

            LastDate = dates.Last();
            FirstDate = dates.First();

            // This first pass shows whatever is already cached, before any network call runs.
            UpdateItems(dates, Session.CurrentUser.Id);

            await FetchAndCacheItemsAsync(dates, Session.CurrentUser.Id);

            // The second pass rebuilds the rows from the freshly cached data and recomputes
            // SelectedDateItemIndex. The earlier rows are replaced, not merged.
            UpdateItems(dates, Session.CurrentUser.Id);

            ToScrollToSelectedItem = true;
        }

        /// <summary>
        /// If a row for the chosen date is already loaded, the view only moves to it. Otherwise the
        /// whole window is reloaded around SelectedDate, which replaces any weeks added by paging.
        /// </summary>
        public async Task LoadItemsBasedOnSelectedDateAsync()
        {
            // This picks the first row on that date, so the view scrolls to the top of that day's
            // group.
            var existingDate = GroupedItems?.FirstOrDefault(i => i.ShouldVisitDate.Date == SelectedDate.Date);

            if (existingDate is not null)
            {
                SelectedDateItemIndex = GroupedItems.IndexOf(existingDate);
                ToScrollToSelectedItem = true;
            }
            else
            {
                await LoadItemsToPageAsync();
            }
        }

        /// <summary>
        /// Covers the whole window from local midnight of the first date to 23:59:59 of the last
        /// date, converted to UTC. For dates 7 to 20, that is 7th 00:00:00 to 20th 23:59:59 local
        /// time.
        /// </summary>
        private async Task FetchAndCacheItemsAsync(IList<DateTime> dates, int currentUserId)
        {
            DateTime firstDateToQuery = dates.First();
            DateTime firstDateToQueryUniversal = firstDateToQuery.ToUniversalTime();

            DateTime lastDateToQuery = dates.Last().AddDays(1).AddSeconds(-1);
            DateTime lastDateToQueryUniversal = lastDateToQuery.ToUniversalTime();

            var queryCheckInsTask = _taskRepository.FetchAndCacheRepresentativeCheckInsAsync(CurrentSupplier, currentUserId, firstDateToQueryUniversal, lastDateToQueryUniversal);

            var queryDeliveryTasksTask = _taskRepository.FetchAndCacheRepresentativeIncompleteDeliveryTaskAsync(CurrentSupplier, currentUserId, firstDateToQueryUniversal, lastDateToQueryUniversal);
            Task fetchUsersTask;

            // The cloud setting chooses where the customers to visit come from: the journey-plan
            // repository for version 2, or the user repository otherwise.
            if (Settings.CloudSettings.SettingsJourneyPlan.Version2)
            {
                fetchUsersTask = _journeyPlanRepository.FetchAndCacheJourneyPlanTasksAndRulesAsync(CurrentSupplier, currentUserId, dates, false);
            }
            else
            {
                fetchUsersTask = _userRepository.FetchAndCacheRepresentativeUsersToVisitAsync(CurrentSupplier, currentUserId, dates);
            }

            // The three fetches run at the same time. Awaiting all of them makes sure the second
            // pass of ConvertToItemViewModels sees every cache. A failure in any of them is
            // rethrown here.
            await Task.WhenAll(queryCheckInsTask, queryDeliveryTasksTask, fetchUsersTask);
        }

        /// <summary>
        /// Replaces GroupedItems as a whole and points SelectedDateItemIndex at the first row whose
        /// date equals SelectedDate.
        /// </summary>
        private void UpdateItems(IList<DateTime> dates, int currentUserId)
        {
            GroupedItems = ConvertToItemViewModels(dates, currentUserId).ToObservableCollection();
            int index = 0;

            if (!GroupedItems.IsNullOrEmpty())
            {
                // When no row matches, FirstOrDefault returns null and IndexOf(null) returns -1.
                // That falls back to 0, which is also the value used for an empty list.
                index = GroupedItems.IndexOf(GroupedItems.FirstOrDefault(i => i.ShouldVisitDate.Date == SelectedDate));

                if (index == -1)
                {
                    index = 0;
                }
            }
            SelectedDateItemIndex = index;
        }

        /// <summary>
        /// Reads only local data. It is called before and after each fetch, so the first call may
        /// return fewer rows.
        /// </summary>
        private IList<ScheduledCustomerItemViewModel> ConvertToItemViewModels(IList<DateTime> dates, int currentUserId)
        {
            var localUsersToVisitFromJourneyPlan = _userRepository.GetUsersToVisitBasedOnDateRange(CurrentSupplier, dates.First(), dates.Last());
            var customerIdsInJourneyPlan = localUsersToVisitFromJourneyPlan.Select(i => i.User.Id).ToList();

            DateTime firstVisitDateToQueryUniversal = dates.First().ToUniversalTime();
            DateTime lastVisitDateToQueryUniversal = dates.Last().AddDays(1).AddSeconds(-1).ToUniversalTime();

            // Check-ins are grouped per customer, and only the first check-in per calendar day of
            // Timestamp is kept. After that, a check-in that has TimestampScheduled is dropped
            // when its customer appears anywhere in the journey plan for this range, because that
            // customer already has journey-plan rows. Check-ins without TimestampScheduled are
            // always kept.
            var localNewCustomerVisits = _taskRepository.GetRepresentativeCheckInList(CurrentSupplier, currentUserId, null, queryByTimestampScheduled: true, fromTimestamp: firstVisitDateToQueryUniversal, toTimestamp: lastVisitDateToQueryUniversal)
                                                .GroupBy(g => g.CustomerUserId)
                                                .Select(i => i.DistinctBy(d => d.Timestamp.GetValueOrDefault().Date))
                                                .SelectMany(item => item)
                                                .Where(i => !i.TimestampScheduled.HasValue || !customerIdsInJourneyPlan.Contains(i.CustomerUserId.GetValueOrDefault()))
                                                .ToObservableCollection();

            // Journey-plan rows go in first. OrderBy is stable, so on the same date they stay
            // ahead of the ad hoc check-in rows.
            var checkedInUsersInJourneyPlan = localUsersToVisitFromJourneyPlan.Select(i => ToItemViewModel(i, currentUserId)).ToList();

            checkedInUsersInJourneyPlan.AddRange(localNewCustomerVisits.Where(u => u != null).Select(i => ToItemViewModel(i)));

            return checkedInUsersInJourneyPlan.OrderBy(v => v.ShouldVisitDate).ToList();
        }

        private void ShowUserDetails()
        {
            ShouldShowUserDetails = true;
            IsPopupVisible = true;
        }

        /// <summary>
        /// Builds a row for a planned visit. It is marked visited when the user has any check-in on
        /// that date, and CheckedInUtcDateTime comes from the first such check-in.
        /// </summary>
        private ScheduledCustomerItemViewModel ToItemViewModel(UserToVisit userItem, int currentUserId)
        {
            var checkedInTasks = _taskRepository.GetRepresentativeCheckInList(CurrentSupplier, currentUserId, userItem.User.Id, true, userItem.Date);

            bool enableUserVisitingValidationBetweenCurrentDayAndMonth = Settings.CloudSettings.SettingsJourneyPlan.MustCheckinWithinTheSameMonth;
            bool enableUserVisitingValidationBetweenCurrentDayAndWeek = Settings.CloudSettings.SettingsJourneyPlan.MustCheckinWithinTheSameWeek;

            // Starts as true and can only be narrowed. For example, with both rules on, a date
            // earlier this month but in last week passes the month check, fails the week check,
            // and gives false.
            bool canVisitBasedOnCurrentDate = true;

            if(enableUserVisitingValidationBetweenCurrentDayAndMonth)
            {
                canVisitBasedOnCurrentDate = DateTimeUtil.IsWithinThisMonth(userItem.Date.Date);
            }

            if(enableUserVisitingValidationBetweenCurrentDayAndWeek)
            {
                canVisitBasedOnCurrentDate = canVisitBasedOnCurrentDate && DateTimeUtil.IsWithinThisWeek(userItem.Date.Date);
            }

            return new ScheduledCustomerItemViewModel
            {
                User = userItem.User,
                IsVisited = !checkedInTasks.IsNullOrEmpty(),
                CompanyName = userItem.User.CompanyName,
                CustomerUserId = userItem.User.Id,
                CheckedInUtcDateTime = checkedInTasks?.FirstOrDefault()?.Timestamp.GetValueOrDefault().ToUniversalTime(),
                ShouldVisitDate = userItem.Date.Date,
                IsEnabled = canVisitBasedOnCurrentDate
            };
        }

        /// <summary>
        /// Builds a row for an ad hoc check-in, so IsVisited is always true. The customer may not
        /// be found locally; then User and CompanyName are null and CustomerUserId is 0, and
        /// GoToCustomerHistoryAsync ignores taps on such rows.
        /// </summary>
        private ScheduledCustomerItemViewModel ToItemViewModel(WpTask userItem)
        {
            var userHasBeenCheckedIn = _userRepository.GetUser(CurrentSupplier, userItem.CustomerUserId.GetValueOrDefault());
            // A UTC timestamp is shifted to local time before its date is taken, so a late-evening
            // local check-in is not grouped under the next day. Any other kind is used as it is. A
            // missing timestamp becomes DateTime's default value.
            var checkInTimestamp = userItem.Timestamp.GetValueOrDefault().Kind == DateTimeKind.Utc ? userItem.Timestamp.GetValueOrDefault().ToLocalTime() : userItem.Timestamp.GetValueOrDefault();

            bool enableUserVisitingValidationBetweenCurrentDayAndMonth = Settings.CloudSettings.SettingsJourneyPlan.MustCheckinWithinTheSameMonth;
            bool enableUserVisitingValidationBetweenCurrentDayAndWeek = Settings.CloudSettings.SettingsJourneyPlan.MustCheckinWithinTheSameWeek;

            bool canVisitBasedOnCurrentDate = true;

            // These are the same month and week rules as in the journey-plan overload, but they
            // are applied to the check-in's local date instead of the planned date.
            if(enableUserVisitingValidationBetweenCurrentDayAndMonth)
            {
                canVisitBasedOnCurrentDate = DateTimeUtil.IsWithinThisMonth(checkInTimestamp.Date);
            }

            if(enableUserVisitingValidationBetweenCurrentDayAndWeek)
            {
                canVisitBasedOnCurrentDate = canVisitBasedOnCurrentDate && DateTimeUtil.IsWithinThisWeek(checkInTimestamp.Date);
            }

            return new ScheduledCustomerItemViewModel
            {
                User = userHasBeenCheckedIn,
                IsVisited = true,
                CompanyName = userHasBeenCheckedIn?.CompanyName,
                CustomerUserId = userHasBeenCheckedIn?.Id ?? 0,
                CheckedInUtcDateTime = userItem.Timestamp.GetValueOrDefault().ToUniversalTime(),
                ShouldVisitDate = checkInTimestamp.Date,
                IsEnabled = canVisitBasedOnCurrentDate
            };
        }

        /// <summary>
        /// The second week starts the day after the first week's Saturday, so the result is 14
        /// consecutive days from a Sunday.
        /// </summary>
        private IList<DateTime> GetVisibleDates(DateTime givenDate)
        {
            var result = new List<DateTime>();
            var thisWeekDates = GetWeekDates(givenDate);
            var nextWeekDates = GetWeekDates(thisWeekDates.Last().AddDays(1));

            result.AddRange(thisWeekDates);
            result.AddRange(nextWeekDates);

            return result;
        }

        /// <summary>
        /// DayOfWeek counts from Sunday as 0, so subtracting it lands on that week's Sunday. For
        /// example, a Saturday has value 6 and goes back six days; a Sunday stays where it is.
        /// </summary>
        private IList<DateTime> GetWeekDates(DateTime givenDate)
        {
            int daysFromSunday = (int)givenDate.DayOfWeek;
            DateTime sunday = givenDate.AddDays(-daysFromSunday);

            return Enumerable.Range(0, 7)
                        .Select(days => sunday.AddDays(days))
                        .ToList();
        }

        /// <summary>
        /// Adds the week after LastDate to the end of the list. The bottom indicator doubles as a
        /// guard, so a second request while a load is in progress is ignored. The finally block
        /// clears the indicator even when loading throws.
        /// </summary>
        public void LoadBottomMoreItems(object listViewObject)
        {
            RunInBackground(async () =>
            {
                if (!IsIndicatorBottomIsVisible)
                {
                    IsIndicatorBottomIsVisible = true;

                    try
                    {
                        var newLastDate = LastDate.AddDays(1);
                        var dates = GetWeekDates(newLastDate);
                        LastDate = dates.Last();
                        var newItems = new ObservableCollection<ScheduledCustomerItemViewModel>();

                        newItems = ConvertToItemViewModels(dates, Session.CurrentUser.Id).ToObservableCollection();

                        await FetchAndCacheItemsAsync(dates, Session.CurrentUser.Id);

                        newItems = ConvertToItemViewModels(dates, Session.CurrentUser.Id).ToObservableCollection();

                        if (GroupedItems.IsNullOrEmpty())
                        {
                            GroupedItems = new ObservableCollection<ScheduledCustomerItemViewModel>();
                        }

                        // Appends to the existing collection rather than replacing it, so rows
                        // already shown and SelectedDateItemIndex are left in place.
                        GroupedItems.AddRange(newItems);
                        await Task.Delay(2400);

                        // Set to false so that later change notifications do not pull the view
                        // back to the selected row after the append.
                        ToScrollToSelectedItem = false;
                    }
                    finally
                    {
                        IsIndicatorBottomIsVisible = false;
                    }
                }
            });
        }

        /// <summary>
        /// Adds the week before FirstDate at the start of the list, using the top indicator as a
        /// guard in the same way as the bottom load.
        /// </summary>
        public void LoadTopMoreItems(object listViewObject)
        {
            RunInBackground(async () =>
            {
                var listView = listViewObject as SfListView;

                if (!IsIndicatorTopIsVisible)
                {
                    IsIndicatorTopIsVisible = true;

                    // The list is disabled while older rows are inserted above, so taps cannot
                    // land on rows that are moving. It is enabled again after the delayed
                    // scroll, or when the load does not complete.
                    RunInForeground(() => listView.IsEnabled = false, false);
                    try
                    {
                        // Keeps the old rows and the old first row so they can follow the new week
                        // once the collection is replaced.
                        var oldItems = GroupedItems;
                        var oldFirstItem = GroupedItems.FirstOrDefault();

                        var newFirstDate = FirstDate.AddDays(-1);
                        var dates = GetWeekDates(newFirstDate);
                        FirstDate = dates.First();
                        var newItems = new ObservableCollection<ScheduledCustomerItemViewModel>();

                        newItems = ConvertToItemViewModels(dates, Session.CurrentUser.Id).ToObservableCollection();
                        await FetchAndCacheItemsAsync(dates, Session.CurrentUser.Id);

                        newItems = ConvertToItemViewModels(dates, Session.CurrentUser.Id).ToObservableCollection();
                        // New rows are placed first and the old rows after them. The view gets a
                        // whole new collection, because inserting at the front would shift every
                        // existing index.
                        newItems.AddRange(oldItems);
                        GroupedItems = newItems;

                        // Points the selection at the row that used to be at the top, so the view
                        // can keep its place. For example, five new rows put the old first row at
                        // index 5. The index falls back to 0 if the list was empty or the row is
                        // not found.
                        int selectedDateIndex = oldFirstItem != null ? GroupedItems.IndexOf(oldFirstItem) : 0;
                        SelectedDateItemIndex = selectedDateIndex != -1 ? selectedDateIndex : 0;

                        // The scroll to the old top row waits 2400 ms after the new collection is
                        // set, and the list stays disabled until the finally block runs.
                        await Task.Delay(2400);
                        ToScrollToSelectedItem = true;
                    }
                    finally
                    {
                        RunInForeground(() => listView.IsEnabled = true, false);
                        IsIndicatorTopIsVisible = false;
                    }
                }
            });
        }

        /// <summary>
        /// A disabled row, meaning one outside the month or week rules, shows an alert instead of
        /// navigating. Rows without a user are ignored.
        /// </summary>
        private async Task GoToCustomerHistoryAsync(ScheduledCustomerItemViewModel userItem)
        {
            if (!userItem.IsEnabled)
            {
                Dialog.Alert(AppResource.BlockTaskMessage, AppResource.AccessLimit, AppResource.Close);
                return;
            }

            if (userItem.User is null)
            {
                return;
            }

            // The repository decides, per visit date, user and trip, whether this is a visit to
            // perform. If it is, the tasks screen opens for that visit; otherwise the customer's
            // history opens.
            var shouldUserBeVisited = _userRepository.ShouldUserBeVisited(CurrentSupplier, userItem.ShouldVisitDate, userItem.User.Id, userItem.TripId);

            if (shouldUserBeVisited)
            {
                // The navigation is wrapped in EnsureSingleNavigationAsync in both branches.
                await EnsureSingleNavigationAsync(async () =>
                {
                    await Navigation.Navigate<TasksViewModel, TasksParameter>(new TasksParameter
                    {
                        User = userItem.User,
                        VisitDate = userItem.ShouldVisitDate,
                        IsUserToVisit = shouldUserBeVisited,
                        JourneyPlanId = userItem.JourneyPlanId
                    });
                });
            }
            else
            {
                await EnsureSingleNavigationAsync(async () =>
                {
                    var parameter = new HistoryParameter(userItem.User);

                    await Navigation.GoToHistoryPageWithParameterAsync(parameter);
                });
            }
        }

        /// <summary>
        /// Builds the info popup for a tapped row. Under a journey plan, tasks are allowed only
        /// when the user can perform tasks, has tasks to do, and either the row is a scheduled
        /// visit or the cloud setting allows tasks for unscheduled customers. Without a journey
        /// plan, only the first two conditions apply.
        /// </summary>
        private void SelectCustomerToViewInfo(ScheduledCustomerItemViewModel userItem)
        {
            RunInBackground(() =>
            {
                // A missing setting counts as false, so unscheduled customers are refused unless
                // the setting is explicitly enabled.
                bool enableTaskNonscheduledCustomers = Settings.CloudSettings.Users.EnableTasksNonscheduledCustomers.GetValueOrDefault();

                SelectedCustomerToViewInfo = SelectedUserItemViewModel.FromWpUser(this,
                    userItem.User,
                    true,
                    (HasJourneyPlan ? (CanPerformTasks && HasTaskToPerform && (userItem.ShouldBeVisited | enableTaskNonscheduledCustomers)) : (CanPerformTasks && HasTaskToPerform)),
                    false,
                    true,
                    true,
                    true,
                    userItem.ShouldVisitDate,
                    false);

                // The popup is shown only after SelectedCustomerToViewInfo is set, so it opens
                // with the tapped customer's data.
                IsPopupVisible = true;
            });
        }

        private void DismissPopup()
        {
            IsPopupVisible = false;
        }

        #endregion Methods
    }
}
