namespace Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces {
    /// <summary>
    /// Dependency Service is used to check if GPS is enabled
    /// </summary>
    public interface IGpsDependencyService {
        /// <summary>
        /// Check if GPS is enabled and returns a boolean
        /// </summary>
        bool IsGpsEnable();

        /// <summary>
        /// Call this method to launch the settings
        /// </summary>
        void OpenSettings();
    }
}
