/*
 * Declares access to supplier site settings: cloud settings, settings portal, site meta, currency
 * code and symbol, catalog display mode and product licenses, plus a refresh, a cache clear and an
 * online check. Cloud settings and licenses are read and written per supplier, while the plain
 * properties hold the current values. A further group builds document view groups, documents and
 * view names from cloud document views.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Models.WordPress.SettingsPortal;
using Alvevo.Arclight.Base.Core.Models.WordPress.SiteMeta;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface ISettingsService
    {
        WpCloudSettings CloudSettings { get; }
        WpSettingsPortal SettingsPortal { get; }
        WpSiteMeta SiteMeta { get; }
        string CurrencyCode { get; }
        string CurrencySymbol { get; }
        bool ShouldShowShippingProgressBar { get; }
        CatalogDisplayMode CatalogDisplayMode { get; }

        bool IsSettingsLoaded(Supplier supplier);
        /// <summary>
        /// Returns a bool task, so callers can tell whether the refresh succeeded.
        /// </summary>
        Task<bool> RefreshSiteSettingsAsync(Supplier supplier);
        string GetCurrencySymbol(string currencyCode);
        void SetCatalogDisplayMode(CatalogDisplayMode catalogDisplayMode);

        void SetCurrencyCodeAndSymbolSettings(Supplier supplier);

        void ClearSettingsInCache();

        WpCloudSettings GetCloudSettings(Supplier supplier);
        void SetCloudSettings(Supplier supplier, WpCloudSettings newValue);
        bool IsOnline();

        IList<ProductLicenseTypeModel> GetAllAvailableProductLicenses(Supplier supplier);
        void SetAllAvailableProductLicenses(Supplier supplier, IList<ProductLicenseTypeModel> newValue);
        
        bool IsCloudVersion2(WpCloudSettings cloudSettings);

        // Document Tree Node
        List<DocumentViewGroup> GenerateDocumentViewGroups(IList<WpCloudDocumentViewGroup> groups, List<string> documentConfigList);
        /// <summary>
        /// Returns the same type GenerateDocumentViewGroups takes as its config list.
        /// </summary>
        List<string> GetDocumentGroupConfigList();
        /// <summary>
        /// Takes and returns a DocumentViewGroup list, the type GenerateDocumentViewNames reads
        /// from.
        /// </summary>
        List<DocumentViewGroup> SetDocuments(IList<WpCloudDocumentView> docTypes, List<DocumentViewGroup> documentViewGroups);
        IList<CloudDocumentViewItemViewModel> GetDocuments(IList<WpCloudDocumentView> availableViewCodes, IList<string> viewCodes);
        IList<string> GenerateDocumentViewNames(List<DocumentViewGroup> documentViewGroups);

        string GetStatusDisplayName(string slug);
    }
}
