/*
 * Cart line for minimum stock holding that reuses the sales return cart item. It passes an empty
 * string, the "MinimumStockHoldingCartName" key and SalesReturnValidationMode.None to the base. It
 * then switches off prices, item remarks, line remarks and batch selection.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class MinimumStockHoldingCartItemViewModel : SalesReturnCartItemViewModel
    {
        private const bool MinimumStockHoldingFlag = false;
        public MinimumStockHoldingCartItemViewModel(
            CartViewModel parent, 
            WpUser selectedUser, 
            WpProduct product, 
            CartLineItem cartItem,
            int branchId, 
            IProductIntegrityService productIntegrity,
            ICartService cart, 
            ILineItemPriceExecutor lineItemPriceExecutor,
            ISettingsService settings, 
            IRewardService reward, 
            ITaxService tax, 
            ILineItemDiscountService lineDiscountService, 
            WpUser loginUser
        ) : base(parent, selectedUser, product, cartItem, string.Empty, branchId, "MinimumStockHoldingCartName", SalesReturnValidationMode.None, productIntegrity, cart, lineItemPriceExecutor, settings, reward, tax, lineDiscountService, loginUser)
        {
        }

        /// <summary>
        /// MinimumStockHoldingFlag is the constant false, so this is always false whatever
        /// IsDirectB2C holds.
        /// </summary>
        public override bool CanViewPrice => !IsDirectB2C && MinimumStockHoldingFlag;
        public override bool IsItemRemarkVisible => false;
        public override bool CanSelectBatches => false;
        public override bool CanAddLineItemRemark => false;
    }
}
