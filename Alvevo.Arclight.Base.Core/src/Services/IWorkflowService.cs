/*
 * Declares workflow queries that take an initial order status and report whether transitions
 * exist, listing either the reachable status slugs or the custom status objects.
 */
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Models.WordPress.SettingsPortal;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface IWorkflowService
    {
        bool HasPossibleTransitionStatusSlugs(string initialOrderStatusSlug);
        IList<string> GetPossibleTransitionStatusSlugs(string initialOrderStatusSlug);
        IList<WpSpCustomOrderStatus> GetPossibleTransitionStatuses(string initialOrderStatus);
    }
}
