using System.Collections.Generic;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Tasks;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;

namespace Alvevo.Arclight.Base.Core.Repositories
{
    /// <summary>
    /// Base class to be extended to fetch and upsert Report Tasks
    /// </summary>
    public interface IReportTaskRepository
    {
        /// <summary>
        /// Fetch all Nnd Brands
        /// </summary>
        /// <returns></returns>
        Task FetchAndCacheNndBrandsAsync(Supplier supplier);

        /// <summary>
        /// Gets all nnd brands from the cache
        /// </summary>
        /// <returns></returns>
        IList<WpNndBrand> GetNndBrands(Supplier supplier);

        /// <summary>
        /// Upserts a forward stock report in to the cache. If the id exists, it will be replaced, otherwise it will be inserted
        /// </summary>
        /// <param name="report"></param>
        void Upsert(Supplier supplier, ForwardStockReport report);
        
        /// <summary>
        /// Upserts an nnd report in to the cache. If the id exists, it will be replaced, otherwise it will be inserted
        /// </summary>
        /// <param name="report"></param>
        void Upsert(Supplier supplier, NndReport report);

        /// <summary>
        ///  Deletes a forward stock report from the cache based
        /// </summary>
        /// <param name="report"></param>
        void Delete(Supplier supplier, ForwardStockReport report);
        
        /// <summary>
        ///  Deletes an nnd report from the cache based
        /// </summary>
        /// <param name="report"></param>
        void Delete(Supplier supplier, NndReport report);
    }
}
