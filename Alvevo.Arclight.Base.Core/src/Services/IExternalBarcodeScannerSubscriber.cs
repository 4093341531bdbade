/*
 * Declares registering a string callback for scanner results and removing the subscription.
 */
using System;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface IExternalBarcodeScannerSubscriber
    {
        void Subscribe(Action<string> resultHandler);

        void Unsubscribe();
    }
}
