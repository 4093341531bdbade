/*
 * Navigation data for a catalog screen. The mode is fixed by a constructor, and the parameterless
 * one picks SalesCatalog. The category, search, scanning, stock, branch, pricing, tax and trade
 * agreement fields are all set by the caller after construction.
 */
using Alvevo.SharedLibrary.Services;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class CatalogParameter
    {
        const CatalogMode DefaultMode = CatalogMode.SalesCatalog;

        /// <summary>
        /// Chains to the mode constructor with SalesCatalog, so a catalog opened without arguments
        /// runs as a sales catalog.
        /// </summary>
        public CatalogParameter() : this(CatalogMode.SalesCatalog)
        {
        }

        /// <summary>
        /// Defaults to "MainCart" unless the caller names another cart.
        /// </summary>
        public string CartName { get; set; } = "MainCart";


        public CatalogParameter(CatalogMode catalogMode)
        {
            Mode = catalogMode;
        }

        public int CategoryId { get; set; }
        public string CategoryName { get; set; }
        /// <summary>
        /// Get-only, so the mode can be chosen only through one of the constructors.
        /// </summary>
        public CatalogMode Mode { get; }
        public string SearchText { get; set; }
        public bool ShouldStartScanningImmediately { get; set; }
        public bool ShouldStartSearchingImmediately { get; set; }
        public bool IsStockOperation { get; set; }
        public bool IsMultipleProductSelectionAllowed { get; set; }
        public CatalogSharedMeta SharedMeta { get; set; }
        public WpBranch Branch { get; set; }
        public WpUser Supervisor { get; set; }
        public bool PrepopulateStockCountQuantity { get; set; }
        public VolumePricingTiersDetailsItemViewModel VolumePricingTiersDetails { get; set; }
        public int GroupTagId { get; set; }
        /// <summary>
        /// The internal setter lets only code in this assembly assign the selected raw material
        /// item, while any caller can read it.
        /// </summary>
        public RawMaterialItemViewModel SelectedRawMaterialItem { get; internal set; }

        public string TaxClass { get; set; }
        public TradeAgreementValidationModel TradeAgreementValidationModel { get; set; }
    }
}
