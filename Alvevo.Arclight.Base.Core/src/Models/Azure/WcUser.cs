/*
 * Store user record tied to a supplier subdomain. Role holds the string that DetailedWcUser
 * compares for sales-rep roles.
 */
namespace Alvevo.Arclight.Base.Core.Models.Azure
{
    public class WcUser
    {
        public string Id { get; set; }
        public string SupplierSubdomain { get; set; }
        public string Email { get; set; }
        public string PriceTags { get; set; }
        public string Role { get; set; }
        public string Status { get; set; }
    }
}
