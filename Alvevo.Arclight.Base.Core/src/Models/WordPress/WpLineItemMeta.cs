/*
 * Holds one key/label/value entry of a line item's meta list, with constructors that derive the
 * lookup key from the label. GetMetaKeyFromLabel is also what WpLineItem uses to build its lookup
 * keys, so stored and searched keys follow the same lowercasing and "pa_" rule. The multi-value
 * constructor joins its values with commas.
 */
using Humanizer;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpLineItemMeta
    {
        public const string ProductAttributePrefix = "pa_";

        public WpLineItemMeta()
        {

        }

        public WpLineItemMeta(string label, string value, bool isProductAttribute = false)
        {
            Key = GetMetaKeyFromLabel(label, isProductAttribute);
            Label = label;
            Value = value;
        }
        
        /// <summary>
        /// Joins the values with "," into one string; WpLineItem.GetSerialNumbers splits on the
        /// same comma.
        /// </summary>
        public WpLineItemMeta(string label, IEnumerable<string> values, bool isProductAttribute = false)
        {
            Key = GetMetaKeyFromLabel(label, isProductAttribute);
            Label = label;
            Value = string.Join(",", values);
        }


        [JsonProperty("key")]
        public string Key { get; set; }
        [JsonProperty("label")]
        public string Label { get; set; }
        [JsonProperty("value")]
        public string Value { get; set; }

        /// <summary>
        /// A null label gives an empty string. Otherwise the label is lowercased, and for product
        /// attributes "pa_" is added when missing, e.g. "Size" gives "pa_size" and "pa_Color" gives
        /// "pa_color".
        /// </summary>
        public static string GetMetaKeyFromLabel(string label, bool isProductAttribute)
        {
            if (label == null)
            {
                return string.Empty;
            }
            if (isProductAttribute)
            {
                if (!label.StartsWith(ProductAttributePrefix))
                {
                    return ProductAttributePrefix + label.ToLower();
                }
                return label.ToLower();
            }
            return label.ToLower();
        }
    }
}
