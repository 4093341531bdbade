/*
 * Stores one customer account at one supplier in a LiteDB collection. Each record is keyed by a
 * string Id built from the supplier's subdomain and the customer's email or phone, and a lowercase
 * supplier-name index supports case-insensitive queries.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.Models.Database;
using LiteDB;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    [LiteDbCollectionName("sc")]
    public class SupplierCustomer : ILiteObject
    {
        public SupplierCustomer()
        {

        }

        /// <summary>
        /// Throws ArgumentNullException for a null supplier. Email takes precedence over phone in
        /// the Id, and neither value is stored in a property: subdomain 'acme' with phone '123'
        /// gives 'acme_123'.
        /// </summary>
        public SupplierCustomer(Supplier supplier, string email = null, string phone = null)
        {
            if (supplier == null)
            {
                throw new System.ArgumentNullException(nameof(supplier));
            }
            Supplier = supplier;
            Id = $"{supplier.Subdomain}_{email ?? phone}";
        }

        [BsonId(false)]
        public string Id { get; set; }
        
        public int Index { get; set; }
        
        public Supplier Supplier { get; set; }
        
        public string Email { get; set; }
        
        public string UserCompanyName { get; set; }
        
        public string UserFullName { get; set; }
        
        public string Role { get; set; }

        public CustomerStatus Status { get; set; }

        public bool IsApproved => Status == CustomerStatus.Approved;

        /// <summary>
        /// An exact, case-sensitive match on the two representative role names.
        /// </summary>
        public bool IsRepresentative => Role == "sales_rep_role" || Role == "super_sales_rep_role";

        public bool IsDirectEnabled { get; set; }

        #region Queryables
        [JsonIgnore]
        public object LiteDbId => Id;

        public const string SupplierNameLowerExpression = "LOWER($.Supplier.Name)";

        public LiteIndex[] GetIndexes() => new LiteIndex[]
        {
            new LiteIndex(nameof(SupplierNameLowerExpression), SupplierNameLowerExpression),
        };
        #endregion

        #region convenient methods
        /// <summary>
        /// Both return empty rather than null when Supplier is unset, as it is after the
        /// parameterless constructor.
        /// </summary>
        public string SupplierName { get => Supplier != null ? Supplier.Name : string.Empty; }

        public string SupplierLogoUrl { get => Supplier != null ? Supplier.LogoUrl : string.Empty; }
        #endregion
    }
}
