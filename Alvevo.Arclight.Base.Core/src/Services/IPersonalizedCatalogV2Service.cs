/*
 * Declares a single price update driven by a TradeAgreementDependentVariableModel instead of a
 * product and user. The trade agreement list and the agreement item list are optional and default
 * to null.
 */
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface IPersonalizedCatalogV2Service
    {
        void UpdateProductPrice(Models.Alvevo.Supplier supplier, TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, IList<ProductTradeAgreement> allProductTradeAgreements = null, IList<WpProductTradeAgreementItem> allProductTradeAgreementItems = null);
    }
}
