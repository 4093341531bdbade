using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    /// <summary>
    /// Any dependent variables needed to get latest price and other values required for Trade Agreeements
    /// </summary>
    public class TradeAgreementDependentVariableModel
    {
        /// <summary>
        /// Inputs a trade-agreement price lookup needs for one product or variation and quantity.
        /// </summary>
        public WpProduct Product { get; set; }
        public WpVariation Variation { get; set; }
        public WpUser User { get; set; }
        public decimal Quantity { get; set; }
        public IncotermModel SelectedDocumentIncoterm { get; set; }
        public IncotermModel SelectedLineItemIncoterm { get; set; }
        public string SpecificProductGroup { get; set; }
        /// <summary>
        /// When set, the lookup is aimed at one agreement item instead of searching.
        /// </summary>
        public int? SpecificProductTradeAgreementItemId { get; set; }
        public WpProductTradeAgreementItem SpecificProductTradeAgreementItem { get; set; }

        /// <summary>
        /// Use this if the CartItem UOM is already sure to be a Trade Agreement UOM, or the code does not require comparing with the Base UOM
        /// </summary>
        public bool IsNonBaseUomHandled { get; set; }
        public bool IsCrossLineItemTradeAgreementPrioritized { get; set; }
    }
}
