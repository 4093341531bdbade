/*
 * Shows a range filter as a name label over a row of two numeric entries separated by a dash. Data
 * flows both ways. A new FilterInput is copied into the label and the entries, and each text
 * change in an entry is parsed back into that same filter object's MinValue or MaxValue.
 * IsTampered is recomputed after every edit.
 */
using System;
using System.Globalization;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Views.Controls
{
    /// <summary>
    /// Filter row for a <see cref="ValuesRangeFilter"/>: the filter's name and two numeric entries for
    /// its lower and upper bound. An empty entry clears that bound; editing either bound marks the
    /// filter as tampered, like the other filter controls.
    /// </summary>
    public class ValuesRangeFilterControl : StackLayout
    {
        /// <summary>
        /// The binding is TwoWay, but edits change the filter object in place instead of assigning
        /// a new one. So the callback runs only when the host supplies a different filter.
        /// </summary>
        public static readonly BindableProperty FilterInputProperty = BindableProperty.Create(nameof(FilterInput), typeof(ValuesRangeFilter), typeof(ValuesRangeFilterControl), new ValuesRangeFilter(), BindingMode.TwoWay, propertyChanged: OnFilterInputChanged);

        private readonly Label _nameLabel = new Label();
        private readonly Entry _minEntry = new Entry { Keyboard = Keyboard.Numeric, HorizontalOptions = LayoutOptions.FillAndExpand, AutomationId = "txtMinValue" };
        private readonly Entry _maxEntry = new Entry { Keyboard = Keyboard.Numeric, HorizontalOptions = LayoutOptions.FillAndExpand, AutomationId = "txtMaxValue" };

        public ValuesRangeFilter FilterInput
        {
            get => (ValuesRangeFilter)GetValue(FilterInputProperty);
            set => SetValue(FilterInputProperty, value);
        }

        public ValuesRangeFilterControl()
        {
            Padding = new Thickness(16, 8);
            Children.Add(_nameLabel);
            Children.Add(new StackLayout { Orientation = StackOrientation.Horizontal, Children = { _minEntry, new Label { Text = "-", VerticalTextAlignment = TextAlignment.Center }, _maxEntry } });

            _minEntry.TextChanged += (_, e) => UpdateBound(e.NewTextValue, isMin: true);
            _maxEntry.TextChanged += (_, e) => UpdateBound(e.NewTextValue, isMin: false);
        }

        private static void OnFilterInputChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (ValuesRangeFilterControl)bindable;
            var filter = newValue as ValuesRangeFilter;
            control._nameLabel.Text = filter?.Name;
            // Setting the entry text here raises TextChanged, which runs UpdateBound and writes
            // the parsed value back into the new filter. A null bound gives an empty entry.
            control._minEntry.Text = filter?.MinValue?.ToString(CultureInfo.CurrentCulture);
            control._maxEntry.Text = filter?.MaxValue?.ToString(CultureInfo.CurrentCulture);
        }

        private void UpdateBound(string text, bool isMin)
        {
            var filter = FilterInput;
            if (filter == null)
            {
                return;
            }

            // Text that does not parse under the current culture, such as an empty entry or "abc",
            // clears the bound. For example, "12.5" under an en-US culture gives 12.5m.
            decimal? value = decimal.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out var parsed) ? parsed : (decimal?)null;
            if (isMin)
            {
                filter.MinValue = value;
            }
            else
            {
                filter.MaxValue = value;
            }

            // The filter counts as tampered while at least one bound is set, so clearing both
            // entries turns it back to false.
            filter.IsTampered = filter.MinValue != null || filter.MaxValue != null;
        }
    }
}
