/*
 * Derives display and visibility data for users. It fills in each user's currency symbol from the
 * store's supported currencies, and it works out which representatives a given representative may
 * see by walking the management tree one tier at a time. It also fetches the most recent tier
 * change for a user. The list form of Annotate repeats the single-user form for each item. The
 * settings and fetch services, injected through the constructor, are the class's only state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.Models.Alvevo;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class UserIntegrityService : IUserIntegrityService
    {
        private readonly ISettingsService _settings;
        private readonly IFetchService _fetchService;

        public UserIntegrityService (ISettingsService settings, IFetchService fetchService)
        {
            _settings = settings;
            _fetchService = fetchService;
        }

        public void Annotate (System.Collections.Generic.IList<WpUser> users)
        {
            foreach (WpUser user in users)
            {
                Annotate(user);
            }
        }

        public void Annotate (WpUser user)
        {
            // A null or empty code clears the symbol and skips the lookup, so the user does not
            // keep an earlier symbol.
            if (user.CurrencyCode.IsNullOrEmpty())
            {
                user.CurrencySymbol = string.Empty;
                return;
            }

            // Takes the CurrencyFormat of the first supported currency whose code matches exactly.
            // When nothing matches, or the matching format is null, the code itself becomes the
            // symbol.
            user.CurrencySymbol = _settings.SiteMeta.Store.Meta.SupportedCurrencies
                .FirstOrDefault(c => c.Currency == user.CurrencyCode)?.CurrencyFormat ?? user.CurrencyCode;
        }

        public IList<WpUser> GetRepresentativesVisibleTo (WpUser representative,
                                                          IList<WpUser> allRepresentatives)
        {
            // a Super Rep can see all reps
            if (representative.IsSuperRepresentative())
            {
                return allRepresentatives;
            }

            // Starts from the representative alone, who is therefore always in the result. Each
            // pass adds everyone managed by anyone already in the tree, so reports of reports
            // arrive one pass later.
            var currentReportingTree = new List<WpUser>{representative};
            while (true)
            {
                var additionalDirectReports = new List<WpUser>();
                foreach (var possibleDirectReport in allRepresentatives)
                {
                    if (currentReportingTree.Any(possibleManager => possibleDirectReport.IsManagedBy(possibleManager)))
                    {
                        // only add 'additionalDirectReports' to avoid IEnumerable modification error
                        additionalDirectReports.Add(possibleDirectReport);
                    }
                }

                // Removing duplicates by Id means the count grows only when a new person is found.
                // An unchanged count means no tier added anyone, and the loop stops even if
                // management links form a cycle.
                var newReportingTree = currentReportingTree
                    .Concat(additionalDirectReports)
                    .DistinctBy(r => r.Id)
                    .ToList();

                if (newReportingTree.Count == currentReportingTree.Count)
                {
                    return currentReportingTree; // no more new direct reports found at any tier
                }

                currentReportingTree = newReportingTree;
            }
        }

        public async Task<WpConsumerChangeTier> GetLastTierChanging (Supplier currentSupplier,
                                                                        WpUser currentUser)
        {
            IList<WpConsumerChangeTier> changes = await _fetchService.GetTierChangeListing(currentSupplier,
                                                                                          currentUser);
            int count = changes.Count;
            // An empty listing yields null. Otherwise the last item is taken as the latest, which
            // relies on the order in which the fetch service returns changes.
            if (count <= 0) return null;
            
            return changes[count - 1];
        }
    }
}
