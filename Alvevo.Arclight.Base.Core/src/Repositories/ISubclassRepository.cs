using System.Collections.Generic;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.Repositories
{
    /// <summary>
    /// Product, user and plain subclasses of a supplier, fetched from the back end and cached locally.
    /// </summary>
    public interface ISubclassRepository
    {
        Task FetchAndCacheProductSubclassesAsync(Supplier supplier);
        Task FetchAndCacheSubclassesAsync(Supplier supplier);
        Task FetchAndCacheUserSubclassesAsync(Supplier supplier);
        IList<WpProductSubclass> GetProductSubclasses(Supplier supplier);
        IList<WpSubclass> GetSubclasses(Supplier supplier);
        IList<WpUserSubclass> GetUserSubclasses(Supplier supplier);
    }
}
