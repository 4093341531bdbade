/*
 * Declares line item discount pricing over two forms of discount: the Discount model and
 * LineItemDiscountItemViewModel for display. It converts between the two forms, computes a
 * discounted unit price or total from either form, and annotates a line item's price from custom
 * discounts. Tax inclusion and the tax rate are passed into most calls, so each price is worked
 * out for a given tax display mode.
 */
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
namespace Alvevo.Arclight.Base.Core.Services
{
	public interface ILineItemDiscountService
	{
		/// <summary>
		/// Converts toward the model form; ConvertDiscountsToItemViewModels goes back the other
		/// way.
		/// </summary>
		IList<Discount> ConvertItemViewModelsToDiscounts(IList<LineItemDiscountItemViewModel> items, bool shouldDisplayPriceInclusiveOfTax, decimal taxRate);
		/// <summary>
		/// Overload on item view models; the next overload takes Discount models and also a
		/// currency symbol.
		/// </summary>
		decimal GetDiscountedNewPrice(IList<LineItemDiscountItemViewModel> discountItems, decimal orginalUnitPrice, WpProduct product, bool shouldDisplayPriceInclusiveOfTax, decimal taxRate);
		decimal GetDiscountedNewPrice(IList<Discount> discounts, decimal orginalUnitPrice, WpProduct product, bool shouldDisplayPriceInclusiveOfTax, decimal taxRate, string currencySymbol);
		/// <summary>
		/// Defaults: quantity 1, returnUnitPrice true and isZeroQuantityAllowed false, so a bare
		/// call asks for a unit price at quantity one.
		/// </summary>
		decimal GetCustomDiscountedNewPrice(IList<Discount> discountItems, decimal orginalUnitPrice, WpProduct product, bool shouldDisplayPriceInclusiveOfTax, decimal taxRate, decimal quantity = 1m, bool returnUnitPrice = true, bool isZeroQuantityAllowed = false);
		decimal GetCustomDiscountedNewPrice(IList<LineItemDiscountItemViewModel> discountItems, decimal orginalUnitPrice, WpProduct product, bool shouldDisplayPriceInclusiveOfTax, decimal taxRate, decimal quantity = 1m, bool returnUnitPrice = true, bool isZeroQuantityAllowed = false);
		/// <summary>
		/// Same defaults as the other two custom overloads, with an added currency symbol before
		/// them.
		/// </summary>
		decimal GetCustomDiscountedNewPrice(IList<Discount> discounts, decimal orginalUnitPrice, WpProduct product, bool shouldDisplayPriceInclusiveOfTax, decimal taxRate, string currencySymbol, decimal quantity = 1m, bool returnUnitPrice = true, bool isZeroQuantityAllowed = false);
		/// <summary>
		/// Needs the original unit price and currency symbol in addition to the tax settings.
		/// </summary>
		IList<LineItemDiscountItemViewModel> ConvertDiscountsToItemViewModels(IList<Discount> discounts, decimal orginalUnitPrice, bool shouldDisplayPriceInclusiveOfTax, decimal taxRate, string currencySymbol);
		/// <summary>
		/// Here quantity defaults to 0, not 1 as in the custom overloads; coupon discounts are
		/// excluded by default, taxRate defaults to 0 and currencySymbol to null.
		/// </summary>
		decimal GetProductUnitPriceAfterDiscount(decimal productPrice, IList<Discount> discounts, WpProduct product, bool shouldDisplayPriceInclusiveOfTax = false, decimal taxRate = 0m, string currencySymbol = null, bool isCouponDiscountExcluded = true, decimal quantity = 0m);
		/// <summary>
		/// Takes and returns a LineItemDiscountItemViewModel; isReadOnly has no default,
		/// isFocDiscountArrayExist defaults to false.
		/// </summary>
		LineItemDiscountItemViewModel GetLineItemDiscountItemWithPriceRule(LineItemDiscountItemViewModel lineItemDiscountItem, IList<Discount> discounts, decimal originalUnitPrice, WpProduct product, bool shouldDisplayPriceInclusiveOfTax, decimal taxRate, bool isReadOnly, bool isFocDiscountArrayExist = false);
		/// <summary>
		/// Takes the discounts as they stood before the update, next to the line item view model.
		/// </summary>
		void AnnotatePriceBasedOnCustomDiscount(ILineItemViewModel lineItemViewModel, IList<Discount> discountsBeforeUpdated);
		/// <summary>
		/// Answers only with a bool and takes nothing but the line item view model.
		/// </summary>
		bool IsPriceEditedUpdatableBasedOnCustomDiscount(ILineItemViewModel lineItemViewModel);
	}
}
