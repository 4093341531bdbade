/*
 * Declares reporting of an exception and setting a string user id.
 */
using System;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface IAppCenterService
    {
        void TrackError(Exception exception);
        void SetUserId(string userId);
    }
}
