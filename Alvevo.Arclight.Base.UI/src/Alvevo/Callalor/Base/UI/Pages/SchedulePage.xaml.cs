/*
 * Shows scheduled customer visits in a Syncfusion list grouped by ShouldVisitDate and sorted by
 * CheckedInUtcDateTime, newest first, and keeps it in step with a week calendar. When the user
 * scrolls the list by hand, the calendar moves to the date of the visible item. When the user
 * picks a calendar date, the view model is asked to load that date's items. The toLoadItems flag
 * keeps the first path from setting off the second. The view model's ToScrollToSelectedItem and
 * ToRefreshItems flags drive scrolling and refreshing, and more items are loaded above once the
 * user scrolls to the top of a loaded list.
 */
using Alvevo.Callalor.Base.Core.ItemViewModels;
using Alvevo.Callalor.Base.Core.Resources;
using Alvevo.Callalor.Base.Core.ViewModels;
using Alvevo.Callalor.Base.Core.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.ListView.XForms;
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using Syncfusion.SfCalendar.XForms;
using Alvevo.Callalor.Base.UI.Views;
using Syncfusion.ListView.XForms.Control.Helpers;
using Syncfusion.DataSource;
using Syncfusion.DataSource.Extensions;

namespace Alvevo.Callalor.Base.UI.Pages
{
    [XamlFilePath("Pages/SchedulePage.xaml")]
    public partial class SchedulePage: BaseContentPage<ScheduleViewModel>
    {
        // https://help.syncfusion.com/cr/xamarin.forms/Syncfusion.SfDataGrid.XForms.GroupedSortedRowsCollection.html
        // https://help.syncfusion.com/cr/xamarin.forms/Syncfusion.SfDataGrid.XForms.Engine.GroupedSortedRowsEngine.html
        private VisualContainer visualContainerListView;
        /// <summary>
        /// Set only in ListView_Loaded; until then, scrolling to the top does not load more items
        /// above.
        /// </summary>
        bool isListViewLoaded;
        public SchedulePage()
        {
            InitializeComponent();

            InitializeCustomDayLabels();
            calendar.SelectionChanged += Calendar_SelectionChanged;
            dateSelection.Text = DateTime.Now.ToString("dddd, dd/MM/yy");
            listView.Loaded += this.ListView_Loaded;
            // The visual container exposes ScrollRows.ScrollLineIndex, which the scroll handler
            // reads as the index of the topmost visible row.
            visualContainerListView = this.listView.GetVisualContainer();
            // Subscribe the event for scroll state change. The ScrollStateChangedEventArgs contains the scroll state.
            listView.ScrollStateChanged += ListView_ScrollStateChanged;
            
            // https://help.syncfusion.com/xamarin/sflistview/grouping#sorting
            this.listView.DataSource.GroupDescriptors.Add(new GroupDescriptor()
            {
                PropertyName = "ShouldVisitDate"
            }); 

            this.listView.DataSource.SortDescriptors.Add(new SortDescriptor()
            {
                PropertyName = "CheckedInUtcDateTime",
                Direction = ListSortDirection.Descending
            });
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            // Disables the list while it scrolls so that taps cannot land mid-scroll. It finds the
            // group header of the item at SelectedDateItemIndex and scrolls one row past it, to
            // the first item of that date. For example, a header at display index 4 scrolls to row
            // 5. Resetting the flag afterwards makes the next true value act again.
            this.OnChanged(ViewModel, () => ViewModel.ToScrollToSelectedItem, () =>
            {
                listView.IsEnabled = false;
                if (ViewModel.ToScrollToSelectedItem == true && (listView.DataSource.DisplayItems.Count > 0))
                {
                    var group = GetGroup(ViewModel.GroupedItems[ViewModel.SelectedDateItemIndex]);
                    var groupIndex = listView.DataSource.DisplayItems.IndexOf(group);
                    listView.LayoutManager.ScrollToRowIndex(groupIndex +1, true);
                    ViewModel.ToScrollToSelectedItem = false;
                }
                listView.IsEnabled = true;
            }, true);
            this.OnChanged(ViewModel, () => ViewModel.ToRefreshItems, () =>
            {
                // Re-reads the items into the grouped, sorted view, then clears the flag so the
                // next request is seen as a change.
                listView.DataSource.Refresh();
                ViewModel. ToRefreshItems = false;
            }, true);
        }

        protected override void OnDestroyed()
        {
            base.OnDestroyed();
            calendar.SelectionChanged -= Calendar_SelectionChanged;
        }

