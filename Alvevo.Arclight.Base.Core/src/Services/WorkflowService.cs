/*
 * Works out which order statuses the current user may move an order to from a given status. It
 * uses workflow constraints from cloud settings and the status list from the settings portal. The
 * slug method filters the constraints, the boolean method tests its result for emptiness, and the
 * status method turns slugs into status objects with the starting status added.
 */
using System.Collections.Generic;
using System.Linq;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.Models.WordPress.SettingsPortal;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class WorkflowService : IWorkflowService
    {
        private readonly ISettingsService _settings;
        private readonly ISessionService _session;

        public WorkflowService (ISettingsService settings, ISessionService session)
        {
            _settings = settings;
            _session = session;
        }
        public bool HasPossibleTransitionStatusSlugs (string initialOrderStatusSlug)
        {
            return !GetPossibleTransitionStatusSlugs(initialOrderStatusSlug)
                .IsNullOrEmpty();
        }

        public IList<string> GetPossibleTransitionStatusSlugs (string initialOrderStatusSlug)
        {
            WpUser user = _session.CurrentUser;
            IList<WpSpCustomOrderStatus> allStatuses = _settings.SettingsPortal.CustomOrderStatuses;
            // Keeps constraints that have a To list, apply to the session user and allow the given
            // From status. It then merges their To slugs without duplicates, so [a, b] and [b, c]
            // give [a, b, c].
            return _settings.CloudSettings.Ordering.WorkflowConstraints
                            .Where(x => x?.OrderStatuses?.To != null &&
                                        x.IsFor(user) &&
                                        x.IsFrom(initialOrderStatusSlug))
                            .SelectMany(c => c.OrderStatuses.To)
                            .Distinct()
                            .ToList();
        }

        public IList<WpSpCustomOrderStatus> GetPossibleTransitionStatuses(string initialOrderStatusSlug)
        {
            // A null or empty slug returns an empty list without reading settings.
            if (initialOrderStatusSlug.IsNullOrEmpty())
            {
                return new List<WpSpCustomOrderStatus>();
            }

            IList<WpSpCustomOrderStatus> allStatuses = _settings.SettingsPortal.CustomOrderStatuses;
            
            string initialStatus = initialOrderStatusSlug;
            IList<string> possibleStatusSlugs = GetPossibleTransitionStatusSlugs(initialOrderStatusSlug);
            // The starting slug is added so the current status is offered too, provided the portal
            // knows it. Slugs with no matching status are dropped and the rest are sorted by Name,
            // so the starting status does not stay first.
            possibleStatusSlugs.Insert(0, initialStatus);

            return possibleStatusSlugs.Select(statusSlug =>
                                                  allStatuses.FirstOrDefault(status =>
                                                                                 status.Slug == statusSlug))
                                 .Where(status => status != null)
                                 .OrderBy(status => status.Name)
                                 .ToList();
        }
    }
}
