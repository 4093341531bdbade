/*
 * Describes a user that is read from JSON and stored in the LiteDB collection "wpu". Most
 * properties are computed views over the UserMetas dictionary: DictionaryParserUtil reads and
 * writes each value under a key constant. These views are hidden from JSON, and most are also
 * hidden from BSON. Role checks compare the ids in Roles against constant lists, and capability
 * checks look in Capabilities. The address helpers gather the billing address, the shipping
 * address and the other shipping addresses into new lists. GetIndexes gives LiteDB expression and
 * flag indexes over this data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.SharedLibrary.ExtensionMethods;
using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.Models.Database;
using Alvevo.SharedLibrary.Utils;
using LiteDB;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    [LiteDbCollectionName("wpu")]
    public class WpUser : ILiteObject
    {
        /// <summary>
        /// IsCustomer tests role ids against this list. A user whose role ids are all in the list
        /// is not a customer. One role id outside the list makes the user a customer, even if it
        /// also holds listed roles.
        /// </summary>
        public static readonly string[] NonCustomerRoles = new string[]
        {
            AdministratorRole,
            AssistantRole,
            BranchRole,
            CompanyAdminRole,
            CustomerSuccessRole,
            DirectorRole,
            DriverRole,
            FinanceManagerRole,
            InventoryRole,
            InvestorRole,
            PromoterRole,
            RepresentativeRole,
            SuperRepresentativeRole,
            SupplierRole,
            SyncerRole,
            VanSalesRepRole,
        };

        /// <summary>
        /// Groups the plain and super representative role ids.
        /// </summary>
        public static readonly string[] RepresentativeRoles = new string[]
        {
            RepresentativeRole,
            SuperRepresentativeRole,
        };

        /// <summary>
        /// BsonId(false) turns off automatic id generation, so the id from the JSON is the LiteDB
        /// document key; LiteDbId returns it too.
        /// </summary>
        [JsonProperty("id")]
        [BsonId(false)]
        public int Id { get; set; }

        [JsonIgnore]
        public bool IsSupplier
        {
            // A null Roles gives false through the ?? operator rather than throwing; IsBranch and
            // IsDriver behave the same way.
            get { return Roles?.Any(role => role.Id == SupplierRole) ?? false; }
        }

        [JsonIgnore]
        public bool IsBranch
        {
            get { return Roles?.Any(role => role.Id == WpUser.BranchRole) ?? false; }
        }

        [JsonIgnore]
        public bool IsDriver
        {
            get { return Roles?.Any(role => role.Id == DriverRole) ?? false; }
        }

        [JsonIgnore]
        public string DebtorCode
        {
            // Has no BsonIgnore, unlike most meta-backed accessors here, so LiteDB is not told to
            // skip it; GetIndexes also indexes a lower-cased debtor code expression.
            get { return DictionaryParserUtil.GetString(UserMetas, DebtorCodeKey); }
            set { DictionaryParserUtil.SetString(UserMetas, DebtorCodeKey, value); }
        }

        [BsonIgnore]
        [JsonIgnore]
        public string DebtorBranchCode
        {
            get { return DictionaryParserUtil.GetString(UserMetas, DebtorBranchCodeKey); }
            set { DictionaryParserUtil.SetString(UserMetas, DebtorBranchCodeKey, value); }
        }

        [BsonIgnore]
        [JsonIgnore]
        public IList<string> PriceTags
        {
            // The getter splits one comma-separated meta string into a list, and the setter writes
            // back through SetStringList.
            get { return DictionaryParserUtil.GetStringListFromCommaSeparatedString(UserMetas, PriceTagsKey); }
            set { DictionaryParserUtil.SetStringList(UserMetas, PriceTagsKey, value); }
        }

        [JsonIgnore]
        public int BranchId
        {
            // The setter stores the number as text, 42 becoming "42", and the getter parses it
            // back with GetInt.
            get { return DictionaryParserUtil.GetInt(UserMetas, BranchIdKey); }
            set { DictionaryParserUtil.SetString(UserMetas, BranchIdKey, value.ToString()); }
        }

        [BsonIgnore]
        [JsonIgnore]
        public IList<string> SupplierCodes
        {
            // Read-only: supplier codes can only be changed through UserMetas directly.
            get { return DictionaryParserUtil.GetStringListFromCommaSeparatedString(UserMetas, SupplierCodeKey); }
        }

        /// <summary>
        /// A plain auto-property that is not backed by UserMetas and not serialized to JSON.
        /// </summary>
        [JsonIgnore]
        [LocalAnnotation]
        public string CurrencySymbol { get; set; }

        public string GetCompanyName()
        {
            // Returns null when there is no billing address; CompanyName gives the same value as a
            // property.
            return BillingAddress?.GetCompanyName();
        }

        [JsonIgnore]
        public string CompanyName
        {
            get { return BillingAddress?.GetCompanyName(); }
        }

        [JsonIgnore]
        public string Phone
        {
            get { return BillingAddress?.Phone; }
        }

        [BsonIgnore]
        [JsonIgnore]
        public string DeviceId
        {
            get { return DictionaryParserUtil.GetString(UserMetas, DeviceIdKey); }
            set { DictionaryParserUtil.SetString(UserMetas, DeviceIdKey, value); }
        }

        [BsonIgnore]
        [JsonIgnore]
        public string Remark
        {
            get { return DictionaryParserUtil.GetString(UserMetas, RemarkKey); }
            set { DictionaryParserUtil.SetString(UserMetas, RemarkKey, value); }
        }

        [BsonIgnore]
        [JsonIgnore]
        public bool ToBlock
        {
            // Read-only flag that DictionaryParserUtil derives from a numeric string in the meta;
            // CreditWarning works the same way.
            get { return DictionaryParserUtil.GetNumberStringAsBool(UserMetas, ToBlockKey); }
        }

        [BsonIgnore]
        [JsonIgnore]
        public bool CreditWarning
        {
            get { return DictionaryParserUtil.GetNumberStringAsBool(UserMetas, CreditWarningKey); }
        }

        [BsonIgnore]
        [JsonIgnore]
        public string MangoCreditProvider
        {
            get { return DictionaryParserUtil.GetString(UserMetas, MangoCreditProviderKey); }
        }

        [BsonIgnore]
        [JsonIgnore]
        public decimal MangoCreditRate
        {
            get { return DictionaryParserUtil.GetDecimal(UserMetas, MangoCreditRateKey); }
        }

        [BsonIgnore]
        [JsonIgnore]
        public int MangoCreditDueDay
        {
            get { return DictionaryParserUtil.GetInt(UserMetas, MangoCreditDueDayKey); }
        }

        [BsonIgnore]
        [JsonIgnore]
        public int MangoCreditTermInDays
        {
            get { return DictionaryParserUtil.GetInt(UserMetas, MangoCreditTermInDaysKey); }
        }

        [BsonIgnore]
        [JsonIgnore]
        public decimal MangoCreditAvailableLimit
        {
            get { return DictionaryParserUtil.GetDecimal(UserMetas, MangoCreditAvailableLimitKey); }
            // Writes through SetDecimal, so the value is stored back into UserMetas rather than
            // kept on the object.
            set { DictionaryParserUtil.SetDecimal(UserMetas, MangoCreditAvailableLimitKey, value); }
        }

        [BsonIgnore]
        [JsonIgnore]
        public decimal MangoCreditOnHoldLimit
        {
            get { return DictionaryParserUtil.GetDecimal(UserMetas, MangoCreditOnHoldLimitKey); }
            set { DictionaryParserUtil.SetDecimal(UserMetas, MangoCreditOnHoldLimitKey, value); }
        }

        [BsonIgnore]
        [JsonIgnore]
        public string MangoCreditVirtualAccountNumber
        {
            get { return DictionaryParserUtil.GetString(UserMetas, MangoCreditVirtualAccountNumberKey); }
            set { DictionaryParserUtil.SetString(UserMetas, MangoCreditVirtualAccountNumberKey, value); }
        }

        [BsonIgnore]
        [JsonIgnore]
        public decimal MangoCreditEffectiveAvailableLimit
        {
            // Derived each time from the two stored limits: available 1000 and on hold 250 give
            // 750. When more is on hold than available, the result is negative.
            get { return MangoCreditAvailableLimit - MangoCreditOnHoldLimit; }
        }

        [BsonIgnore]
        [JsonIgnore]
        public IList<string> PaymentMethods
        {
            get { return DictionaryParserUtil.GetStringListFromCommaSeparatedString(UserMetas, PaymentMethodsKey); }
            set { DictionaryParserUtil.SetStringList(UserMetas, PaymentMethodsKey, value); }
        }

        [BsonIgnore]
        [JsonIgnore]
        public string CurrencyCode
        {
            get { return DictionaryParserUtil.GetString(UserMetas, CurrencyKey); }
            set { DictionaryParserUtil.SetString(UserMetas, CurrencyKey, value); }
        }

        [BsonIgnore]
        [JsonIgnore]
        public decimal PrepaidCredits
        {
            get { return DictionaryParserUtil.GetDecimal(UserMetas, PrepaidCreditsKey); }
            set { DictionaryParserUtil.SetDecimal(UserMetas, PrepaidCreditsKey, value); }
        }

        [BsonIgnore]
        [JsonIgnore]
        public decimal CreditLimit
        {
            get { return DictionaryParserUtil.GetDecimal(UserMetas, CreditLimitKey); }
            set { DictionaryParserUtil.SetDecimal(UserMetas, CreditLimitKey, value); }
        }

        [BsonIgnore]
        [JsonIgnore]
        public int CreditTerms
        {
            get { return DictionaryParserUtil.GetInt(UserMetas, CreditTermsKey); }
            set { DictionaryParserUtil.SetInt(UserMetas, CreditTermsKey, value); }
        }

        [BsonIgnore]
        [JsonIgnore]
        public decimal OverdueLimit
        {
            get { return DictionaryParserUtil.GetDecimal(UserMetas, OverdueLimitKey); }
            set { DictionaryParserUtil.SetDecimal(UserMetas, OverdueLimitKey, value); }
        }

        public bool Can(string capability)
        {
            // Returns false when Capabilities is null instead of throwing.
            return Capabilities?.Contains(capability) ?? false;
        }

        public bool CanAll(params string[] capabilities)
        {
            // With no arguments this is true, because All over an empty array is true; CanAny with
            // no arguments is false.
            return capabilities.All(Can);
        }

        public bool CanAny(params string[] capabilities)
        {
            return capabilities.Any(Can);
        }

        [JsonIgnore]
        public IList<WpAddress> AllAddresses
        {
            // Each read builds a new list, so changes to the returned list do not reach the user's
            // address properties.
            get { return GetAddresses(); }
        }

        [JsonIgnore]
        public IList<WpAddress> AllDistinctAddresses
        {
            get { return GetDistinctAddresses(); }
        }

        /// <summary>
        /// Order is billing (when included), then shipping, then the other shipping addresses. Null
        /// entries are skipped and duplicates are kept.
        /// </summary>
        private List<WpAddress> GetAddresses(bool toIncludeBillingAddress = true)
        {
            List<WpAddress> wpAddresses = new List<WpAddress>();

            if (toIncludeBillingAddress && BillingAddress != null)
            {
                wpAddresses.Add(BillingAddress);
            }

            if (ShippingAddress != null)
            {
                wpAddresses.Add(ShippingAddress);
            }

            if (OtherShippingAddresses != null)
            {
                wpAddresses.AddRange(OtherShippingAddresses.Where(a => a != null));
            }

            return wpAddresses.ToList();
        }

        /// <summary>
        /// Builds two buckets: addresses without a Code are all kept, and coded addresses are
        /// collapsed to one per Code. The coded ones go after the uncoded ones, then the whole list
        /// is deduplicated by ToString. Example: billing with Code "A", shipping with Code "A" and
        /// one uncoded other address give the uncoded address followed by a single "A" address.
        /// </summary>
        private List<WpAddress> GetDistinctAddresses()
        {
            List<WpAddress> wpAddresses = new List<WpAddress>();
            List<WpAddress> addresses = new List<WpAddress>();

            if (BillingAddress != null)
            {
                if (string.IsNullOrEmpty(BillingAddress.Code))
                {
                    wpAddresses.Add(BillingAddress);
                }
                else
                {
                    addresses.Add(BillingAddress);
                }
            }

            if (ShippingAddress != null)
            {
                if (string.IsNullOrEmpty(ShippingAddress.Code))
                {
                    wpAddresses.Add(ShippingAddress);
                }
                else
                {
                    addresses.Add(ShippingAddress);
                }
            }

            if (OtherShippingAddresses != null)
            {
                // The two filters together split the other addresses by whether Code is empty, and
                // both drop null entries.
                wpAddresses.AddRange(OtherShippingAddresses.Where(a => a != null && string.IsNullOrEmpty(a.Code)));
                addresses.AddRange(OtherShippingAddresses.Where(a => a != null && !string.IsNullOrEmpty(a.Code)));
            }
            wpAddresses.AddRange(addresses.DistinctBy(i => i.Code));
            // This second pass also merges uncoded addresses that render to the same text.
            return wpAddresses.DistinctBy(i => i.ToString()).ToList();
        }

        public override string ToString()
        {
            // Checks the raw CompanyName property of the billing address, not GetCompanyName, then
            // falls back to the full name and finally to the localized not-applicable text.
            if (!string.IsNullOrWhiteSpace(BillingAddress?.CompanyName))
            {
                return BillingAddress.CompanyName;
            }
            else if (!string.IsNullOrWhiteSpace(GetFullName()))
            {
                return GetFullName();
            }
            return AppResource.NotApplicable;
        }

        [BsonIgnore]
        [JsonIgnore]
        public IList<string> AgentCodes
        {
            get { return DictionaryParserUtil.GetStringListFromCommaSeparatedString(UserMetas, AgentCodesKey); }
            set { DictionaryParserUtil.SetStringList(UserMetas, AgentCodesKey, value); }
        }

        [JsonIgnore]
        public bool IsCustomer
        {
            // An empty or null role list is not a customer. Like the supplier and branch flags,
            // this has no BsonIgnore, and GetIndexes indexes it by name.
            get { return Roles?.Any(role => !NonCustomerRoles.Contains(role.Id)) ?? false; }
        }

        [BsonIgnore]
        [JsonIgnore]
        public string Status
        {
            get { return DictionaryParserUtil.GetString(UserMetas, StatusKey); }
        }

        [JsonIgnore]
        public object LiteDbId
        {
            // Returns Id boxed as object, to satisfy ILiteObject.
            get { return Id; }
        }

        [JsonIgnore]
        public bool HasSavedToken
        {
            // False both when the token meta is missing and when it holds an empty string.
            get { return !string.IsNullOrEmpty(MastercardToken); }
        }

        [JsonIgnore]
        public string MastercardToken
        {
            get { return DictionaryParserUtil.GetString(UserMetas, MastercardTokenKey); }
            set { DictionaryParserUtil.SetString(UserMetas, MastercardTokenKey, value); }
        }

        [BsonIgnore]
        [JsonIgnore]
        public decimal Outstanding
        {
            get { return DictionaryParserUtil.GetDecimal(UserMetas, OutstandingKey); }
            set { DictionaryParserUtil.SetDecimal(UserMetas, OutstandingKey, value); }
        }

        public LiteIndex[] GetIndexes()
        {
            // All nine indexes are non-unique, and nameof makes each index name match its member.
            // Six use expression members, and three index the computed role flags directly.
            return new LiteIndex[]
            {
                new LiteIndex(nameof(BillingAddressCompanyLowerExpression), BillingAddressCompanyLowerExpression, false),
                new LiteIndex(nameof(BillingAddressPhoneLowerExpression), BillingAddressPhoneLowerExpression, false),
                new LiteIndex(nameof(DebtorCodeToLowerExpression), DebtorCodeToLowerExpression, false),
                new LiteIndex(nameof(EmailLowerExpression), EmailLowerExpression, false),
                new LiteIndex(nameof(FullNameLowerExpression), FullNameLowerExpression, false),
                new LiteIndex(nameof(IsCustomer), false),
                new LiteIndex(nameof(IsSupplier), false),
                new LiteIndex(nameof(IsBranch), false),
                new LiteIndex(nameof(RolesIdExpression), RolesIdExpression, false),
            };
        }
    }
}
