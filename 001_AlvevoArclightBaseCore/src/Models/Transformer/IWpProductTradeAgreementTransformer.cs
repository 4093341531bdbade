using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement;

namespace Alvevo.Arclight.Base.Core.Models.Transformer;

/// <summary>
/// Builds the item list for one trade agreement from the agreement and its items.
/// </summary>
public interface IWpProductTradeAgreementTransformer
{
    IList<WpProductTradeAgreementItem> ToProductTradeAgreementItemList(WpProductTradeAgreement productTradeAgreement, IList<WpProductTradeAgreementItem> productTradeAgreementItems);
}
