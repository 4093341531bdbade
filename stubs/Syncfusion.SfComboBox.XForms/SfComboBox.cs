// Stand-in for Syncfusion.XForms.ComboBox.SfComboBox (Syncfusion.SfComboBox.XForms, paid, not served here):
// a ContentView over a Xamarin.Forms Picker listing DataSource (shown by DisplayMemberPath); picking an item
// sets SelectedItem, SelectedIndex and Text and raises SelectionChanged and DropDownClosed.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfComboBox.XForms
{
	public class SelectionChangedEventArgs : EventArgs
	{
		public object Value { get; internal set; }
	}
}

namespace Syncfusion.XForms.ComboBox
{
	public class SelectionChangedEventArgs : Syncfusion.SfComboBox.XForms.SelectionChangedEventArgs
	{
	}

	public class SfComboBox : ContentView
	{
		readonly Picker picker = new Picker();
		bool syncing;

		public static readonly BindableProperty DataSourceProperty = BindableProperty.Create(nameof(DataSource), typeof(IEnumerable), typeof(SfComboBox), null, propertyChanged: (b, o, n) => ((SfComboBox)b).OnDataSourceChanged((IEnumerable)o, (IEnumerable)n));
		public IEnumerable DataSource { get => (IEnumerable)GetValue(DataSourceProperty); set => SetValue(DataSourceProperty, value); }

		public static readonly BindableProperty DisplayMemberPathProperty = BindableProperty.Create(nameof(DisplayMemberPath), typeof(string), typeof(SfComboBox), null, propertyChanged: (b, o, n) => ((SfComboBox)b).OnDisplayChanged((string)o, (string)n));
		public string DisplayMemberPath { get => (string)GetValue(DisplayMemberPathProperty); set => SetValue(DisplayMemberPathProperty, value); }

