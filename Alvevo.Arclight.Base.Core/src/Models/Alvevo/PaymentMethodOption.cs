/*
 * Pairs a display name with a payment method, and ToString returns the name so lists show it.
 */
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.Arclight.Base.Core.Resources;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class PaymentMethodOption
    {
        /// <summary>
        /// Shared instance with the localized "All" label and no PaymentMethod set.
        /// </summary>
        public static readonly PaymentMethodOption All = new PaymentMethodOption {Name = AppResource.All};

        public string Name { get; set; }

        public IPaymentMethod PaymentMethod { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
