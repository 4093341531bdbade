/*
 * Declares a factory that supplies a list of IOrderFailureHandler instances.
 */
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.Services.Handlers
{
    public interface IOrderFailureHandlerFactory
    {
        IList<IOrderFailureHandler> GetHandlers();
    }
}
