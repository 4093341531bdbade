/*
 * Chooses the item template for the history list from the view model's role flags and selected
 * document view. It also requests the next page of history when the user scrolls onto the last
 * row. Template choice is re-run after construction, on every binding-context change and on every
 * segment selection change. The scroll handler counts rows with DataSourceCount and uses
 * IsScrollingToEnd as a latch, so that one arrival at the end fires one load-more command.
 * ScrollToLastSelectedIndexAsync disables the list, waits, scrolls to LastRowIndex and clears that
 * latch.
 */
using System;
using System.Linq;
using System.Reactive;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.ViewModels;
using Syncfusion.ListView.XForms;
using Syncfusion.ListView.XForms.Control.Helpers;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages.History
{
    public partial class HistoryPageSegmentView : Views.BaseSimpleContentView
    {
        #region Constants

        /// <summary>
        /// Lists of this many rows or fewer never trigger paging; LastScrollingLineIndex also
        /// subtracts it from the row count.
        /// </summary>
        private const int ScrollLineIndexBuffer = 7;

        /// <summary>
        /// Pause before ScrollToLastSelectedIndexAsync scrolls back to the stored row.
        /// </summary>
        private const int DelayDurationMs = 1500;

        /// <summary>
        /// Scales LastScrollY in ScrollTo, so 1000 becomes 850.
        /// </summary>
        private const double ScrollToFactor = 0.85;

        public const string ItemsSourcePropertyName = "ItemsSource";

        #endregion

        #region Private fields

        /// <summary>
        /// Read by ScrollLineIndex and LastVisibleIndex for the list's current scroll rows.
        /// </summary>
        private readonly VisualContainer _visualContainer;

        #endregion

        #region Constructors

        public HistoryPageSegmentView()
        {
            InitializeComponent();
            
            // Must follow InitializeComponent, because orderListView is only created by it.
            _visualContainer = orderListView.GetVisualContainer();
            
            // BindingContext is usually not set yet here, so this normally picks the order
            // template; OnBindingContextChanged picks again later.
            SelectTemplateBasedOnDocumentType();
        }

        #endregion

        #region Public properties

        public double LastScrollY { get; private set; }

        #endregion

        #region Private properties

        private int ScrollLineIndex => _visualContainer.ScrollRows.ScrollLineIndex;

        /// <summary>
        /// Compared with DataSourceCount - 1 to detect that the final row is on screen.
        /// </summary>
        public int LastVisibleIndex => _visualContainer.ScrollRows.LastBodyVisibleLineIndex;

        private double ScrollTo => LastScrollY * ScrollToFactor;

        public int LastRowIndex { get; private set; }

        public bool AllowAutoScroll { get; set; }

        /// <summary>
        /// With 20 rows this is 20 - 7 = 13.
        /// </summary>
        private int LastScrollingLineIndex => DataSourceCount - ScrollLineIndexBuffer;

        public bool IsScrollingToEnd { get; private set; }

        #endregion

        #region Event Methods

        /// <summary>
        /// Rules are checked in order, and the first match wins. No view model, rep or driver, or
        /// not direct gives the order template; direct B2C gives the reward template. Otherwise the
        /// document code, case-insensitive, decides reward versus order. Exceptions are only
        /// logged, and the previous template stays.
        /// </summary>
        private void SelectTemplateBasedOnDocumentType()
        {
            try
            {
                var vm = ViewModel;
                if (vm == null)
                {
                    templateSelector.HistoryOrderTemplate = historyOrderTempate;
                    return;
                }

                var isRep = vm.IsRep;
                var isDriver = vm.IsDrive;

                if (isRep || isDriver)
                {
                    templateSelector.HistoryOrderTemplate = historyOrderTempate;
                    return;
                }

                if (vm.IsDirectB2C)
                {
                    templateSelector.HistoryOrderTemplate = historyRewardTemplate;
                    return;
                }

                if (!vm.IsDirect)
                {
                    templateSelector.HistoryOrderTemplate = historyOrderTempate;
                    return;
                }

                
                // The null-coalescing step keeps the code non-null when no view is selected.
                var selectedDocumentViewCode = vm.SelectedDocumentView?.Code ?? "";

                if (string.IsNullOrEmpty(selectedDocumentViewCode))
                {
                    var documentViewList = vm.DocumentViewList;
                    // With an empty list the code stays empty and goes on to the reward-type
                    // match.
                    if (documentViewList.Count > 0)
                    {
                        var wpCloudDocumentView = documentViewList[0];
                        selectedDocumentViewCode = wpCloudDocumentView.Code;
                    }
                }


                if (WpOrderStatuses.RewardTemplateDocumentTypes.Any(i =>
                        i.Equals(selectedDocumentViewCode, StringComparison.OrdinalIgnoreCase)))
                {
                    templateSelector.HistoryOrderTemplate = historyRewardTemplate;
                    return;
                }
                
                templateSelector.HistoryOrderTemplate = historyOrderTempate;
            }
            catch (Exception ex)
            {
                DebugUtils.PrintDebugInfo(ex);
            }
        }

        /// <summary>
        /// Subscribes to IsPopupVisible, so that whenever the popup closes, the sending filters
        /// control is cancelled.
        /// </summary>
        private void BoFiltersControl_BindingContextChanged(object sender, EventArgs e)
        {
            var vm = ViewModel;
            if (vm == null)
            {
                return;
            }

            this.OnChanged(vm, () => vm.IsPopupVisible, () =>
            {
                if (!vm.IsPopupVisible)
                {
                    (sender as Views.Controls.BoFiltersControl).Cancel();
                }
            }, false);
        }

        private void OrderListView_ScrollStateChanged(object sender, ScrollStateChangedEventArgs e)
        {
            try
            {
                // Only user-driven scrolling counts; ScrollToRowIndex calls and resting states are
                // ignored.
                if (e.ScrollState == ScrollState.Programmatic || e.ScrollState == ScrollState.Idle)
                {
                    return;
                }

                var scrollState = e.ScrollState;
                var lastScrollLineIndex = ScrollLineIndex;
                var lastScrollingLineIndex = LastScrollingLineIndex;
                var dataSourceCount = DataSourceCount;

                // For example, 5 rows never load more.
                if (dataSourceCount <= ScrollLineIndexBuffer)
                {
                    return;
                }

                // With 30 rows, reaching visible index 29 fires once. Further events at 29 are
                // skipped until the user moves off the last row.
                if (!IsScrollingToEnd && LastVisibleIndex == dataSourceCount - 1)
                {
                    IsScrollingToEnd = true;

                    // Activity codes load task history and trip codes load trip history; anything
                    // else, including no selected view, uses the looping loader. Subscribe is what
                    // starts each command.
                    if (ViewModel.SelectedDocumentView != null && WpCloudDocumentView.ActivityTypes.Contains(ViewModel.SelectedDocumentView.Code))
                    {
                        ViewModel
                            .LoadMoreTaskHistoryCommand
                            .Execute()
                            .Subscribe();
                    }
                    else if (ViewModel.SelectedDocumentView != null && WpCloudDocumentView.TripTypes.Contains(ViewModel.SelectedDocumentView.Code))
                    {
                        ViewModel
                            .LoadMoreTripDocumentHistoryCommand
                            .Execute()
                            .Subscribe();
                    }
                    else
                    {
                        ViewModel
                            .LoadMoreInLoopCommand
                            .Execute()
                            .Subscribe();
                    }
                }
                else if (LastVisibleIndex != dataSourceCount - 1)
                {
                    // Re-arms the latch once the last row leaves view.
                    IsScrollingToEnd = false;
                }
            }
            catch (Exception exception)
            {
                PrintingService.PrintDebugInfo(exception);
            }
        }

        /// <summary>
        /// Row count as the layout sees it: the header and the footer each add one only when a
        /// template is set and it is not sticky. For example, 20 items plus a non-sticky header and
        /// no footer gives 21.
        /// </summary>
        private int DataSourceCount
        {
            get
            {
                var headerCount = orderListView.HeaderTemplate == null || orderListView.IsStickyHeader ? 0 : 1;
                var footerCount = orderListView.FooterTemplate == null || orderListView.IsStickyFooter ? 0 : 1;
                return orderListView.DataSource.DisplayItems.Count + headerCount + footerCount;
            }
        }

        private HistoryViewModel ViewModel => BindingContext as HistoryViewModel;

        /// <summary>
        /// The list is disabled while this runs. The row scroll happens only if the end latch is
        /// set and the document code is not "stock_count", and afterwards the latch is cleared.
        /// </summary>
        private async void ScrollToLastSelectedIndexAsync()
        {
            try
            {
                orderListView.IsEnabled = false;
                var scrollTo = ScrollTo;
                var lastRowIndex = LastRowIndex;

                if (IsScrollingToEnd && ViewModel.SelectedDocumentView.Code != "stock_count")
                {
                    await System.Threading
                        .Tasks.Task.Delay(DelayDurationMs);

                    orderListView.LayoutManager
                        .ScrollToRowIndex(lastRowIndex, true);

                    IsScrollingToEnd = false;
                }
            }
            catch (Exception ex)
            {
                PrintingService.PrintDebugInfo(ex);
            }

            // Outside the try, so the list is re-enabled even after a logged exception.
            orderListView.IsEnabled = true;
        }

        #endregion

        #region Event Methods

        /// <summary>
        /// A new document segment may change the code, so the template is picked again.
        /// </summary>
        private void documentsSegmentedControl_SelectionChanged(object sender, Syncfusion.XForms.Buttons.SelectionChangedEventArgs e)
        {
            SelectTemplateBasedOnDocumentType();
        }
        
        
        protected override void OnBindingContextChanged()
        {
            try
            {
                // The base call runs first; the template is then chosen against the new context.
                base.OnBindingContextChanged();
                SelectTemplateBasedOnDocumentType();
            }
            catch (Exception e)
            {
                DebugUtils.PrintDebugInfo(e);
            }
        }
        #endregion
    }
}
