/*
 * Describes a stamp program read from JSON, mapping its dates, text, image, milestones and
 * targeting lists onto a base reward item. Eligibility is checked against an account id list and a
 * tier name list. A flag turns each list into an exclusion list. A missing or empty list admits
 * everyone, and a missing flag counts as false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpStampProgram : BaseConsumerRewardItem
    {
        /// <summary>
        /// Start date forwards to the base property, while the end date override keeps its own
        /// backing field.
        /// </summary>
        [JsonProperty("start_at")]
        public override DateTime StartDateUtc { get => base.StartDateUtc; set => base.StartDateUtc = value; }
        [JsonProperty("end_at")]
        public override DateTime EndDateUtc { get; set; }
        [JsonProperty("title")]
        public override string Title { get; set; }
        [JsonProperty("description")]
        public override string Description { get; set; }
        [JsonProperty("image")]
        public virtual WpStampImage Image { get; set; }
        [JsonProperty("milestones")]
        public virtual List<WpMilestone> Milestones { get; set; }
        [JsonProperty("account_tier_ids")]
        public List<int> AccountTierIds { get; set; }
        [JsonProperty("account_tier_names")]
        public List<string> AccountTierNames { get; set; }
        [JsonProperty("account_ids")]
        public List<int> AccountIds { get; set; }
        [JsonProperty("is_accounts_excluded")]
        public bool? IsAccountsExcludedValue { get; set; }
        [JsonProperty("is_tiers_excluded")]
        public bool? IsTiersExcludedValue { get; set; }
        public bool IsExcludingAccounts => IsAccountsExcludedValue.GetValueOrDefault();
        public bool IsExcludingTiers => IsTiersExcludedValue.GetValueOrDefault();
        public bool IsEligibleToAccountId(int accountId)
        {
            // A null list is replaced with an empty one, so this check also changes AccountIds.
            if (AccountIds == null)
            {
                AccountIds = new();
            }
            if (AccountIds.IsNullOrEmpty())
            {
                return true;
            }
            // Example: with ids {5, 9}, account 9 gives true, or false when excluding; account 3
            // gives false, or true when excluding.
            var hasAccountId = AccountIds.Any() && AccountIds.Contains(accountId);
            if (IsExcludingAccounts)
            {
                return !hasAccountId;
            }
            return hasAccountId;
        }
        public bool IsEligibleToTier(string priceTag)
        {
            if (AccountTierNames == null)
            {
                AccountTierNames = new();
            }
            if (AccountTierNames.Count <= 0)
            {
                return true;
            }
            // Tier names match ignoring case, and null entries compare as empty strings.
            var hasTag = AccountTierNames.Any(i => (i ?? "").Equals(priceTag, StringComparison.OrdinalIgnoreCase));
            if (IsExcludingTiers)
            {
                return !hasTag;
            }
            return hasTag;
        }
    }
}
