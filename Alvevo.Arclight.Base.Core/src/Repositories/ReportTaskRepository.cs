/*
 * Stores supplier-scoped report data through a database service, keyed by each supplier's
 * subdomain. NND brands are pulled from a fetch service and numbered by their list position. They
 * are then passed to the database's replace-all call. Reading them back sorts on that number to
 * restore fetch order. Forward stock and NND reports are upserted or deleted within the same
 * subdomain.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Tasks;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.SharedLibrary.Services;

namespace Alvevo.Arclight.Base.Core.Repositories
{
    public class ReportTaskRepository : IReportTaskRepository
    {
        private readonly IDatabaseService _database;
        private readonly IFetchService _fetch;

        public ReportTaskRepository(IDatabaseService database, IFetchService fetch)
        {
            _database = database;
            _fetch = fetch;
        }

        public async Task FetchAndCacheNndBrandsAsync(Supplier supplier)
        {
            var brands = await _fetch.GetNndBrandsAsync(supplier);
            // Numbering has to happen before storing, because the stored Index is the only key
            // GetNndBrands sorts by.
            Annotate(brands);
            _database.ReplaceAll(supplier.Subdomain, brands);
        }

        private void Annotate(IList<WpNndBrand> brands)
        {
            brands.ForEach((brand, index) =>
            {
                brand.Index = index;
            });
        }

        public IList<WpNndBrand> GetNndBrands(Supplier supplier)
        {
            // Sorting on Index puts the brands back in the order the fetch returned them, whatever
            // order the database yields.
            return _database.GetAll<WpNndBrand>(supplier.Subdomain).OrderBy(brand => brand.Index).ToList();
        }

        public void Upsert(Supplier supplier, ForwardStockReport report)
        {
            _database.Upsert(supplier.Subdomain, report);
        }

        public void Upsert(Supplier supplier, NndReport report)
        {
            _database.Upsert(supplier.Subdomain, report);
        }

        public void Delete(Supplier supplier, ForwardStockReport report)
        {
            // Only the report's Id selects the record to delete, so its other fields are not used
            // here.
            _database.DeleteById<ForwardStockReport>(supplier.Subdomain, report.Id);
        }

        public void Delete(Supplier supplier, NndReport report)
        {
            _database.DeleteById<NndReport>(supplier.Subdomain, report.Id);
        }
    }
}
