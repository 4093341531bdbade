/*
 * A numeric up/down control that keeps a decimal Value between MinimumValue and MaximumValue.
 * Changing any of its four bindable properties runs one shared callback that clamps Value. Tap
 * handlers step Value by 1 and rely on that clamp to land on a bound. The entry handlers reject
 * text that doesn't parse, fill in empty text, and track focus through the static EditedEntry list
 * on EntryEditedCounterService, which other entries may also use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvevo.Arclight.Base.UI.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NumericUpDown : StackLayout
    {
        public NumericUpDown()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Value
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(
            propertyName: nameof(Value),
            returnType: typeof(decimal),
            declaringType: typeof(NumericUpDown),
            defaultValue: decimal.Zero,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnPropertyChanged);

        public decimal Value
        {
            get => (decimal)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        /// <summary>
        /// Minimum value
        /// </summary>
        public static readonly BindableProperty MinimumValueProperty = BindableProperty.Create(
            propertyName: nameof(MinimumValue),
            returnType: typeof(decimal),
            declaringType: typeof(NumericUpDown),
            defaultValue: decimal.Zero,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnPropertyChanged);

        public decimal MinimumValue
        {
            get => (decimal)GetValue(MinimumValueProperty);
            set => SetValue(MinimumValueProperty, value);
        }

        /// <summary>
        /// Maximum value
        /// </summary>
        public static readonly BindableProperty MaximumValueProperty = BindableProperty.Create(
            propertyName: nameof(MaximumValue),
            returnType: typeof(decimal),
            declaringType: typeof(NumericUpDown),
            defaultValue: decimal.MaxValue,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnPropertyChanged);

        public decimal MaximumValue
        {
            get => (decimal)GetValue(MaximumValueProperty);
            set => SetValue(MaximumValueProperty, value);
        }

        /// <summary>
        /// Chooses what a decrement does near the minimum; defaults to true.
        /// </summary>
        public static readonly BindableProperty ShouldSetLastDecrementToMinValueProperty = BindableProperty.Create(
            propertyName: nameof(ShouldSetLastDecrementToMinValue),
            returnType: typeof(bool),
            declaringType: typeof(NumericUpDown),
            defaultValue: true,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnPropertyChanged);

        public bool ShouldSetLastDecrementToMinValue
        {
            get => (bool)GetValue(ShouldSetLastDecrementToMinValueProperty);
            set => SetValue(ShouldSetLastDecrementToMinValueProperty, value);
        }

        /// <summary>
        /// Clamps against the minimum first, then the maximum, so if Minimum exceeds Maximum the
        /// result is Maximum (Min 5, Max 3, Value 1 becomes 5, then 3). Assigning Value here runs
        /// this callback again, and on that pass Value is already in range.
        /// </summary>
        private static void OnPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            NumericUpDown numericUpDown = bindable as NumericUpDown;
            if (numericUpDown.Value < numericUpDown.MinimumValue)
            {
                numericUpDown.Value = numericUpDown.MinimumValue;
            }
            if (numericUpDown.Value > numericUpDown.MaximumValue)
            {
                numericUpDown.Value = numericUpDown.MaximumValue;
            }
        }

        private void LabelDecrement_Tapped(object sender, EventArgs e)
        {
            // With Min 0 and Value 0.5, Value becomes -0.5 and the clamp then sets it to 0, so the
            // last step lands on the minimum.
            if (ShouldSetLastDecrementToMinValue)
            {
                if (Value > MinimumValue)
                {
                    Value -= 1;
                }
                else
                {
                    Value = MinimumValue;
                }
            }
            else
            {
                // With the flag off, a step that would go below the minimum is skipped, so 0.5
                // stays 0.5 when Min is 0.
                if (Value - 1 >= MinimumValue)
                {
                    Value -= 1;
                }
            }
        }

        private void LabelIncrement_Tapped(object sender, EventArgs e)
        {
            // With Max 10 and Value 9.5, adding 1 gives 10.5, which the clamp turns into 10.
            if (Value < MaximumValue)
            {
                Value += 1;
            }
            else
            {
                Value = MaximumValue;
            }
        }

        private void EntryValue_Focused(object sender, FocusEventArgs e)
        {
            var control = (Entry)sender;
            // Focus events toggle membership in the shared list. The first event adds the entry.
            // The next one finds it there, drops focus and removes it.
            if (!EntryEditedCounterService.EditedEntry.Contains(control))
            {
                EntryEditedCounterService.EditedEntry.Add(control);
            }
            else
            {
                EntryValue.Unfocus();
                EntryEditedCounterService.EditedEntry.Remove(control);
            }

            // Queued onto the main thread so that selecting all the text runs after this handler
            // has returned.
            Device.BeginInvokeOnMainThread(() => {
                EntryValue.CursorPosition = 0;
                EntryValue.SelectionLength = EntryValue.Text?.Length ?? 0;
            });
        }

        private void EntryValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            var control = (Entry)sender;

            // Empty text sets Value to the larger of 0 and the minimum. With Min -5 it becomes 0,
            // and with Min 3 it becomes 3.
            if (String.IsNullOrEmpty(e.NewTextValue))
            {
                // Entry is empty or cleared, so assume 0 (value minimum)
                Value = Math.Max(0, MinimumValue);
                control.Text = string.Empty;
            }
            else
            {
                decimal newValue;

                // The parsed number is not assigned to Value here. Putting the old text back
                // raises this handler again, this time with that old text.
                if (!decimal.TryParse(e.NewTextValue, out newValue))
                {
                    // Restore the previous entry value
                    control.Text = e.OldTextValue;
                }
            }
        }

        private void EntryValue_Unfocused(object sender, FocusEventArgs e)
        {
            var control = (Entry)sender;

            // Set to minimum if left empty
            if (String.IsNullOrWhiteSpace(control.Text))
            {
                // Writing the minimum's text raises TextChanged, where it parses, so with Min -5
                // the entry shows "-5".
                control.Text = MinimumValue.ToString();
            }
        }
    }
}
