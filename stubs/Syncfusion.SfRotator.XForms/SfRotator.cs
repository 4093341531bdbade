// Stand-in for Syncfusion.SfRotator.XForms.SfRotator (paid, not served here): a ContentView showing the item
// of ItemsSource at SelectedIndex through ItemTemplate, with a row of dots; a swipe moves to the next or
// previous item (SelectedIndexChanged), a tap raises ItemTapped.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfRotator.XForms
{
	public enum DotsPlacement
	{
		Default,
		OutSide,
		None
	}

	public enum NavigationStripMode
	{
		Dots,
		Thumbnail
	}

	public class SelectedIndexChangedEventArgs : EventArgs
	{
		public int Index { get; internal set; }
	}

	public class ItemTappedEventArgs : EventArgs
	{
		public object Item { get; internal set; }

		public int Index { get; internal set; }
	}

	public class SfRotator : ContentView
	{
		readonly ContentView itemHost = new ContentView();
		readonly StackLayout dots = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center, Spacing = 4 };

		public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfRotator), null, propertyChanged: (b, o, n) => ((SfRotator)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));
		public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

		public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SfRotator), null, propertyChanged: (b, o, n) => ((SfRotator)b).OnLookChanged((DataTemplate)o, (DataTemplate)n));
		public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }

		public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfRotator), 0, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((SfRotator)b).OnSelectedIndexChanged((int)o, (int)n));
		public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }

		/// <summary>
		/// In this stub, Default and OutSide both put the dots in a row under the item, and only
		/// None (or ShowIndicator false) hides them, whereas Syncfusion's Default places the dots
		/// over the item and OutSide below it.
		/// </summary>
		public static readonly BindableProperty DotPlacementProperty = BindableProperty.Create(nameof(DotPlacement), typeof(DotsPlacement), typeof(SfRotator), DotsPlacement.Default, propertyChanged: (b, o, n) => ((SfRotator)b).OnLookChanged((DotsPlacement)o, (DotsPlacement)n));
		public DotsPlacement DotPlacement { get => (DotsPlacement)GetValue(DotPlacementProperty); set => SetValue(DotPlacementProperty, value); }

		/// <summary>
		/// Only stored in this stub: Show builds the dots whatever this is, so Thumbnail shows no
		/// thumbnail strip, unlike Syncfusion, where it shows small images of the items in place of
		/// the dots.
		/// </summary>
		public static readonly BindableProperty NavigationStripModeProperty = BindableProperty.Create(nameof(NavigationStripMode), typeof(NavigationStripMode), typeof(SfRotator), NavigationStripMode.Dots);
		public NavigationStripMode NavigationStripMode { get => (NavigationStripMode)GetValue(NavigationStripModeProperty); set => SetValue(NavigationStripModeProperty, value); }

		public static readonly BindableProperty SelectedDotColorProperty = BindableProperty.Create(nameof(SelectedDotColor), typeof(Color), typeof(SfRotator), Color.Default, propertyChanged: (b, o, n) => ((SfRotator)b).OnLookChanged((Color)o, (Color)n));
		public Color SelectedDotColor { get => (Color)GetValue(SelectedDotColorProperty); set => SetValue(SelectedDotColorProperty, value); }

		public static readonly BindableProperty UnselectedDotColorProperty = BindableProperty.Create(nameof(UnselectedDotColor), typeof(Color), typeof(SfRotator), Color.Default, propertyChanged: (b, o, n) => ((SfRotator)b).OnLookChanged((Color)o, (Color)n));
		public Color UnselectedDotColor { get => (Color)GetValue(UnselectedDotColorProperty); set => SetValue(UnselectedDotColorProperty, value); }

		public static readonly BindableProperty ShowIndicatorProperty = BindableProperty.Create(nameof(ShowIndicator), typeof(bool), typeof(SfRotator), true, propertyChanged: (b, o, n) => ((SfRotator)b).OnLookChanged((bool)o, (bool)n));
		public bool ShowIndicator { get => (bool)GetValue(ShowIndicatorProperty); set => SetValue(ShowIndicatorProperty, value); }

		public static readonly BindableProperty EnableLoopingProperty = BindableProperty.Create(nameof(EnableLooping), typeof(bool), typeof(SfRotator), false);
		public bool EnableLooping { get => (bool)GetValue(EnableLoopingProperty); set => SetValue(EnableLoopingProperty, value); }

		/// <summary>
		/// Only stored in this stub: nothing advances SelectedIndex on a timer, whereas
		/// Syncfusion's rotator moves to the next item by itself when this is true.
		/// </summary>
		public static readonly BindableProperty EnableAutoPlayProperty = BindableProperty.Create(nameof(EnableAutoPlay), typeof(bool), typeof(SfRotator), false);
		public bool EnableAutoPlay { get => (bool)GetValue(EnableAutoPlayProperty); set => SetValue(EnableAutoPlayProperty, value); }


		public event EventHandler<SelectedIndexChangedEventArgs> SelectedIndexChanged;

		/// <summary>Raised on a tap; the arguments are an ItemTappedEventArgs.</summary>
		public event EventHandler ItemTapped;

		public SfRotator()
		{
			var tap = new TapGestureRecognizer();
			tap.Tapped += (s, e) => ItemTapped?.Invoke(this, new ItemTappedEventArgs { Item = CurrentItem, Index = SelectedIndex });
			itemHost.GestureRecognizers.Add(tap);
			var swipeLeft = new SwipeGestureRecognizer { Direction = SwipeDirection.Left };
			swipeLeft.Swiped += (s, e) => Move(1);
			var swipeRight = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
			swipeRight.Swiped += (s, e) => Move(-1);
			itemHost.GestureRecognizers.Add(swipeLeft);
			itemHost.GestureRecognizers.Add(swipeRight);
			Content = new StackLayout { Spacing = 4, Children = { itemHost, dots } };
		}

		/// <summary>The same as SelectedIndex.</summary>
		public int CurrentItemIndex => SelectedIndex;

		int Count => ItemsSource?.Cast<object>().Count() ?? 0;

		object CurrentItem => ItemsSource?.Cast<object>().ElementAtOrDefault(SelectedIndex);

		/// <summary>What a swipe does: one item on (1) or back (-1).</summary>
		public void Move(int step)
		{
			var count = Count;
			if (count == 0)
				return;
			var next = SelectedIndex + step;
			if (EnableLooping)
				next = (next % count + count) % count;
			if (next >= 0 && next < count)
				SelectedIndex = next;
		}

		void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
		{
			if (oldValue is INotifyCollectionChanged oldCollection)
				oldCollection.CollectionChanged -= OnItemsChanged;
			if (newValue is INotifyCollectionChanged newCollection)
				newCollection.CollectionChanged += OnItemsChanged;
			Show();
		}

		void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => Show();

		void OnLookChanged<T>(T oldValue, T newValue) => Show();

		void OnSelectedIndexChanged(int oldValue, int newValue)
		{
			Show();
			SelectedIndexChanged?.Invoke(this, new SelectedIndexChangedEventArgs { Index = newValue });
		}

		void Show()
		{
			var item = CurrentItem;
			View view = null;
			if (item != null)
			{
				var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
				view = template?.CreateContent() as View ?? new Label { Text = item.ToString() };
				view.BindingContext = item;
			}
			itemHost.Content = view;
			dots.Children.Clear();
			dots.IsVisible = ShowIndicator && DotPlacement != DotsPlacement.None;
			for (var i = 0; i < Count; i++)
				dots.Children.Add(new BoxView { WidthRequest = 8, HeightRequest = 8, CornerRadius = 4, Color = i == SelectedIndex ? SelectedDotColor : UnselectedDotColor });
		}
	}
}
