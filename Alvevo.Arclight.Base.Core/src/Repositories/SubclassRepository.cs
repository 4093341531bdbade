/*
 * Keeps a per-supplier local copy of three subclass record sets in step with the cached remote
 * API: product subclasses, subclasses and user subclasses. Each FetchAndCache method first awaits
 * the fetch service, then reads the records of the same type already stored for the supplier, then
 * passes both lists to the database service's ReplaceBulk. Every call is scoped by the supplier's
 * subdomain. The Get methods read straight from that store, and the refresh methods use them to
 * find the old records.
 */
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Exceptions;
using Alvevo.Arclight.Base.Core.Services;
using System.Collections.Generic;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.SharedLibrary.Services;
using Alvevo.Arclight.Base.Core.ExtensionMethods;

namespace Alvevo.Arclight.Base.Core.Repositories
{
    public class SubclassRepository : ISubclassRepository
    {

        private readonly IDatabaseService _database;
        private readonly IFetchService _fetch;

        public SubclassRepository(IDatabaseService database,
            IFetchService fetch)
        {
            _database = database;
            _fetch = fetch;
        }

        public async Task FetchAndCacheProductSubclassesAsync(Supplier supplier)
        {
            // The fetch is awaited before the stored records are read, so the old list reflects
            // the store just before the replacement rather than before the network call.
            var productSubclasses = await _fetch.GetProductSubclassesFromCachedApiAsync(supplier);
            var oldProductSubclasses = GetProductSubclasses(supplier);
            _database.ReplaceBulk(supplier.Subdomain, oldProductSubclasses, productSubclasses);
        }

        public async Task FetchAndCacheSubclassesAsync(Supplier supplier)
        {
            var subclasses = await _fetch.GetSubclassesFromCachedApiAsync(supplier);
            var oldSubclasses = GetSubclasses(supplier);
            _database.ReplaceBulk(supplier.Subdomain, oldSubclasses, subclasses);
        }

        public async Task FetchAndCacheUserSubclassesAsync(Supplier supplier)
        {
            var userSubclasses = await _fetch.GetUserSubclassesFromCachedApiAsync(supplier);
            var oldUserSubclasses = GetUserSubclasses(supplier);
            _database.ReplaceBulk(supplier.Subdomain, oldUserSubclasses, userSubclasses);
        }

        /// <summary>
        /// Reads with no filter, so during a refresh every product subclass in the supplier's
        /// subdomain store counts as old data.
        /// </summary>
        public IList<WpProductSubclass> GetProductSubclasses(Supplier supplier)
        {
            return _database.GetAll<WpProductSubclass>(supplier.Subdomain);
        }

        public IList<WpSubclass> GetSubclasses(Supplier supplier)
        {
            return _database.GetAll<WpSubclass>(supplier.Subdomain);
        }

        public IList<WpUserSubclass> GetUserSubclasses(Supplier supplier)
        {
            return _database.GetAll<WpUserSubclass>(supplier.Subdomain);
        }
      
    }
}
