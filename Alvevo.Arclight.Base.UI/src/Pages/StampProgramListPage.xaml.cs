/*
 * Backs the stamp-program list page, shown inside a navigation page. The constructor builds the
 * XAML, keeps the Syncfusion list's visual container and assigns the item template. Computed
 * properties read scroll positions from that container and the size of the view model's filtered
 * list. The scroll handlers pass exceptions to the view model.
 */
using System;
using Alvevo.Arclight.Base.Core.ViewModels;
using Syncfusion.ListView.XForms.Control.Helpers;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
	[MvvmCross.Forms.Presenters.Attributes.MvxContentPagePresentationAttribute(WrapInNavigationPage = true)]
	public partial class StampProgramListPage : BaseContentPage<StampProgramListViewModel>
	{
		/// <summary>
		/// Set only in the constructor; the scroll-index properties read ScrollRows through it.
		/// </summary>
		private readonly Syncfusion.ListView.XForms.VisualContainer _visualContainer;

		public StampProgramListPage()
		{
			try
			{
				InitializeComponent();

				// Must come after InitializeComponent, which creates stampProgramListView.
				_visualContainer = SfListViewHelper.GetVisualContainer(stampProgramListView);

				stampProgramListView.ItemTemplate = stampProgramTemplate;
			}
			catch (Exception ex)
			{
				// Errors are only logged, so _visualContainer can remain unset.
				PrintingService.PrintDebugInfo(ex);
			}
		}

		private void ScrollView_Scrolled(object sender, ScrolledEventArgs e)
		{
			try
			{
				var scrollY = e.ScrollY;
			}
			catch (Exception ex)
			{
				ViewModel?.HandleException(ex, false);
			}
		}

		private int ScrollLineIndex => _visualContainer.ScrollRows.ScrollLineIndex;

		public int LastVisibleIndex => _visualContainer.ScrollRows.LastBodyVisibleLineIndex;

		public int DataSourceCount => ViewModel?.FilteredStampList?.Count ?? 0;

		/// <summary>
		/// Example: 20 filtered items give 13; with no list the count is 0, giving -7.
		/// </summary>
		private int LastScrollingLineIndex => DataSourceCount - 7;

		private void stampProgramListView_ScrollStateChanged(object sender, Syncfusion.ListView.XForms.ScrollStateChangedEventArgs e)
		{
			try
			{
				// Programmatic and idle states return here, so only other scroll states reach the
				// reads below.
				if (e.ScrollState == Syncfusion.ListView.XForms.ScrollState.Programmatic ||
					e.ScrollState == Syncfusion.ListView.XForms.ScrollState.Idle)
				{
					return;
				}

				var scrollState = e.ScrollState;
				var lastScrollLineIndex = ScrollLineIndex;
				var scrollingLineIndex = LastScrollingLineIndex;
				var listItemsCount = ViewModel.FilteredStampList.Count;
			}
			catch (Exception ex)
			{
				ViewModel.HandleException(ex, false);
			}
		}
	}
}
