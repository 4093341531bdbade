namespace Alvevo.Arclight.Base.Core.ItemViewModels {
    /// <summary>
    /// For defining the options which user is able to see in the Cart EditCartItemOverview mode
    /// </summary>
    public enum EditCartItemOverviewOptions {
        /// <summary>
        /// Only these three options can appear in the overview mode.
        /// </summary>
        Sku,
        Batch,
        SerialNumber
    }
}
