/*
 * Persists per-supplier lists of catalog search filter options and trip summary selection options
 * through the fast preferences service. Every entry is written into one shared preference group,
 * and its key is prefixed with the supplier's subdomain so suppliers do not overwrite each other.
 * Getters fall back to a new empty list when nothing is stored. Clearing removes the whole group,
 * for all suppliers at once.
 */
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;

namespace Alvevo.Arclight.Base.Core.Services.InAppConfiguration
{
    public class InAppConfigurationPreferenceService : IInAppConfigurationPreferenceService
    {
        /// <summary>
        /// Group name passed with every read, write and clear in this class; the supplier-prefixed
        /// keys are stored inside this group.
        /// </summary>
        private const string SharedInAppConfigKey = "SharedInAppConfigKey";
        private const string CatalogSearchFilterOptionsKey = "CatalogSearchFilterOptionsKey";
        private const string TripSummarySelectionOptionsKey = "TripSummarySelectionOptionsKey";
        private const string AdvancedSearchEnableOptionKey = "AdvancedSearchEnableOptionKey";
        private const string AdvancedSearchFieldOptionKey = "AdvancedSearchFieldOptionKey";

        private readonly IFastPreferencesService _preferences;

        public InAppConfigurationPreferenceService(IFastPreferencesService preferences)
        {
            _preferences = preferences;
        }

        public void SetCatalogSearchFilterOptions(Supplier supplier, IList<SearchFilterOption> catalogSearchFilterOptions)
        {
            var key = GetSupplierSpecificKey(supplier, CatalogSearchFilterOptionsKey);
            _preferences.SetObject<IEnumerable<SearchFilterOption>>(key, catalogSearchFilterOptions, SharedInAppConfigKey);
        }

        public IList<SearchFilterOption> GetCatalogSearchFilterOptions(Supplier supplier)
        {
            var key = GetSupplierSpecificKey(supplier, CatalogSearchFilterOptionsKey);
            // A null default marks "nothing stored", and the caller then gets a fresh empty list,
            // so callers need no null check.
            var savedPref = _preferences.GetObject<IList<SearchFilterOption>>(key, null, SharedInAppConfigKey);
            if (savedPref != null)
                return savedPref;

            return new List<SearchFilterOption>();
        }

        /// <summary>
        /// Explicit interface implementation, so this method can only be called through an
        /// IInAppConfigurationPreferenceService reference, not through the concrete class.
        /// </summary>
        void IInAppConfigurationPreferenceService.SetTripSummarySelectionOptions(Supplier supplier,
            IList<TripSummarySelectionItemViewModel> tripSummarySelectionItemViewModel)
        {
            var key = GetSupplierSpecificKey(supplier, TripSummarySelectionOptionsKey);
            _preferences.SetObject<IEnumerable<TripSummarySelectionItemViewModel>>(key, tripSummarySelectionItemViewModel, SharedInAppConfigKey);
        }

        IList<TripSummarySelectionItemViewModel> IInAppConfigurationPreferenceService.GetTripSummarySelectionOptions(
            Supplier supplier)
        {
            var key = GetSupplierSpecificKey(supplier, TripSummarySelectionOptionsKey);
            var savedPref =
                _preferences.GetObject<IList<TripSummarySelectionItemViewModel>>(key, null, SharedInAppConfigKey);
            if (savedPref != null)
                return savedPref;

            return new List<TripSummarySelectionItemViewModel>();
        }

        public void ClearInAppConfigurationPreference()
        {
            _preferences.Clear(SharedInAppConfigKey);
        }

        /// <summary>
        /// For subdomain "acme" and CatalogSearchFilterOptionsKey, this returns
        /// "acme.CatalogSearchFilterOptionsKey". A null supplier throws NullReferenceException
        /// here.
        /// </summary>
        private static string GetSupplierSpecificKey(Supplier supplier, string key)
        {
            return $"{supplier.Subdomain}.{key}";
        }
    }
}
