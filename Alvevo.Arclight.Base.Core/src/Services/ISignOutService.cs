/*
 * Declares a single asynchronous sign-out with no parameters or result.
 */
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface ISignOutService
    {
        Task SignOut();
    }
}
