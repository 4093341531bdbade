namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    /// <summary>
    /// Who fulfilled (accepted) a redeemed coupon. A redeemed coupon does not carry one yet, so
    /// ConsumerRedeemedCouponItem.GetFulfiller gives null.
    /// </summary>
    public class ConsumerRedeemedFulfiller
    {
    }
}
