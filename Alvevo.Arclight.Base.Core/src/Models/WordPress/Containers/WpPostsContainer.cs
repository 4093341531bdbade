/*
 * Holds a list of posts; with no JsonProperty attribute, Newtonsoft matches it by its own name.
 */
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.Containers
{
    public class WpPostsContainer
    {
        public IList<WpPost> Posts { get; set; }
    }
}
