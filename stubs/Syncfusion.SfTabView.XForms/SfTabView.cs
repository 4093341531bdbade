// Stand-in for Syncfusion.XForms.TabView (Syncfusion.SfTabView.XForms, paid, not served here):
// SfTabView as a ContentView with a header row (one title per SfTabItem) and the selected item's Content
// under it; a tap on a header selects it, sets SelectedIndex and raises SelectionChanged.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Syncfusion.XForms.TabView
{
	public enum TabHeaderPosition
	{
		Top,
		Bottom
	}

	public enum SelectionIndicatorPosition
	{
		Top,
		Bottom,
		Fill
	}

	public class SelectionChangedEventArgs : EventArgs
	{
		public int Index { get; internal set; }

		public string Name { get; internal set; }

		public bool Cancel { get; set; }
	}

	public class SelectionIndicatorSettings : Element
	{
		public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(SelectionIndicatorSettings), Color.Default);
		public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }

		public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(SelectionIndicatorPosition), typeof(SelectionIndicatorSettings), SelectionIndicatorPosition.Bottom);
		public SelectionIndicatorPosition Position { get => (SelectionIndicatorPosition)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }

		public static readonly BindableProperty StrokeThicknessProperty = BindableProperty.Create(nameof(StrokeThickness), typeof(double), typeof(SelectionIndicatorSettings), 2d);
		public double StrokeThickness { get => (double)GetValue(StrokeThicknessProperty); set => SetValue(StrokeThicknessProperty, value); }

		public static readonly BindableProperty AnimationDurationProperty = BindableProperty.Create(nameof(AnimationDuration), typeof(int), typeof(SelectionIndicatorSettings), 100);
		public int AnimationDuration { get => (int)GetValue(AnimationDurationProperty); set => SetValue(AnimationDurationProperty, value); }

	}

	[ContentProperty(nameof(Content))]
	public class SfTabItem : Element
	{
		public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(SfTabItem), null);
		public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }

		public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(SfTabItem), null);
		public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

		public static readonly BindableProperty TitleFontColorProperty = BindableProperty.Create(nameof(TitleFontColor), typeof(Color), typeof(SfTabItem), Color.Default);
		public Color TitleFontColor { get => (Color)GetValue(TitleFontColorProperty); set => SetValue(TitleFontColorProperty, value); }

		public static readonly BindableProperty SelectionColorProperty = BindableProperty.Create(nameof(SelectionColor), typeof(Color), typeof(SfTabItem), Color.Default);
		public Color SelectionColor { get => (Color)GetValue(SelectionColorProperty); set => SetValue(SelectionColorProperty, value); }

		public static readonly BindableProperty TitleFontSizeProperty = BindableProperty.Create(nameof(TitleFontSize), typeof(double), typeof(SfTabItem), 14d);
		public double TitleFontSize { get => (double)GetValue(TitleFontSizeProperty); set => SetValue(TitleFontSizeProperty, value); }

		/// <summary>
		/// Rebuild puts only Title text in the headers, so IconFont and FontIconFontFamily show no
		/// icon in this stub, unlike Syncfusion, which draws the glyph in the header.
		/// </summary>
		public static readonly BindableProperty IconFontProperty = BindableProperty.Create(nameof(IconFont), typeof(string), typeof(SfTabItem), null);
		public string IconFont { get => (string)GetValue(IconFontProperty); set => SetValue(IconFontProperty, value); }

		public static readonly BindableProperty FontIconFontFamilyProperty = BindableProperty.Create(nameof(FontIconFontFamily), typeof(string), typeof(SfTabItem), null);
		public string FontIconFontFamily { get => (string)GetValue(FontIconFontFamilyProperty); set => SetValue(FontIconFontFamilyProperty, value); }

		public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(SfTabItem), false);
		public bool IsSelected { get => (bool)GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }

	}

	public class TabItemCollection : ObservableCollection<SfTabItem>
	{
	}

	[ContentProperty(nameof(Items))]
	public class SfTabView : ContentView
	{
		readonly StackLayout headers = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
		readonly ContentView body = new ContentView { VerticalOptions = LayoutOptions.FillAndExpand };
		readonly StackLayout root = new StackLayout { Spacing = 0 };

		public static readonly BindableProperty ItemsProperty = BindableProperty.Create(nameof(Items), typeof(TabItemCollection), typeof(SfTabView), null, propertyChanged: (b, o, n) => ((SfTabView)b).OnItemsChanged((TabItemCollection)o, (TabItemCollection)n));
		public TabItemCollection Items { get => (TabItemCollection)GetValue(ItemsProperty); set => SetValue(ItemsProperty, value); }

		public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfTabView), 0, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((SfTabView)b).OnSelectedIndexChanged((int)o, (int)n));
		public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }

		/// <summary>
		/// Only stored in this stub: there is no swipe recognizer on the body, so tabs change only
		/// by a header tap or by setting SelectedIndex, whereas Syncfusion lets a swipe on the
		/// content move between tabs.
		/// </summary>
		public static readonly BindableProperty EnableSwipingProperty = BindableProperty.Create(nameof(EnableSwiping), typeof(bool), typeof(SfTabView), true);
		public bool EnableSwiping { get => (bool)GetValue(EnableSwipingProperty); set => SetValue(EnableSwipingProperty, value); }

		public static readonly BindableProperty TabHeightProperty = BindableProperty.Create(nameof(TabHeight), typeof(double), typeof(SfTabView), 48d, propertyChanged: (b, o, n) => ((SfTabView)b).OnLookChanged((double)o, (double)n));
		public double TabHeight { get => (double)GetValue(TabHeightProperty); set => SetValue(TabHeightProperty, value); }

		public static readonly BindableProperty TabHeaderPositionProperty = BindableProperty.Create(nameof(TabHeaderPosition), typeof(TabHeaderPosition), typeof(SfTabView), TabHeaderPosition.Top, propertyChanged: (b, o, n) => ((SfTabView)b).OnLookChanged((TabHeaderPosition)o, (TabHeaderPosition)n));
		public TabHeaderPosition TabHeaderPosition { get => (TabHeaderPosition)GetValue(TabHeaderPositionProperty); set => SetValue(TabHeaderPositionProperty, value); }

		/// <summary>
		/// Ignored in this stub: every header gets an equal share of the one row and the row never
		/// scrolls, whereas Syncfusion shows this many headers at a time and scrolls the rest.
		/// </summary>
		public static readonly BindableProperty VisibleHeaderCountProperty = BindableProperty.Create(nameof(VisibleHeaderCount), typeof(int), typeof(SfTabView), -1);
		public int VisibleHeaderCount { get => (int)GetValue(VisibleHeaderCountProperty); set => SetValue(VisibleHeaderCountProperty, value); }

		/// <summary>
		/// Rebuild never reads these settings, so no indicator line is drawn for the selected tab
		/// and only SelectionColor on its title marks it, unlike Syncfusion, which draws the
		/// indicator with this color, position and thickness.
		/// </summary>
		public static readonly BindableProperty SelectionIndicatorSettingsProperty = BindableProperty.Create(nameof(SelectionIndicatorSettings), typeof(SelectionIndicatorSettings), typeof(SfTabView), null);
		public SelectionIndicatorSettings SelectionIndicatorSettings { get => (SelectionIndicatorSettings)GetValue(SelectionIndicatorSettingsProperty); set => SetValue(SelectionIndicatorSettingsProperty, value); }

		public static readonly BindableProperty TabHeaderBackgroundColorProperty = BindableProperty.Create(nameof(TabHeaderBackgroundColor), typeof(Color), typeof(SfTabView), Color.Default, propertyChanged: (b, o, n) => ((SfTabView)b).OnLookChanged((Color)o, (Color)n));
		public Color TabHeaderBackgroundColor { get => (Color)GetValue(TabHeaderBackgroundColorProperty); set => SetValue(TabHeaderBackgroundColorProperty, value); }

		public static readonly BindableProperty DisplayModeProperty = BindableProperty.Create(nameof(DisplayMode), typeof(string), typeof(SfTabView), null);
		public string DisplayMode { get => (string)GetValue(DisplayModeProperty); set => SetValue(DisplayModeProperty, value); }


		public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

		public SfTabView()
		{
			Items = new TabItemCollection();
			Content = root;
			Rebuild();
		}

		void OnItemsChanged(TabItemCollection oldValue, TabItemCollection newValue)
		{
			if (oldValue != null)
				oldValue.CollectionChanged -= OnItemsCollectionChanged;
			if (newValue != null)
				newValue.CollectionChanged += OnItemsCollectionChanged;
			Rebuild();
		}

		void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.NewItems != null)
				foreach (SfTabItem item in e.NewItems)
					item.Parent = this;
			Rebuild();
		}

		void OnLookChanged<T>(T oldValue, T newValue) => Rebuild();

		void OnSelectedIndexChanged(int oldValue, int newValue)
		{
			Rebuild();
			var item = newValue >= 0 && Items != null && newValue < Items.Count ? Items[newValue] : null;
			SelectionChanged?.Invoke(this, new SelectionChangedEventArgs { Index = newValue, Name = item?.Title });
		}

		void Rebuild()
		{
			if (root == null)
				return;
			headers.Children.Clear();
			headers.HeightRequest = TabHeight;
			headers.BackgroundColor = TabHeaderBackgroundColor;
			body.Content = null;
			for (var i = 0; i < (Items?.Count ?? 0); i++)
			{
				var index = i;
				var item = Items[i];
				item.IsSelected = index == SelectedIndex;
				var header = new Label { Text = item.Title, TextColor = item.IsSelected && item.SelectionColor != Color.Default ? item.SelectionColor : item.TitleFontColor, FontSize = item.TitleFontSize, HorizontalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
				var tap = new TapGestureRecognizer();
				tap.Tapped += (s, e) => SelectedIndex = index;
				header.GestureRecognizers.Add(tap);
				headers.Children.Add(header);
				if (item.IsSelected)
					body.Content = item.Content;
			}
			root.Children.Clear();
			if (TabHeaderPosition == TabHeaderPosition.Top)
			{
				root.Children.Add(headers);
				root.Children.Add(body);
			}
			else
			{
				root.Children.Add(body);
				root.Children.Add(headers);
			}
		}
	}
}
