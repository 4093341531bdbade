/*
 * Bundles the search context for a catalog search screen: category scope, search text, barcode and
 * global search flags, view model mode, trade agreement rules and advanced search fields already
 * filled in. No member has a default, so unset ids arrive as zero and unset references as null.
 */
using System.Collections.Generic;

using Alvevo.SharedLibrary.Services;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class CatalogSearchParameter
    {
        public int TopmostCategoryId { get; set; }
        public bool IsGlobalSearch { get; set; }
        public bool StartBarcodeScanning { get; set; }
        public int CategoryId { get; set; }
        public string CartName { get; set; }
        public string SearchText { get; set; }
        public bool HideDiscontinuedProducts { get; set; }
        public bool IsScannedFromBarCode { get; set; }
        public Mode ViewModelMode { get; set; }
        public TradeAgreementValidationModel TradeAgreementValidationModel { get; set; }
        /// <summary>
        /// Advanced search fields carried over from an earlier search; null unless the caller sets
        /// them.
        /// </summary>
        public List<ProductAdvanceSearchFieldItemViewModel> ExistingAdvanceSearchParameter { get; set; }
    }
}
