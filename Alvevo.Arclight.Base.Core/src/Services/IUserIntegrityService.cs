/*
 * Declares annotation of one user or many, narrowing a list of representatives to those visible to
 * a given one, and asynchronously retrieving a user's latest tier change.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Alvevo;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface IUserIntegrityService
    {
        void Annotate(IList<WpUser> users);

        void Annotate(WpUser user);

        IList<WpUser> GetRepresentativesVisibleTo(WpUser representative, IList<WpUser> allRepresentatives);
        
        Task<WpConsumerChangeTier> GetLastTierChanging(Supplier currentSupplier, WpUser currentUser);
    }
}
