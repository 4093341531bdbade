/*
 * Combines supplier, store-user and account-user records and derives role, direct-enabled and
 * validity flags from them.
 */
namespace Alvevo.Arclight.Base.Core.Models.Azure
{
    public class DetailedWcUser
    {
        public Supplier Supplier { get; set; }
        public WcUser WcUser { get; set; }
        public User User { get; set; }

        /// <summary>
        /// Only these two exact role strings count. WcUser must be set before this is read.
        /// </summary>
        public bool IsRepresentative => WcUser.Role == "sales_rep_role" || WcUser.Role == "super_sales_rep_role";
        
        /// <summary>
        /// A supplier with no stated value counts as direct-enabled. Supplier itself must not be
        /// null.
        /// </summary>
        public bool IsDirectEnabled => Supplier.IsDirectEnabled ?? true;

        public bool IsValid => Supplier != null && !Supplier.Subdomain.IsNullOrEmpty() && !Supplier.Hostname.IsNullOrEmpty() && WcUser != null && User != null;

        public string GetSupplierSubomain()
        {
            return Supplier?.Subdomain ?? string.Empty;
        }
    }
}
