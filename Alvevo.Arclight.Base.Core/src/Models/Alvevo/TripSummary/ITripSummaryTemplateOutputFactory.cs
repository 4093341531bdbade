/*
 * Lists every trip summary template output and finds one by its document name.
 */
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.TripSummary {
    public interface ITripSummaryTemplateOutputFactory {
        IList<ITripSummaryTemplateOutputMethod> GetAllTripSummaryTemplateOutputMethod();
        ITripSummaryTemplateOutputMethod GetTripSummaryTemplateOutputFromName(string tripSummaryDocumentName);
    }
}
