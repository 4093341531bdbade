/*
 * Carries a product, its cart line, edited details, trade agreement rules and two modes into an
 * item details screen.
 */
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Enums;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class ItemDetailsParameter
    {
        /// <summary>
        /// Defaults to "MainCart" unless the caller names another cart.
        /// </summary>
        public string CartName { get; set; } = "MainCart";

        public WpProduct Product { get; set; }
        public CartLineItem CartLineItem { get; set; }
        public EditedProductItemDetails EditedProductItemDetails { get; set; }
        public TradeAgreementValidationModel TradeAgreementValidationModel { get; set; }
        public Mode Mode { get; set; }
        /// <summary>
        /// A second Mode value, set separately from Mode by the caller.
        /// </summary>
        public Mode SalesReturnMode { get; set; }
    }
}
