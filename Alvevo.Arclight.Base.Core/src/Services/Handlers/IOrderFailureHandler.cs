/*
 * Declares a handler for failed orders, with one method that tests whether it applies to an order
 * and its exception and another that asynchronously returns a HandlerResult.
 */
using System;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.Services.Handlers
{
    public interface IOrderFailureHandler
    {
        bool ShouldHandle(WpOrder order, Exception exception);

        Task<HandlerResult> SetDuplicateDocumentNumberAsync(WpOrder order, Exception exception);
    }
}
