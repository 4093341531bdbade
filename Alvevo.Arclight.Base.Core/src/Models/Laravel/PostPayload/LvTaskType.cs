/*
 * Holds the task type identifiers as const strings, so their values are compiled into every caller
 * that uses them.
 */
namespace Alvevo.Arclight.Base.Core.Models.Laravel.PostPayload;

public static class LvTaskType
{
    public const string PlanogramType = "planogram";
    public const string PromoComplianceType = "promo_compliance";
    public const string PriceCheckType = "price_check";
    /// <summary>
    /// The constant's name leaves out the advanced suffix that its value carries.
    /// </summary>
    public const string ShareOfShelfType = "share_of_shelf_advanced";
    public const string StockCountAdvancedType = "stock_count_advanced";
    public const string QuestionType = "question";
}
