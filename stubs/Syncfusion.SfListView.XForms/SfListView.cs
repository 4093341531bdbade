// Stand-in for Syncfusion.ListView.XForms.SfListView (Syncfusion.SfListView.XForms, paid, not served here):
// a Grid (one cell, so the Grid spacing properties its callers set apply) that lays out one view per DataSource display item (group headers from GroupHeaderTemplate,
// items from ItemTemplate or SelectedItemTemplate) with header, footer, empty view and load-more view, inside
// a ScrollView. A tap on an item raises ItemTapped, runs TapCommand and selects it as SelectionMode says;
// scrolling to the end runs LoadMoreCommand when LoadMoreOption is Auto/AutoOnScroll.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using DataSourceType = Syncfusion.DataSource.DataSource;
using GroupResult = Syncfusion.DataSource.Extensions.GroupResult;

namespace Syncfusion.ListView.XForms
{
	public class SfListView : Grid
	{
		readonly ScrollView scrollView = new ScrollView();
		readonly StackLayout outer = new StackLayout { Spacing = 0 };
		readonly Dictionary<object, View> swipedViews = new Dictionary<object, View>();
		readonly List<(object Item, View View)> rows = new List<(object, View)>();
		ScrollState scrollState = ScrollState.Idle;
		bool loadMoreRequested;

