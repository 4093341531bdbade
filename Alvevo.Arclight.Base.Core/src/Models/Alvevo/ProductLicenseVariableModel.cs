/*
 * Bundles a product-group match flag, a license expiry date, the selected license and the matched
 * license type.
 */
using System;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class ProductLicenseVariableModel
    {
        public bool IsProductGroupMatch { get; set; }

        public DateTime? ProductLicenseExpiryDate { get; set; }

        public ProductLicenseModel SelectedProductLicense { get; set; }

        public ProductLicenseTypeModel SelectedProductGroupMatchModel { get; set; }
    }
}
