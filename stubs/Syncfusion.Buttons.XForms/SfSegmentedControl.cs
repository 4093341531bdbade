// Stand-in for Syncfusion.XForms.Buttons.SfSegmentedControl, SfSegmentItem and SfChip (Syncfusion.Buttons.XForms,
// paid, not served here): a row of segments made from ItemsSource; a tap selects a segment, sets SelectedIndex
// and raises SelectionChanged.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
	public class SfSegmentItem : BindableObject
	{
		public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SfSegmentItem), null);
		public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }

		public static readonly BindableProperty FontIconTextProperty = BindableProperty.Create(nameof(FontIconText), typeof(string), typeof(SfSegmentItem), null);
		public string FontIconText { get => (string)GetValue(FontIconTextProperty); set => SetValue(FontIconTextProperty, value); }

		public static readonly BindableProperty IconFontProperty = BindableProperty.Create(nameof(IconFont), typeof(string), typeof(SfSegmentItem), null);
		public string IconFont { get => (string)GetValue(IconFontProperty); set => SetValue(IconFontProperty, value); }

		public static readonly BindableProperty FontColorProperty = BindableProperty.Create(nameof(FontColor), typeof(Color), typeof(SfSegmentItem), Color.Default);
		public Color FontColor { get => (Color)GetValue(FontColorProperty); set => SetValue(FontColorProperty, value); }

		public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(SfSegmentItem), Color.Default);
		public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }

		/// <summary>
		/// BuildSegments reads only Text from an item, so a disabled item can still be selected
		/// when tapped, and its icon and colors never show. Syncfusion's control draws these and
		/// keeps a disabled segment from being selected.
		/// </summary>
		public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(SfSegmentItem), true);
		public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }


		public override string ToString() => Text;
	}

	public class SelectionChangedEventArgs : EventArgs
	{
		public int Index { get; internal set; }

		public object Value { get; internal set; }
	}

	public class SfSegmentedControl : ContentView
	{
		readonly StackLayout row = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };

		public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfSegmentedControl), null, propertyChanged: (b, o, n) => ((SfSegmentedControl)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));
		public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

		public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfSegmentedControl), -1, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((SfSegmentedControl)b).OnSelectedIndexChanged((int)o, (int)n));
		public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }

		/// <summary>
		/// VisibleSegmentsCount and the color, font size, border, corner and height settings that
		/// follow are stored but never read here. The stub marks the selected segment only in bold,
		/// unlike Syncfusion's control, which styles its segments with these settings.
		/// </summary>
		public static readonly BindableProperty VisibleSegmentsCountProperty = BindableProperty.Create(nameof(VisibleSegmentsCount), typeof(int), typeof(SfSegmentedControl), 0);
		public int VisibleSegmentsCount { get => (int)GetValue(VisibleSegmentsCountProperty); set => SetValue(VisibleSegmentsCountProperty, value); }

		public static readonly BindableProperty DisplayMemberPathProperty = BindableProperty.Create(nameof(DisplayMemberPath), typeof(string), typeof(SfSegmentedControl), null);
		public string DisplayMemberPath { get => (string)GetValue(DisplayMemberPathProperty); set => SetValue(DisplayMemberPathProperty, value); }

		public static readonly BindableProperty SelectionTextColorProperty = BindableProperty.Create(nameof(SelectionTextColor), typeof(Color), typeof(SfSegmentedControl), Color.Default);
		public Color SelectionTextColor { get => (Color)GetValue(SelectionTextColorProperty); set => SetValue(SelectionTextColorProperty, value); }

		public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(SfSegmentedControl), Color.Default);
		public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }

		public static readonly BindableProperty FontColorProperty = BindableProperty.Create(nameof(FontColor), typeof(Color), typeof(SfSegmentedControl), Color.Default);
		public Color FontColor { get => (Color)GetValue(FontColorProperty); set => SetValue(FontColorProperty, value); }

		public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(SfSegmentedControl), 14d);
		[TypeConverter(typeof(FontSizeConverter))]
		public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }

		public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(SfSegmentedControl), Color.Default);
		public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }

		public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(double), typeof(SfSegmentedControl), 0d);
		public double CornerRadius { get => (double)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }

		public static readonly BindableProperty SegmentHeightProperty = BindableProperty.Create(nameof(SegmentHeight), typeof(double), typeof(SfSegmentedControl), 40d);
		public double SegmentHeight { get => (double)GetValue(SegmentHeightProperty); set => SetValue(SegmentHeightProperty, value); }

		public static readonly BindableProperty SegmentCornerRadiusProperty = BindableProperty.Create(nameof(SegmentCornerRadius), typeof(double), typeof(SfSegmentedControl), 0d);
		public double SegmentCornerRadius { get => (double)GetValue(SegmentCornerRadiusProperty); set => SetValue(SegmentCornerRadiusProperty, value); }


		public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

		public SfSegmentedControl()
		{
			Content = row;
		}

		void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
		{
			if (oldValue is INotifyCollectionChanged oldCollection)
				oldCollection.CollectionChanged -= OnItemsChanged;
			if (newValue is INotifyCollectionChanged newCollection)
				newCollection.CollectionChanged += OnItemsChanged;
			BuildSegments();
		}

		void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => BuildSegments();

		void BuildSegments()
		{
			row.Children.Clear();
			var index = 0;
			foreach (var item in ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
			{
				var segmentIndex = index++;
				var text = item is SfSegmentItem segment ? segment.Text : DisplayMemberPath == null ? item?.ToString() : item?.GetType().GetProperty(DisplayMemberPath)?.GetValue(item)?.ToString();
				var label = new Label { Text = text, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
				var tap = new TapGestureRecognizer();
				tap.Tapped += (s, e) => SelectedIndex = segmentIndex;
				label.GestureRecognizers.Add(tap);
				row.Children.Add(label);
			}
			UpdateSelection();
		}

		void UpdateSelection()
		{
			for (var i = 0; i < row.Children.Count; i++)
				((Label)row.Children[i]).FontAttributes = i == SelectedIndex ? FontAttributes.Bold : FontAttributes.None;
		}

		void OnSelectedIndexChanged(int oldValue, int newValue)
		{
			UpdateSelection();
			// Only an index that names a segment is a selection (none while the control has no segments).
			if (newValue < 0 || newValue >= row.Children.Count)
				return;
			var value = ItemsSource?.Cast<object>().ElementAtOrDefault(newValue);
			SelectionChanged?.Invoke(this, new SelectionChangedEventArgs { Index = newValue, Value = value });
		}
	}

	/// <summary>A small rounded label; a tap runs Command.</summary>
	public class SfChip : SfButton
	{
		/// <summary>
		/// ShowCloseButton is stored but never read, so no close button appears, unlike
		/// Syncfusion's chip, which shows one when it is set.
		/// </summary>
		public static readonly BindableProperty ShowCloseButtonProperty = BindableProperty.Create(nameof(ShowCloseButton), typeof(bool), typeof(SfChip), false);
		public bool ShowCloseButton { get => (bool)GetValue(ShowCloseButtonProperty); set => SetValue(ShowCloseButtonProperty, value); }

	}
}
