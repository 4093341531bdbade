/*
 * Holds the outcome of a failure handler: whether the retried order succeeded, the order it
 * committed and any exception. Values are set only through the constructor.
 */
using System;
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.Services.Handlers
{
    public class HandlerResult
    {
        public bool IsSuccessful { get; private set; }
        public WpOrder CommittedOrder { get; private set; }
        public Exception Exception { get; private set; }

        public HandlerResult(bool isSuccessful, WpOrder committedOrder, Exception exception)
        {
            IsSuccessful = isSuccessful;
            CommittedOrder = committedOrder;
            Exception = exception;
        }
    }
}
