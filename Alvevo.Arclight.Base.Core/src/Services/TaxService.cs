/*
 * Converts prices between tax-inclusive and tax-exclusive forms, using a rate looked up by tax
 * class in the cloud WooCommerce settings. It also strips tax in place from product models and
 * trade agreement prices. Conversion only happens when the site metadata says product prices
 * include tax. The IsTaxExclusionCalculated flags on products and trade agreement prices mark
 * objects that are already converted, so repeated calls do not reduce a price twice. The list
 * ExcludeTax overload calls the per-price overload for each entry. That overload converts the
 * trade agreement price and then calls the single-argument overload, which recurses into bundle
 * and composite members.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement;
using Alvevo.Arclight.Base.Core.Utils;
using System.Collections.Generic;
using System.Linq;

namespace Alvevo.Arclight.Base.Core.Services {
    public class TaxService : ITaxService {
        private readonly ISettingsService _settings;

        public TaxService(ISettingsService settings) {
            _settings = settings;
        }

        /// <summary>
        /// Get the product price after tax.
        /// Requires product.TaxClass
        /// </summary>
        public decimal GetPriceAfterTax(decimal price, WpProduct product,
            decimal? taxRate = null, bool isTaxExclusionCalculatedBypass = false, bool shouldExcludeTax = false) {

            //If the product prices are already not inclusive of tax, we're done.
            var storeMetaData = _settings.SiteMeta?.Store?.Meta;
            // Missing site, store or meta data counts as "not inclusive". shouldExcludeTax forces
            // the conversion anyway.
            if (storeMetaData?.AreProductPricesInclusiveOfTax != true && !shouldExcludeTax)
                return price;

            if (product == null)
                return price;

            // A product that is already converted is assumed to hold exclusive prices. Either
            // bypass flag forces the price to be converted again.
            if (product.IsTaxExclusionCalculated && !isTaxExclusionCalculatedBypass && !shouldExcludeTax)
                return price;

            string taxClasss = product.TaxClass;
            // An explicit taxRate takes precedence over the rate looked up by tax class. Only the
            // given price is converted, so the product-wide flag is left to ExcludeTax.
            decimal priceAfterTax = taxRate == null ? GetTaxExclusivePrice(price, taxClasss) :
                                                      price.GetTaxExclusivePrice(taxRate.Value);
            return priceAfterTax;
        }

        public decimal GetTaxExclusivePrice(decimal taxInclusivePrice, string taxClass) {
            decimal taxRate = GetTaxRate(taxClass);
            return taxInclusivePrice.GetTaxExclusivePrice(taxRate);
        }

        /// <summary>
        /// A null price stays null, so an absent sale price remains absent after conversion.
        /// </summary>
        public decimal? GetTaxExclusivePrice(decimal? taxInclusivePrice, string taxClass)
            => taxInclusivePrice == null ? (decimal?)null : GetTaxExclusivePrice(taxInclusivePrice.Value, taxClass);

        /// <summary>
        /// The first tax whose Class equals the given class is used, and a missing class or a null
        /// tax list gives a rate of zero. Only the Taxes list is null-checked, so CloudSettings and
        /// SettingsWooCommerce must already be loaded.
        /// </summary>
        public decimal GetTaxRate(string taxClass) {
            IList<WpTax> taxes = _settings.CloudSettings.SettingsWooCommerce.Taxes;
            WpTax tax = taxes?.FirstOrDefault(t => t.Class == taxClass);
            return (tax == null) ? decimal.Zero : tax.Rate;
        }

        /// <summary>
        /// Unlike GetPriceAfterTax, this overload dereferences product without a null check.
        /// </summary>
        public decimal GetTaxInclusivePrice(decimal value, WpProduct product) {
            var taxClasss = product.TaxClass;
            return GetTaxInclusivePrice(value, taxClasss);
        }

        public decimal GetTaxInclusivePrice(decimal value, string taxClass) {
            decimal taxRate = GetTaxRate(taxClass);
            return value.GetTaxInclusivePrice(taxRate);
        }

        public decimal? GetTaxInclusivePrice(decimal? taxExclusivePrice, string taxClass)
            => taxExclusivePrice == null ? (decimal?)null : GetTaxInclusivePrice(taxExclusivePrice.Value, taxClass);

        public string GetTaxName(string taxClass) {
            IList<WpTax> taxes = _settings.CloudSettings.SettingsWooCommerce.Taxes;
            WpTax tax = taxes?.FirstOrDefault(t => t.Class == taxClass);
            // Returns null when no tax matches the class.
            return tax?.Name;
        }
        
        /// <summary>
        /// Removes the VAT from the regular price, sale price and its variations
        /// </summary>
        /// <param name="product">the product</param>
        public void ExcludeTax(WpProduct product) {
            //If they product prices are already not inclusive of tax, we're done.
            var storeMetaData = _settings.SiteMeta?.Store?.Meta;
            if (storeMetaData?.AreProductPricesInclusiveOfTax != true)
                return;

            if (product == null)
                return;

            // After the flag is set at the end of this method, this guard stops a second pass from
            // reducing prices again.
            if (product.IsTaxExclusionCalculated)
                return;

            var taxClasss = product.TaxClass;
            // Every nested price below, including bundle and composite fixed prices, uses the
            // parent product's tax class.
            product.RegularPrice = GetTaxExclusivePrice(product.RegularPrice, taxClasss);
            product.SalePrice = GetTaxExclusivePrice(product.SalePrice, taxClasss);

            if (product.Variations != null)
                foreach (var variation in product.Variations) {
                    variation.RegularPrice = GetTaxExclusivePrice(variation.RegularPrice, taxClasss);
                    variation.SalePrice = GetTaxExclusivePrice(variation.SalePrice, taxClasss);
                    variation.MinimumPrice = GetTaxExclusivePrice(variation.MinimumPrice, taxClasss);
                }

            if (product.BundleProductDetails?.BundleProducts != null)
                foreach (var bundleProduct in product.BundleProductDetails.BundleProducts) {
                    if (bundleProduct != null) {
                        bundleProduct.FixedPrice = GetTaxExclusivePrice(bundleProduct.FixedPrice, taxClasss);
                        // Each bundled product is converted with its own tax class and guarded by
                        // its own flag. A null nested product returns at the null check.
                        ExcludeTax(bundleProduct.Product);
                    }
                }

            if (product.CompositeProductDetails?.CompositeComponents != null)
                foreach (var compositeComponent in product.CompositeProductDetails.CompositeComponents) {
                    if (compositeComponent != null) {
                        compositeComponent.FixedPrice = GetTaxExclusivePrice(compositeComponent.FixedPrice, taxClasss);

                        if (compositeComponent?.Products != null) {
                            foreach (var member in compositeComponent.Products)
                                ExcludeTax(member);
                        }
                    }
                }

            if (product.PriceBooks != null) {
                foreach (var priceBook in product.PriceBooks) {
                    if (priceBook.TableRatePricings != null) {
                        foreach (var tableRatePricing in priceBook.TableRatePricings) {
                            // Table-rate unit and sale prices in every price book are converted
                            // too. Price books without table rates are ignored.
                            tableRatePricing.SaleUnitPrice = GetTaxExclusivePrice(tableRatePricing.SaleUnitPrice, taxClasss);
                            tableRatePricing.UnitPrice = GetTaxExclusivePrice(tableRatePricing.UnitPrice, taxClasss);
                        }
                    }
                }
            }

            // The flag is set only after all nested prices have been rewritten.
            product.IsTaxExclusionCalculated = true;
        }

        /// <summary>
        /// Removes the VAT from the regular price, sale price and its variations
        /// </summary>
        /// <param name="product">the product</param>
        /// <param name="selectedVariation">selected variation</param>
        /// <param name="tradeAgreementPrice">the trade agreement price</param>
        public void ExcludeTax(WpProduct product, WpVariation selectedVariation = null, WpTradeAgreementPrice tradeAgreementPrice = null) {
            //If they product prices are already not inclusive of tax, we're done.
            var storeMetaData = _settings.SiteMeta?.Store?.Meta;
            if (storeMetaData?.AreProductPricesInclusiveOfTax != true)
                return;

            if (product == null)
                return;

            // This prevents double calculation as it relies on
            // tradeAgreementPrices which aren't exclusive of tax
            if (product.IsTaxExclusionCalculated && tradeAgreementPrice == null)
                return;

            // Both objects are already converted, so there is nothing to do.
            if (product.IsTaxExclusionCalculated && tradeAgreementPrice != null && tradeAgreementPrice.IsTaxExclusionCalculated)
                return;

            // This check comes after the flag checks. Nothing changes unless both a trade
            // agreement price and a selected variation are given, so converting a plain product
            // needs the single-argument overload.
            if (tradeAgreementPrice == null || selectedVariation == null)
                return;

            var taxClasss = product.TaxClass;
            // The trade agreement price uses the product's tax class.
            tradeAgreementPrice.UnitPrice = GetTaxExclusivePrice(tradeAgreementPrice.UnitPrice, taxClasss);
            tradeAgreementPrice.SaleUnitPrice = GetTaxExclusivePrice(tradeAgreementPrice.SaleUnitPrice, taxClasss);

            // This resolves to the single-argument overload, because it omits no optional
            // parameters. That overload returns at once when the product is already flagged.
            // Example: a flagged product with an unflagged trade price passes the checks above,
            // only the trade price is converted here, and then both are flagged.
            ExcludeTax(product);
            product.IsTaxExclusionCalculated = true;
            if (tradeAgreementPrice != null)
                tradeAgreementPrice.IsTaxExclusionCalculated = true;
        }

        /// <summary>
        /// Removes the VAT from the regular price, sale price and its variations on all tradeAgreementPrices
        /// </summary>
        /// <param name="product">the product</param>
        /// <param name="selectedVariation">selected variation</param>
        /// <param name="tradeAgreementPrices">the trade agreement prices</param>
        public void ExcludeTax(WpProduct product, WpVariation selectedVariation = null, IList<WpTradeAgreementPrice> tradeAgreementPrices = null) {
            // A null or empty list leaves the product untouched, even when its own prices still
            // include tax.
            if (tradeAgreementPrices.IsNullOrEmpty())
                return;

            // The first call converts the product together with its trade price. Later calls find
            // the product flagged and convert only their own trade price.
            foreach (var tradeAgreementPrice in tradeAgreementPrices) {
                ExcludeTax(product, selectedVariation, tradeAgreementPrice);
            }
        }

       
    }
}
