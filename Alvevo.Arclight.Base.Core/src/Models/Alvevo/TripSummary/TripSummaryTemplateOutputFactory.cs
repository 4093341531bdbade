/*
 * Builds trip summary output methods from the implementation types of
 * ITripSummaryTemplateOutputMethod that TypeUtil reports. Each one is constructed through the
 * MvvmCross IoC provider, so its constructor dependencies are resolved. The name lookup builds the
 * whole set again on each call. It returns the first method whose TripSummaryDocumentName matches,
 * or null when none does.
 */
using Alvevo.SharedLibrary.Utils;
using System.Collections.Generic;
using System.Linq;
using MvvmCross;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.TripSummary
{
	public class TripSummaryTemplateOutputFactory : ITripSummaryTemplateOutputFactory
	{
        public IList<ITripSummaryTemplateOutputMethod> GetAllTripSummaryTemplateOutputMethod()
        {
			return TypeUtil.GetImplementationTypes<ITripSummaryTemplateOutputMethod>()
						   .Select(t => (ITripSummaryTemplateOutputMethod)Mvx.IoCProvider.IoCConstruct(t))
						   .ToList();
        }

        public ITripSummaryTemplateOutputMethod GetTripSummaryTemplateOutputFromName(
			string tripSummaryDocumentName)
		{
			return GetAllTripSummaryTemplateOutputMethod()
				   .FirstOrDefault(i => i.TripSummaryDocumentName == tripSummaryDocumentName);
		}
    }
}
