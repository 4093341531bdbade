/*
 * Trade agreement tied to a product or product group, cached in a LiteDB collection keyed by Id.
 * Items holds its personalized product rules, and ProductTradeAgreementItems holds its product
 * entries.
 */
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement;
using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.Models.Database;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    [LiteDbCollectionName("pta")]
    public class ProductTradeAgreement : ILiteObject
    {
        /// <summary>
        /// BsonId(false) means Id is not auto-assigned, so the caller must set it before saving.
        /// </summary>
        [LiteDB.BsonId(false)]
        public int Id { get; set; }

        public int TradeAgreementId { get; set; }

        public string Type { get; set; }

        public IList<PersonalizedProduct> Items { get; set; }

        public int ProductId { get; set; }

        public string ProductGroup { get; set; }

        /// <summary>
        /// Same definition as wp_woo_priority_trade_agreements
        /// </summary>
        public bool IsApplicableToAllProducts { get; set; }

        public IList<WpProductTradeAgreementItem> ProductTradeAgreementItems { get; set; }

        public object LiteDbId => Id;

        public LiteIndex[] GetIndexes()
        {
            return null;
        }
    }
}
