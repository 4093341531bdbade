/*
 * Builds full terms contents from a preselected PDF template, an optional customer user id and
 * products, or filters a template down to selected terms.
 */
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface ITermsConditionsService
    {
        WpCloudPdfTemplate GetFullSelectedTermConditionsContents(WpCloudPdfTemplate preselectedTemplate,
            int? customerUserId, IList<WpProduct> productsList);

        WpCloudPdfTemplate FilterOnlySelectedTermConditionsContents(WpCloudPdfTemplate pdfTemplate);
    }
}
