/*
 * Wraps a single cloud PDF template for a terms and conditions screen.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class TermsConditionsParameter
    {
        public WpCloudPdfTemplate PdfTemplate { get; set; }
    }
}
