// Stand-in for Syncfusion.SfNumericUpDown.XForms.SfNumericUpDown (paid, not served here): an entry between a
// minus and a plus button; the buttons step Value by StepValue within Minimum and Maximum, typed text is read
// as a number, and each change raises ValueChanged.
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Syncfusion.SfNumericUpDown.XForms
{
	/// <summary>
	/// The buttons, typed text and changes to the bounds all reach Value, whose change handler
	/// clamps it to Minimum..Maximum and rounds it to MaximumDecimalDigits (at most 15) before
	/// showing it and raising ValueChanged.
	/// </summary>
	public class ValueEventArgs : EventArgs
	{
		public object Value { get; internal set; }
	}

	public class SfNumericUpDown : ContentView
	{
		readonly Entry entry = new Entry { Keyboard = Keyboard.Numeric, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
		bool syncing;

		public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(double), typeof(SfNumericUpDown), 0d, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((SfNumericUpDown)b).OnValueChanged((double)o, (double)n));
		public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }

		public static readonly BindableProperty MinimumProperty = BindableProperty.Create(nameof(Minimum), typeof(double), typeof(SfNumericUpDown), double.MinValue, propertyChanged: (b, o, n) => ((SfNumericUpDown)b).OnBoundsChanged((double)o, (double)n));
		public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }

		public static readonly BindableProperty MaximumProperty = BindableProperty.Create(nameof(Maximum), typeof(double), typeof(SfNumericUpDown), double.MaxValue, propertyChanged: (b, o, n) => ((SfNumericUpDown)b).OnBoundsChanged((double)o, (double)n));
		public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }

		public static readonly BindableProperty StepValueProperty = BindableProperty.Create(nameof(StepValue), typeof(double), typeof(SfNumericUpDown), 1d);
		public double StepValue { get => (double)GetValue(StepValueProperty); set => SetValue(StepValueProperty, value); }

		public static readonly BindableProperty MaximumDecimalDigitsProperty = BindableProperty.Create(nameof(MaximumDecimalDigits), typeof(int), typeof(SfNumericUpDown), 2, propertyChanged: (b, o, n) => ((SfNumericUpDown)b).OnBoundsChanged((int)o, (int)n));
		public int MaximumDecimalDigits { get => (int)GetValue(MaximumDecimalDigitsProperty); set => SetValue(MaximumDecimalDigitsProperty, value); }


		public event EventHandler<ValueEventArgs> ValueChanged;

		public SfNumericUpDown()
		{
			var down = new Button { Text = "-" };
			down.Clicked += (s, e) => Value -= StepValue;
			var up = new Button { Text = "+" };
			up.Clicked += (s, e) => Value += StepValue;
			entry.Unfocused += (s, e) => ReadEntry();
			entry.Completed += (s, e) => ReadEntry();
			Content = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0, Children = { down, entry, up } };
			ShowValue();
		}

		void ReadEntry()
		{
			if (syncing)
				return;
			if (double.TryParse(entry.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out var typed))
				Value = typed;
			else
				ShowValue();
		}

		void OnBoundsChanged<T>(T oldValue, T newValue)
		{
			var clamped = Clamp(Value);
			if (clamped != Value)
				Value = clamped;
			else
				ShowValue();
		}

		double Clamp(double value) => Math.Round(Math.Max(Minimum, Math.Min(Maximum, value)), Math.Max(0, Math.Min(15, MaximumDecimalDigits)));

		void OnValueChanged(double oldValue, double newValue)
		{
			var clamped = Clamp(newValue);
			if (clamped != newValue)
			{
				Value = clamped;
				return;
			}
			ShowValue();
			ValueChanged?.Invoke(this, new ValueEventArgs { Value = newValue });
		}

		void ShowValue()
		{
			syncing = true;
			entry.Text = Value.ToString("F" + Math.Max(0, MaximumDecimalDigits), CultureInfo.CurrentCulture);
			syncing = false;
		}
	}
}
