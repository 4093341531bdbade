/*
 * Payment method that also exposes a Razer channel string.
 */
namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.Razer
{
    public interface IRazerPaymentMethod : IPaymentMethod
    {
        string RazerChannel { get; }
    }
}
