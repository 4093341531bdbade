/*
 * Holds one fee or shipping line of an order in its JSON form, and builds one from either of two
 * kinds of site shipping-method settings. The fee-method overload copies the method's id twice:
 * once parsed into Id, once as raw text in MethodRateId. GetShippingMethodId later reads the
 * number after the last colon of that text. The other-method overload leaves both of those unset
 * and fixes MinimumOrder at zero. Both overloads return null for null input, and a missing cost or
 * minimum amount becomes zero.
 */
using System;
using Alvevo.Arclight.Base.Core.Models.WordPress.SiteMeta;
using Alvevo.Arclight.Base.Core.Utils;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpOrderFeeLine
    {
        [JsonProperty("id")]
        public int? Id { get; set; }

        [JsonProperty("method_id")]
        public string MethodId { get; set; }

        [JsonProperty("method_rate_id")]
        public string MethodRateId { get; set; }

        [JsonProperty("method_title")]
        public string MethodTitle { get; set; }

        [JsonProperty("total")]
        public decimal Total { get; set; }

        [JsonProperty("total_tax")]
        public decimal TotalTax { get; set; }
        
        [JsonProperty("shipping_method_id")]
        public int ShippingMethodId { get; set; }
        
        /// <summary>
        /// Excluded from JSON and set only by the factories; the other-method overload always uses
        /// zero.
        /// </summary>
        [JsonIgnore]
        public decimal MinimumOrder { get; set; }
        
        /// <summary>
        /// MethodRateId keeps the unparsed id so the rate suffix stays readable by
        /// GetShippingMethodId.
        /// </summary>
        public static WpOrderFeeLine FromShippingLine(WpSmFeeMethod shippingMethod)
        {
            if (shippingMethod != null)
            {
                return new WpOrderFeeLine()
                {
                    Id = NullableIntUtil.ParseOrDefault(shippingMethod.Id),
                    MethodId = shippingMethod.MethodId,
                    MethodTitle = shippingMethod.Title,
                    Total = shippingMethod.Cost.GetValueOrDefault(),
                    MinimumOrder = shippingMethod.MinAmount.GetValueOrDefault(),
                    MethodRateId = shippingMethod.Id
                };
            }

            return null;
        }

        public static WpOrderFeeLine FromShippingLine(WpSmOtherShippingMethod shippingMethod)
        {
            if (shippingMethod == null)
            {
                return null;
            }

            return new WpOrderFeeLine()
            {
                MethodId = shippingMethod.MethodId,
                MethodTitle = shippingMethod.Title,
                Total = shippingMethod.Cost.GetValueOrDefault(),
                MinimumOrder = decimal.Zero
            };
        }

        /// <summary>
        /// Returns 0 when the line is null, has no colon, or its last part is not an integer. For
        /// example, "flat_rate:3" splits into "flat_rate" and "3", giving 3, while "rate:" gives 0
        /// because its only part is "rate".
        /// </summary>
        internal static int GetShippingMethodId(WpOrderFeeLine inserted)
        {
            var ret = 0;
            var rateId = inserted?.MethodRateId ?? "";
            
            if (!rateId.Contains(":"))
            {
                return ret;
            }

            var values = rateId.Split(":", StringSplitOptions.RemoveEmptyEntries);
            var count = values.Length;

            // A text of only colons, such as ":", passes the Contains check but splits to an empty
            // array, so this guard keeps the index below from going to -1.
            if (count <= 0)
            {
                return ret;
            }
            
            // On a failed parse TryParse writes 0 into ret, so the result falls back to 0.
            int.TryParse(values[count - 1], out ret);

            return ret;
        }
    }
}
