/*
 * Blocks documents whose product license is flagged as blocked. ShouldRun requires the product
 * license setting and a document type slug found among the license-bearing document statuses.
 * Validate only reads the order's IsProductLicenseBlocked flag, so that flag must already be set
 * before validation. The private expiry check works from a user's licenses and a product's group.
 */
using System;
using System.Linq;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Interfaces;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.SharedLibrary.Utils;

namespace Alvevo.Arclight.Base.Core.Services.Validators
{
    public class ProductLicenseValidator : ITransactionValidator
    {
        #region  <<< PRIVATE READONLY FIELDS  >>>

        private readonly ISettingsService _settings;
        private readonly ISessionService _session;

        #endregion  <<< PRIVATE READONLY FIELDS  >>>

        #region  <<< CONSTRUCTOR >>>

        public ProductLicenseValidator(ISettingsService settings, ISessionService session)
        {
            _settings = settings;
            _session = session;
        }

        #endregion  <<< CONSTRUCTOR >>>

        #region <<< PUBLlC METHODS >>>

        public bool ShouldRun(WpOrder order, string cartName)
        {
            var enableProductLicense = _settings.CloudSettings.Product.EnableProductLicense;
            // Matches when Contains on any entry of ProductLicenseDocumentStatuses finds the
            // order's document type slug, rather than comparing the slug for equality.
            var isDocumentWithProductLicense = DocumentTypeSlug.ProductLicenseDocumentStatuses.Any(i => i.Contains(order.DocumentTypeSlug));
            return isDocumentWithProductLicense && enableProductLicense;
        }

        public ValidatorResult Validate(WpOrder order)
        {            
            var isValidationFailed = order.IsProductLicenseBlocked;
            var validationMessage = isValidationFailed ? AppResource.ProductLicenseBlockedMessage : string.Empty;
            return new ValidatorResult(isValidationFailed, validationMessage);
        }

        #endregion <<< PUBLlC METHODS >>>

        #region <<< PRIVATE METHODS >>>

        /// <summary>
        /// Returns true only when the license with the latest expiry date that covers the product's
        /// group has already expired by calendar date. The setting being off, no user, no licenses,
        /// no product group, no matching license or no dated license all count as not expired.
        /// </summary>
        private bool IsProductLicenseExpired(WpUser selectedUser, WpProduct selectedProduct)
        {
            if (!_settings.CloudSettings.Product.EnableProductLicense) return false;
            if (selectedUser == null) return false;            

            var userProfileProductLicenseList = selectedUser.ProductLicense;            
            if (userProfileProductLicenseList.IsNullOrEmpty()) return false;

            var currentProductGroup = selectedProduct.ProductGroup;
            if (string.IsNullOrEmpty(currentProductGroup)) return false;
            var filteredProductLicenseByProductGroup = userProfileProductLicenseList.Where(i => i.ProductGroups.Contains(currentProductGroup));
            if (filteredProductLicenseByProductGroup.IsNullOrEmpty()) return false;

            var availableProductLicenses = filteredProductLicenseByProductGroup.Where(i => i.ExpiryDate.HasValue);            
            // With several dated licenses the latest expiry is taken. For example, licenses ending
            // 10 and 40 days from now yield the 40-day one, so a single still-valid license keeps
            // the product usable.
            Alvevo.Arclight.Base.Core.Models.Alvevo.ProductLicenseModel nearestLicense = availableProductLicenses.Count() > 1 ? availableProductLicenses.OrderByDescending(i => i.ExpiryDate.Value).FirstOrDefault() : availableProductLicenses.FirstOrDefault();
            if (nearestLicense == null) return false;   
            // Only the date part is compared, so a license expiring today still counts as valid.
            return nearestLicense.ExpiryDate.Value.Date < DateTime.Now.Date;
        }


        #endregion <<< PRIVATE METHODS >>>
    }
}
