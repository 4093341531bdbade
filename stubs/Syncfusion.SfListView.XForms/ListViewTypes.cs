// Stand-in for Syncfusion.ListView.XForms (Syncfusion.SfListView.XForms, paid, not served here):
// the enums, event arguments and layouts that SfListView uses.
using System;
using System.Collections.Generic;
using Syncfusion.DataSource;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
	public enum SelectionMode
	{
		None,
		Single,
		SingleDeselect,
		Multiple
	}

	public enum AutoFitMode
	{
		None,
		Height,
		DynamicHeight
	}

	public enum Orientation
	{
		Vertical,
		Horizontal
	}

	public enum LoadMoreOption
	{
		None,
		Manual,
		Auto,
		AutoOnScroll
	}

	public enum LoadMorePosition
	{
		Start,
		End
	}

	public enum ScrollState
	{
		Idle,
		Dragging,
		Fling,
		Programmatic
	}

	public enum SwipeDirection
	{
		Left,
		Right
	}

	public enum ItemType
	{
		Record,
		GroupHeader,
		Header,
		Footer,
		LoadMore
	}

	public class ItemTappedEventArgs : EventArgs
	{
		public object ItemData { get; internal set; }

		/// <summary>The same as ItemData.</summary>
		public object DataItem => ItemData;

		public ItemType ItemType { get; internal set; }

		public Point Position { get; internal set; }

		public bool Handled { get; set; }
	}

	public class ItemHoldingEventArgs : ItemTappedEventArgs
	{
	}

	public class ItemSelectionChangingEventArgs : EventArgs
	{
		public IList<object> AddedItems { get; internal set; }

		public IList<object> RemovedItems { get; internal set; }

		public bool Cancel { get; set; }
	}

	public class ItemSelectionChangedEventArgs : Syncfusion.SfListView.XForms.ItemSelectionChangedEventArgs
	{
	}

	public class ItemBindingEventArgs : EventArgs
	{
		public object ItemData { get; internal set; }

		public View View { get; internal set; }
	}

	public class ScrollStateChangedEventArgs : EventArgs
	{
		public ScrollState ScrollState { get; internal set; }
	}

	public class SwipeStartedEventArgs : EventArgs
	{
		public int ItemIndex { get; internal set; }

		public object ItemData { get; internal set; }

		public SwipeDirection SwipeDirection { get; internal set; }

		public bool Cancel { get; set; }
	}

	public class SwipeEndedEventArgs : EventArgs
	{
		public int ItemIndex { get; internal set; }

		public object ItemData { get; internal set; }

		public SwipeDirection SwipeDirection { get; internal set; }

		public double SwipeOffset { get; set; }
	}

	public class ItemAppearingEventArgs : EventArgs
	{
		public object ItemData { get; internal set; }
	}

	public class ItemDisappearingEventArgs : EventArgs
	{
		public object ItemData { get; internal set; }
	}

	public class ListViewLoadedEventArgs : EventArgs
	{
	}

	/// <summary>How SfListView places its item views; scrolling to an item goes through it.</summary>
	public abstract class LayoutBase : BindableObject
	{
		internal SfListView ListView { get; set; }

		public void ScrollToRowIndex(int rowIndex, bool disableAnimation = false) => ScrollToRowIndex(rowIndex, ScrollToPosition.Start, disableAnimation);

		public void ScrollToRowIndex(int rowIndex, ScrollToPosition position, bool disableAnimation = false) => ListView?.ScrollToIndex(rowIndex, position, !disableAnimation);
	}

	public class LinearLayout : LayoutBase
	{
	}

	public class GridLayout : LayoutBase
	{
		public static readonly BindableProperty SpanCountProperty = BindableProperty.Create(nameof(SpanCount), typeof(int), typeof(GridLayout), 2);
		public int SpanCount { get => (int)GetValue(SpanCountProperty); set => SetValue(SpanCountProperty, value); }

	}

	/// <summary>The busy indicator a load-more template shows.</summary>
	public class LoadMoreIndicator : ActivityIndicator
	{
	}

	/// <summary>Rows of the list as a scroll axis: which display rows are on screen.</summary>
	public class ScrollAxis
	{
		readonly SfListView listView;

		internal ScrollAxis(SfListView listView)
		{
			this.listView = listView;
		}

		/// <summary>Index (in DataSource.DisplayItems) of the first row on screen.</summary>
		public int ScrollLineIndex => listView.FirstVisibleIndex();

		/// <summary>Index (in DataSource.DisplayItems) of the last row on screen.</summary>
		public int LastBodyVisibleLineIndex => listView.LastVisibleIndex();
	}

	public class VisualContainer
	{
		internal VisualContainer(SfListView listView)
		{
			ScrollRows = new ScrollAxis(listView);
		}

		public ScrollAxis ScrollRows { get; }
	}
}

namespace Syncfusion.ListView.XForms.Control.Helpers
{
	public static class SfListViewHelper
	{
		public static VisualContainer GetVisualContainer(this SfListView listView) => listView.VisualContainer;
	}
}

// Some pages name the list's selection arguments and group description under Syncfusion.SfListView.XForms:
// these are the bases (or the same description) the types above derive from, so either name fits.
namespace Syncfusion.SfListView.XForms
{
	public class ItemSelectionChangedEventArgs : EventArgs
	{
		public IList<object> AddedItems { get; internal set; }

		public IList<object> RemovedItems { get; internal set; }
	}

	public class GroupDescriptor : Syncfusion.DataSource.GroupDescriptor
	{
	}
}
