namespace Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces {
    /// <summary>
    /// Service for obtaining an FCM token on individual platforms
    /// </summary>
    public interface IFcmGetTokenService {
        /// <summary>
        /// Obtains an fcm token from the respective platforms
        /// </summary>
        string GetFcmToken();
    }
}
