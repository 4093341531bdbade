/// <summary>
/// Amounts for redeeming with points: per-unit points, quantity, unit and regular prices, subtotal
/// and total, all as settable decimals.
/// </summary>
public interface IRedeemPointItem
{
    decimal UnitRedeemPoints { get; set; }
    decimal Total { get; set; }
    decimal Subtotal { get; set; }
    decimal Quantity { get; set; }
    decimal ProductUnitPrice { get; set; }
    decimal ProductRegularPrice { get; set; }
}