        // Called when ScrollStateChanged event was raised.
        private void ListView_ScrollStateChanged(object sender, ScrollStateChangedEventArgs e)
        {
            // Only scrolling that the user does is handled, so the programmatic scroll made for
            // ToScrollToSelectedItem does not move the calendar back.
            if (e.ScrollState != Syncfusion.ListView.XForms.ScrollState.Programmatic && e.ScrollState != Syncfusion.ListView.XForms.ScrollState.Idle)
            {
                var currentItemIndex = this.visualContainerListView.ScrollRows.ScrollLineIndex;
                // Index 0 means the list is at its top, which loads more items above inside one
                // BeginInit/EndInit batch.
                if (currentItemIndex < 1 && this.isListViewLoaded)
                {
                    this.listView.DataSource.BeginInit();
                    LoadMoreOnTop();
                    this.listView.DataSource.EndInit();
                }
                // Indexes above 3 step back two rows, so 7 becomes 5; indexes 0 to 3 are used as
                // they are.
                if (currentItemIndex > 3)
                {
                    currentItemIndex = currentItemIndex - 2;
                }
                var item = this.listView.DataSource.GetItemAt(currentItemIndex);
                // Group headers are GroupResult objects, so only item rows change the date.
                if(item is ScheduledCustomerItemViewModel)
                {
                    var itemData = item as ScheduledCustomerItemViewModel;
                    if (!this.calendar.SelectedDate.HasValue || this.calendar.SelectedDate != itemData.ShouldVisitDate)
                    {
                        // With toLoadItems false, a SelectionChanged raised by setting
                        // calendar.SelectedDate updates the label but does not run the load
                        // command. The flag is restored after the date is set.
                        toLoadItems = false;
                        ViewModel.SelectedDate = itemData.ShouldVisitDate;
                        this.calendar.SelectedDate = itemData.ShouldVisitDate;
                        calendar.MoveToDate = itemData.ShouldVisitDate;                   
                        dateSelection.Text = DateTime.Parse(calendar.SelectedDate.ToString()).ToString("dddd, dd/MM/yy");
                        toLoadItems = true;
                    }
                }
            }
        }

        /// <summary>
        /// Walks DisplayItems and remembers the most recent header. It returns the header above
        /// itemData, the last header if itemData is not found, or null if there are no headers.
        /// </summary>
        public GroupResult GetGroup(object itemData)
        {
            GroupResult group = null;
            foreach (var item in this.listView.DataSource.DisplayItems)
            {
                if (item is GroupResult)
                {
                    group = item as GroupResult;
                }
                if (item == itemData)
                {
                    break;
                }
            }
            return group;

        }

         /// <summary>
         /// LoadMoreCommand is assigned only after the list has loaded, so loading at the bottom
         /// starts after the first layout.
         /// </summary>
         private void ListView_Loaded(object sender, ListViewLoadedEventArgs e)
        {
            isListViewLoaded = true;
            listView.LoadMoreCommand = ViewModel.LoadMoreItemsCommand;
        }

        /// <summary>
        /// Called from inside the scroll handler's own BeginInit/EndInit, so this pair is nested
        /// within it. The view model receives the list view to add items above.
        /// </summary>
        private void LoadMoreOnTop()
        {
        
            this.listView.DataSource.BeginInit();
            ViewModel.LoadTopMoreItems(this.listView);
            this.listView.DataSource.EndInit();
        }

        private void InitializeCustomDayLabels()
        {
            // The labels start from Sunday and run through the week in order.
            List<string> customDayLabels = new List<string>()
            {
                AppResource.SundayAbbreviation,
                AppResource.MondayAbbreviation,
                AppResource.TuesdayAbbreviation,
                AppResource.WednesdayAbbreviation,
                AppResource.ThursdayAbbreviation,
                AppResource.FridayAbbreviation,
                AppResource.SaturdayAbbreviation
            };
            calendar.CustomDayLabels = customDayLabels;
        }

        private void Tapped_PrevWeek(object sender, EventArgs e)
        {
            calendar.Backward();
        }

        private void Tapped_NextWeek(object sender, EventArgs e)
        {
            calendar.Forward();
        }

        private void Tapped_GoToToday(object sender, EventArgs e)
        {
            calendar.SelectedDate = DateTime.Now;
            calendar.MoveToDate = DateTime.Now;
            // The view model gets the date without its time of day, while the calendar gets the
            // current time. The load is then run directly, whether or not SelectionChanged also
            // fired.
            ViewModel.SelectedDate = DateTime.Now.Date;
            ViewModel.LoadItemsBasedOnSelectedDateCommand.Execute(this);
        }

        private void Tapped_GoToSelection(object sender, EventArgs e)
        {
            // Value throws if no date is selected.
            DateTime selectedDate = calendar.SelectedDate.Value;
            calendar.MoveToDate = selectedDate;
        }

        bool toLoadItems = true;

        private void Calendar_SelectionChanged(object sender, Syncfusion.SfCalendar.XForms.SelectionChangedEventArgs args)
        {
            // The selected date is turned into a string, parsed back and shown as weekday,
            // day/month/two-digit year. The load runs only when the change did not come from the
            // scroll handler.
            dateSelection.Text = DateTime.Parse(calendar.SelectedDate.ToString()).ToString("dddd, dd/MM/yy");
            ViewModel.SelectedDate = calendar.SelectedDate.Value;
            if (toLoadItems)
            {
                ViewModel.LoadItemsBasedOnSelectedDateCommand.Execute(this);
            }
        }
    }
}
