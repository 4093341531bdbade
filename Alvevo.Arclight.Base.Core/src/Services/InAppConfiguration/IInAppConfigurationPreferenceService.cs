/*
 * Declares supplier-scoped get and set pairs for two in-app preferences, catalog search filter
 * options and trip summary selection options, plus a method that clears them.
 */
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;

namespace Alvevo.Arclight.Base.Core.Services.InAppConfiguration
{
    public interface IInAppConfigurationPreferenceService
    {
        void SetCatalogSearchFilterOptions(Supplier supplier, IList<SearchFilterOption> catalogSearchFilterOptions);

        IList<SearchFilterOption> GetCatalogSearchFilterOptions(Supplier supplier);

        void SetTripSummarySelectionOptions(Supplier supplier, IList<TripSummarySelectionItemViewModel> tripSummarySelectionItemViewModel);

        IList<TripSummarySelectionItemViewModel> GetTripSummarySelectionOptions(Supplier supplier);

        /// <summary>
        /// Takes no supplier, unlike the getters and setters above.
        /// </summary>
        void ClearInAppConfigurationPreference();
    }
}
