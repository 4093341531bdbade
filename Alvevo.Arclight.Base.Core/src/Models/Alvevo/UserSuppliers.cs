/*
 * Caches a user and that user's per-supplier records in a LiteDB collection keyed by email, with
 * no extra indexes.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.Models.Database;
using LiteDB;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    [LiteDbCollectionName("us")]
    public class UserSuppliers : ILiteObject
    {
        [BsonId(false)]
        public string Email { get; set; }
        public Azure.User User { get; set; }
        public IList<Azure.DetailedWcUser> UserSuppliersItems { get; set; }

        /// <summary>
        /// Null when UserSuppliersItems is null. It skips records without a supplier and re-runs
        /// the query on each enumeration.
        /// </summary>
        public IEnumerable<string> SupplierLogoUrls => UserSuppliersItems?.Where(w => w.Supplier != null)?.Select(i => i.Supplier.LogoUrl);
        #region Queryables
        public object LiteDbId => Email;

        public LiteIndex[] GetIndexes() => null;
        #endregion
    }
}