		public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfComboBox), null, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((SfComboBox)b).OnSelectedItemChanged((object)o, (object)n));
		public object SelectedItem { get => (object)GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

		public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfComboBox), -1, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((SfComboBox)b).OnSelectedIndexChanged((int)o, (int)n));
		public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }

		public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SfComboBox), null, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((SfComboBox)b).OnTextChanged((string)o, (string)n));
		public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }

		public static readonly BindableProperty WatermarkProperty = BindableProperty.Create(nameof(Watermark), typeof(string), typeof(SfComboBox), null, propertyChanged: (b, o, n) => ((SfComboBox)b).OnDisplayChanged((string)o, (string)n));
		public string Watermark { get => (string)GetValue(WatermarkProperty); set => SetValue(WatermarkProperty, value); }

		/// <summary>
		/// WatermarkColor, ShowBorder, ShowClearButton and BorderColor only hold values in this
		/// stub, and nothing is drawn from them, unlike Syncfusion, which styles the watermark and
		/// border and shows a clear button.
		/// </summary>
		public static readonly BindableProperty WatermarkColorProperty = BindableProperty.Create(nameof(WatermarkColor), typeof(Color), typeof(SfComboBox), Color.Default);
		public Color WatermarkColor { get => (Color)GetValue(WatermarkColorProperty); set => SetValue(WatermarkColorProperty, value); }

		public static readonly BindableProperty ShowBorderProperty = BindableProperty.Create(nameof(ShowBorder), typeof(bool), typeof(SfComboBox), true);
		public bool ShowBorder { get => (bool)GetValue(ShowBorderProperty); set => SetValue(ShowBorderProperty, value); }

		public static readonly BindableProperty ShowClearButtonProperty = BindableProperty.Create(nameof(ShowClearButton), typeof(bool), typeof(SfComboBox), true);
		public bool ShowClearButton { get => (bool)GetValue(ShowClearButtonProperty); set => SetValue(ShowClearButtonProperty, value); }

		/// <summary>
		/// IsEditableMode is never read in this stub, and the box stays a Picker that cannot be
		/// typed in, unlike Syncfusion, where editable mode lets the user type text into the box.
		/// </summary>
		public static readonly BindableProperty IsEditableModeProperty = BindableProperty.Create(nameof(IsEditableMode), typeof(bool), typeof(SfComboBox), false);
		public bool IsEditableMode { get => (bool)GetValue(IsEditableModeProperty); set => SetValue(IsEditableModeProperty, value); }

		public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(SfComboBox), Color.Default);
		public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }

		public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(SfComboBox), null, propertyChanged: (b, o, n) => ((SfComboBox)b).OnDisplayChanged((string)o, (string)n));
		public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }

		public static readonly BindableProperty TextSizeProperty = BindableProperty.Create(nameof(TextSize), typeof(double), typeof(SfComboBox), 14d, propertyChanged: (b, o, n) => ((SfComboBox)b).OnDisplayChanged((double)o, (double)n));
		public double TextSize { get => (double)GetValue(TextSizeProperty); set => SetValue(TextSizeProperty, value); }

		public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SfComboBox), Color.Default, propertyChanged: (b, o, n) => ((SfComboBox)b).OnDisplayChanged((Color)o, (Color)n));
		public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }

		public static readonly BindableProperty CustomViewProperty = BindableProperty.Create(nameof(CustomView), typeof(View), typeof(SfComboBox), null, propertyChanged: (b, o, n) => ((SfComboBox)b).OnCustomViewChanged((View)o, (View)n));
		public View CustomView { get => (View)GetValue(CustomViewProperty); set => SetValue(CustomViewProperty, value); }

		public static readonly BindableProperty IsDropDownOpenProperty = BindableProperty.Create(nameof(IsDropDownOpen), typeof(bool), typeof(SfComboBox), false, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((SfComboBox)b).OnIsDropDownOpenChanged((bool)o, (bool)n));
		public bool IsDropDownOpen { get => (bool)GetValue(IsDropDownOpenProperty); set => SetValue(IsDropDownOpenProperty, value); }


		public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
		public event EventHandler DropDownClosed;
		public event EventHandler DropDownOpen;

		public SfComboBox()
		{
			picker.SelectedIndexChanged += OnPickerSelectedIndexChanged;
			picker.Focused += (s, e) => IsDropDownOpen = true;
			picker.Unfocused += (s, e) => IsDropDownOpen = false;
			Content = picker;
		}

		/// <summary>Text shown for an item of the data source.</summary>
		public string DisplayText(object item)
		{
			if (item == null)
				return null;
			if (string.IsNullOrEmpty(DisplayMemberPath))
				return item.ToString();
			return item.GetType().GetProperty(DisplayMemberPath)?.GetValue(item)?.ToString();
		}

		IList Items => DataSource?.Cast<object>().ToList() ?? new System.Collections.Generic.List<object>();

		void OnDataSourceChanged(IEnumerable oldValue, IEnumerable newValue)
		{
			if (oldValue is INotifyCollectionChanged oldCollection)
				oldCollection.CollectionChanged -= OnItemsChanged;
			if (newValue is INotifyCollectionChanged newCollection)
				newCollection.CollectionChanged += OnItemsChanged;
			FillPicker();
		}

		/// <summary>Opening or closing the list: the picker takes or leaves focus, DropDownOpen/DropDownClosed follow.</summary>
		void OnIsDropDownOpenChanged(bool oldValue, bool newValue)
		{
			if (newValue)
			{
				if (!picker.IsFocused)
					picker.Focus();
				DropDownOpen?.Invoke(this, EventArgs.Empty);
			}
			else
			{
				if (picker.IsFocused)
					picker.Unfocus();
				DropDownClosed?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>A custom view is shown in the box instead of the picked text; a tap on it opens the list.</summary>
		void OnCustomViewChanged(View oldValue, View newValue)
		{
			if (newValue == null)
			{
				Content = picker;
				return;
			}
			var tap = new TapGestureRecognizer();
			tap.Tapped += (s, e) => picker.Focus();
			newValue.GestureRecognizers.Add(tap);
			Content = new Grid { Children = { picker, newValue } };
			picker.Opacity = 0;
		}

		void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => FillPicker();

		void OnDisplayChanged<T>(T oldValue, T newValue) => FillPicker();

		void FillPicker()
		{
			syncing = true;
			picker.Title = Watermark;
			picker.FontFamily = FontFamily;
			picker.FontSize = TextSize;
			picker.TextColor = TextColor;
			picker.ItemsSource = Items.Cast<object>().Select(DisplayText).ToList();
			picker.SelectedIndex = Items.IndexOf(SelectedItem);
			syncing = false;
		}

		void OnPickerSelectedIndexChanged(object sender, EventArgs e)
		{
			if (syncing)
				return;
			SelectedIndex = picker.SelectedIndex;
			IsDropDownOpen = false;
		}

		void OnSelectedIndexChanged(int oldValue, int newValue)
		{
			var items = Items;
			var item = newValue >= 0 && newValue < items.Count ? items[newValue] : null;
			if (!Equals(item, SelectedItem))
				SelectedItem = item;
		}

		void OnSelectedItemChanged(object oldValue, object newValue)
		{
			var index = Items.IndexOf(newValue);
			if (SelectedIndex != index)
				SelectedIndex = index;
			syncing = true;
			picker.SelectedIndex = index;
			syncing = false;
			Text = DisplayText(newValue);
			SelectionChanged?.Invoke(this, new SelectionChangedEventArgs { Value = newValue });
		}

		void OnTextChanged(string oldValue, string newValue)
		{
			var match = Items.Cast<object>().FirstOrDefault(i => DisplayText(i) == newValue);
			if (match != null && !Equals(match, SelectedItem))
				SelectedItem = match;
		}
	}
}
