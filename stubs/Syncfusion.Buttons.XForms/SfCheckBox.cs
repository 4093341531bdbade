// Stand-in for Syncfusion.XForms.Buttons.ToggleButton, SfCheckBox and SfRadioButton (Syncfusion.Buttons.XForms,
// paid, not served here): a tap toggles IsChecked and raises StateChanged; radio buttons sharing an
// SfRadioGroupKey (or, without one, the same parent layout) uncheck each other.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
	public class StateChangedEventArgs : EventArgs
	{
		public bool? IsChecked { get; internal set; }
	}

	/// <summary>The checkable base of SfCheckBox and SfRadioButton.</summary>
	public class ToggleButton : ContentView
	{
		readonly Label label = new Label { VerticalTextAlignment = TextAlignment.Center };

		public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(ToggleButton), null, propertyChanged: (b, o, n) => ((ToggleButton)b).OnLookChanged((string)o, (string)n));
		public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }

		public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool?), typeof(ToggleButton), false, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((ToggleButton)b).OnCheckedChanged((bool?)o, (bool?)n));
		public bool? IsChecked { get => (bool?)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }

		/// <summary>
		/// IsThreeState is stored but Toggle never reads it, so a tap in this stub only ever sets
		/// true or false. In Syncfusion's check box, a three-state box can also reach the
		/// indeterminate state by tapping.
		/// </summary>
		public static readonly BindableProperty IsThreeStateProperty = BindableProperty.Create(nameof(IsThreeState), typeof(bool), typeof(ToggleButton), false);
		public bool IsThreeState { get => (bool)GetValue(IsThreeStateProperty); set => SetValue(IsThreeStateProperty, value); }

		public static readonly BindableProperty CheckedColorProperty = BindableProperty.Create(nameof(CheckedColor), typeof(Color), typeof(ToggleButton), Color.Default, propertyChanged: (b, o, n) => ((ToggleButton)b).OnLookChanged((Color)o, (Color)n));
		public Color CheckedColor { get => (Color)GetValue(CheckedColorProperty); set => SetValue(CheckedColorProperty, value); }

		public static readonly BindableProperty UncheckedColorProperty = BindableProperty.Create(nameof(UncheckedColor), typeof(Color), typeof(ToggleButton), Color.Default, propertyChanged: (b, o, n) => ((ToggleButton)b).OnLookChanged((Color)o, (Color)n));
		public Color UncheckedColor { get => (Color)GetValue(UncheckedColorProperty); set => SetValue(UncheckedColorProperty, value); }

		/// <summary>
		/// TickColor, and CornerRadius below, are never read in this stub. The box is a character
		/// at the start of a label, not a drawn box with a tick and rounded corners as in
		/// Syncfusion's control.
		/// </summary>
		public static readonly BindableProperty TickColorProperty = BindableProperty.Create(nameof(TickColor), typeof(Color), typeof(ToggleButton), Color.Default);
		public Color TickColor { get => (Color)GetValue(TickColorProperty); set => SetValue(TickColorProperty, value); }

		public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(ToggleButton), Color.Default, propertyChanged: (b, o, n) => ((ToggleButton)b).OnLookChanged((Color)o, (Color)n));
		public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }

		public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(ToggleButton), 14d, propertyChanged: (b, o, n) => ((ToggleButton)b).OnLookChanged((double)o, (double)n));
		[TypeConverter(typeof(FontSizeConverter))]
		public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }

		public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(ToggleButton), null, propertyChanged: (b, o, n) => ((ToggleButton)b).OnLookChanged((string)o, (string)n));
		public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }

		public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(double), typeof(ToggleButton), 0d);
		public double CornerRadius { get => (double)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }


		public event EventHandler<StateChangedEventArgs> StateChanged;

		public ToggleButton()
		{
			var tap = new TapGestureRecognizer();
			tap.Tapped += (s, e) => Toggle();
			GestureRecognizers.Add(tap);
			Content = label;
			UpdateLook();
		}

		/// <summary>What a tap does.</summary>
		public virtual void Toggle()
		{
			if (IsEnabled && !InputTransparent)
				IsChecked = !(IsChecked ?? false);
		}

		protected virtual string Mark => IsChecked == true ? "\u2611" : IsChecked == null ? "\u25A3" : "\u2610";

		void OnCheckedChanged(bool? oldValue, bool? newValue)
		{
			UpdateLook();
			OnStateChanged(newValue);
		}

		protected virtual void OnStateChanged(bool? isChecked)
		{
			StateChanged?.Invoke(this, new StateChangedEventArgs { IsChecked = isChecked });
		}

		void OnLookChanged<T>(T oldValue, T newValue) => UpdateLook();

		protected void UpdateLook()
		{
			label.Text = string.IsNullOrEmpty(Text) ? Mark : Mark + " " + Text;
			label.FontSize = FontSize;
			label.FontFamily = FontFamily;
			label.TextColor = IsChecked == true ? CheckedColor : UncheckedColor != Color.Default ? UncheckedColor : TextColor;
		}
	}

	public class SfCheckBox : ToggleButton
	{
	}

	/// <summary>Ties radio buttons into one group: checking one unchecks the others.</summary>
	public class SfRadioGroupKey
	{
		internal readonly List<SfRadioButton> Buttons = new List<SfRadioButton>();

		public SfRadioButton CheckedItem { get; internal set; }

		public event EventHandler<EventArgs> CheckedChanged;

		internal void OnChecked(SfRadioButton button)
		{
			CheckedItem = button;
			foreach (var other in Buttons.ToArray())
				if (!ReferenceEquals(other, button))
					other.IsChecked = false;
			CheckedChanged?.Invoke(this, EventArgs.Empty);
		}
	}

	public class SfRadioButton : ToggleButton
	{
		public static readonly BindableProperty GroupKeyProperty = BindableProperty.Create(nameof(GroupKey), typeof(SfRadioGroupKey), typeof(SfRadioButton), null, propertyChanged: (b, o, n) => ((SfRadioButton)b).OnGroupKeyChanged((SfRadioGroupKey)o, (SfRadioGroupKey)n));
		public SfRadioGroupKey GroupKey { get => (SfRadioGroupKey)GetValue(GroupKeyProperty); set => SetValue(GroupKeyProperty, value); }


		protected override string Mark => IsChecked == true ? "\u25C9" : "\u25CB";

		/// <summary>A tap checks a radio button; it is unchecked only by another one of its group.</summary>
		public override void Toggle()
		{
			if (IsEnabled && !InputTransparent)
				IsChecked = true;
		}

		protected override void OnStateChanged(bool? isChecked)
		{
			if (isChecked == true)
			{
				GroupKey?.OnChecked(this);
				if (GroupKey == null && Parent is Layout<View> layout)
					foreach (var sibling in layout.Children)
						if (sibling is SfRadioButton radio && radio != this && radio.GroupKey == null)
							radio.IsChecked = false;
			}
			base.OnStateChanged(isChecked);
		}

		void OnGroupKeyChanged(SfRadioGroupKey oldValue, SfRadioGroupKey newValue)
		{
			oldValue?.Buttons.Remove(this);
			newValue?.Buttons.Add(this);
			if (IsChecked == true)
				newValue?.OnChecked(this);
		}
	}
}
