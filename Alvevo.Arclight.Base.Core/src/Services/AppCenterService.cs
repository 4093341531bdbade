/*
 * Forwards handled exceptions and the user id to App Center, tagging each error with the session
 * user's id and email.
 */
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class AppCenterService : IAppCenterService
    {
        private readonly ISessionService _session;

        public AppCenterService(ISessionService session)
        {
            _session = session;
        }

        public void TrackError(Exception exception)
        {
            try
            {
                // Without a signed-in user the id is "0" and the email "-". A failure while
                // reporting is printed for debugging rather than thrown to the caller.
                var properties = new Dictionary<string, string>
                {
                    { "User Id", _session.CurrentUser?.Id.ToString() ?? "0" },
                    { "User Email", _session.CurrentUser?.Email ?? "-" }
                };

                Crashes.TrackError(exception, properties);
            }
            catch (Exception e)
            {
                DebugUtils.PrintDebugInfo(e);
            }

        }

        public void SetUserId(string userId)
        {
            AppCenter.SetUserId(userId);
        }
    }
}
