/*
 * Describes one volume pricing tier and builds the offer text shown for it. The public constructor
 * chains to a private constructor that resolves the settings and tax services first. It needs them
 * straight away to read the tax display setting and to compute the tax-inclusive unit price. The
 * discount percentage and offer string are computed on each read rather than stored, so the
 * setters of the values they read raise change notices for them. The offer text takes one of three
 * forms: the trade agreement text, a percentage off, or an absolute price per unit.
 */
using MvvmCross;
using FFImageLoading;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.SharedLibrary.Utils;
using System;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class VolumePricingItemViewModel : BaseItemViewModel
    {
        /// <summary>
        /// Resolved in the private constructor and read again on every offer string build to check
        /// the trade agreement switch.
        /// </summary>
        private readonly ISettingsService _settingsService;
        private readonly ITaxService _tax;
        private string _currencySymbol;
        private string _priceType;
        private decimal _conditionValue;
        private string _conditionMode;
        private string _conditionValueUnitString;
        /// <summary>
        /// Only used as the ready-made discount text when trade agreements are enabled.
        /// </summary>
        private string _discountOfferStringV2;
        private bool _shouldDisplayPriceInclusiveOfTax;
        private decimal _taxExclusiveUnitPrice;
        private decimal _taxInclusiveUnitPrice;
        private decimal _originalUnitPriceBeforeDiscount;
        
        private VolumePricingItemViewModel()
        {
            _settingsService = Mvx.IoCProvider.Resolve<ISettingsService>();
            _tax = Mvx.IoCProvider.Resolve<ITaxService>();
        }

        /// <summary>
        /// taxClass is used only to derive the tax-inclusive price and is not stored.
        /// </summary>
        public VolumePricingItemViewModel(string currencySymbol, decimal conditionValue, string conditionMode, string priceType, string taxClass, decimal taxExclusiveUnitPrice,string conditionValueUnitString, decimal originalUnitPriceBeforeDiscount)
            : this()
        {
            CurrencySymbol = currencySymbol;
            // Rounded to a whole number on the way in; see GetDecimalValue.
            ConditionValue = GetDecimalValue(conditionValue);
            ConditionMode = conditionMode;
            PriceType = priceType;
            ConditionValueUnitString = conditionValueUnitString;
            // Reads the settings chain without null checks, so site meta with its store and meta
            // must be loaded before any item is created.
            ShouldDisplayPriceInclusiveOfTax = _settingsService.SiteMeta.Store.Meta.ShouldDisplayPricesInclusiveOfTax;
            TaxExclusiveUnitPrice = taxExclusiveUnitPrice;
            // Computed once from the tax-exclusive price and tax class; later changes to
            // TaxExclusiveUnitPrice do not update it.
            TaxInclusiveUnitPrice = _tax.GetTaxInclusivePrice(taxExclusiveUnitPrice, taxClass);
            OriginalUnitPriceBeforeDiscount = originalUnitPriceBeforeDiscount;
        }

        public string CurrencySymbol
        {
            get => _currencySymbol;
            set
            {
                if (string.Equals(_currencySymbol, value, StringComparison.Ordinal))
                {
                    return;
                }

                _currencySymbol = value;
                RaisePropertyChanged(() => DiscountOfferString);
                RaisePropertyChanged(() => CurrencySymbol);
            }
        }

        public string PriceType
        {
            get => _priceType;
            set
            {
                if (string.Equals(_priceType, value, StringComparison.Ordinal))
                {
                    return;
                }

                _priceType = value;
                RaisePropertyChanged(() => DiscountOfferString);
                RaisePropertyChanged(() => PriceType);
            }
        }

        public decimal ConditionValue
        {
            get => _conditionValue;
            set
            {
                if (Equals(_conditionValue, value))
                {
                    return;
                }

                _conditionValue = value;
                // Does not affect the offer text, so only this property is announced.
                RaisePropertyChanged(() => ConditionValue);
            }
        }

        public string ConditionMode
        {
            get => _conditionMode;
            set
            {
                if (string.Equals(_conditionMode, value, StringComparison.Ordinal))
                {
                    return;
                }

                _conditionMode = value;
                RaisePropertyChanged(() => ConditionMode);
            }
        }

        public string ConditionValueUnitString
        {
            get => _conditionValueUnitString;
            set
            {
                if (string.Equals(_conditionValueUnitString, value, StringComparison.Ordinal))
                {
                    return;
                }

                _conditionValueUnitString = value;
                RaisePropertyChanged(() => DiscountOfferString);
                RaisePropertyChanged(() => ConditionValueUnitString);
            }
        }

        public bool ShouldDisplayPriceInclusiveOfTax
        {
            get => _shouldDisplayPriceInclusiveOfTax;
            set
            {
                if (_shouldDisplayPriceInclusiveOfTax == value)
                {
                    return;
                }

                _shouldDisplayPriceInclusiveOfTax = value;
                RaisePropertyChanged(() => ShouldDisplayPriceInclusiveOfTax);
            }
        }

        public decimal TaxExclusiveUnitPrice
        {
            get => _taxExclusiveUnitPrice;
            set
            {
                if (Equals(_taxExclusiveUnitPrice, value))
                {
                    return;
                }

                _taxExclusiveUnitPrice = value;
                // Both derived values read this price, so they are refreshed along with it.
                RaisePropertyChanged(() => DiscountPercentage);
                RaisePropertyChanged(() => DiscountOfferString);
                RaisePropertyChanged(() => TaxExclusiveUnitPrice);
            }
        }

        public decimal TaxInclusiveUnitPrice
        {
            get => _taxInclusiveUnitPrice;
            set
            {
                if (Equals(_taxInclusiveUnitPrice, value))
                {
                    return;
                }

                _taxInclusiveUnitPrice = value;
                RaisePropertyChanged(() => TaxInclusiveUnitPrice);
            }
        }

        public decimal OriginalUnitPriceBeforeDiscount
        {
            get => _originalUnitPriceBeforeDiscount;
            set
            {
                if (Equals(_originalUnitPriceBeforeDiscount, value))
                {
                    return;
                }

                _originalUnitPriceBeforeDiscount = value;
                RaisePropertyChanged(() => DiscountPercentage);
                RaisePropertyChanged(() => DiscountOfferString);
                RaisePropertyChanged(() => OriginalUnitPriceBeforeDiscount);
            }
        }

        /// <summary>
        /// Evaluated on every read; nothing is cached.
        /// </summary>
        public decimal DiscountPercentage => GetDiscountPercentage();

        public string DiscountOfferString => GetDiscountOfferString();

        public string DiscountOfferStringV2
        {
            get => _discountOfferStringV2;
            set                                       
            {
                if (string.Equals(_discountOfferStringV2, value, StringComparison.Ordinal))
                {
                    return;
                }

                _discountOfferStringV2 = value;
                // The trade agreement form embeds this text, so the offer string is refreshed too.
                RaisePropertyChanged(() => DiscountOfferString);
                RaisePropertyChanged(() => DiscountOfferStringV2);
            }
        }

        /// <summary>
        /// Formats with "N0", which rounds to zero decimal places with group separators, then
        /// parses the text back; example: 2.7 becomes "3" and returns 3. If parsing fails under the
        /// current culture, the unrounded value is returned.
        /// </summary>
        private decimal GetDecimalValue(decimal decimalValue)
        {
            decimal result;

            return decimal.TryParse(decimalValue.ToString("N0"), out result) ? result : decimalValue;
        }

        private string GetDiscountOfferString()
        {
            // Any missing level in the settings chain counts as disabled and falls through to the
            // standard forms.
            if (_settingsService?.CloudSettings?.Site?.TradeAgreement?.IsEnabled == true)
            {
                return $"{AppResource.Buy} {ConditionValueUnitString}, {DiscountOfferStringV2}";
            }

            // Anything other than exactly "absolute", including null, is treated as a percentage
            // offer.
            if (PriceType != "absolute")
            {
                return string.Format("{0} {1}, {2}% {3}",
                                     AppResource.Buy,
                                     ConditionValueUnitString,
                                     DiscountPercentage,
                                     AppResource.Off);
            }

            // Absolute offers show the tax-inclusive unit price when prices are displayed
            // inclusive of tax, and the tax-exclusive unit price otherwise.
            return string.Format("{0} {1}, {2}{3} {4}",
                                     AppResource.Buy,
                                     ConditionValueUnitString,
                                     CurrencySymbol,
                                     ShouldDisplayPriceInclusiveOfTax ? TaxInclusiveUnitPrice : TaxExclusiveUnitPrice,
                                     AppResource.Each);
        }

        private decimal GetDiscountPercentage()
        {
            // Guards the division below: with no original price the discount is reported as 0.
            if (OriginalUnitPriceBeforeDiscount == 0)
            {
                return 0;
            }

            const decimal oneHundred = 100;
            // Measured against the tax-exclusive price; example: original 10 and price 8 give (10
            // - 8) / 10 * 100 = 20. A price above the original yields a negative percentage.
            var discountPercentage = (OriginalUnitPriceBeforeDiscount - TaxExclusiveUnitPrice)
                        / OriginalUnitPriceBeforeDiscount * oneHundred;
            // Passed to MathUtil.Round with 2 as its precision argument.
            discountPercentage = MathUtil.Round(discountPercentage, 2);

            return discountPercentage;
        }
    }
}
