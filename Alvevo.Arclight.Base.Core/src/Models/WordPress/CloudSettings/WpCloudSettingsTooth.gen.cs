/*
 * Holds two settings read from JSON: a clinic flag that is false when its key is missing, and an
 * untyped initial product category ID.
 */
using System;
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings {
    public class WpCloudSettingsTooth
    {

        [JsonProperty("is_clinic")]
        public bool IsClinic { get; set; }

        [JsonProperty("initial_product_category_id")]
        public Object InitialProductCategoryId { get; set; }
    }

}
