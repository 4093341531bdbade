/*
 * Declares sending a byte array to a printer, with a bool reporting the outcome asynchronously.
 */
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface IPrintingService
    {
        Task<bool> PrintAsync(byte[] bytes);
    }
}
