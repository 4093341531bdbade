using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.Services
{
    /// <summary>
    /// The customer picked for one customer checkout add-on (Key) of one cart, kept in the session
    /// so the choice survives leaving the cart.
    /// </summary>
    public class CustomerCheckoutAddonItem
    {
        public string CartName { get; set; }
        public string Key { get; set; }
        public WpUser Customer { get; set; }
    }
}
