/*
 * A stepper view keeps a decimal Value between MinimumValue and MaximumValue through increment and
 * decrement commands and an entry's text handlers, with IsReadOnly blocking both commands.
 */
using System;
using System.Windows.Input;

using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages.Cart.Templates {
  public partial class AddToCartItemTemplate : ContentView {
    public bool IsButtonEnable                                      { get; set; }

    /// <summary>
    /// Each access builds a new Command whose canExecute reads IsReadOnly when queried.
    /// </summary>
    public ICommand ValueIncrementCommand                           => new Command(execute: () => ValueIncrementFunction(), canExecute: () => !IsReadOnly);    
    public ICommand ValueDecrementCommand                           => new Command(execute: () => ValueDecrementFunction(), canExecute: () => !IsReadOnly);

    public AddToCartItemTemplate ( ) { 
      InitializeComponent();
    }

    public decimal  Value                                           { get => (decimal)GetValue(ValueProperty);           set => SetValue(ValueProperty,           value); }
    public decimal  MinimumValue                                    { get => (decimal)GetValue(MinimumValueProperty);    set => SetValue(MinimumValueProperty,    value); }
    public decimal  MaximumValue                                    { get => (decimal)GetValue(MaximumValueProperty);    set => SetValue(MaximumValueProperty,    value); }
    public bool     IsReadOnly                                      { get => (bool)GetValue(IsReadOnlyProperty);         set => SetValue(IsReadOnlyProperty,      value); }

    /// <summary>
    /// Empty text sets Value to the larger of zero and MinimumValue (minimum 2 gives 2),
    /// unparseable text reverts to the previous text, and parseable text is left as typed.
    /// </summary>
    private void Entry_TextChanged (Object sender, TextChangedEventArgs e) {
      var entry = (Entry)sender;

      if (string.IsNullOrEmpty(e.NewTextValue)) {
        Value = Math.Max(val1: decimal.Zero, val2: MinimumValue);

        entry.Text = string.Empty;
      } else if (!decimal.TryParse(s: e.NewTextValue, result: out _)) {
        entry.Text = e.OldTextValue;
      } 
    }
    /// <summary>
    /// Steps up by one but clamps to MaximumValue: 9.5 with maximum 10 gives 10, and a value
    /// already above the maximum drops to it.
    /// </summary>
    private void ValueIncrementFunction () {
      if (IsReadOnly) return;

      if (Value < MaximumValue) Value = Math.Min(val1: Value + decimal.One, val2: MaximumValue);
      else Value = MaximumValue;
    }
    private void ValueDecrementFunction () {
      if (IsReadOnly) return;

      // Steps down only when the result stays at or above MinimumValue, so 1.5 with minimum 1
      // stays 1.5.
      if ((Value - decimal.One) >= MinimumValue) Value -= decimal.One;
    }
    /// <summary>
    /// Writing "0" into an empty field raises TextChanged again, this time with parseable text.
    /// </summary>
    private void Entry_Unfocused (Object sender, FocusEventArgs e) {
      var entry = (Entry)sender;

      if (string.IsNullOrEmpty(entry.Text)) {
        entry.Text = "0";
      }
    }
  }
}
