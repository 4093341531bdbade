namespace Alvevo.Arclight.Base.Core.Services
{
    /// <summary>
    /// Clears local data (caches, preferences and databases).
    /// </summary>
    public class DataClearanceService : IDataClearanceService
    {
        private readonly Alvevo.SharedLibrary.Services.IDatabaseService _database;
        private readonly IFastPreferencesService _preferences;
        private readonly ICooldownService _cooldown;
        private readonly ILuceneSearchService _lucene;
        private readonly ICartService _cart;
        private readonly IOrderFetchingManager _orderFetching;
        private readonly ISessionService _session;
        private readonly ISettingsService _settings;
        private readonly InAppConfiguration.IInAppConfigurationPreferenceService _inAppConfiguration;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataClearanceService"/> class.
        /// </summary>
        /// <param name="database">The database service.</param>
        /// <param name="preferences">The preference service.</param>
        /// <param name="cooldown">The cooldown service.</param>
        /// <param name="lucene">The lucene search service.</param>
        /// <param name="cart">The cart service.</param>
        /// <param name="orderFetching">The order fetching manager.</param>
        /// <param name="session">The session service.</param>
        /// <param name="settings">The settings service.</param>
        /// <param name="inAppConfiguration">The in app configuration preference service.</param>
        public DataClearanceService(Alvevo.SharedLibrary.Services.IDatabaseService database, IFastPreferencesService preferences, ICooldownService cooldown, ILuceneSearchService lucene, ICartService cart, IOrderFetchingManager orderFetching, ISessionService session, ISettingsService settings, InAppConfiguration.IInAppConfigurationPreferenceService inAppConfiguration)
        {
            _database = database;
            _preferences = preferences;
            _cooldown = cooldown;
            _lucene = lucene;
            _cart = cart;
            _orderFetching = orderFetching;
            _session = session;
            _settings = settings;
            _inAppConfiguration = inAppConfiguration;
        }
        /// <summary>
        /// Clears local data that is safe to remove.
        /// </summary>
        public void ClearSafeLocalData()
        {
            // The in-memory cart is cleared before the databases go, so no cached cart outlives
            // the data behind it.
            _cart.ClearInMemoryCart();
            _settings.ClearSettingsInCache();
            // Settings are dropped from the cache first so nothing re-reads values tied to the
            // databases being deleted.
            _database.DeleteDatabases();
            _cooldown.ClearCooldownTimerRecords();
            // The search service is disposed before its indexes are deleted, releasing any open
            // index handles that would otherwise block deletion.
            _lucene.Dispose();
            _lucene.DeleteAllIndexes();
            _orderFetching.ClearOrderFetchingPreference();
            // Offline mode is forced off because the local data needed to work offline is gone.
            _session.SetOfflineMode(false);
            _inAppConfiguration.ClearInAppConfigurationPreference();
            // First-load and explicit download flags are reset so the next start performs a full
            // initial load.
            _session.RemoveAllIsFirstTimeLoad();
            _session.RemoveAllExplicitDownloadStatus();
        }

        /// <summary>
        /// Clears local project data that is safe to remove.
        /// </summary>
        public void ClearSafeProjectsLocalData()
        {
            // Only project databases are removed here, and the in-memory cart is left as it is,
            // unlike the full safe clear.
            _database.DeleteProjectDatabases();
            _settings.ClearSettingsInCache();
            _cooldown.ClearCooldownTimerRecords();
            // Disposed before deleting indexes for the same reason as in the full safe clear.
            _lucene.Dispose();
            _lucene.DeleteAllIndexes();
            _orderFetching.ClearOrderFetchingPreference();
            _session.SetOfflineMode(false);
            _inAppConfiguration.ClearInAppConfigurationPreference();
            _session.RemoveAllIsFirstTimeLoad();
            _session.RemoveAllExplicitDownloadStatus();
        }

        /// <summary>
        /// Clears all locally stored data and preferences.
        /// </summary>
        public void ClearAllLocalData()
        {
            ClearSafeLocalData();
            // Preferences are cleared last, after the safe clear has run, so every
            // preference-backed record is wiped along with the rest.
            _preferences.Clear();
        }
    }
}
