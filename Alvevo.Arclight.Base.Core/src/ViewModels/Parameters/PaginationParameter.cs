/*
 * Query parameters for a paged request sent through Refit. Each AliasAs attribute sets the
 * snake_case key sent in place of the property name.
 */
using Refit;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class PaginationParameter
    {
        public PaginationParameter()
        {
        }

        [AliasAs("updated_at_min")] public string UpdatedAtMin { get; set; }

        [AliasAs("order_by")] public string OrderBy { get; set; }

        [AliasAs("order")] public string Order { get; set; }

        /// <summary>
        /// Limit and Page are ints, so both are 0 when not assigned.
        /// </summary>
        [AliasAs("limit")] public int Limit { get; set; }

        [AliasAs("page")] public int Page { get; set; }
    }
}
