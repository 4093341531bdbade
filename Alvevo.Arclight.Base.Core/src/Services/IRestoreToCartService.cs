/*
 * Declares restoring an order into a named cart asynchronously, returning a success flag and a
 * branch id string as a named tuple. It also declares a document status check that decides whether
 * the main cart is used.
 */
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface IRestoreToCartService
    {
        Task<(bool Result, string FromBranchId)> RestoreToCartAsync(string cartName, bool isRestoringDraftOrder, WpOrder initialOrder, Supplier currentSupplier, string overwriteDocumentType = null);
        bool ShouldRestoreToMainCart(string documentStatus);
    }
}
