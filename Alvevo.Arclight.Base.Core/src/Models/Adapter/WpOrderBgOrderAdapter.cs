/*
 * Converts whole orders between the WordPress and Bagisto models, passing addresses and line items
 * to their adapters and mapping status, customer, currency, shipping and checkout add-ons itself.
 * A null order maps to null in both directions. The Bagisto-to-WordPress path fills the fee,
 * insurance, discount, attachment and coupon lists with empty lists and always builds a user and a
 * single shipping line, so callers get non-null collections.
 */
using Alvevo.Arclight.Base.Core.Models.Bagisto;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using System.Collections.Generic;
using System.Linq;

namespace Alvevo.Arclight.Base.Core.Models.Adapter
{
	public class WpOrderBgOrderAdapter : IAdapter<WpOrder, BgOrder>
	{
		public BgOrder ConvertTo(WpOrder orderItem)
		{
			if(orderItem == null)
			{
				return null;
			}

			var wpAddressBGAddressAdapter = new WpAddressBgAddressAdapter();
			var wpLineItemBgLineItemAdapter = new WpLineItemBgLineItemAdapter();
            
			// The WP slug becomes Status and the WP Status text becomes StatusLabel, and the one
			// WP currency code fills the base, order and channel codes. SubTotal adds each line's
			// Subtotal and SubtotalTax, so lines of 10 plus 1 and 5 plus 0.5 give 16.5, and no
			// line items give zero. Shipping method and title come from the first shipping line
			// only and are empty when there is none.
			return new BgOrder
			{
				CreatedAt = orderItem.CreatedAt,
				UpdatedAt = orderItem.UpdatedAt,
				Id = orderItem.Id,
				Status = orderItem.StatusSlug,
				StatusLabel = orderItem.Status,
				CustomerEmail = orderItem.User?.Email ?? string.Empty,
				CustomerFirstName = orderItem.User?.FirstName ?? string.Empty,
				CustomerLastName = orderItem.User?.LastName ?? string.Empty,
				MerchantId = orderItem.FulfillerId,
				TotalItemCount = orderItem.GetLineItemsCount(),
				TotalQtyOrdered = orderItem.GetTotalQuantity(),
				BaseCurrencyCode = orderItem.CurrencyCode,
				OrderCurrencyCode = orderItem.CurrencyCode,
				ChannelCurrencyCode = orderItem.CurrencyCode,
				TaxAmount = orderItem.GetTotalTax(),
				GrandTotal = orderItem.GetTotal(),
				SubTotal = orderItem.LineItems == null ? decimal.Zero : orderItem.LineItems.Sum(lineItem => lineItem.Subtotal + lineItem.SubtotalTax),
				BillingAddress = wpAddressBGAddressAdapter.ConvertTo(orderItem.BillingAddress),
				ShippingAddress = wpAddressBGAddressAdapter.ConvertTo(orderItem.ShippingAddress),
				LineItems = wpLineItemBgLineItemAdapter.ConvertTo(orderItem.LineItems?.ToList()),
				CheckoutAddOns = ConvertToBgCheckoutAddon(orderItem),
				PickupTime = orderItem.PickupDateTime,
				VehicleNumber = orderItem.VehicleNumber,
				BonusLinkNumber = orderItem.BonusLinkNumber,
				ShippingMethod = orderItem.ShippingLines?.FirstOrDefault()?.MethodId ?? string.Empty,
				ShippingTitle = orderItem.ShippingLines?.FirstOrDefault()?.MethodTitle ?? string.Empty,
				ShippingAmount = orderItem.GetShippingLinesTotalWithTax()
			};
		}

		public WpOrder ConvertTo(BgOrder orderItem)
		{
			if(orderItem == null)
			{
				return null;
			}

			var wpAddressBGAddressAdapter = new WpAddressBgAddressAdapter();
			var wpLineItemBgLineItemAdapter = new WpLineItemBgLineItemAdapter();
			// CurrencyCode is taken from BaseCurrencyCode alone, and the user is built even when
			// the customer fields are empty.
			return new WpOrder
			{
				CreatedAt = orderItem.CreatedAt,
				UpdatedAt = orderItem.UpdatedAt,
				Id = orderItem.Id,
				StatusSlug = orderItem.Status,
				Status = orderItem.StatusLabel,
				CurrencyCode = orderItem.BaseCurrencyCode,
				BillingAddress = wpAddressBGAddressAdapter.ConvertTo(orderItem.BillingAddress),
				ShippingAddress = wpAddressBGAddressAdapter.ConvertTo(orderItem.ShippingAddress),
				LineItems = wpLineItemBgLineItemAdapter.ConvertTo(orderItem.LineItems),
				ShippingLines = GetWpShippingLines(orderItem),
				User = new WpUser
				{
					Email = orderItem.CustomerEmail,
					FirstName = orderItem.CustomerFirstName,
					LastName = orderItem.CustomerLastName
				},
				FeeLines = new List<WpFeeLine>(),
				InsuranceLines = new List<WpOrderFeeLine>(),
				Discounts = new List<WpDiscount>(),
				Attachments = new List<WpAttachment>(),
				CouponLineItems = new List<WpCouponLineItem>(),
				FulfillerId = orderItem.MerchantId,
				PickupDateTime = orderItem.PickupTime,
				VehicleNumber = orderItem.VehicleNumber,
				BonusLinkNumber = orderItem.BonusLinkNumber,
				CheckoutAddOns = ConvertToWpCheckoutAddon(orderItem)
			};
		}

		/// <summary>
		/// Always returns exactly one line, even when method, title and amount are unset.
		/// </summary>
		private List<WpOrderFeeLine> GetWpShippingLines(BgOrder bgOrder)
		{
			return new List<WpOrderFeeLine>
			{
				new WpOrderFeeLine
				{
					MethodId = bgOrder.ShippingMethod,
					MethodTitle = bgOrder.ShippingTitle,
					Total = bgOrder.ShippingAmount
				}
			};
		}

		/// <summary>
		/// Always yields the two keys Remark and Receipt. Receipt's Values and Urls both come from
		/// the Values of the Bagisto Receipt add-on and are null when that add-on is missing.
		/// </summary>
		private IDictionary<string, WpCheckoutAddOn> ConvertToWpCheckoutAddon(BgOrder order)
		{
			return new Dictionary<string, WpCheckoutAddOn>
			{
				{ "Remark", new WpCheckoutAddOn() { Type = "text", Value = order.Remark } },
				{ "Receipt", new WpCheckoutAddOn() { Type = "file", Values = order.GetImageCheckoutAddOn("Receipt")?.Values, Urls = order.GetImageCheckoutAddOn("Receipt")?.Values } }
			};
		}

		/// <summary>
		/// Iterates order.CheckoutAddOns, which must not be null. Type text keeps Value; any other
		/// type is treated as a file, and its Urls become the Bagisto Values.
		/// </summary>
		private IDictionary<string, BgCheckoutAddOn> ConvertToBgCheckoutAddon(WpOrder order)
		{
			var checkoutAddon = new Dictionary<string, BgCheckoutAddOn>();

			foreach(var addonRow in order.CheckoutAddOns)
			{
				if(addonRow.Value.Type == "text")
				{
					checkoutAddon.Add(addonRow.Key, new BgCheckoutAddOn() { Type = "text", Value = addonRow.Value.Value });
				}
				else
				{
					checkoutAddon.Add(addonRow.Key, new BgCheckoutAddOn() { Type = "file", Values = addonRow.Value.Urls });
				}
			}

			return checkoutAddon;
		}
	}
}
