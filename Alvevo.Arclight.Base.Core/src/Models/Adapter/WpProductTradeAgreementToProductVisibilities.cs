/*
 * Flattens a trade agreement of type visibility into visibility entries, one for each user of each
 * rule. Each entry joins the rule's product key (product, variation or tag group id) with the
 * user's key (user id or price tag). It also carries the user's and the product's active flags and
 * the agreement's priority. Rules without users add nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement;
using Alvevo.Arclight.Base.Core.Utils;

namespace Alvevo.Arclight.Base.Core.Models.Adapter
{
    public class WpProductTradeAgreementToProductVisibilities : IAdapter<WpProductTradeAgreement, IList<WpProductVisibility>>
    {
        /// <summary>
        /// Key type values compared with both rule.Product.KeyType and user.KeyType; the variation
        /// key comes from WpRuleDetail instead.
        /// </summary>
        public const string IdKey = "id";
        public const string TagKey = "tag";
        public const string GroupTagIdKey = "tag_id";
        public IList<WpProductVisibility> ConvertTo(WpProductTradeAgreement newProductVisibility)
        {
            // Only agreements of type "visibility" with non-null Rules are converted; anything
            // else returns null.
            if (newProductVisibility == null || newProductVisibility.Rules == null || newProductVisibility.Type != "visibility")
            {
                return null;
            }

            // Stays empty rather than null when no rule has users; for example, rules with three
            // users and with zero users yield three entries, all three sharing the first rule's
            // product and default visibility.
            var listProductVisibility = new List<WpProductVisibility>();
            foreach (var rule in newProductVisibility.Rules)
            {
                if (!rule.Users.IsNullOrEmpty())
                {
                    foreach (var user in rule.Users)
                    {
                        // A user entry counts as a sales rep when any of its roles is
                        // "sales_rep_role".
                        var isRole = user.Roles != null && user.Roles.Any(role => role == "sales_rep_role");
                        // IsVisible follows the user's active flag and DefaultVisibility the
                        // product's; a missing Value counts as active.
                        WpProductVisibility productVisibility = new WpProductVisibility
                        {
                            IsVisible = user.Value?.IsActive ?? true,
                            DefaultVisibility = rule.Product.Value?.IsActive ?? true,
                            IsRepRole = isRole
                        };

                        if (rule.Product.KeyType == IdKey || rule.Product.KeyType == WpRuleDetail.VariationIdKey)
                        {
                            // Int32.Parse throws on a non-numeric or out-of-range key, which ends
                            // the whole conversion with no partial list returned.
                            productVisibility.ProductId = Int32.Parse(rule.Product.Key);
                        }
                        else if (rule.Product.KeyType == GroupTagIdKey)
                        {
                            productVisibility.GroupTagId = Int32.Parse(rule.Product.Key);
                        }

                        // Requires the product key type to be "id", "variation_id" or "tag_id"; any
                        // other type leaves both null and .Value throws.
                        productVisibility.Id = productVisibility.ProductId ?? productVisibility.GroupTagId.Value;

                        // A user key type other than id or tag leaves both UserId and PriceTag
                        // unset.
                        if (user.KeyType == IdKey)
                        {
                            productVisibility.UserId = Int32.Parse(user.Key);
                        }
                        else if (user.KeyType == TagKey)
                        {
                            productVisibility.PriceTag = user.Key;
                        }

                        // Unlike personalized products, the fallback priority here is 1.
                        productVisibility.Priority = newProductVisibility.Priority.ParseOrDefault(1);

                        listProductVisibility.Add(productVisibility);
                    }
                }
            }

            return listProductVisibility;
        }

        public WpProductTradeAgreement ConvertTo(IList<WpProductVisibility> obj)
        {
            throw new NotImplementedException();
        }
    }
}
