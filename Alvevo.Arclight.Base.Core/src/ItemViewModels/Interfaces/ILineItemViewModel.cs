/*
 * Contract for a priced order line: product and selected variation, quantity, regular, unit and
 * base prices, discounts, tax, status, and the flags and models that track price and
 * purchase-limit approval. Product, variation, quantity, currency symbol, discount percentage and
 * edit mode are read-only; the rest are settable.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces {
    public interface ILineItemViewModel {
        string CurrencySymbol { get; }

        IList<Discount> Discounts { get; set; }
        bool IsPriceEdited { get; set; }
        bool IsPriceChangedDisabled { get; set; }
        WpProduct Product { get; }
        decimal ProductRegularPrice { get; set; }
        decimal ProductUnitPrice { get; set; }
        decimal ProductBaseUnitPrice { get; set; }
        /// <summary>
        /// Read-only here, unlike the settable Quantity in the cart item contract.
        /// </summary>
        decimal Quantity { get; }
        decimal ProductDiscountPercentage { get; }
        /// <summary>
        /// Nullable, so null can stand for no composite discount.
        /// </summary>
        decimal? CompositeDiscountPercentage { get; set; }
        WpVariation SelectedVariation { get; }
        LineItemStatus Status { get; set; }
        string TaxClass { get; set; }
        decimal TaxRate { get; set; }
        bool IsPartOfMixedSkuGroup { get; set; }
        bool IsPriceApprovalNeeded { get; set; }
        bool IsPurchaseLimitApprovalNeeded { get; set; }
        bool IsEditMode { get; }
        TradeAgreementValidationModel TradeAgreementValidationModel { get; set; }
        PriceApprovalType PriceApprovalType { get; set; }
        PriceApprovalStatusModel PriceApprovalStatus { get; set; }
        string BatchNumber { get; set; }
        string Remark { get; set; }
        string SerialNumber { get; set; }
    }
}
