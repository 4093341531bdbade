/*
 * Holds user and debtor sync settings: customer role names, a field mapping, keywords choosing
 * which users sync, and switches for ageing reports, credit-based blocking and each debtor
 * attribute copied over. Every switch defaults to false if its key is absent.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.SettingsPortal {
    public class WpSpSyncerUser
    {

        /// <summary>
        /// Role names arrive as strings, and a missing key leaves null rather than an empty list.
        /// </summary>
        [JsonProperty("CustomerRoles")]
        public IList<string> CustomerRoles { get; set; }

        [JsonProperty("ExternalAgeingReportsToShowDebtorCreditLimitsAndTerms")]
        public bool ExternalAgeingReportsToShowDebtorCreditLimitsAndTerms { get; set; }

        [JsonProperty("Mappings")]
        public IDictionary<string, string> Mappings { get; set; }

        [JsonProperty("ToSyncAgeingReports")]
        public bool ToSyncAgeingReports { get; set; }

        [JsonProperty("ToUseCustomAgeingReports")]
        public bool ToUseCustomAgeingReports { get; set; }

        /// <summary>
        /// Credit limits and credit terms are separate switches, so either blocking rule can be
        /// turned on without the other.
        /// </summary>
        [JsonProperty("ToBlockDebtorsBasedOnCreditLimits")]
        public bool ToBlockDebtorsBasedOnCreditLimits { get; set; }

        [JsonProperty("ToBlockDebtorsBasedOnCreditTerms")]
        public bool ToBlockDebtorsBasedOnCreditTerms { get; set; }

        [JsonProperty("ToShowNumDaysOverdueInAgeingReports")]
        public bool ToShowNumDaysOverdueInAgeingReports { get; set; }

        [JsonProperty("ToGenerateUserEmailsBasedOnPhones")]
        public bool ToGenerateUserEmailsBasedOnPhones { get; set; }

        [JsonProperty("ToRemoveDuplicatedUsers")]
        public bool ToRemoveDuplicatedUsers { get; set; }

        [JsonProperty("ToSyncDebtorBillingAddress")]
        public bool ToSyncDebtorBillingAddress { get; set; }

        [JsonProperty("ToSyncDebtorBranchIds")]
        public bool ToSyncDebtorBranchIds { get; set; }

        [JsonProperty("ToSyncDebtorCurrencies")]
        public bool ToSyncDebtorCurrencies { get; set; }

        [JsonProperty("ToSyncDebtorOtherShippingAddresses")]
        public bool ToSyncDebtorOtherShippingAddresses { get; set; }

        [JsonProperty("ToSyncDebtorPaymentMethods")]
        public bool ToSyncDebtorPaymentMethods { get; set; }

        [JsonProperty("ToSyncDebtorPriceTags")]
        public bool ToSyncDebtorPriceTags { get; set; }

        [JsonProperty("ToSyncDebtorRepresentativeIds")]
        public bool ToSyncDebtorRepresentativeIds { get; set; }

        [JsonProperty("ToSyncDebtorRoles")]
        public bool ToSyncDebtorRoles { get; set; }

        [JsonProperty("ToSyncDebtorShippingAddress")]
        public bool ToSyncDebtorShippingAddress { get; set; }

        [JsonProperty("ToSyncDebtorStatuses")]
        public bool ToSyncDebtorStatuses { get; set; }

        /// <summary>
        /// This stands apart from the two blocking switches above; how they combine is decided by
        /// whatever reads this object, not here.
        /// </summary>
        [JsonProperty("ToUnblockCashOnlyDebtors")]
        public bool ToUnblockCashOnlyDebtors { get; set; }

        /// <summary>
        /// Like the product keyword lists, this is a plain string list with no matching logic
        /// attached.
        /// </summary>
        [JsonProperty("UserToBeSyncedKeywords")]
        public IList<string> UserToBeSyncedKeywords { get; set; }
    }

}
