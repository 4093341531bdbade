/*
 * Entry that keeps a nullable decimal Value in step with its Text, with a numeric keyboard and
 * two-way binding on Value. Text edits are parsed with DecimalUtil.Parse into Value, and Value
 * changes are written back as Text; the equality checks stop each update from re-triggering the
 * other.
 */
using Alvevo.SharedLibrary.Utils;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Elements
{
    public class NumericEntry : Entry
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(
            propertyName: nameof(Value),
            returnType: typeof(decimal?),
            declaringType: typeof(NumericEntry),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((NumericEntry)bindable).Value = (decimal?)newValue);

        public NumericEntry()
        {
            Keyboard = Keyboard.Numeric;

            PropertyChanged += NumericEntry_PropertyChanged;
        }

        private void NumericEntry_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Text))
            {
                var textValue = DecimalUtil.Parse(Text);
                var value = Value;

                if (value == textValue && value is not null)
                    return;

                // Text that parses to zero leaves a null Value null instead of setting it to 0.
                if (value is null && textValue is decimal.Zero)
                    return;

                Value = textValue;
            }
            else if (e.PropertyName == nameof(Value))
            {
                decimal textValue = DecimalUtil.Parse(Text);
                var value = Value;

                if (textValue == value && value is not null)
                    return;

                // Null and zero both show as an empty field; e.g. Value 12.5 sets Text "12.5",
                // whose parse then matches Value and ends the cycle.
                if ((value is null) || (value == decimal.Zero))
                {
                    Text = string.Empty;
                    return;
                }

                Text = value.ToString();
            }
        }

        public decimal? Value
        {
            get => (decimal?)GetValue(ValueProperty);
            set
            {
                SetValue(ValueProperty, value);
            }
        }
    }
}
