using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Repositories
{
    /// <summary>
    /// Supplier lookups and site start-up. The fetch-and-cache members return only a success flag,
    /// so callers read the data afterwards through the Get members.
    /// </summary>
    public interface ISupplierRepository
    {
        /// <summary>
        /// Settable by anything holding this interface, so an assignment changes the value every
        /// consumer of the same repository instance sees.
        /// </summary>
        Supplier B2CSupplier { get; set; }

        /// <summary>
        /// Fetch and Cache all suppliers customers
        /// </summary>
        /// <returns></returns>
        Task<bool> FetchAndCacheAllSupplierCustomersAsync();

        /// <summary>
        /// Fetch and Cache new homepage data for all available supplier customers
        /// </summary>
        /// <returns></returns>
        Task<bool> FetchAndCacheNewHomepageAllSupplierCustomersAsync();
        
        /// <summary>
        /// Gets all supplier customers from the cache
        /// </summary>
        /// <returns></returns>
        IList<SupplierCustomer> GetSupplierCustomers(string filterText = null);

        /// <summary>
        /// Get Users Suppliers by email
        /// </summary>
        /// <param name="email"></param>
        /// <returns></returns>
        IList<UserSuppliers> GetUsersSuppliersByEmail(string email = null);

        /// <summary>
        /// Fetch full details of spupliers and cache - Chain, Wlag and Whitelabel
        /// </summary>
        /// <returns></returns>
        Task<bool> FetchAndCacheFullSuppliersCutomersAsync();

        /// <summary>
        /// Returns the first domain that matches the provided subdomain. Only runs in the White Label product
        /// </summary>
        /// <param name="supplierSubdomain"></param>
        /// <param name="isFilteringDirectOnly"></param>
        /// <returns></returns>
        Supplier GetDirectWhiteLabelSupplier(string supplierSubdomain, bool isFilteringDirectOnly = false);

        /// <summary>
        /// Gets the cached Supplier from the provided subdomain
        /// </summary>
        /// <param name="dummyNorroVoSubdomain"></param>
        /// <returns></returns>
        Supplier GetSupplierBySubdomain(string dummyNorroVoSubdomain);

        /// <summary>
        /// Awaitable counterpart to the B2CSupplier property.
        /// </summary>
        Task<Supplier> GetB2CSupplierAsync();

        /// <summary>
        /// Validate login by user id,  domain, and subdomain, this will obtain the suppliers that has been saved locally
        /// This will return a true if
        /// 1) Contains the via domain AND user has the correct role
        ///         a) anything at production
        ///         b) anything in staging
        /// 2) Contains the via email AND user has the correct role
        ///         a) domain match with user email, and in staging as we can't access alvevo api B2B staging sites
        ///         b) not the email match in production only for now.
        /// </summary>
        /// <param name="supplierItemViewModel"></param>
        /// <returns></returns>
        Task<bool> IsUserInExistingSupplierSite(SupplierItemViewModel supplierItemViewModel);

        /// <summary>
        /// Starts a supplier site from a cached Supplier. Every flag defaults to false, so callers
        /// must opt in to the loading indicator, the toast and the notification path. The bool
        /// result reports the outcome, so check it before using the site.
        /// </summary>
        Task<bool> InitializeSupplierSite(Supplier supplier, bool isFromNotification = false, bool isLoadingShown = false, bool isLoadingToastShown = false);

        /// <summary>
        /// Overload for a SupplierItemViewModel picked in the UI. It takes the same flags with the
        /// same false defaults, so keep both overloads' flags in step when adding one.
        /// </summary>
        Task<bool> InitializeSupplierSite(SupplierItemViewModel supplierItemViewModel, bool isFromNotification = false, bool isLoadingShown = false, bool isLoadingToastShown = false);
    }
}
