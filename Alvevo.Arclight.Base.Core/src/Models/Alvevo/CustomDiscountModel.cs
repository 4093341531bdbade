/*
 * Custom discount settings mapped to snake_case JSON keys, plus two computed flags that are
 * excluded from JSON. IsPriceEditedUpdatableBasedOnCustomDiscount combines the
 * IsPriceEditedUpdatable setting with a check that all three apply-to ids point at one line item
 * discount that is not editable.
 */
using Alvevo.Arclight.Base.Core.Utils;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class CustomDiscountModel
    {
        [JsonProperty("enabled")]
        public bool IsEnabled { get; set; }

        [JsonProperty("line_item_discounts")]
        public IList<LineItemDiscountModel> LineItemDiscounts { get; set; }

        [JsonProperty("apply_single_absolute_discount_to_line_item_discount_id")]
        public int? ApplySingleAbsoluteDiscountToLineItemDiscountId { get; set; }

        [JsonProperty("apply_single_percentage_discount_to_line_item_discount_id")]
        public int? ApplySinglePercentageDiscountToLineItemDiscountId { get; set; }

        [JsonProperty("apply_multiple_discount_to_line_item_discount_id")]
        public int? ApplyMultipleDiscountToLineItemDiscountId { get; set; }

        [JsonProperty("unit_price_editable")]
        public bool UnitPriceEditable { get; set; }

        [JsonProperty("is_price_edited_updatable")]
        public bool IsPriceEditedUpdatable { get; set; }

        /// <summary>
        /// False when the model is disabled or when LineItemDiscounts is null or empty.
        /// </summary>
        [JsonIgnore]
        public bool IsCustomDiscountEnabled => IsEnabled && !LineItemDiscounts.IsNullOrEmpty();

        [JsonIgnore]
        public bool IsPriceEditedUpdatableBasedOnCustomDiscount => GetIsPriceEditedUpdatableBasedOnCustomDiscount() && IsPriceEditedUpdatable;

        /// <summary>
        /// All three apply-to ids must be present and equal, and the first discount with that id
        /// must exist and not be editable. Ids 7, 7, 7 with discount 7 not editable give true,
        /// while 7, 7, 8 or a missing discount 7 give false.
        /// </summary>
        private bool GetIsPriceEditedUpdatableBasedOnCustomDiscount()
        {
            var isEditable = IsCustomDiscountEnabled;

            // Guilty unless proven innocent...
            if (!IsCustomDiscountEnabled)
                return false;

            var applyMultipleDiscountToLineItemDiscountId = ApplyMultipleDiscountToLineItemDiscountId;
            var applySingleAbsoluteDiscountToLineItemDiscountId = ApplySingleAbsoluteDiscountToLineItemDiscountId;
            var applySinglePercentageDiscountToLineItemDiscountId = ApplySinglePercentageDiscountToLineItemDiscountId;

            if (!applyMultipleDiscountToLineItemDiscountId.HasValue
                || !applySingleAbsoluteDiscountToLineItemDiscountId.HasValue
                || !applySinglePercentageDiscountToLineItemDiscountId.HasValue)
            {
                return false;
            }

            if (applyMultipleDiscountToLineItemDiscountId != applySingleAbsoluteDiscountToLineItemDiscountId)
            {
                return false;
            }

            if (applySingleAbsoluteDiscountToLineItemDiscountId != applySinglePercentageDiscountToLineItemDiscountId)
            {
                return false;
            }

            var directedDiscountId = applyMultipleDiscountToLineItemDiscountId.Value;
            // If several discounts share the id, only the first one decides the result.
            var directedDiscount = LineItemDiscounts.FirstOrDefault(i => i.Id == directedDiscountId);

            if (directedDiscount == null)
                return false;

            return !directedDiscount.IsEditable;
        }
    }
}
