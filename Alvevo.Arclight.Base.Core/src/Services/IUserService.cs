/*
 * Declares overloads that annotate one user or a list of users with last-update data used for
 * pagination.
 */
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface IUserService
    {
        void AnnotateLastUpdateForPagination(WpUser user);
        void AnnotateLastUpdateForPagination(IList<WpUser> users);
    }
}
