using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.SharedLibrary;
using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.Models.Database;
using Alvevo.SharedLibrary.Utils;
using Humanizer;
using LiteDB;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    [LiteDbCollectionName("wpu")]
	public class WpUser : ILiteObject
	{
		/// <summary>
		/// The server side will use this property to create an action log against the user's guardian record email address.
		///
		/// This behaviour is necessary especially when creating a mobile user on behalf of another user, where the email address
		/// will not be the same as the guardian's email address. This will not be a problem when the user successfully created a mobile
		/// user account without showing any err// message. However, an action log record need to be created every time there is new information
		/// about that guardian email address. 
		/// </summary>
		[LiteDB.BsonIgnore]
		[JsonProperty("action_owner")]
		public string ActionOwner { get; set; }

		/// <summary>
		/// This will be used in the creation of a guardian
		/// </summary>
		[LiteDB.BsonIgnore]
		[JsonProperty("generate_email_username")]
		public bool ToGenerateEmailAndUsername { get; set; }

		/// <summary>
		/// This will be used on the backend API to return an error if the email address exists
		/// </summary>
		[LiteDB.BsonIgnore]
		[JsonProperty("to_fail_if_email_address_exists")]
		public bool ToFailIfEmailAddressExists { get; set; }

		/// <summary>
		/// the billing address.
		/// </summary>
		[JsonProperty("billing_address")]
		public WpAddress BillingAddress { get; set; }

		public const string RepresentativesDatabaseKey = "Representative";
        public const string DriversDatabaseKey = "Drivers";
        /// <summary>
        /// the default shipping address.
        /// </summary>
        [JsonProperty("shipping_address")]
		public WpAddress ShippingAddress { get; set; }

		/// <summary>
		/// Otherwise known as additional shipping addresses
		/// </summary>
		[JsonProperty("other_shipping_addresses")]
		public IList<WpAddress> OtherShippingAddresses { get; set; }


		/// <summary>
		/// capabilities that this user have.
		/// This is used to determine the features that are available for the user account.
		/// </summary>
		[JsonProperty("capabilities")]
		public IList<string> Capabilities { get; set; }

		/// <summary>
		/// This email will be used as the username of the WordPress
		/// After signing up for a mobile user and activation code succeeded, our new desired behaviour from the Backend is to
		/// send a confirmation email to the guardian email address.
		///
		/// On what circumstances will it ask for email verification?
		///	 1. When a guardian transaction push notification is created, and the profile email address is not verified/confirmed
		///	 2. When author profile is saved, and the author profile email address is not verified/confirmed  
		/// </summary>
		[JsonProperty("email")]
		public string Email { get; set; }

		/// <summary>
		/// The first name of the guardian.
		/// </summary>
		[JsonProperty("first_name")]
		public string FirstName { get; set; }

		/// <summary>
		/// The WordPress Id.
		/// </summary>
		[LiteDB.BsonId(false)]
		[JsonProperty("id")]
		public int Id { get; set; }


		/// <summary>
		/// The last name of the guardian.
		/// </summary>
		[JsonProperty("last_name")]
		public string LastName { get; set; }

		/// <summary>
		/// the last update property which is dependent of the CountAndLastUpdate GetUsers response xml.
		/// 
		/// When you retrieve all the users it will have an CountAndLastUpdate ActionResponse entity that corresponds how many users returned and what is the last_update of the entire user's collection.
		/// </summary>
		[JsonProperty("last_update")]
		public string LastUpdate { get; set; }

		/// <summary>
		/// The characteristic/typology of the user (or customer) defines its corporate, branch etc belonging.
		/// </summary>
		[JsonProperty("chain")]
		public string Chain { get; set; }

		/// <summary>
		/// Other possible literal.
		///	Premier Account
		///	Member Retailer
		///	Bulk Purchaser
		///	SpendOnIt
		///	Ambassador
		///	Advisor/Adviser
		///	Referral etc.
		/// </summary>
		[JsonProperty("channel")]
		public string Channel { get; set; } //Other possible literal

		/// <summary>
		/// Typical, but not exclusive literals are:
		///	Type A (cluster 01)
		///	Type B (cluster 02)
		///	Type C (cluster 03)
		///	Type D (cluster 04)
		/// </summary>
		[JsonProperty("classification")]
		public string Classification { get; set; }

		/// <summary>
		/// Typical, but not exclusive literals are:
		/// North/South/East/West
		///	East Coast
		///	West Coast
		///	NSR
		///	NJB
		///	MCY etc. 
		/// </summary>
		[JsonProperty("region")]
		public string Region { get; set; }

		/// <summary>
		/// The product licenses that the mobile user can access. This can be configured via Backend.
		/// </summary>
		[JsonProperty("product_licenses")]
		public IList<ProductLicenseModel> ProductLicense { get; set; } // a list of product license records. `product` is the key and `quantity` is the value

		/// <summary>
		/// The last document numbers of the user
		/// </summary>
		[JsonProperty("last_document_numbers")]
		public IList<DocumentNumberModel> LastDocumentNumbers { get; set; }

		/// <summary>
		/// The departments of the user
		/// </summary>
		[JsonProperty("departments")]
		public IList<DepartmentModel> Departments { get; set; }

		/// <summary>
		/// Flag to indicator whether to charge tax against sales
		/// </summary>
		[JsonProperty("tax_exempted")]
		public bool IsTaxExempted { get; set; }

		/// <summary>
		/// This fills MediaAttachments on each license in place and returns the same list, not a
		/// copy. A license with no attachments keeps whatever MediaAttachments it already had.
		/// </summary>
		[LiteDB.BsonIgnore]
		public IList<ProductLicenseModel> GetProductLicense()
		{
			foreach (ProductLicenseModel productLicense in ProductLicense)
			{
				var attachments = productLicense.Attachments;

				if (attachments.IsNullOrEmpty()) continue;

				// The list is rebuilt on every call, so calling this again does not add the same
				// attachments twice.
				productLicense.MediaAttachments = new List<MediaAttachmentItemViewModel>();

                foreach( var attachment in attachments )
                {
					// The existing media id is kept so that the view model refers to the
					// attachment already stored on the server.
					productLicense.MediaAttachments.Add(new MediaAttachmentItemViewModel(null, attachment.ImageUrl, null)
					{
						ExistingMediaId = attachment.Id
					});
                }
            }

			return ProductLicense;
		}

        public const string PaymentMethodCashTerms = "Cash";
        public const string PaymentMethodCreditTerms = "CreditTerms";

        public const string StatusDeleted = "Deleted";
        public const string StatusActive = "Active";
        public const string StatusInactive = "Inactive";

        public const string AlveVoPriceTag = "AlveVo";

        public const string CreditStatusActive = "Active";
        public const string CreditStatusWarning = "Warning";
        public const string CreditStatusBlocked = "Blocked";

        public const string PriceTagGeneral = "General";

		[JsonIgnore]
		public TradeAgreementValidationModel TradeAgreementValidationModel { get; set; }

		[JsonIgnore]
		public string LastUpdateForPagination { get; set; }

		private const string PriceTagsKey = "PriceTags";
		private const string DebtorCodeKey = "DebtorCode";
		private const string DebtorBranchCodeKey = "DebtorBranchCode";
		private const string BranchIdKey = "BranchID";
		private const string SupplierCodeKey = "SupplierCode";
		private const string NorrovosMilkBrandKey = "NorrovosMilkBrand";
		private const string DeviceIdKey = "DeviceId";
		private const string RemarkKey = "Remark";
		private const string ToBlockKey = "ToBlock";
		private const string CreditWarningKey = "CreditWarning";
		private const string MangoCreditProviderKey = "MangoCreditProvider";
		private const string MangoCreditRateKey = "MangoCreditRate";
		private const string MangoCreditDueDayKey = "MangoCreditDueDay";
		private const string MangoCreditTermInDaysKey = "MangoCreditTermInDays";
		private const string MangoCreditAvailableLimitKey = "MangoCreditAvailableLimit";
		private const string MangoCreditOnHoldLimitKey = "MangoCreditOnHoldLimit";
		private const string MangoCreditVirtualAccountNumberKey = "MangoCreditVirtualAccountNumber";
		private const string PaymentMethodsKey = "PaymentMethods";
		private const string CurrencyKey = "Currency";
		private const string PrepaidCreditsKey = "PrepaidCredits";
		private const string CreditLimitKey = "CreditLimit";
		private const string CreditTermsKey = "CreditTerm";
		private const string CreditTermCodeKey = "CreditTermCode";
		private const string MaximumNumberOfOutstandingInvoicesKey = "MaximumNumberOfOutstandingInvoices";
		private const string OverdueLimitKey = "OverdueLimit";
		private const string AgentCodesKey = "AgentCode";
		private const string StatusKey = "Status";
		private const string MastercardTokenKey = "MasterCardCardToken";
		private const string OutstandingKey = "Outstanding";

		/// <summary>
		/// These expressions are used as LiteDB index definitions in GetIndexes. Changing one
		/// changes the index that is built under that name.
		/// </summary>
		public const string BillingAddressCompanyLowerExpression = "LOWER($.BillingAddress.Company)";
		public const string BillingAddressPhoneLowerExpression = "LOWER($.BillingAddress.Phone)";
		public const string DebtorCodeToLowerExpression = "LOWER($.DebtorCode)";
		public const string EmailLowerExpression = "LOWER($.Email)";
		public const string FullNameLowerExpression = "LOWER($.FirstName + ' ' + $.LastName)";
		public const string RolesIdExpression = "$.Roles[*]._id";

		
		/// <summary>
		/// the key-value pairs for the additional meta information.
		/// </summary>
		[JsonProperty("user_metas")]
		public IDictionary<string, string> UserMetas { get; set; } = new Dictionary<string, string>();

		#region Objects associated with BO/Essential Rewards Portal

		[JsonIgnore]
        public bool IsSupplier => Roles?.Any(role => role.Id == SupplierRole) ?? false;

        [JsonIgnore]
        public bool IsBranch => Roles?.Any(role => role.Id == BranchRole) ?? false;

        [LiteDB.BsonIgnore]
		[JsonIgnore]
		public bool IsDriver => Roles?.Any( role => role.Id == DriverRole ) ?? false;

        [LiteDB.BsonIgnore]
		[JsonIgnore]
		public bool IsVanSalesRep => Roles?.Any( role => role.Id == VanSalesRepRole ) ?? false;

		[LiteDB.BsonIgnore]
		[JsonIgnore]
		public bool IsRepOrSuperRep => Roles?.Any(role => RepresentativeRoles.Contains(role.Id)) ?? false;

		[LiteDB.BsonIgnore]
        [JsonIgnore]
        public string DebtorCode
        {
            // Meta-backed properties are BsonIgnore because their values already live in
            // UserMetas, which is the part that gets stored and sent.
            get => UserMetas.GetString(DebtorCodeKey);
            set => UserMetas.SetString( DebtorCodeKey, value );
        }

        [LiteDB.BsonIgnore]
        [JsonIgnore]
        public string DebtorBranchCode
        {
            get => UserMetas.GetString(DebtorBranchCodeKey);
            set => UserMetas.SetString(DebtorBranchCodeKey, value);
        }

		[LiteDB.BsonIgnore]
		[JsonIgnore]
		public IList<string> PriceTags
		{
			// PriceTags and PriceTag read and write the same meta key. This getter splits the
			// stored value on commas, while PriceTag returns the raw string as it is stored.
			get => UserMetas.GetStringListFromCommaSeparatedString(PriceTagsKey);
			set => UserMetas.SetStringList(PriceTagsKey, value);
		}

		[LiteDB.BsonIgnore]
		[JsonIgnore]
		public string PriceTag
		{
			// This returns the whole stored string, so a value of "Premium,General" is returned as
			// it is and is not split.
			get => UserMetas.GetString(PriceTagsKey, string.Empty);
			set => UserMetas.SetString(PriceTagsKey, value, true);
		}

        [JsonIgnore]
        public int BranchId
        {
            get => UserMetas.GetInt(BranchIdKey);
            // The number is stored as text because every user meta value is a string.
            set => UserMetas.SetString(BranchIdKey, value.ToString());
        }

		[LiteDB.BsonIgnore]
		[JsonIgnore]
		public IList<string> SupplierCodes => UserMetas.GetStringListFromCommaSeparatedString(SupplierCodeKey);

        [JsonProperty("roles")]
        public IList<WpRole> Roles { get; set; }

        [LiteDB.BsonIgnore]
        [JsonProperty("preferred_outlet_id")]
        public int? PreferredOutletId { get; set; }

		/// <summary>
		/// Gets the attachments which list atatchments such as avatars etc.
		/// </summary>
		[JsonProperty("attachments")]
		public IList<WpAttachment> Attachments { get; set; }

		[LiteDB.BsonIgnore]
		[JsonIgnore]
		public string ReferredByCode
		{
			get => UserMetas.GetString("ReferredByCode", string.Empty);
			set => UserMetas.SetString("ReferredByCode", value);
		}

		/// <summary>
		/// currently, we are only interested and relevant to Milk Brand field.
		///
		/// Basically, the validation to whether show the user survey page or not is as follows:
		/// 1. You need to do only this when you register as a guest user, so this flag need to updated and set this value as empty on `RegisterViewModel`
		/// 2. During the login process, we will also need to check whether this information is set or not. If empty, show the user survey page.
		/// 3. After completing the user survey page, this information is set or updated accordingly on `UserSurveyEditorViewModel`
		///
		/// Here's the backend side of it. We have 3 endpoints that need to be handled.
		/// 1. `POST wp-json/alvevo/v1/users/survey`, this will create the user meta information. Need to pass in auth because this has been deleted from the app on the successful registration
		/// 2. `PUT wp-json/alvevo/v1/users/survey/{user_id}`, this will be triggered when the user made any changes to the survey page after the first survey was posted
		/// 3. `DELETE wp-json/alvevo/v1/users/survey/{user_id}`, this user meta will no longer be needed as soon as the user response to the survey information
		/// </summary>
		[LiteDB.BsonIgnore]
		[JsonIgnore]
		public string NorrovosMilkBrand
		{
			get => UserMetas.GetString(NorrovosMilkBrandKey, string.Empty);
			set => UserMetas.SetString(NorrovosMilkBrandKey, value);
		}

		/// <summary>
		/// A milk brand that is null, empty or only whitespace means the survey has not been
		/// answered yet.
		/// </summary>
		public bool MustFillSurveyPage()
		{
			var milkBrand = (NorrovosMilkBrand ?? string.Empty).Trim();

			return string.IsNullOrEmpty(milkBrand);
		}

		#endregion

		/// <summary>
		/// Could be stored locally to support offline login
		/// </summary>
		[JsonProperty("password")]
		public string Password { get; set; }

		/// <summary>
		/// Currency symbol of the user.
		/// </summary>
		[LiteDB.BsonIgnore]
		[LocalAnnotation]
		[JsonIgnore]
		public string CurrencySymbol { get; set; }

		[JsonIgnore]
		public string CompanyName
		{
			get
			{
				// This is null when there is no billing address.
				return this.BillingAddress?.GetCompanyName();
			}
		}

		[JsonIgnore]
		public string Phone
		{
			get
			{
				// An empty string is returned instead of null when there is no billing address or
				// phone.
				return this.BillingAddress?.Phone ?? "";
			}
		}

		public string GetFullName()
		{
			// Trim removes the joining space when either name part is missing. When both are
			// missing the result is an empty string.
			return (FirstName + " " + LastName).Trim();
		}

		[JsonIgnore]
		[LiteDB.BsonIgnore]
		public string DeviceId
		{
			get => UserMetas.GetString(DeviceIdKey);
			set => UserMetas.SetString(DeviceIdKey, value);
		}

		[JsonIgnore]
		[LiteDB.BsonIgnore]
		public string Remark
		{
			get => UserMetas.GetString(RemarkKey);
			set => UserMetas.SetString(RemarkKey, value);
		}

		[JsonIgnore]
		[LiteDB.BsonIgnore]
		public bool ToBlock
		{
			get => UserMetas.GetNumberStringAsBool(ToBlockKey);
		}

		[JsonIgnore]
		[LiteDB.BsonIgnore]
		public bool CreditWarning
		{
			get => UserMetas.GetNumberStringAsBool(CreditWarningKey);
		}

		[JsonIgnore]
		[LiteDB.BsonIgnore]
		public string MangoCreditProvider
		{
			get => UserMetas.GetString(MangoCreditProviderKey);
		}

		[JsonIgnore]
		[LiteDB.BsonIgnore]
		public decimal MangoCreditRate
		{
			get => UserMetas.GetDecimal(MangoCreditRateKey);
		}

		[JsonIgnore]
		[LiteDB.BsonIgnore]
		public int MangoCreditDueDay
		{
			get => UserMetas.GetInt(MangoCreditDueDayKey);
		}

		[JsonIgnore]
		[LiteDB.BsonIgnore]
		public int MangoCreditTermInDays
		{
			get => UserMetas.GetInt(MangoCreditTermInDaysKey);
		}

		[JsonIgnore]
		[LiteDB.BsonIgnore]
		public decimal MangoCreditAvailableLimit
		{
			get => UserMetas.GetDecimal(MangoCreditAvailableLimitKey);
			set => UserMetas.SetDecimal(MangoCreditAvailableLimitKey, value);
		}

		[JsonIgnore]
		[LiteDB.BsonIgnore]
		public decimal MangoCreditOnHoldLimit
		{
			get => UserMetas.GetDecimal(MangoCreditOnHoldLimitKey);
			set => UserMetas.SetDecimal(MangoCreditOnHoldLimitKey, value);
		}

		[JsonIgnore]
		[LiteDB.BsonIgnore]
		public string MangoCreditVirtualAccountNumber
		{
			get => UserMetas.GetString(MangoCreditVirtualAccountNumberKey);
			set => UserMetas.SetString(MangoCreditVirtualAccountNumberKey, value);
		}

		/// <summary>
		/// bugfix/TechDebt-1676 [CM-2.0.0][AR]-> That need to hide Checkout in both App and Portal if Payment Term is CASH or CREDIT
		/// </summary>
		[JsonIgnore]
		[LiteDB.BsonIgnore]
		public decimal MangoCreditEffectiveAvailableLimit => MangoCreditAvailableLimit - MangoCreditOnHoldLimit;

		[JsonIgnore]
		[LiteDB.BsonIgnore]
		public IList<string> PaymentMethods
		{
			get => UserMetas.GetStringListFromCommaSeparatedString(PaymentMethodsKey);
			set => UserMetas.SetStringList(PaymentMethodsKey, value);
		}

		/// <summary>
		/// eg: RM
		/// </summary>
		[JsonIgnore]
		[LiteDB.BsonIgnore]
		public string CurrencyCode
		{
			get => UserMetas.GetString(CurrencyKey); 
			set => UserMetas.SetString(CurrencyKey, value);
		}

		[JsonIgnore]
		[LiteDB.BsonIgnore]
		public decimal PrepaidCredits
		{
			get => UserMetas.GetDecimal(PrepaidCreditsKey); 
			set => UserMetas.SetDecimal(PrepaidCreditsKey, value);
		}

		[JsonIgnore]
		[LiteDB.BsonIgnore]
		public decimal CreditLimit
		{
			get => UserMetas.GetDecimal(CreditLimitKey);
			set => UserMetas.SetDecimal(CreditLimitKey, value);
		}

		[JsonIgnore]
		[LiteDB.BsonIgnore]
		public int CreditTerms
		{
			get => UserMetas.GetInt(CreditTermsKey); 
			set => UserMetas.SetInt(CreditTermsKey, value);
		}

		[JsonIgnore]
		[LiteDB.BsonIgnore]
		public string CreditTermCode
		{
			get => UserMetas.GetString(CreditTermCodeKey);
			set => UserMetas.SetString(CreditTermCodeKey, value);
		}

		[JsonIgnore]
		[LiteDB.BsonIgnore]
		public string CreditTermDisplay => GetCreditTermDisplay(); 

		public const string RepresentativeRole = "sales_rep_role";
        public const string AdministratorRole = "administrator";
        public const string AssistantRole = "assistant";
        public const string BranchRole = "branch";
        public const string CompanyAdminRole = "company_admin";
        public const string CustomerRole = "customer";
        public const string CustomerSuccessRole = "customer_success";
        public const string DirectorRole = "director";
        public const string DriverRole = "driver";
        public const string VanSalesRepRole = "van_sales_rep";
        public const string FinanceManagerRole = "finance_manager_role";
        public const string InventoryRole = "inventory";
        public const string InvestorRole = "investor";
        public const string PromoterRole = "promoter";
        public const string SuperRepresentativeRole = "super_sales_rep_role";
        public const string SupplierRole = "supplier";
        public const string SyncerRole = "syncer";
        public const string ConsumerRole = "consumer"; // The consumer role is the retailer role. Retailer is the proper term but a lot of files are already using Consumer.

        /// <summary>
        /// IsCustomer treats any user holding one of these roles as not a customer. A new
        /// staff-type role has to be added here, or its users will count as customers.
        /// </summary>
        public static readonly string[] NonCustomerRoles =
        {
            AdministratorRole,
            AssistantRole,
            BranchRole,
            CompanyAdminRole,
            CustomerSuccessRole,
			DirectorRole,
			DriverRole,
            VanSalesRepRole,
            FinanceManagerRole,
            InventoryRole,
            InvestorRole,
            PromoterRole,
            RepresentativeRole,
            SuperRepresentativeRole,
            SupplierRole,
            SyncerRole,
            VanSalesRepRole
        };

		/// <summary>
		/// IsRepOrSuperRep checks membership in this list, so both the plain and the super
		/// representative roles count.
		/// </summary>
		public static readonly string[] RepresentativeRoles =
		{
			RepresentativeRole,
			SuperRepresentativeRole
		};

		/// <summary>
		/// A non-empty credit term code always wins. Otherwise the day count is shown as the day
		/// resource word quantified by Humanizer, so 30 gives the count followed by the plural form
		/// of that word.
		/// </summary>
		private string GetCreditTermDisplay()
		{
			if (!string.IsNullOrEmpty(this.CreditTermCode))
			{
				return this.CreditTermCode;
			}

			return AppResource.Day.ToQuantity(this.CreditTerms);
		}

		[LiteDB.BsonIgnore]
		[JsonIgnore]
		public int MaximumNumberOfOutstandingInvoices
		{
			get => UserMetas.GetInt(MaximumNumberOfOutstandingInvoicesKey); 
			set => UserMetas.SetInt(MaximumNumberOfOutstandingInvoicesKey, value);
		}

		[JsonIgnore]
		[LiteDB.BsonIgnore]
		public decimal OverdueLimit
		{
			get => UserMetas.GetDecimal(OverdueLimitKey);
			set => UserMetas.SetDecimal(OverdueLimitKey, value);
		}

        public string GetCompanyName()
		{
			return this.BillingAddress?.GetCompanyName();
		}

		public bool Can(string capability)
		{
			// A null capability list means the user has no capabilities.
			return this.Capabilities?.Contains(capability) ?? false;
		}

		public bool CanAll( params string[] capabilities )
		{
			// With no arguments this returns true, because All over an empty set is true.
			return capabilities.All( capability => this.Can( capability ) );
		}
		
		public bool CanAny( params string[] capabilities )
		{
			// With no arguments this returns false.
			return capabilities.Any( capability => this.Can( capability ) );
		}

		[LiteDB.BsonIgnore]
		[JsonIgnore]
		public IList<WpAddress> AllAddresses
		{
			get
			{
				return this.GetAddresses();
			}
		}

		[LiteDB.BsonIgnore]
		[JsonIgnore]
		public IList<WpAddress> AllDistinctAddresses
		{
			get
			{
				return this.GetDistinctAddresses();
			}
		}

		/// <summary>
		/// The order is billing first, then the default shipping address, then the other shipping
		/// addresses. Null entries are skipped and duplicates are kept. A new list is built on each
		/// call.
		/// </summary>
		private List<WpAddress> GetAddresses(bool toIncludeBillingAddress = true)
		{
			List<WpAddress> addresses = new List<WpAddress>();

			if( toIncludeBillingAddress && this.BillingAddress != null)
			{
				addresses.Add(this.BillingAddress);
			}

			if(this.ShippingAddress != null)
			{
				addresses.Add(this.ShippingAddress);
			}

			if(this.OtherShippingAddresses != null)
			{
				addresses.AddRange(this.OtherShippingAddresses.Where(a => a != null));
			}

			return addresses.ToList(); // make sure the return is not a unique list object
		}

		/// <summary>
		/// Unlike GetAddresses, this never returns two addresses with the same Code or the same
		/// ToString text. A new list is built on each call, so callers may change it freely.
		/// </summary>
		private List<WpAddress> GetDistinctAddresses()
		{
			List<WpAddress> filteredAddresses = new List<WpAddress>();
			List<WpAddress> existingAddresses = new List<WpAddress>();
			
			if (this.BillingAddress != null)
			{
				if (string.IsNullOrEmpty(this.BillingAddress.Code))
				{
					filteredAddresses.Add(this.BillingAddress);
				}
				else
				{
					existingAddresses.Add(this.BillingAddress);
				}
			}

			if (this.ShippingAddress != null)
			{
				if (string.IsNullOrEmpty(this.ShippingAddress.Code))
				{
					filteredAddresses.Add(this.ShippingAddress);
				}
				else
				{
					existingAddresses.Add(this.ShippingAddress);
				}
			}

			if (this.OtherShippingAddresses != null)
			{
				// Other shipping addresses are split by the same Code rule as billing and
				// shipping, and null entries are skipped in both lists.
				filteredAddresses.AddRange(this.OtherShippingAddresses.Where(a => a != null && string.IsNullOrEmpty(a.Code)));
				existingAddresses.AddRange(this.OtherShippingAddresses.Where(a => a != null && !string.IsNullOrEmpty(a.Code)));
			}

			filteredAddresses.AddRange(existingAddresses.DistinctBy(i => i.Code));

			// Addresses without a Code cannot be told apart by key, so all of them are kept and
			// come first. Coded addresses follow, with only the first one kept for each Code. A
			// last pass then drops entries whose ToString text is the same. For example, billing
			// and shipping both coded "A1", plus one uncoded extra address, gives [extra,
			// billing].
			return filteredAddresses.DistinctBy(i => i.ToString()).ToList(); // make sure the return is not a unique list object
		}

		/// <summary>
		/// Display text falls back from the billing company name, to the full name, to the
		/// not-applicable resource. Whitespace-only values are treated as missing.
		/// </summary>
		public override string ToString()
		{
			var hasCompanyName = !string.IsNullOrWhiteSpace( this.BillingAddress?.CompanyName );

			if (hasCompanyName)
			{
				return this.BillingAddress.CompanyName;
			}
			
			var hasUsername = !string.IsNullOrWhiteSpace(this.GetFullName());

			if (hasUsername)
			{
				return this.GetFullName();
			}

			return AppResource.NotApplicable;
		}

		public static string GetCreatedByEmailString(WpUser user)
		{
			// The user must not be null, because Email is read from it directly.
			return $"({user.Email})";
		}

        [LiteDB.BsonIgnore]
        [JsonIgnore]
        public IList<string> AgentCodes
        {
            get => UserMetas.GetStringListFromCommaSeparatedString(AgentCodesKey);
            set => UserMetas.SetStringList(AgentCodesKey, value);
        }

        [JsonIgnore]
        public bool IsCustomer
        {
            // a user should be a customer role 
            // This is actually a reverse-logical, where we only care about the roles that are not customer
            get => !Roles?.Any(role => NonCustomerRoles.Contains(role.Id)) ?? false;
        }

        [JsonIgnore]
		public bool IsConsumer => Roles?.Any( role => string.Equals( role.Id, WpUser.ConsumerRole, StringComparison.OrdinalIgnoreCase ) ) ?? false;

        /// <summary>
        /// This is not the same as the UserId as this field is coming from the Alvevo representative table
        /// Currently, when you login as a representative, this become the representative id, and has nothing to do with the wp_user.ID
        /// As a representative, all you can do is to perform an impersonation, either as a member of the member of a mobile user
        /// 
        /// when you get to non-representative mode, this value should be empty.
        /// </summary>
        [JsonProperty("representative_id")]
        public int? RepresentativeId { get; set; }

        [JsonProperty("is_pending_verification")]
        public bool IsPendingVerification { get; set; }

        /// <summary>
        /// Used by super representative
        /// </summary>
        [JsonProperty("other_representative_ids")]
        public IList<int> OtherRepresentativeIds { get; set; }

        [LiteDB.BsonIgnore]
        [JsonIgnore]
        public string Status
        {
            get => UserMetas.GetString(StatusKey);
            set => UserMetas.SetString(StatusKey, value);
        }

		/// <summary>
		/// The WordPress Id is the LiteDB key, and BsonId(false) means LiteDB never generates it.
		/// The Id must be set before the record is saved.
		/// </summary>
		[JsonIgnore]
		public object LiteDbId => this.Id;

		[LiteDB.BsonIgnore]
		[JsonIgnore]
		public bool HasSavedToken => !string.IsNullOrEmpty(this.MastercardToken);

		[LiteDB.BsonIgnore]
		[JsonIgnore]
		public string MastercardToken
		{
			get => UserMetas.GetString(MastercardTokenKey);
			set => UserMetas.SetString(MastercardTokenKey, value);
		}

		[LiteDB.BsonIgnore]
		[JsonIgnore]
		public decimal Outstanding
		{
			get => UserMetas.GetDecimal(OutstandingKey);
			set => UserMetas.SetDecimal(OutstandingKey, value);
		}

        //Get isPremium, if set to true
        //Only get appears in list and cell, where requires a price update (e.g. product landing > product)

        [LiteDB.BsonIgnore]
        [JsonIgnore]
        public bool IsPremium => ( this.PriceTag ?? "" ).Equals( "Premium", StringComparison.OrdinalIgnoreCase );

        /// <summary>
        /// NorroVosUser/Web User will need push message to Registration and mark as verified when they call to verify the phone number.
        /// </summary>
        [LiteDB.BsonIgnore]
        [JsonIgnore]
        public bool IsVerified
        {
            get
            {
                // A pending phone number that is not blank after trimming means the user is not
                // verified, whatever the server flag says. A whitespace-only pending phone is
                // ignored.
                if(!string.IsNullOrEmpty(this.BillingAddress?.PendingPhone?.Trim()))
                {
                    return false;
                }

                return !this.IsPendingVerification;
            }
        }

        /// <summary>
        /// Check debug mode
        /// </summary>
        [LiteDB.BsonIgnore]
        [JsonIgnore]
        public bool CanDebug => this.Can("debug");

		[LiteDB.BsonIgnore]
		[JsonIgnore]
		public string ReferralCode => UserMetas.GetString("ReferralCode");

		[LiteDB.BsonIgnore]
		[JsonIgnore]
		public int ReferCount => UserMetas.GetInt("ReferCount");


        /// <summary>
        /// The retailer is no longer available or have ceased businesses 
        /// </summary>
        [LiteDB.BsonIgnore]
        [JsonIgnore]
        public bool IsInactive => (this.Status ?? "").Equals( StatusInactive );

        /// <summary>
        /// the user is allowed to save document with a temporary document number
        /// 
        /// checked during landing page and new document page, used to avoid user from
        /// going to the editor page and find out that they cant click "new sales order"
        /// </summary>
        [LiteDB.BsonIgnore]
        [JsonIgnore]
        public bool IsSalesOrderTemporaryNumberEnabled => GetIsTemporaryDocumentNumberEnabled("sales_order");

        [LiteDB.BsonIgnore]
        [JsonIgnore]
        public bool IsInvoiceTemporaryNumberEnabled => GetIsTemporaryDocumentNumberEnabled("invoice");

        [LiteDB.BsonIgnore]
        [JsonIgnore]
        public bool IsCreditNoteTemporaryNumberEnabled => GetIsTemporaryDocumentNumberEnabled("credit_note");

        [LiteDB.BsonIgnore]
        [JsonIgnore]
        public bool IsPaymentTemporaryNumberEnabled => GetIsTemporaryDocumentNumberEnabled("payment");

        [LiteDB.BsonIgnore]
        private bool GetIsTemporaryDocumentNumberEnabled( string documentTypeSlug )
        {
            // A null or empty list, or no entry for the slug, both mean temporary numbers are off.
            // The slug is compared case-sensitively.
            if( this.LastDocumentNumbers.IsNullOrEmpty() )
            {
                return false;
            }

            var target = this.LastDocumentNumbers.FirstOrDefault( i => i.DocumentType.Equals( documentTypeSlug ) );
            if(target == null)
            {
                return false;
            }

            return target.TemporaryDocumentNumber;
        }

        /// <summary>
        /// The index names come from the constant names through nameof, and the expressions
        /// lower-case the values so lookups can ignore case. The last four indexes are built on
        /// computed properties by name, so those properties must stay stored, without BsonIgnore.
        /// </summary>
        public LiteIndex[] GetIndexes( )
        {
	        var indexes = new LiteIndex[]
	        {
		        new LiteIndex( nameof(BillingAddressCompanyLowerExpression), BillingAddressCompanyLowerExpression ),
		        new LiteIndex( nameof(BillingAddressPhoneLowerExpression), BillingAddressPhoneLowerExpression ),
		        new LiteIndex( nameof(DebtorCodeToLowerExpression), DebtorCodeToLowerExpression ),
		        new LiteIndex( nameof(EmailLowerExpression), EmailLowerExpression ),
		        new LiteIndex( nameof(FullNameLowerExpression), FullNameLowerExpression ),
		        new LiteIndex( nameof(RolesIdExpression), RolesIdExpression ),
		        new LiteIndex( nameof( this.IsCustomer ) ),
		        new LiteIndex( nameof( this.IsConsumer ) ),
                new LiteIndex( nameof(IsSupplier)),
                new LiteIndex( nameof(IsBranch))
            };

	        return indexes;
        }
    }
}
