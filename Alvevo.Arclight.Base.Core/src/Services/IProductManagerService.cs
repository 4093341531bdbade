/*
 * Declares conversions of a line item view model into a CartLineItem for plain, bundle and
 * composite products. Each conversion takes a selected customer and a discount list, and the tax
 * service is passed on every call.
 */
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Enums;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface IProductManagerService
    {
        /// <summary>
        /// Only the bundle conversion also receives an IProductIntegrityService.
        /// </summary>
        CartLineItem ToBundleCartItem(IProductIntegrityService productIntegrity, ITaxService taxService, ILineItemViewModel item, WpUser selectedCustomer, bool isSalesReturn, IList<Discount> discounts);

        /// <summary>
        /// The composite conversion also takes the component item view models plus a stock count
        /// quantity and a selected attribute option.
        /// </summary>
        CartLineItem ToCompositeCartItem(ITaxService taxService, ILineItemViewModel item, WpUser selectedCustomer, IList<CompositeComponentItemViewModel> compositeComponentItems, bool isSalesReturn, decimal stockCountQuantity, string stockCountSelectedVisibleAttributeOption, IList<Discount> discounts);

        /// <summary>
        /// Unlike the other two conversions, the sales return setting comes as a Mode value instead
        /// of a bool. This one also takes the visible attribute, the selected option and a decimal
        /// redeemPoints.
        /// </summary>
        CartLineItem ToCartItem(ITaxService taxService,
                                ILineItemViewModel item,
                                WpUser selectedCustomer,
                                WpProductAttribute visibleAttribute, string selectedVisibleAttributeOption,
                                IList<Discount> discounts, decimal redeemPoints, Mode salesReturnMode);
    }
}
