/*
 * Carries a product license, the user it concerns and whether the screen opens in edit mode.
 */
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class ProductLicenseParameter
    {
        public bool IsEditMode { get; set; }

        public WpUser SelectedUser { get; set; }

        public ProductLicenseModel ProductLicense { get; set; }
    }
}
