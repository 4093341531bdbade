/*
 * Discount level read from JSON: id, level, name, the is_foc flag, whether percentage and unit
 * discounts are allowed, and whether it is editable.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class LineItemDiscountModel
    {
        #region Properties
        [JsonProperty("id")]
        public int Id { get; set; }
        
        [JsonProperty("level")]
        public int Level { get; set; }
        
        [JsonProperty("name")]
        public string Name { get; set; }
        
        [JsonProperty("is_foc")]
        public bool IsFoc { get; set; }
        
        [JsonProperty("allow_percentage_discount")]
        public bool AllowPercentageDiscount { get; set; }
        
        [JsonProperty("allow_unit_discount")]
        public bool AllowUnitDiscount { get; set; }
        
        /// <summary>
        /// The JSON key is editable, while the property is IsEditable.
        /// </summary>
        [JsonProperty("editable")]
        public bool IsEditable { get; set; }
        #endregion
    }
}
