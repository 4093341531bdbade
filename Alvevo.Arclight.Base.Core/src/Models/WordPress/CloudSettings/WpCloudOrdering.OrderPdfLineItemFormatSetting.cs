namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
	public partial class WpCloudOrdering
	{
		/// <summary>
		/// The values order_pdf_line_item_format may list, one per order PDF column; the columns
		/// appear in the order the setting lists them.
		/// </summary>
		public static class OrderPdfLineItemFormatSetting
		{
			public const string Barcode = OrderPdfColumnBarcode;
			public const string Sequence = OrderPdfColumnSequence;
			public const string Sku = OrderPdfColumnSku;
			public const string ProductName = OrderPdfColumnProductName;
			public const string Remark = OrderPdfColumnRemarkName;
			public const string Quantity = OrderPdfColumnQuantity;
			public const string UnitPrice = OrderPdfColumnUnitPrice;
			public const string UnitPriceBeforeDiscount = OrderPdfColumnOriginalPrice;
			public const string UnitPriceAfterDiscount = OrderPdfColumnDiscountedPrice;
			public const string MultiDiscount = OrderPdfColumnMultiDiscount;
			public const string Discount = OrderPdfColumnDiscount;
			public const string Total = OrderPdfColumnTotal;
			public const string CountQuantity = OrderPdfColumnCountQuantity;
			public const string Tax = OrderPdfColumnTax;
		}
	}
}
