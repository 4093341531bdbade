/*
 * Declares the session-wide state the app reads and writes: sign-in identity and token, current
 * supplier and user, selected customer, offline and first-load flags, language, point
 * configuration, checkout add-ons, incoterm selection and trade-agreement validation. Many values
 * are get-only properties changed through paired Set and Remove methods, while the rest are plain
 * settable properties. Some state, such as the supplier customer list and the trade-agreement
 * fetch status, is looked up by a supplier or user passed in.
 */
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.ViewModels;
using System;
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Models.WordPress.StockCount;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface ISessionService
    {
        string AzureUserId { get; set; }
        string AuthToken { get; set; }
        Supplier Supplier { get; }
        /// <summary>
        /// Held apart from Supplier, with its own setter and remover below.
        /// </summary>
        Supplier PreviousNonConcurrentLoginSupplier { get; }
        bool IsOfflineMode { get; }
        bool IsFirstTimeLoad { get; }
        string LanguageCulture { get; set; }

        void SetCurrentSupplier(Supplier supplier);
        void SetPreviousNonConcurrentLoginSupplier(Supplier supplier);
        void RemoveCurrentSupplier();
        void RemovePreviousNonConcurrentLoginSupplier();

        WpUser CurrentUser { get; }
        /// <summary>
        /// Kept beside CurrentUser and set through its own method.
        /// </summary>
        WpUser PreviousNonConcurrentLoginUser { get; }
        void SetCurrentUser(WpUser user);
        void SetPreviousNonConcurrentLoginUser(WpUser user);

        WpUser SelectedCustomer { get; }
        WpUser RegisteredUser { get; set; }

        string SignInPhone { get; set; }
        WpConsumerParticipatedStampsContainer ParticipatedStamps { get; set; }

        WpPointConfiguration CurrentPointConfiguration { get; set; }
        List<CustomerCheckoutAddonItem> CustomerCheckoutItems { get; set; }
        WpBranch StockItemAssemblyToBranch { get; set; }


        bool IsLocationVisible { get; }

        void SetSelectedCustomer(WpUser customer);
        void SetOfflineMode(bool isOfflineMode);
        void SetLocationChange(bool isLocationVisible);
        void SetIsFirstTimeLoad(bool isFirstTimeLoad);
        void RemoveAllIsFirstTimeLoad();

        List<SupplierCustomer> GetSupplierCustomerList(WpUser currentUser);
        /// <summary>
        /// The list defaults to null, and the getter above takes the same user, so lists are stored
        /// and read per user.
        /// </summary>
        void SetSupplierCustomerList(WpUser currentUser, List<SupplierCustomer> supplierList = null);

        // Trade Agreements Downloaded
        void SetIsTradeAgreementSuccessfullyFetched(Supplier currentSupplier, bool value);
        /// <summary>
        /// Fetch status is kept per supplier and written by the setter just above.
        /// </summary>
        bool IsTradeAgreementSuccessfullyFetched(Supplier currentSupplier);

        // IncoTerm
        IncotermSelectionBarViewModel IncotermSelection { get; }
        void SetIncoterm(IncotermSelectionBarViewModel incotermSelectionBarViewModel);

        // Trade Agreement Validation
        TradeAgreementValidationModel TradeAgreementValidationModel { get; }
        void SetTradeAgreementValidationModel(TradeAgreementValidationModel tradeAgreementValidationModel);
        // Is Trade Agreement Downloaded
        bool IsTradeAgreementDownloaded { get; }
        /// <summary>
        /// Unlike the per-supplier fetch flag, this download flag takes no supplier, so it holds
        /// one value for the session.
        /// </summary>
        void SetIsTradeAgreementDownloaded(bool isTradeAgreementDownloaded);
        
        // Explicit Download In Progress 
        void RemoveAllExplicitDownloadStatus();
    }
}
