/*
 * Code-behind for a to-do page segment that keeps a week calendar and a grouped list of scheduled
 * customer items in step. Picking a date in the calendar updates the date label and the view
 * model's selected date, then asks the view model to load that date's items unless toLoadItems is
 * cleared. User scrolling works the other way: the date of the top visible row is pushed back into
 * the calendar, and reaching the top asks the view model for earlier items. The view model
 * requests a scroll or a refresh by setting flags, which the view watches and resets.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Syncfusion.DataSource.Extensions;
using Syncfusion.ListView.XForms;
using Syncfusion.ListView.XForms.Control.Helpers;
using Syncfusion.SfCalendar.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    public partial class ToDoPageSegmentView : BaseSimpleContentView
    {
        VisualContainer visualContainerListView;
        /// <summary>
        /// Set once the list has fired Loaded; loading earlier items on scroll waits for it.
        /// </summary>
        bool isListViewLoaded;
        /// <summary>
        /// Cleared only while the scroll handler sets the calendar's date;
        /// Calendar_SelectionChanged skips the item load while it is false.
        /// </summary>
        bool toLoadItems = true;

        public ToDoPageSegmentView()
        {
            InitializeComponent();
            InitializeCustomDayLabels();
            calendar.SelectionChanged += Calendar_SelectionChanged;
            dateSelection.Text = DateTime.Now.ToString("dddd, dd/MM/yy");
            calendar.SelectedDate = DateTime.Now;
            listView.Loaded += ListView_Loaded;
            // The visual container exposes ScrollRows, which the scroll handler reads to find the
            // top visible line.
            this.visualContainerListView = SfListViewHelper.GetVisualContainer(this.listView);
            listView.ScrollStateChanged += ListView_ScrollStateChanged;
            // Grouping by ShouldVisitDate puts a GroupResult header row before each date's items
            // in DisplayItems; GetGroup and the scroll handler rely on that layout.
            this.listView.DataSource.GroupDescriptors.Add(new Syncfusion.DataSource.GroupDescriptor()
            {
                PropertyName = nameof(ScheduledCustomerItemViewModel.ShouldVisitDate),
            });
            this.listView.DataSource.SortDescriptors.Add(new Syncfusion.DataSource.SortDescriptor()
            {
                PropertyName = nameof(ScheduledCustomerItemViewModel.CheckedInUtcDateTime),
                Direction = Syncfusion.DataSource.ListSortDirection.Descending
            });
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var viewModel = this.BindingContext as ToDoViewModel;
            // Scrolls to the header of the group that holds the item at SelectedDateItemIndex in
            // GroupedItems. The list is disabled during the jump so user input cannot interfere.
            // If DisplayItems is empty, the flag stays set and the request remains pending.
            OnChanged(viewModel, () => viewModel.ToScrollToSelectedItem, () =>
            {
                if (viewModel.ToScrollToSelectedItem)
                {
                    this.listView.IsEnabled = false;
                    if (this.listView.DataSource.DisplayItems.Count > 0)
                    {
                        var groupResult = this.GetGroup(viewModel.GroupedItems[viewModel.SelectedDateItemIndex]);
                        var index = this.listView.DataSource.DisplayItems.IndexOf(groupResult);
                        this.listView.LayoutManager.ScrollToRowIndex(index, true);
                        viewModel.ToScrollToSelectedItem = false;
                    }
                    this.listView.IsEnabled = true;
                }
            }, true);

            OnChanged(viewModel, () => viewModel.ToRefreshItems, () =>
            {
                // The flag is reset after the refresh so that each request runs once.
                if (viewModel.ToRefreshItems)
                {
                    listView.DataSource.Refresh();
                    viewModel.ToRefreshItems = false;
                }
            }, true);

        }

        private void ListView_ScrollStateChanged(object sender, ScrollStateChangedEventArgs e)
        {
            var vm = BindingContext as ToDoViewModel;
            // Programmatic and idle states are ignored, so the view's own ScrollToRowIndex calls
            // do not feed dates back into the calendar.
            if (e.ScrollState == ScrollState.Programmatic || e.ScrollState == ScrollState.Idle)
            {
                return;
            }
            else
            {
                var lineindex = this.visualContainerListView.ScrollRows.ScrollLineIndex;

                // A line index of 0 means the first row is at the top. BeginInit and EndInit wrap
                // the load so the data source applies the inserted items as one batch.
                if (lineindex < 1 && isListViewLoaded)
                {

                    this.listView.DataSource.BeginInit();
                    this.LoadMoreOnTop();
                    this.listView.DataSource.EndInit();
                }

                // The top row may be a group header. Only ScheduledCustomerItemViewModel rows
                // carry a date, and the method returns early when that date is already selected.
                if (lineindex < (this.listView.DataSource.DisplayItems.Count))
                {
                    var outPut = this.listView.DataSource.DisplayItems[lineindex];
                    if (outPut is ScheduledCustomerItemViewModel)
                    {
                        var o = outPut as ScheduledCustomerItemViewModel;
                        if (this.calendar.SelectedDate == o.ShouldVisitDate)
                        {
                            return;
                        }
                        toLoadItems = false;
                        vm.SelectedDate = o.ShouldVisitDate;
                        this.calendar.SelectedDate = o.ShouldVisitDate;
                        this.calendar.MoveToDate = o.ShouldVisitDate;
                        this.dateSelection.Text = DateTime.Parse(this.calendar.SelectedDate.ToString()).ToString("dddd, dd/MM/yy");
                        toLoadItems = true;
                    }
                }
            }
        }

        /// <summary>
        /// Walks DisplayItems in order, remembering the last header seen, and stops at itemData.
        /// For [G1, a, b, G2, c], asking for c returns G2. If itemData is not found, it returns the
        /// last header; if there are no headers, it returns null.
        /// </summary>
        public GroupResult GetGroup(object itemData)
        {
            GroupResult group = null;
            foreach (var o in this.listView.DataSource.DisplayItems)
            {
                if (o is GroupResult)
                {
                    group = o as GroupResult;
                }
                if (o == itemData)
                {
                    break;
                }
            }
            return group;
        }

        private void ListView_Loaded(object sender, Syncfusion.ListView.XForms.ListViewLoadedEventArgs e)
        {
            var viewModel = this.BindingContext as ToDoViewModel;
            isListViewLoaded = true;
            this.listView.LoadMoreCommand = viewModel.LoadMoreItemsCommand;
        }

        private void LoadMoreOnTop()
        {
            var viewModel = this.BindingContext as ToDoViewModel;
            viewModel.LoadTopMoreItems(this.listView);
        }

        void CloseMenuContent(object sender, EventArgs e)
        {
            var viewModel = this.BindingContext as ToDoViewModel;
            if (viewModel != null)
                viewModel.IsMenuVisible = false;
        }

        void ClosePopupContent(object sender, EventArgs e)
        {
            var viewModel = this.BindingContext as ToDoViewModel;
            if (viewModel != null)
                viewModel.DismissPopupCommand.Execute(this);
        }

        private void InitializeCustomDayLabels()
        {
            // Seven localized abbreviations in Sunday-to-Saturday order.
            List<string> list = new List<string>
            {
                Core.Resources.AppResource.SundayAbbreviation,
                Core.Resources.AppResource.MondayAbbreviation,
                Core.Resources.AppResource.TuesdayAbbreviation,
                Core.Resources.AppResource.WednesdayAbbreviation,
                Core.Resources.AppResource.ThursdayAbbreviation,
                Core.Resources.AppResource.FridayAbbreviation,
                Core.Resources.AppResource.SaturdayAbbreviation
            };

            this.calendar.CustomDayLabels = list;
        }

        private void Tapped_PrevWeek(object sender, EventArgs e)
        {
            this.calendar.Backward();
        }

        private void Tapped_NextWeek(object sender, EventArgs e)
        {
            this.calendar.Forward();
        }

        private void Tapped_GoToToday(object sender, EventArgs e)
        {
            var vm = BindingContext as ToDoViewModel;
            // The calendar gets the full current time, while the view model gets only the date
            // part. The load runs explicitly, so it does not depend on toLoadItems.
            this.calendar.SelectedDate = DateTime.Now;
            this.calendar.MoveToDate = DateTime.Now;
            vm.SelectedDate = DateTime.Now.Date;
            vm.LoadItemsBasedOnSelectedDateCommand.Execute(this);
        }

        private void Tapped_GoToSelection(object sender, EventArgs e)
        {
            // Moves the calendar's visible range back to the current selection without changing
            // it.
            var moveTo = this.calendar.SelectedDate.Value;
            this.calendar.MoveToDate = moveTo;
        }

        void Calendar_SelectionChanged(object sender, Syncfusion.SfCalendar.XForms.SelectionChangedEventArgs args)
        {
            var viewModel = this.BindingContext as ToDoViewModel;
            // The label shows the weekday name, then day/month/two-digit year, built from the
            // calendar's selected value.
            this.dateSelection.Text = DateTime.Parse( this.calendar.SelectedDate.ToString()).ToString("dddd, dd/MM/yy");
            viewModel.SelectedDate = this.calendar.SelectedDate.Value;
            if (toLoadItems)
            {
                viewModel.LoadItemsBasedOnSelectedDateCommand.Execute(this);
            }
            
        }

    }
}
