/*
 * Maps order line items both ways between the WordPress and Bagisto models, copying totals, tax,
 * quantity, price and weight field by field and converting product images through
 * WpImagesBgImagesAdapter. A null list maps to null and an empty list to an empty list.
 */
using System.Collections.Generic;
using System.Linq;
using Alvevo.Arclight.Base.Core.Models.Bagisto;
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.Models.Adapter
{
	public class WpLineItemBgLineItemAdapter : IAdapter<IList<WpLineItem>, IList<BgLineItem>>
	{
		/// <summary>
		/// The Bagisto product price takes SalePrice, then RegularPrice, then 0: SalePrice null and
		/// RegularPrice 12.5 gives 12.5.
		/// </summary>
		public IList<BgLineItem> ConvertTo(IList<WpLineItem> wpLineItems)
		{
			if(wpLineItems == null)
			{
				return null;
			}

			// Created once per call and reused for every line's images.
			var wpImageBgImageAdapter = new WpImagesBgImagesAdapter();
			var bgLineItems = new List<BgLineItem>();
			if(wpLineItems != null && wpLineItems.Any())
			{
				foreach(var lineItem in wpLineItems)
				{
					// Without a WP product, the Bagisto product gets only id, name and sku from
					// the line, and a missing ProductId becomes 0.
					var bgLineItem = new BgLineItem
					{
						LineItemId = lineItem.LineItemId,
						Name = lineItem.Name,
						Sku = lineItem.Sku,
						BaseTotal = lineItem.Subtotal,
						BaseTaxAmount = lineItem.SubtotalTax,
						Total = lineItem.Total,
						TaxAmount = lineItem.TotalTax,
						Product = lineItem.Product == null
						? new BgProduct { Id = lineItem.ProductId.GetValueOrDefault(), Name = lineItem.Name, Sku = lineItem.Sku }
						: new BgProduct
						{
							Id = lineItem.ProductId.GetValueOrDefault(),
							Name = lineItem.Name,
							Sku = lineItem.Sku,
							Images = wpImageBgImageAdapter.ConvertTo(lineItem.Product.Images?.ToList()),
							Price = lineItem.Product.SalePrice ?? lineItem.Product.RegularPrice ?? 0,
							Description = lineItem.Product.Description
						},
						QtyOrdered = lineItem.Quantity,
						BasePrice = lineItem.UnitPrice,
						TotalWeight = lineItem.Weight
					};

					bgLineItems.Add(bgLineItem);
				}
			}

			return bgLineItems;
		}

		public IList<WpLineItem> ConvertTo(IList<BgLineItem> bgLineItems)
		{
			if(bgLineItems == null)
			{
				return null;
			}

			var wpImageBgImagesMapper = new WpImagesBgImagesAdapter();

			var wpLineItems = new List<WpLineItem>();
			if(bgLineItems != null && bgLineItems.Any())
			{
				foreach(var bgLineItem in bgLineItems)
				{
					// The Bagisto price goes into RegularPrice, so a WP product with SalePrice 8
					// and RegularPrice 10 comes back with RegularPrice 8 after a round trip. A
					// null Bagisto product gives a null Product and ProductId.
					var wpLineItem = new WpLineItem
					{
						LineItemId = bgLineItem.LineItemId,
						Name = bgLineItem.Name,
						Sku = bgLineItem.Sku,
						Subtotal = bgLineItem.BaseTotal,
						SubtotalTax = bgLineItem.BaseTaxAmount,
						Total = bgLineItem.Total,
						TotalTax = bgLineItem.TaxAmount,
						ProductId = bgLineItem.Product?.Id,
						Product = bgLineItem.Product == null
						? null
						: new WpProduct
						{
							Id = bgLineItem.Product.Id,
							Name = bgLineItem.Product.Name,
							Description = bgLineItem.Product.Description,
							Sku = bgLineItem.Product.Sku,
							RegularPrice = bgLineItem.Product.Price,
							InStock = bgLineItem.Product.InStock,
							Images = wpImageBgImagesMapper.ConvertTo(bgLineItem.Product.Images)
						},
						Quantity = bgLineItem.QtyOrdered,
						UnitPrice = bgLineItem.BasePrice,
						Weight = bgLineItem.TotalWeight
					};

					wpLineItems.Add(wpLineItem);
				}
			}


			return wpLineItems;
		}
	}
}
