/*
 * Copies LastUpdate into LastUpdateForPagination, either for one user or for each user in a list
 * by repeating the single-user copy.
 */
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class UserService : IUserService
    {
        public void AnnotateLastUpdateForPagination(WpUser user)
        {
            user.LastUpdateForPagination = user.LastUpdate;
        }

        public void AnnotateLastUpdateForPagination(IList<WpUser> users)
        {
            foreach (WpUser user in users)
            {
                AnnotateLastUpdateForPagination(user);
            }
        }
    }
}
