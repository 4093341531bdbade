/*
 * Span form of the price display, for use inside formatted text. It shows the tax-inclusive or
 * tax-exclusive price, chosen by ShouldIncludeTax, formatted with the currency symbol through
 * CurrencyUtil. Each of the four bindable properties binds two-way by default, and its change
 * callback rebuilds Text, so any one update refreshes the span.
 */
using System;
using Alvevo.SharedLibrary.Utils;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Elements
{
    public class PriceSpan : Span
    {
        public static readonly BindableProperty CurrencySymbolProperty = BindableProperty.Create(nameof(CurrencySymbol),
            typeof(string),
            typeof(PriceSpan),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var priceSpan = (PriceSpan)bindable;

                // The new value is already stored when this runs, so writing it again raises no
                // second change; UpdateText then rebuilds Text.
                priceSpan.CurrencySymbol = (string)newValue;
                priceSpan.UpdateText();
            });

        public static readonly BindableProperty ShouldIncludeTaxProperty = BindableProperty.Create(nameof(ShouldIncludeTax),
            typeof(bool),
            typeof(PriceSpan),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var priceSpan = (PriceSpan)bindable;

                // Flipping this swaps which stored price is shown without touching either price.
                priceSpan.ShouldIncludeTax = (bool)newValue;
                priceSpan.UpdateText();
            });

        public static readonly BindableProperty TaxExclusivePriceProperty = BindableProperty.Create(nameof(TaxExclusivePrice),
            typeof(decimal),
            typeof(PriceSpan),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var priceSpan = (PriceSpan)bindable;

                priceSpan.TaxExclusivePrice = (decimal)newValue;
                priceSpan.UpdateText();
            });

        public static readonly BindableProperty TaxInclusivePriceProperty = BindableProperty.Create(nameof(TaxInclusivePrice),
            typeof(decimal),
            typeof(PriceSpan),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var priceSpan = (PriceSpan)bindable;

                priceSpan.TaxInclusivePrice = (decimal)newValue;
                priceSpan.UpdateText();
            });

        public string CurrencySymbol
        {
            get => (string)GetValue(CurrencySymbolProperty);
            set => SetValue(CurrencySymbolProperty, value);
        }

        public bool ShouldIncludeTax
        {
            get => (bool)GetValue(ShouldIncludeTaxProperty);
            set => SetValue(ShouldIncludeTaxProperty, value);
        }

        public decimal TaxExclusivePrice
        {
            get => (decimal)GetValue(TaxExclusivePriceProperty);
            set => SetValue(TaxExclusivePriceProperty, value);
        }

        public decimal TaxInclusivePrice
        {
            get => (decimal)GetValue(TaxInclusivePriceProperty);
            set => SetValue(TaxInclusivePriceProperty, value);
        }

        /// <summary>
        /// A null symbol becomes an empty string before formatting; e.g. ShouldIncludeTax false,
        /// exclusive 5 and symbol null formats 5 with "".
        /// </summary>
        private void UpdateText()
        {
            var currencySymbol = CurrencySymbol ?? string.Empty;
            var value = ShouldIncludeTax ? TaxInclusivePrice : TaxExclusivePrice;
            Text = CurrencyUtil.GetValueWithCurrency(value, currencySymbol);
        }
    }
}
