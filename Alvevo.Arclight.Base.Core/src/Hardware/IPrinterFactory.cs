/*
 * Supplies the IPrinter to use, obtained asynchronously.
 */
using Xamarin.Forms;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Hardware
{
    public interface IPrinterFactory
    {
        Task<IPrinter> GetPrinterAsync();
    }
}
