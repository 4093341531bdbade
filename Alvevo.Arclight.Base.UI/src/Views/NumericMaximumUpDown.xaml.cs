/*
 * Implements a numeric up/down control on a StackLayout, whose decimal Value changes by tapping
 * decrement and increment labels or by typing into an entry. Value, MinimumValue, MaximumValue and
 * ShouldSetLastDecrementToMinValue share one change callback that pulls Value back into range, so
 * the tap handlers can overshoot and let it correct the result. The upper bound is applied there
 * only when CanInputMoreThanMaximum is false. The entry handlers select all text on focus, roll
 * back unparsable text and restore the minimum when focus leaves without a number.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NumericMaximumUpDown : StackLayout
    {
        public NumericMaximumUpDown()
        {
            InitializeComponent();
        }

        public static readonly BindableProperty IsGuidedProperty = BindableProperty.Create(
            nameof(IsGuided),
            typeof(bool),
            typeof(VisualElement),
            true,
            BindingMode.TwoWay,
            propertyChanged: null,
            validateValue: null,
            defaultValueCreator: null);

        public bool IsGuided
        {
            get => (bool)GetValue(IsGuidedProperty);
            set => SetValue(IsGuidedProperty, value);
        }

        /// <summary>
        /// Defaults to zero. Every change runs OnPropertyChanged, so an assignment below
        /// MinimumValue is replaced by MinimumValue at once.
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(
            nameof(Value),
            typeof(decimal),
            typeof(NumericMaximumUpDown),
            default(decimal),
            BindingMode.TwoWay,
            null,
            OnPropertyChanged);
        public decimal Value
        {
            get => (decimal)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public static readonly BindableProperty MinimumValueProperty = BindableProperty.Create(
            nameof(MinimumValue),
            typeof(decimal),
            typeof(NumericMaximumUpDown),
            default(decimal),
            BindingMode.TwoWay,
            null,
            OnPropertyChanged);
        public decimal MinimumValue
        {
            get => (decimal)GetValue(MinimumValueProperty);
            set => SetValue(MinimumValueProperty, value);
        }

        /// <summary>
        /// Defaults to decimal.MaxValue, so when no maximum is set the upper clamp never lowers
        /// Value.
        /// </summary>
        public static readonly BindableProperty MaximumValueProperty = BindableProperty.Create(
            nameof(MaximumValue),
            typeof(decimal),
            typeof(NumericMaximumUpDown),
            decimal.MaxValue,
            BindingMode.TwoWay,
            null,
            OnPropertyChanged);
        /// <summary>
        /// Has no change callback, so switching it to false does not clamp a Value already above
        /// MaximumValue until a watched property changes.
        /// </summary>
        public static readonly BindableProperty CamInputMoreThanMaximumProperty = BindableProperty.Create(
            nameof(CanInputMoreThanMaximum),
            typeof(bool),
            typeof(NumericMaximumUpDown),
            true,
            BindingMode.TwoWay,
            propertyChanged: null,
            validateValue: null,
            defaultValueCreator: null);

        public bool CanInputMoreThanMaximum
        {
            get => (bool)GetValue(CamInputMoreThanMaximumProperty);
            set => SetValue(CamInputMoreThanMaximumProperty, value);
        }
        public decimal MaximumValue
        {
            get => (decimal)GetValue(MaximumValueProperty);
            set => SetValue(MaximumValueProperty, value);
        }

        public static readonly BindableProperty ShouldSetLastDecrementToMinValueProperty = BindableProperty.Create(
            nameof(ShouldSetLastDecrementToMinValue),
            typeof(bool),
            typeof(NumericMaximumUpDown),
            true,
            BindingMode.TwoWay,
            null,
            OnPropertyChanged);

        public bool ShouldSetLastDecrementToMinValue
        {
            get => (bool)GetValue(ShouldSetLastDecrementToMinValueProperty);
            set => SetValue(ShouldSetLastDecrementToMinValueProperty, value);
        }

        /// <summary>
        /// Assigning Value here re-enters this callback, which then finds Value in range and stops.
        /// For example, setting MinimumValue to 5 while Value is 3 sets Value to 5.
        /// </summary>
        private static void OnPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var control = bindable as NumericMaximumUpDown;
            if (control.Value < control.MinimumValue)
                control.Value = control.MinimumValue;
            if (!control.CanInputMoreThanMaximum && control.Value > control.MaximumValue)
                control.Value = control.MaximumValue;
        }

        private void LabelDecrement_Tapped(object sender, EventArgs e)
        {
            // When enabled, a step that crosses the minimum still runs and the callback clamps it:
            // Value 0.5 with minimum 0 becomes -0.5, which is raised to 0.
            if (ShouldSetLastDecrementToMinValue)
            {
                if (Value > MinimumValue)
                    Value -= 1;
                else
                    Value = MinimumValue;
            }
            else
            {
                // The strict comparison leaves Value unchanged when a step would land on or below
                // the minimum, so Value 2 with minimum 1 stays 2.
                if ((Value - 1) > MinimumValue)
                    Value -= 1;
            }
        }

        private void LabelIncrement_Tapped(object sender, EventArgs e)
        {
            // Value 9.5 with maximum 10 becomes 10.5. If CanInputMoreThanMaximum is false, the
            // callback then lowers it to 10.
            if (Value < MaximumValue || CanInputMoreThanMaximum)
                Value += 1;
            else
                Value = MaximumValue;
        }

        private void EntryValue_Focused(object sender, FocusEventArgs e)
        {
            // The selection is queued on the main thread rather than run inline, so it is applied
            // after the focus event returns.
            Dispatcher.BeginInvokeOnMainThread(() =>
            {
                EntryValue.CursorPosition = 0;
                EntryValue.SelectionLength = EntryValue?.Text?.Length ?? 0;
            });
        }

        private void EntryValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            // Clearing the text resets Value to the larger of zero and MinimumValue and keeps the
            // field blank for typing.
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                Value = Math.Max(decimal.Zero, MinimumValue);
                entry.Text = string.Empty;
            }
            else
            {
                // Text that does not parse as a decimal is rolled back to the previous text. This
                // handler does not copy parsable text into Value.
                if (!decimal.TryParse(e.NewTextValue, out decimal newValue))
                    entry.Text = e.OldTextValue;
            }
        }

        private void EntryValue_Unfocused(object sender, FocusEventArgs e)
        {
            var entry = (Entry)sender;
            // A blank or unparsable field gets MinimumValue's text back, formatted with the
            // current culture.
            if (string.IsNullOrWhiteSpace(entry.Text) || !decimal.TryParse(entry.Text, out decimal result))
                entry.Text = MinimumValue.ToString();
        }
    }
}
