using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.Enums
{
    /// <summary>
    /// Category ids of the catalog pages that are not store categories: the top level (All) and
    /// the generated Must Sell and Frequently Purchased lists.
    /// </summary>
    public enum SpecialCategoryEnum
    {
        All = WpCategory.TopMostCategoryId,
        MustSell = WpCategory.MustSellCategoryId,
        FrequentlyPurchased = WpCategory.FrequentlyPurchasedCategoryId
    }
}
