using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Firebase.Messaging;
using Xamarin.Essentials;
using NotificationSettings = Alvevo.Arclight.Base.Core.Enums.Notification;

namespace Alvevo.Arclight.Base.Droid.Services
{
    /// <summary>
    /// The registration token the messaging service keeps on each new token; before the first one
    /// arrives, Firebase's current token is kept the same way.
    /// </summary>
    public class FcmGetTokenService : IFcmGetTokenService
    {
        public string GetFcmToken()
        {
            var token = Preferences.Get(NotificationSettings.TokenPreferenceKey, string.Empty);
            if (!string.IsNullOrEmpty(token))
                return token;

            // Asked only when already at hand, so the caller's thread never waits for it.
            var tokenTask = FirebaseMessaging.Instance.GetToken();
            token = tokenTask.IsComplete && tokenTask.IsSuccessful ? tokenTask.Result?.ToString() : null;
            if (!string.IsNullOrEmpty(token))
                Preferences.Set(NotificationSettings.TokenPreferenceKey, token);

            return token ?? string.Empty;
        }
    }
}
