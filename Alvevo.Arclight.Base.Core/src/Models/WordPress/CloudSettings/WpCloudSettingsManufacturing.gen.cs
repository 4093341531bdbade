/*
 * Carries manufacturing settings from JSON: an enable flag that stays false when its key is
 * absent, and stock-out branch IDs kept untyped as object.
 */
using System;
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings {
    public class WpCloudSettingsManufacturing
    {

        [JsonProperty("enable_manufacturing")]
        public bool EnableManufacturing { get; set; }

        [JsonProperty("manufacturing_stock_out_area_branch_ids")]
        public Object ManufacturingStockOutAreaBranchIds { get; set; }
    }

}
