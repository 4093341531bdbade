/*
 * Declares the post contract: fetch-and-cache members and getters for WpPost, each keyed by a
 * supplier and a DetailsMode, most with an optional int? tag that defaults to null.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.Repositories
{
    public interface IPostRepository
    {
        Task FetchAndCachePostsAsync(Supplier supplier, DetailsMode mode, int? tag = default(int?));

        /// <summary>
        /// Unlike the plain overload, this one takes the current posts as input and returns a list.
        /// </summary>
        Task<IList<WpPost>> FetchAndCachePostsAsync(Supplier supplier, IList<WpPost> currentData, DetailsMode mode, int? tag = default(int?));

        Task<IList<WpPost>> FetchAndCacheAllPostsAsync(Supplier supplier, DetailsMode mode);

        WpPost GetPost(Supplier supplier, DetailsMode mode, int? tag = default(int?));

        IList<WpPost> GetPosts(Supplier supplier, DetailsMode mode, int? tag = default(int?));
    }
}
