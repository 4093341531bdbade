/*
 * Label that shows one of two prices with a currency symbol. Changing any of the four bindable
 * properties calls UpdateText, which uses TaxInclusivePrice when ShouldIncludeTax is true and
 * TaxExclusivePrice otherwise, formatted by CurrencyUtil.GetValueWithCurrency. All four bind
 * one-way by default.
 */
using Alvevo.SharedLibrary.Utils;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Elements
{
    public class PriceLabel : Label
    {
        public static readonly BindableProperty CurrencySymbolProperty = BindableProperty.Create(nameof(CurrencySymbol),
            typeof(string),
            typeof(PriceLabel),
            default(string),
            propertyChanged: UpdateText,
            defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty ShouldIncludeTaxProperty = BindableProperty.Create(nameof(ShouldIncludeTax),
            typeof(bool),
            typeof(PriceLabel),
            default(bool),
            propertyChanged: UpdateText,
            defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Both prices are stored even though only one shows, so toggling ShouldIncludeTax switches
        /// the display without rebinding.
        /// </summary>
        public static readonly BindableProperty TaxExclusivePriceProperty = BindableProperty.Create(nameof(TaxExclusivePrice),
            typeof(decimal),
            typeof(PriceLabel),
            default(decimal),
            propertyChanged: UpdateText,
            defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty TaxInclusivePriceProperty = BindableProperty.Create(nameof(TaxInclusivePrice),
            typeof(decimal),
            typeof(PriceLabel),
            default(decimal),
            propertyChanged: UpdateText,
            defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Shared callback for all four properties; it runs only when a value really changes, so a
        /// label whose properties all stay at their defaults never gets text from here.
        /// </summary>
        private static void UpdateText(BindableObject bindable, object oldValue, object newValue)
        {
            ((PriceLabel)bindable).UpdateText();
        }

        public string CurrencySymbol
        {
            get => (string)GetValue(CurrencySymbolProperty);
            set
            {
                SetValue(CurrencySymbolProperty, value);
            }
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
        /// Example: ShouldIncludeTax true, inclusive 10.60, exclusive 10.00 selects 10.60; the
        /// symbol is passed on as is, null included.
        /// </summary>
        private void UpdateText()
        {
            var value = ShouldIncludeTax ? TaxInclusivePrice : TaxExclusivePrice;
            Text = CurrencyUtil.GetValueWithCurrency(value, CurrencySymbol);
        }
    }
}
