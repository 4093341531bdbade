/*
 * Turns one trade agreement into personalized product records, one for each user entry of each
 * rule that has users. The agreement's type decides which flags and values each record carries.
 * The rule's product key sets a product id or a group tag id, and the user key sets a user id or a
 * price tag. Pricing agreements also stamp the agreement's dates, targets and priority onto each
 * active user's prices. A null agreement or an unsupported type gives null rather than an empty
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement;
using Alvevo.Arclight.Base.Core.Utils;

namespace Alvevo.Arclight.Base.Core.Models.Adapter
{
    public class WpProductTradeAgreementToPersonalizedProducts : IAdapter<WpProductTradeAgreement, IEnumerable<PersonalizedProduct>>
    {
        public IEnumerable<PersonalizedProduct> ConvertTo(WpProductTradeAgreement productTradeAgreement)
        {
            // Only types listed in ConversionToPersonalizedProductsSupportedTypes pass. Callers
            // get null here, and an empty list when no rule has users.
            if (productTradeAgreement == null || !WpProductTradeAgreement.ConversionToPersonalizedProductsSupportedTypes.Contains(productTradeAgreement.Type))
            {
                return null;
            }

            var itemType = productTradeAgreement.Type;
            var personalizedProducts = new List<PersonalizedProduct>();
            productTradeAgreement.Rules.ForEach(rule =>
            {
                if (rule.Users != null)
                {
                    rule.Users.ForEach(user =>
                    {
                        // These locals are reset for each user, so the price stamping below uses
                        // only this user's and this rule's targets.
                        int? userId = null;
                        string priceTag = string.Empty;
                        int? productId = null;
                        int? groupTagId = null;
                        PersonalizedProduct product = new PersonalizedProduct
                        {
                            IsMustSell = itemType == "must_sell" && (user.Value?.IsActive ?? false),
                            IsMixedGroup = itemType == "pricing" && (rule.Product.Value?.IsMixedGroup ?? false),
                            IsPurchaseLimit = itemType == "purchase_limit" && (user.Value?.IsActive ?? false),
                            IsMinimumStockHolding = itemType == "minimum_stock_holding",
                            Documents = itemType == "documents" ? user.Value?.Documents : null,
                            StartDate = productTradeAgreement.StartsAt,
                            EndDate = productTradeAgreement.EndsAt
                        };

                        // Both "id" and "variation_id" fill ProductId, and ParseOrDefault is given
                        // 0 as its default for the key.
                        if (rule.Product.KeyType == "id" || rule.Product.KeyType == "variation_id")
                        {
                            productId = rule.Product.Key.ParseOrDefault(0);
                            product.ProductId = productId.GetValueOrDefault();
                        }

                        if (rule.Product.KeyType == "tag_id")
                        {
                            groupTagId = rule.Product.Key.ParseOrDefault(0);
                            product.GroupTagId = groupTagId.GetValueOrDefault();
                        }

                        if (rule.Product.Value != null)
                        {
                            product.IntervalUnit = rule.Product.Value.IntervalUnit;
                            product.IntervalValue = rule.Product.Value.IntervalValue.ParseOrDefault(0);
                            // IsPurchaseLimit is true only when user.Value is non-null and active,
                            // so user.Value is known to be non-null here.
                            if (product.IsPurchaseLimit) {
                                product.PurchaseLimitValueMode = user.Value.ValueMode;
                                product.PurchaseLimitValue = user.Value.Value.ParseOrDefault(0);
                            }

                            product.TradeAgreementSubruleId = rule.Product.Value.TradeAgreementSubruleId;
                        }

                        if (product.IsMinimumStockHolding) {
                            product.MinimumStockHoldingValue = user.Value.Value.ParseOrDefault(0);                        
                        }

                        if (user.KeyType == "id")
                        {
                            // Int32.Parse throws FormatException for a non-numeric user key whose
                            // key type is "id", and that ends the whole conversion.
                            userId = Int32.Parse(user.Key);
                            product.UserId = userId;
                        }
                        else if (user.KeyType == "tag")
                        {
                            priceTag = user.Key;
                            product.PriceTag = priceTag;
                        }

                        // Example: user key "42", priority "5" and product id 17 give "42_517".
                        // With neither a product id nor a group tag id, the suffix uses 0 and
                        // gives "42_50".
                        product.Id = $"{user.Key}_{productTradeAgreement.Priority}{(productId ?? groupTagId.GetValueOrDefault())}";
                        // 999 is passed as ParseOrDefault's default for the priority text.
                        product.Priority = productTradeAgreement.Priority.ParseOrDefault(999);

                        if (itemType == "pricing")
                        {
                            // Inactive or valueless users still produce a record, only without
                            // trade agreement prices. An active user with no prices leaves
                            // TradeAgreementPrices unassigned.
                            if (user.Value?.IsActive ?? false)
                            {
                                var productTradeAgreementPricings = new List<WpTradeAgreementPrice>();
                                if (!user.Value.Prices.IsNullOrEmpty())
                                {
                                    // Each price is stamped with the agreement's dates and
                                    // priority and with this record's user, price tag, product,
                                    // group tag and mixed-group values.
                                    user.Value.Prices.ForEach(price => {
                                        price.StartDate = productTradeAgreement.StartsAt;
                                        price.EndDate = productTradeAgreement.EndsAt;
                                        price.UserId = userId;
                                        price.PriceTag = priceTag;
                                        price.ProductId = productId;
                                        price.GroupTagId = groupTagId;
                                        price.IsMixedGroup = rule.Product.Value?.IsMixedGroup ?? false;
                                        price.Priority = productTradeAgreement.Priority.ParseOrDefault(999);
                                    productTradeAgreementPricings.Add(price);
                                    });

                                    product.TradeAgreementPrices = productTradeAgreementPricings;
                                }
                            }
                        }

                        personalizedProducts.Add(product);
                    });
                }
            });

            return personalizedProducts;
        }

        public WpProductTradeAgreement ConvertTo(IEnumerable<PersonalizedProduct> obj)
        {
            throw new NotImplementedException();
        }
    }
}
