// Stand-in for Xamarin.CommunityToolkit.UI.Views.TabView and TabViewItem (not served here): a strip of tab
// headers (one per TabViewItem, its Text or its ControlTemplate) and the selected item's Content; a tap on a
// header selects it and raises SelectionChanged with the old and new positions.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
	/// <summary>
	/// TabView keeps its items in an observable collection and redraws its whole strip and body on
	/// any change of items, selection or look. A header tap goes through Select, which sets
	/// SelectedIndex and so raises SelectionChanged.
	/// </summary>
	public enum TabStripPlacement
	{
		Top,
		Bottom
	}

	public class TabSelectionChangedEventArgs : EventArgs
	{
		public int NewPosition { get; internal set; }

		public int OldPosition { get; internal set; }
	}

	[ContentProperty(nameof(Content))]
	public class TabViewItem : TemplatedView
	{
		public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TabViewItem), null);
		public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }

		public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(TabViewItem), Color.Default);
		public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }

		public static readonly BindableProperty TextColorSelectedProperty = BindableProperty.Create(nameof(TextColorSelected), typeof(Color), typeof(TabViewItem), Color.Default);
		public Color TextColorSelected { get => (Color)GetValue(TextColorSelectedProperty); set => SetValue(TextColorSelectedProperty, value); }

		public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(TabViewItem), 12d);
		public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }

		public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(ImageSource), typeof(TabViewItem), null);
		public ImageSource Icon { get => (ImageSource)GetValue(IconProperty); set => SetValue(IconProperty, value); }

		public static readonly BindableProperty IconSelectedProperty = BindableProperty.Create(nameof(IconSelected), typeof(ImageSource), typeof(TabViewItem), null);
		public ImageSource IconSelected { get => (ImageSource)GetValue(IconSelectedProperty); set => SetValue(IconSelectedProperty, value); }

		public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(TabViewItem), null);
		public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

		public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(TabViewItem), false);
		public bool IsSelected { get => (bool)GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }

		public static readonly BindableProperty BadgeTextProperty = BindableProperty.Create(nameof(BadgeText), typeof(string), typeof(TabViewItem), null);
		public string BadgeText { get => (string)GetValue(BadgeTextProperty); set => SetValue(BadgeTextProperty, value); }


		public event EventHandler TabTapped;

		internal void OnTabTapped() => TabTapped?.Invoke(this, EventArgs.Empty);
	}

	[ContentProperty(nameof(TabItems))]
	public class TabView : ContentView
	{
		readonly Grid strip = new Grid { ColumnSpacing = 0 };
		readonly ContentView body = new ContentView { VerticalOptions = LayoutOptions.FillAndExpand };
		readonly Grid root = new Grid { RowSpacing = 0 };
		readonly System.Collections.Generic.HashSet<TabViewItem> tappable = new System.Collections.Generic.HashSet<TabViewItem>();

		public static readonly BindableProperty TabItemsProperty = BindableProperty.Create(nameof(TabItems), typeof(ObservableCollection<TabViewItem>), typeof(TabView), null, propertyChanged: (b, o, n) => ((TabView)b).OnTabItemsChanged((ObservableCollection<TabViewItem>)o, (ObservableCollection<TabViewItem>)n));
		public ObservableCollection<TabViewItem> TabItems { get => (ObservableCollection<TabViewItem>)GetValue(TabItemsProperty); set => SetValue(TabItemsProperty, value); }

		public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(TabView), -1, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((TabView)b).OnSelectedIndexChanged((int)o, (int)n));
		public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }

		/// <summary>
		/// Only stored in this stub: nothing reads it, so tabs change only by a header tap or by
		/// setting SelectedIndex, whereas the toolkit TabView also lets the user swipe between
		/// tabs.
		/// </summary>
		public static readonly BindableProperty IsSwipeEnabledProperty = BindableProperty.Create(nameof(IsSwipeEnabled), typeof(bool), typeof(TabView), true);
		public bool IsSwipeEnabled { get => (bool)GetValue(IsSwipeEnabledProperty); set => SetValue(IsSwipeEnabledProperty, value); }

		/// <summary>
		/// Also never read here, so switching tabs swaps the content at once instead of running the
		/// toolkit's animated transition.
		/// </summary>
		public static readonly BindableProperty IsTabTransitionEnabledProperty = BindableProperty.Create(nameof(IsTabTransitionEnabled), typeof(bool), typeof(TabView), true);
		public bool IsTabTransitionEnabled { get => (bool)GetValue(IsTabTransitionEnabledProperty); set => SetValue(IsTabTransitionEnabledProperty, value); }

		public static readonly BindableProperty TabStripBackgroundColorProperty = BindableProperty.Create(nameof(TabStripBackgroundColor), typeof(Color), typeof(TabView), Color.Default, propertyChanged: (b, o, n) => ((TabView)b).OnLookChanged((Color)o, (Color)n));
		public Color TabStripBackgroundColor { get => (Color)GetValue(TabStripBackgroundColorProperty); set => SetValue(TabStripBackgroundColorProperty, value); }

		/// <summary>
		/// Changing it rebuilds the strip, but Rebuild never draws a border, unlike the toolkit
		/// TabView.
		/// </summary>
		public static readonly BindableProperty TabStripBorderColorProperty = BindableProperty.Create(nameof(TabStripBorderColor), typeof(Color), typeof(TabView), Color.Default, propertyChanged: (b, o, n) => ((TabView)b).OnLookChanged((Color)o, (Color)n));
		public Color TabStripBorderColor { get => (Color)GetValue(TabStripBorderColorProperty); set => SetValue(TabStripBorderColorProperty, value); }

		public static readonly BindableProperty TabStripHeightProperty = BindableProperty.Create(nameof(TabStripHeight), typeof(double), typeof(TabView), 48d, propertyChanged: (b, o, n) => ((TabView)b).OnLookChanged((double)o, (double)n));
		public double TabStripHeight { get => (double)GetValue(TabStripHeightProperty); set => SetValue(TabStripHeightProperty, value); }

		public static readonly BindableProperty TabStripPlacementProperty = BindableProperty.Create(nameof(TabStripPlacement), typeof(TabStripPlacement), typeof(TabView), TabStripPlacement.Top, propertyChanged: (b, o, n) => ((TabView)b).OnLookChanged((TabStripPlacement)o, (TabStripPlacement)n));
		public TabStripPlacement TabStripPlacement { get => (TabStripPlacement)GetValue(TabStripPlacementProperty); set => SetValue(TabStripPlacementProperty, value); }


		public event EventHandler<TabSelectionChangedEventArgs> SelectionChanged;

		public TabView()
		{
			TabItems = new ObservableCollection<TabViewItem>();
			Content = root;
			Rebuild();
		}

		void OnTabItemsChanged(ObservableCollection<TabViewItem> oldValue, ObservableCollection<TabViewItem> newValue)
		{
			if (oldValue != null)
				oldValue.CollectionChanged -= OnItemsCollectionChanged;
			if (newValue != null)
				newValue.CollectionChanged += OnItemsCollectionChanged;
			Rebuild();
		}

		void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (SelectedIndex < 0 && TabItems.Count > 0)
				SelectedIndex = 0;
			else
				Rebuild();
		}

		void OnLookChanged<T>(T oldValue, T newValue) => Rebuild();

		void OnSelectedIndexChanged(int oldValue, int newValue)
		{
			Rebuild();
			SelectionChanged?.Invoke(this, new TabSelectionChangedEventArgs { OldPosition = oldValue, NewPosition = newValue });
		}

		/// <summary>What a tap on a tab header does.</summary>
		public void Select(TabViewItem item)
		{
			item.OnTabTapped();
			var index = TabItems.IndexOf(item);
			if (index >= 0)
				SelectedIndex = index;
		}

		void Rebuild()
		{
			if (root == null)
				return;
			strip.Children.Clear();
			strip.ColumnDefinitions.Clear();
			strip.HeightRequest = TabStripHeight;
			strip.BackgroundColor = TabStripBackgroundColor;
			body.Content = null;
			for (var i = 0; i < (TabItems?.Count ?? 0); i++)
			{
				var index = i;
				var item = TabItems[i];
				item.IsSelected = index == SelectedIndex;
				strip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				View header = item;
				// A header made here is a plain Label showing Text in its colors and size only;
				// Icon, IconSelected and BadgeText are ignored, while the toolkit draws the icon
				// and badge as well.
				if (item.ControlTemplate == null)
					header = new Label { Text = item.Text, TextColor = item.IsSelected && item.TextColorSelected != Color.Default ? item.TextColorSelected : item.TextColor, FontSize = item.FontSize, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
				if (!ReferenceEquals(header, item) || tappable.Add(item))
				{
					var tap = new TapGestureRecognizer();
					tap.Tapped += (s, e) => Select(item);
					header.GestureRecognizers.Add(tap);
				}
				strip.Children.Add(header, i, 0);
				if (item.IsSelected)
					body.Content = item.Content;
			}
			root.Children.Clear();
			root.RowDefinitions.Clear();
			var top = TabStripPlacement == TabStripPlacement.Top;
			root.RowDefinitions.Add(new RowDefinition { Height = top ? GridLength.Auto : GridLength.Star });
			root.RowDefinitions.Add(new RowDefinition { Height = top ? GridLength.Star : GridLength.Auto });
			root.Children.Add(strip, 0, top ? 0 : 1);
			root.Children.Add(body, 0, top ? 1 : 0);
		}
	}
}