		public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfListView), null, propertyChanged: (b, o, n) => ((SfListView)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));
		public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

		public static readonly BindableProperty DataSourceProperty = BindableProperty.Create(nameof(DataSource), typeof(DataSourceType), typeof(SfListView), null, propertyChanged: (b, o, n) => ((SfListView)b).OnDataSourceChanged((DataSourceType)o, (DataSourceType)n));
		public DataSourceType DataSource { get => (DataSourceType)GetValue(DataSourceProperty); set => SetValue(DataSourceProperty, value); }

		public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SfListView), null, propertyChanged: (b, o, n) => ((SfListView)b).OnTemplateChanged((DataTemplate)o, (DataTemplate)n));
		public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }

		public static readonly BindableProperty SelectedItemTemplateProperty = BindableProperty.Create(nameof(SelectedItemTemplate), typeof(DataTemplate), typeof(SfListView), null, propertyChanged: (b, o, n) => ((SfListView)b).OnTemplateChanged((DataTemplate)o, (DataTemplate)n));
		public DataTemplate SelectedItemTemplate { get => (DataTemplate)GetValue(SelectedItemTemplateProperty); set => SetValue(SelectedItemTemplateProperty, value); }

		public static readonly BindableProperty GroupHeaderTemplateProperty = BindableProperty.Create(nameof(GroupHeaderTemplate), typeof(DataTemplate), typeof(SfListView), null, propertyChanged: (b, o, n) => ((SfListView)b).OnTemplateChanged((DataTemplate)o, (DataTemplate)n));
		public DataTemplate GroupHeaderTemplate { get => (DataTemplate)GetValue(GroupHeaderTemplateProperty); set => SetValue(GroupHeaderTemplateProperty, value); }

		public static readonly BindableProperty HeaderTemplateProperty = BindableProperty.Create(nameof(HeaderTemplate), typeof(DataTemplate), typeof(SfListView), null, propertyChanged: (b, o, n) => ((SfListView)b).OnTemplateChanged((DataTemplate)o, (DataTemplate)n));
		public DataTemplate HeaderTemplate { get => (DataTemplate)GetValue(HeaderTemplateProperty); set => SetValue(HeaderTemplateProperty, value); }

		public static readonly BindableProperty FooterTemplateProperty = BindableProperty.Create(nameof(FooterTemplate), typeof(DataTemplate), typeof(SfListView), null, propertyChanged: (b, o, n) => ((SfListView)b).OnTemplateChanged((DataTemplate)o, (DataTemplate)n));
		public DataTemplate FooterTemplate { get => (DataTemplate)GetValue(FooterTemplateProperty); set => SetValue(FooterTemplateProperty, value); }

		public static readonly BindableProperty EmptyViewTemplateProperty = BindableProperty.Create(nameof(EmptyViewTemplate), typeof(DataTemplate), typeof(SfListView), null, propertyChanged: (b, o, n) => ((SfListView)b).OnTemplateChanged((DataTemplate)o, (DataTemplate)n));
		public DataTemplate EmptyViewTemplate { get => (DataTemplate)GetValue(EmptyViewTemplateProperty); set => SetValue(EmptyViewTemplateProperty, value); }

		public static readonly BindableProperty LoadMoreTemplateProperty = BindableProperty.Create(nameof(LoadMoreTemplate), typeof(DataTemplate), typeof(SfListView), null, propertyChanged: (b, o, n) => ((SfListView)b).OnTemplateChanged((DataTemplate)o, (DataTemplate)n));
		public DataTemplate LoadMoreTemplate { get => (DataTemplate)GetValue(LoadMoreTemplateProperty); set => SetValue(LoadMoreTemplateProperty, value); }

		public static readonly BindableProperty LeftSwipeTemplateProperty = BindableProperty.Create(nameof(LeftSwipeTemplate), typeof(DataTemplate), typeof(SfListView), null);
		public DataTemplate LeftSwipeTemplate { get => (DataTemplate)GetValue(LeftSwipeTemplateProperty); set => SetValue(LeftSwipeTemplateProperty, value); }

		public static readonly BindableProperty RightSwipeTemplateProperty = BindableProperty.Create(nameof(RightSwipeTemplate), typeof(DataTemplate), typeof(SfListView), null);
		public DataTemplate RightSwipeTemplate { get => (DataTemplate)GetValue(RightSwipeTemplateProperty); set => SetValue(RightSwipeTemplateProperty, value); }

		public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(object), typeof(SfListView), null, propertyChanged: (b, o, n) => ((SfListView)b).OnLookChanged((object)o, (object)n));
		public object Header { get => (object)GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }

		public static readonly BindableProperty FooterProperty = BindableProperty.Create(nameof(Footer), typeof(object), typeof(SfListView), null, propertyChanged: (b, o, n) => ((SfListView)b).OnLookChanged((object)o, (object)n));
		public object Footer { get => (object)GetValue(FooterProperty); set => SetValue(FooterProperty, value); }

		public static readonly BindableProperty SwipeContentProperty = BindableProperty.Create(nameof(SwipeContent), typeof(View), typeof(SfListView), null);
		public View SwipeContent { get => (View)GetValue(SwipeContentProperty); set => SetValue(SwipeContentProperty, value); }

		public static readonly BindableProperty LayoutManagerProperty = BindableProperty.Create(nameof(LayoutManager), typeof(LayoutBase), typeof(SfListView), null, propertyChanged: (b, o, n) => ((SfListView)b).OnLayoutManagerChanged((LayoutBase)o, (LayoutBase)n));
		public LayoutBase LayoutManager { get => (LayoutBase)GetValue(LayoutManagerProperty); set => SetValue(LayoutManagerProperty, value); }

		public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(Orientation), typeof(SfListView), Orientation.Vertical, propertyChanged: (b, o, n) => ((SfListView)b).OnLookChanged((Orientation)o, (Orientation)n));
		public Orientation Orientation { get => (Orientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }

		public static readonly BindableProperty AutoFitModeProperty = BindableProperty.Create(nameof(AutoFitMode), typeof(AutoFitMode), typeof(SfListView), AutoFitMode.None, propertyChanged: (b, o, n) => ((SfListView)b).OnLookChanged((AutoFitMode)o, (AutoFitMode)n));
		public AutoFitMode AutoFitMode { get => (AutoFitMode)GetValue(AutoFitModeProperty); set => SetValue(AutoFitModeProperty, value); }

		public static readonly BindableProperty ItemSizeProperty = BindableProperty.Create(nameof(ItemSize), typeof(double), typeof(SfListView), 48d, propertyChanged: (b, o, n) => ((SfListView)b).OnLookChanged((double)o, (double)n));
		public double ItemSize { get => (double)GetValue(ItemSizeProperty); set => SetValue(ItemSizeProperty, value); }

		public static readonly BindableProperty ItemSpacingProperty = BindableProperty.Create(nameof(ItemSpacing), typeof(Thickness), typeof(SfListView), default(Thickness), propertyChanged: (b, o, n) => ((SfListView)b).OnLookChanged((Thickness)o, (Thickness)n));
		public Thickness ItemSpacing { get => (Thickness)GetValue(ItemSpacingProperty); set => SetValue(ItemSpacingProperty, value); }

		public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create(nameof(ColumnSpacing), typeof(double), typeof(SfListView), 0d, propertyChanged: (b, o, n) => ((SfListView)b).OnLookChanged((double)o, (double)n));
		public double ColumnSpacing { get => (double)GetValue(ColumnSpacingProperty); set => SetValue(ColumnSpacingProperty, value); }

		public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create(nameof(RowSpacing), typeof(double), typeof(SfListView), 0d, propertyChanged: (b, o, n) => ((SfListView)b).OnLookChanged((double)o, (double)n));
		public double RowSpacing { get => (double)GetValue(RowSpacingProperty); set => SetValue(RowSpacingProperty, value); }

		public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(SelectionMode), typeof(SfListView), SelectionMode.Single, propertyChanged: (b, o, n) => ((SfListView)b).OnSelectionModeChanged((SelectionMode)o, (SelectionMode)n));
		public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }

		public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfListView), null, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((SfListView)b).OnSelectedItemChanged((object)o, (object)n));
		public object SelectedItem { get => (object)GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

		public static readonly BindableProperty SelectedItemsProperty = BindableProperty.Create(nameof(SelectedItems), typeof(ObservableCollection<object>), typeof(SfListView), null);
		public ObservableCollection<object> SelectedItems { get => (ObservableCollection<object>)GetValue(SelectedItemsProperty); set => SetValue(SelectedItemsProperty, value); }

		public static readonly BindableProperty SelectionBackgroundColorProperty = BindableProperty.Create(nameof(SelectionBackgroundColor), typeof(Color), typeof(SfListView), Color.Default, propertyChanged: (b, o, n) => ((SfListView)b).OnLookChanged((Color)o, (Color)n));
		public Color SelectionBackgroundColor { get => (Color)GetValue(SelectionBackgroundColorProperty); set => SetValue(SelectionBackgroundColorProperty, value); }

		public static readonly BindableProperty SelectionGesturesEnabledProperty = BindableProperty.Create(nameof(SelectionGesturesEnabled), typeof(bool), typeof(SfListView), true);
		public bool SelectionGesturesEnabled { get => (bool)GetValue(SelectionGesturesEnabledProperty); set => SetValue(SelectionGesturesEnabledProperty, value); }

		public static readonly BindableProperty TapCommandProperty = BindableProperty.Create(nameof(TapCommand), typeof(ICommand), typeof(SfListView), null);
		public ICommand TapCommand { get => (ICommand)GetValue(TapCommandProperty); set => SetValue(TapCommandProperty, value); }

		public static readonly BindableProperty TapCommandParameterProperty = BindableProperty.Create(nameof(TapCommandParameter), typeof(object), typeof(SfListView), null);
		public object TapCommandParameter { get => (object)GetValue(TapCommandParameterProperty); set => SetValue(TapCommandParameterProperty, value); }

		public static readonly BindableProperty HoldCommandProperty = BindableProperty.Create(nameof(HoldCommand), typeof(ICommand), typeof(SfListView), null);
		public ICommand HoldCommand { get => (ICommand)GetValue(HoldCommandProperty); set => SetValue(HoldCommandProperty, value); }

		public static readonly BindableProperty SelectAllCommandProperty = BindableProperty.Create(nameof(SelectAllCommand), typeof(ICommand), typeof(SfListView), null);
		public ICommand SelectAllCommand { get => (ICommand)GetValue(SelectAllCommandProperty); set => SetValue(SelectAllCommandProperty, value); }

		public static readonly BindableProperty CommandBindingContextProperty = BindableProperty.Create(nameof(CommandBindingContext), typeof(object), typeof(SfListView), null);
		public object CommandBindingContext { get => (object)GetValue(CommandBindingContextProperty); set => SetValue(CommandBindingContextProperty, value); }

		public static readonly BindableProperty LoadMoreOptionProperty = BindableProperty.Create(nameof(LoadMoreOption), typeof(LoadMoreOption), typeof(SfListView), LoadMoreOption.None, propertyChanged: (b, o, n) => ((SfListView)b).OnLookChanged((LoadMoreOption)o, (LoadMoreOption)n));
		public LoadMoreOption LoadMoreOption { get => (LoadMoreOption)GetValue(LoadMoreOptionProperty); set => SetValue(LoadMoreOptionProperty, value); }

		public static readonly BindableProperty LoadMorePositionProperty = BindableProperty.Create(nameof(LoadMorePosition), typeof(LoadMorePosition), typeof(SfListView), LoadMorePosition.End, propertyChanged: (b, o, n) => ((SfListView)b).OnLookChanged((LoadMorePosition)o, (LoadMorePosition)n));
		public LoadMorePosition LoadMorePosition { get => (LoadMorePosition)GetValue(LoadMorePositionProperty); set => SetValue(LoadMorePositionProperty, value); }

		public static readonly BindableProperty LoadMoreCommandProperty = BindableProperty.Create(nameof(LoadMoreCommand), typeof(ICommand), typeof(SfListView), null);
		public ICommand LoadMoreCommand { get => (ICommand)GetValue(LoadMoreCommandProperty); set => SetValue(LoadMoreCommandProperty, value); }

		public static readonly BindableProperty LoadMoreCommandParameterProperty = BindableProperty.Create(nameof(LoadMoreCommandParameter), typeof(object), typeof(SfListView), null);
		public object LoadMoreCommandParameter { get => (object)GetValue(LoadMoreCommandParameterProperty); set => SetValue(LoadMoreCommandParameterProperty, value); }

		public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(SfListView), false, propertyChanged: (b, o, n) => ((SfListView)b).OnLookChanged((bool)o, (bool)n));
		public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }

		public static readonly BindableProperty AllowPullToRefreshProperty = BindableProperty.Create(nameof(AllowPullToRefresh), typeof(bool), typeof(SfListView), false);
		public bool AllowPullToRefresh { get => (bool)GetValue(AllowPullToRefreshProperty); set => SetValue(AllowPullToRefreshProperty, value); }

		public static readonly BindableProperty IsLongPressEnabledProperty = BindableProperty.Create(nameof(IsLongPressEnabled), typeof(bool), typeof(SfListView), false);
		public bool IsLongPressEnabled { get => (bool)GetValue(IsLongPressEnabledProperty); set => SetValue(IsLongPressEnabledProperty, value); }

		public static readonly BindableProperty IsScrollBarVisibleProperty = BindableProperty.Create(nameof(IsScrollBarVisible), typeof(bool), typeof(SfListView), true, propertyChanged: (b, o, n) => ((SfListView)b).OnScrollBarChanged((bool)o, (bool)n));
		public bool IsScrollBarVisible { get => (bool)GetValue(IsScrollBarVisibleProperty); set => SetValue(IsScrollBarVisibleProperty, value); }

		public static readonly BindableProperty IsStickyHeaderProperty = BindableProperty.Create(nameof(IsStickyHeader), typeof(bool), typeof(SfListView), false);
		/// <summary>
		/// IsStickyHeader and IsStickyFooter are stored but never read here, so the header and
		/// footer always scroll away with the items, unlike SfListView, which keeps them pinned at
		/// the edges of the view when these are true.
		/// </summary>
		public bool IsStickyHeader { get => (bool)GetValue(IsStickyHeaderProperty); set => SetValue(IsStickyHeaderProperty, value); }

		public static readonly BindableProperty IsStickyFooterProperty = BindableProperty.Create(nameof(IsStickyFooter), typeof(bool), typeof(SfListView), false);
		public bool IsStickyFooter { get => (bool)GetValue(IsStickyFooterProperty); set => SetValue(IsStickyFooterProperty, value); }

		public static readonly BindableProperty IsSwipingEnabledProperty = BindableProperty.Create(nameof(IsSwipingEnabled), typeof(bool), typeof(SfListView), false);
		public bool IsSwipingEnabled { get => (bool)GetValue(IsSwipingEnabledProperty); set => SetValue(IsSwipingEnabledProperty, value); }

		public static readonly BindableProperty AllowSwipingProperty = BindableProperty.Create(nameof(AllowSwiping), typeof(bool), typeof(SfListView), false);
		public bool AllowSwiping { get => (bool)GetValue(AllowSwipingProperty); set => SetValue(AllowSwipingProperty, value); }

		public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfListView), -1, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((SfListView)b).OnSelectedIndexChanged((int)o, (int)n));
		public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }

		public static readonly BindableProperty SwipeOffsetProperty = BindableProperty.Create(nameof(SwipeOffset), typeof(double), typeof(SfListView), 0d);
		public double SwipeOffset { get => (double)GetValue(SwipeOffsetProperty); set => SetValue(SwipeOffsetProperty, value); }

		public static readonly BindableProperty RightSwipeOffsetProperty = BindableProperty.Create(nameof(RightSwipeOffset), typeof(double), typeof(SfListView), 0d);
		public double RightSwipeOffset { get => (double)GetValue(RightSwipeOffsetProperty); set => SetValue(RightSwipeOffsetProperty, value); }


		public event EventHandler<ItemTappedEventArgs> ItemTapped;
		public event EventHandler<ItemHoldingEventArgs> ItemHolding;
		public event EventHandler<ItemSelectionChangingEventArgs> SelectionChanging;
		public event EventHandler<ItemSelectionChangedEventArgs> SelectionChanged;
		public event EventHandler<ScrollStateChangedEventArgs> ScrollStateChanged;
		public event EventHandler<SwipeStartedEventArgs> SwipeStarted;
		public event EventHandler<SwipeEndedEventArgs> SwipeEnded;
		public event EventHandler<ItemAppearingEventArgs> ItemAppearing;
		public event EventHandler<ItemDisappearingEventArgs> ItemDisappearing;
		public event EventHandler<ListViewLoadedEventArgs> Loaded;

		public SfListView()
		{
			SelectedItems = new ObservableCollection<object>();
			LayoutManager = new LinearLayout();
			DataSource = new DataSourceType();
			VisualContainer = new VisualContainer(this);
			scrollView.Content = outer;
			scrollView.Scrolled += OnScrolled;
			Children.Add(scrollView);
		}

		internal VisualContainer VisualContainer { get; }

		/// <summary>Builds the item views again from the data source.</summary>
		public void RefreshView() => Render();

		/// <summary>What a tap on an item does: ItemTapped, TapCommand, then selection.</summary>
		public void TapItem(object item)
		{
			var args = new ItemTappedEventArgs { ItemData = item, ItemType = item is GroupResult ? ItemType.GroupHeader : ItemType.Record };
			ItemTapped?.Invoke(this, args);
			if (args.Handled)
				return;
			var parameter = TapCommandParameter ?? args;
			if (TapCommand != null && TapCommand.CanExecute(parameter))
				TapCommand.Execute(parameter);
			if (item is GroupResult group)
			{
				// This stub flips IsExpand on every group header tap, unlike SfListView, which
				// collapses or expands a group on tap only when AllowGroupExpandCollapse is
				// enabled.
				group.IsExpand = !group.IsExpand;
				Render();
				return;
			}
			if (SelectionGesturesEnabled)
				Select(item);
		}

		/// <summary>What a long press on an item does: ItemHolding and HoldCommand.</summary>
		public void HoldItem(object item)
		{
			if (!IsLongPressEnabled)
				return;
			var args = new ItemHoldingEventArgs { ItemData = item, ItemType = item is GroupResult ? ItemType.GroupHeader : ItemType.Record };
			ItemHolding?.Invoke(this, args);
			var parameter = args;
			if (HoldCommand != null && HoldCommand.CanExecute(parameter))
				HoldCommand.Execute(parameter);
		}

		/// <summary>What swiping an item does: SwipeStarted, the swipe template beside the item, SwipeEnded.</summary>
		public void SwipeItem(object item, SwipeDirection direction)
		{
			if (!IsSwipingEnabled && !AllowSwiping)
				return;
			var index = DataSource.DisplayItems.IndexOf(item);
			var started = new SwipeStartedEventArgs { ItemData = item, ItemIndex = index, SwipeDirection = direction };
			SwipeStarted?.Invoke(this, started);
			if (started.Cancel)
				return;
			var template = direction == SwipeDirection.Right ? LeftSwipeTemplate : RightSwipeTemplate;
			if (template != null)
			{
				var swipeView = CreateView(template, item);
				swipeView.BindingContext = item;
				swipedViews[item] = swipeView;
				Render();
			}
			var offset = direction == SwipeDirection.Left && RightSwipeOffset > 0 ? RightSwipeOffset : SwipeOffset;
			SwipeEnded?.Invoke(this, new SwipeEndedEventArgs { ItemData = item, ItemIndex = index, SwipeDirection = direction, SwipeOffset = offset });
		}

		/// <summary>Closes the swipe views that are open.</summary>
		public void ResetSwipe()
		{
			if (swipedViews.Count == 0)
				return;
			swipedViews.Clear();
			Render();
		}

		public void SelectAll()
		{
			if (SelectionMode != SelectionMode.Multiple)
				return;
			var added = DataSource.DisplayItems.Where(i => !(i is GroupResult) && !SelectedItems.Contains(i)).ToList();
			ChangeSelection(added, new List<object>());
			if (SelectAllCommand != null && SelectAllCommand.CanExecute(SelectedItems))
				SelectAllCommand.Execute(SelectedItems);
		}

		public void ClearSelection() => ChangeSelection(new List<object>(), SelectedItems.ToList());

		public void ScrollTo(double offset, bool animated = false)
		{
			SetScrollState(ScrollState.Programmatic);
			scrollView.ScrollToAsync(Orientation == Orientation.Horizontal ? offset : 0, Orientation == Orientation.Horizontal ? 0 : offset, animated);
			SetScrollState(ScrollState.Idle);
		}

		internal void ScrollToIndex(int index, ScrollToPosition position, bool animated)
		{
			var row = rows.Where(r => DataSource.DisplayItems.IndexOf(r.Item) == index).Select(r => r.View).FirstOrDefault();
			if (row == null)
				return;
			SetScrollState(ScrollState.Programmatic);
			scrollView.ScrollToAsync(row, position == ScrollToPosition.MakeVisible ? ScrollToPosition.MakeVisible : position, animated);
			SetScrollState(ScrollState.Idle);
		}

		internal int FirstVisibleIndex()
		{
			var top = Orientation == Orientation.Horizontal ? scrollView.ScrollX : scrollView.ScrollY;
			if (rows.Count == 0)
				return -1;
			if (top <= 0)
				return DataSource.DisplayItems.IndexOf(rows[0].Item);
			foreach (var row in rows)
				if ((Orientation == Orientation.Horizontal ? row.View.Bounds.Right : row.View.Bounds.Bottom) > top)
					return DataSource.DisplayItems.IndexOf(row.Item);
			return DataSource.DisplayItems.IndexOf(rows[rows.Count - 1].Item);
		}

		internal int LastVisibleIndex()
		{
			var horizontal = Orientation == Orientation.Horizontal;
			var bottom = (horizontal ? scrollView.ScrollX + scrollView.Width : scrollView.ScrollY + scrollView.Height);
			var last = -1;
			foreach (var row in rows)
				if ((horizontal ? row.View.Bounds.Left : row.View.Bounds.Top) < bottom)
					last = DataSource.DisplayItems.IndexOf(row.Item);
			return last;
		}

		void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
		{
			if (DataSource != null)
				DataSource.Source = newValue;
		}

		void OnDataSourceChanged(DataSourceType oldValue, DataSourceType newValue)
		{
			if (oldValue != null)
				oldValue.DisplayItemsChanged -= OnDisplayItemsChanged;
			if (newValue != null)
			{
				newValue.DisplayItemsChanged += OnDisplayItemsChanged;
				if (ItemsSource != null && newValue.Source == null)
					newValue.Source = ItemsSource;
			}
			Render();
		}

		void OnDisplayItemsChanged(object sender, EventArgs e)
		{
			loadMoreRequested = false;
			var shown = new HashSet<object>(DataSource.DisplayItems);
			var removed = SelectedItems.Where(i => !shown.Contains(i)).ToList();
			if (removed.Count > 0)
				ChangeSelection(new List<object>(), removed);
			Render();
		}

		void OnTemplateChanged(DataTemplate oldValue, DataTemplate newValue) => Render();

		void OnLookChanged<T>(T oldValue, T newValue) => Render();

		void OnLayoutManagerChanged(LayoutBase oldValue, LayoutBase newValue)
		{
			if (oldValue != null)
				oldValue.ListView = null;
			if (newValue != null)
				newValue.ListView = this;
			Render();
		}

		void OnScrollBarChanged(bool oldValue, bool newValue)
		{
			scrollView.VerticalScrollBarVisibility = newValue ? ScrollBarVisibility.Default : ScrollBarVisibility.Never;
			scrollView.HorizontalScrollBarVisibility = newValue ? ScrollBarVisibility.Default : ScrollBarVisibility.Never;
		}

		void OnSelectionModeChanged(SelectionMode oldValue, SelectionMode newValue)
		{
			if (newValue == SelectionMode.None)
				ClearSelection();
			else if (newValue != SelectionMode.Multiple && SelectedItems.Count > 1)
				ChangeSelection(new List<object>(), SelectedItems.Skip(1).ToList());
		}

		void OnSelectedItemChanged(object oldValue, object newValue)
		{
			if (SelectionMode == SelectionMode.None)
				return;
			if (newValue == null)
			{
				if (SelectionMode != SelectionMode.Multiple && SelectedItems.Count > 0)
					ChangeSelection(new List<object>(), SelectedItems.ToList());
				return;
			}
			if (SelectedItems.Contains(newValue))
				return;
			var removed = SelectionMode == SelectionMode.Multiple ? new List<object>() : SelectedItems.ToList();
			ChangeSelection(new List<object> { newValue }, removed);
		}

		void OnSelectedIndexChanged(int oldValue, int newValue)
		{
			var item = DataSource?.GetItemAt(newValue);
			if (item is GroupResult)
				return;
			if (!Equals(SelectedItem, item))
				SelectedItem = item;
		}

		void Select(object item)
		{
			switch (SelectionMode)
			{
				case SelectionMode.None:
					return;
				case SelectionMode.Single:
					if (!SelectedItems.Contains(item))
						ChangeSelection(new List<object> { item }, SelectedItems.ToList());
					break;
				case SelectionMode.SingleDeselect:
					if (SelectedItems.Contains(item))
						ChangeSelection(new List<object>(), new List<object> { item });
					else
						ChangeSelection(new List<object> { item }, SelectedItems.ToList());
					break;
				case SelectionMode.Multiple:
					if (SelectedItems.Contains(item))
						ChangeSelection(new List<object>(), new List<object> { item });
					else
						ChangeSelection(new List<object> { item }, new List<object>());
					break;
			}
		}

		void ChangeSelection(IList<object> added, IList<object> removed)
		{
			if (added.Count == 0 && removed.Count == 0)
				return;
			var changing = new ItemSelectionChangingEventArgs { AddedItems = added, RemovedItems = removed };
			SelectionChanging?.Invoke(this, changing);
			if (changing.Cancel)
				return;
			foreach (var item in removed)
				SelectedItems.Remove(item);
			foreach (var item in added)
				SelectedItems.Add(item);
			SelectedItem = SelectedItems.LastOrDefault();
			SelectedIndex = SelectedItem == null ? -1 : DataSource.DisplayItems.IndexOf(SelectedItem);
			SelectionChanged?.Invoke(this, new ItemSelectionChangedEventArgs { AddedItems = added, RemovedItems = removed });
			Render();
		}

		void OnScrolled(object sender, ScrolledEventArgs e)
		{
			// Each Scrolled event here is reported as Dragging and then Idle at once, and Fling is
			// never raised, unlike SfListView, which reports these states across the whole touch
			// gesture.
			if (scrollState != ScrollState.Programmatic)
				SetScrollState(ScrollState.Dragging);
			var horizontal = Orientation == Orientation.Horizontal;
			var position = horizontal ? e.ScrollX + scrollView.Width : e.ScrollY + scrollView.Height;
			var end = horizontal ? outer.Width : outer.Height;
			if ((LoadMoreOption == LoadMoreOption.Auto || LoadMoreOption == LoadMoreOption.AutoOnScroll) && end > 0 && position >= end - 1)
				RequestLoadMore();
			if (scrollState != ScrollState.Programmatic)
				SetScrollState(ScrollState.Idle);
		}

		void SetScrollState(ScrollState state)
		{
			if (scrollState == state)
				return;
			scrollState = state;
			ScrollStateChanged?.Invoke(this, new ScrollStateChangedEventArgs { ScrollState = state });
		}

		/// <summary>Runs LoadMoreCommand once until the data source changes again.</summary>
		public void RequestLoadMore()
		{
			if (loadMoreRequested || IsBusy || LoadMoreCommand == null)
				return;
			var parameter = LoadMoreCommandParameter ?? this;
			if (!LoadMoreCommand.CanExecute(parameter))
				return;
			loadMoreRequested = true;
			LoadMoreCommand.Execute(parameter);
		}

		View CreateView(DataTemplate template, object item)
		{
			var chosen = template is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : template;
			var content = chosen?.CreateContent();
			if (content is ViewCell cell)
				return cell.View;
			return content as View;
		}

		// The app changes a list's items from worker threads while the UI thread binds it: one render at a time.
		void Render()
		{
			lock (rows)
				RenderRows();
		}

		/// <summary>
		/// The stub builds a view for every display item on each render and puts them all into one
		/// StackLayout inside a ScrollView, unlike SfListView, which virtualizes rows and reuses
		/// item views as they scroll.
		/// </summary>
		void RenderRows()
		{
			if (DataSource == null)
				return;
			var shownBefore = rows.Select(r => r.Item).ToList();
			rows.Clear();
			outer.Children.Clear();
			var horizontal = Orientation == Orientation.Horizontal;
			outer.Orientation = horizontal ? StackOrientation.Horizontal : StackOrientation.Vertical;
			scrollView.Orientation = horizontal ? ScrollOrientation.Horizontal : ScrollOrientation.Vertical;

			AddPart(Header, HeaderTemplate);
			if (LoadMoreOption != LoadMoreOption.None && LoadMorePosition == LoadMorePosition.Start)
				AddLoadMore();

			var items = DataSource.DisplayItems;
			if (items.Count == 0 && EmptyViewTemplate != null)
				AddPart(null, EmptyViewTemplate);

			var span = LayoutManager is GridLayout grid ? Math.Max(1, grid.SpanCount) : 1;
			Grid gridPanel = null;
			var cell = 0;
			foreach (var item in items)
			{
				var view = CreateRow(item);
				rows.Add((item, view));
				if (span == 1 || item is GroupResult)
				{
					gridPanel = null;
					cell = 0;
					outer.Children.Add(view);
					continue;
				}
				if (gridPanel == null)
				{
					gridPanel = new Grid { ColumnSpacing = ColumnSpacing, RowSpacing = RowSpacing };
					for (var c = 0; c < span; c++)
						gridPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
					outer.Children.Add(gridPanel);
				}
				gridPanel.Children.Add(view, horizontal ? cell / span : cell % span, horizontal ? cell % span : cell / span);
				cell++;
			}

			if (LoadMoreOption != LoadMoreOption.None && LoadMorePosition == LoadMorePosition.End)
				AddLoadMore();
			AddPart(Footer, FooterTemplate);

			var shownNow = rows.Select(r => r.Item).ToList();
			// ItemAppearing and ItemDisappearing fire here only when a render adds or drops items
			// from the display list, unlike SfListView, which raises them as item views scroll
			// into and out of the visible area.
			foreach (var item in shownBefore.Except(shownNow))
				ItemDisappearing?.Invoke(this, new ItemDisappearingEventArgs { ItemData = item });
			foreach (var item in shownNow.Except(shownBefore))
				ItemAppearing?.Invoke(this, new ItemAppearingEventArgs { ItemData = item });
		}

		bool _loaded;

		/// <summary>The list is loaded once it is first laid out on screen.</summary>
		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
			if (_loaded || width <= 0 || height <= 0)
				return;
			_loaded = true;
			Loaded?.Invoke(this, new ListViewLoadedEventArgs());
		}

		View CreateRow(object item)
		{
			View view;
			if (item is GroupResult group)
				view = GroupHeaderTemplate != null ? CreateView(GroupHeaderTemplate, group) : new Label { Text = group.Key?.ToString() };
			else
			{
				var selected = SelectedItems.Contains(item);
				var template = selected && SelectedItemTemplate != null ? SelectedItemTemplate : ItemTemplate;
				view = template != null ? CreateView(template, item) : new Label { Text = item?.ToString() };
			}
			view = view ?? new ContentView();
			view.BindingContext = item;
			var container = new ContentView { Content = view, Margin = ItemSpacing };
			if (!(item is GroupResult) && SelectedItems.Contains(item) && SelectionBackgroundColor != Color.Default)
				container.BackgroundColor = SelectionBackgroundColor;
			if (AutoFitMode == AutoFitMode.None)
			{
				if (Orientation == Orientation.Horizontal)
					container.WidthRequest = ItemSize;
				else
					container.HeightRequest = ItemSize;
			}
			if (swipedViews.TryGetValue(item, out var swipeView))
			{
				var swipeRow = new Grid { ColumnSpacing = 0 };
				swipeRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				swipeRow.ColumnDefinitions.Add(new ColumnDefinition { Width = RightSwipeOffset > 0 ? new GridLength(RightSwipeOffset) : SwipeOffset > 0 ? new GridLength(SwipeOffset) : GridLength.Auto });
				swipeRow.Children.Add(SwipeContent ?? container, 0, 0);
				swipeRow.Children.Add(swipeView, 1, 0);
				if (SwipeContent != null)
					SwipeContent.BindingContext = item;
				return swipeRow;
			}
			var tap = new TapGestureRecognizer();
			tap.Tapped += (s, e) => TapItem(item);
			container.GestureRecognizers.Add(tap);
			return container;
		}

		void AddPart(object content, DataTemplate template)
		{
			View view = null;
			if (template != null)
			{
				view = CreateView(template, content ?? BindingContext);
				if (view != null && content != null)
					view.BindingContext = content;
			}
			else if (content is View contentView)
				view = contentView;
			else if (content != null)
				view = new Label { Text = content.ToString() };
			if (view != null)
				outer.Children.Add(view);
		}

		void AddLoadMore()
		{
			if (IsBusy)
			{
				outer.Children.Add(new LoadMoreIndicator { IsRunning = true });
				return;
			}
			if (LoadMoreOption != LoadMoreOption.Manual)
				return;
			var view = LoadMoreTemplate != null ? CreateView(LoadMoreTemplate, BindingContext) : new Label { Text = "Load More", HorizontalTextAlignment = TextAlignment.Center };
			if (view == null)
				return;
			var tap = new TapGestureRecognizer();
			tap.Tapped += (s, e) => RequestLoadMore();
			view.GestureRecognizers.Add(tap);
			outer.Children.Add(view);
		}
	}
}
