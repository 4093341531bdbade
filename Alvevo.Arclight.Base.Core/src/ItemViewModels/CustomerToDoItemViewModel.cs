/*
 * Builds a customer to-do list row from a WpUser. The constructor copies the display fields once
 * and keeps the user itself. Every property raises a change notification only when its value
 * actually changes, with strings compared ordinally. This lets the row be bound in the UI, and its
 * selection and visit flags be changed later.
 */
using System;
using System.Linq;
using Alvevo.SharedLibrary.ExtensionMethods;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
	public class CustomerToDoItemViewModel : BaseItemViewModel
	{
		string code;
		string companyName;
		string fullName;
		int userId;
		bool isToggleSelectionEnabled;
		string priceTagsString;
		string rolesString;
		CustomerCreditStatus creditStatus;
		bool isVisited;
		bool isUserToVisit;
		WpUser user;

		public CustomerToDoItemViewModel(WpUser user)
		{
			// Only users flagged as customers show a debtor code; all others get an empty code.
			Code = user.IsCustomer ? user.DebtorCode : string.Empty;
			// Falls back to the full name when the company name is null, empty or whitespace.
			CompanyName = !string.IsNullOrWhiteSpace(user.GetCompanyName()) ? user.GetCompanyName() : user.GetFullName();
			FullName = user.GetFullName();
			UserId = user.Id;

			// Price tags are joined and wrapped in parentheses; null or empty tags give an empty
			// string.
			PriceTagsString = user.PriceTags?.Any() == true ? $"({user.PriceTags.SafeJoin(", ", false)})" : string.Empty;
			// Null Roles short-circuits the whole chain, so RolesString becomes null rather than
			// an empty string as PriceTagsString would.
			RolesString = user.Roles?.Select(role => role.Name).SafeJoin(", ", false);
			// The two credit flags are copied into a new object, so later changes to the user's
			// flags are not reflected here.
			CreditStatus = new CustomerCreditStatus()
			{
				ToBlock = user.ToBlock,
				CreditWarning = user.CreditWarning
			};
			User = user;
		}
		public string Code
		{
			get => code;
			set
			{
				if (string.Equals(code, value, StringComparison.Ordinal))
				{
					return;
				}

				code = value;
				RaisePropertyChanged(() => Code);
			}
		}

		public string CompanyName
		{
			get => companyName;
			set
			{
				if (string.Equals(companyName, value, StringComparison.Ordinal))
				{
					return;
				}

				companyName = value;
				RaisePropertyChanged(() => CompanyName);
			}
		}

		public string FullName
		{
			get => fullName;
			set
			{
				if (string.Equals(fullName, value, StringComparison.Ordinal))
				{
					return;
				}

				fullName = value;
				RaisePropertyChanged(() => FullName);
			}
		}

		public int UserId
		{
			get => userId;
			set
			{
				if (userId == value)
				{
					return;
				}

				userId = value;
				RaisePropertyChanged(() => UserId);
			}
		}

		/// <summary>
		/// This flag, IsVisited and IsUserToVisit are not set by the constructor and start as
		/// false.
		/// </summary>
		public bool IsToggleSelectionEnabled
		{
			get => isToggleSelectionEnabled;
			set
			{
				if (isToggleSelectionEnabled == value)
				{
					return;
				}

				isToggleSelectionEnabled = value;
				RaisePropertyChanged(() => IsToggleSelectionEnabled);
			}
		}

		public string PriceTagsString
		{
			get => priceTagsString;
			set
			{
				if (string.Equals(priceTagsString, value, StringComparison.Ordinal))
				{
					return;
				}
				priceTagsString = value;
				RaisePropertyChanged(() => PriceTagsString);
			}
		}
		public string RolesString
		{
			get => rolesString;
			set
			{
				if (string.Equals(rolesString, value, StringComparison.Ordinal))
				{
					return;
				}
				rolesString = value;
				RaisePropertyChanged(() => RolesString);
			}
		}
		public CustomerCreditStatus CreditStatus
		{
			get => creditStatus;
			set
			{
				// CustomerCreditStatus does not override Equals, so a different instance with the
				// same flags still counts as a change.
				if (Equals(creditStatus, value)) return;
				creditStatus = value;
				RaisePropertyChanged(() => CreditStatus);
			}
		}
		public bool IsVisited
		{
			get => isVisited;
			set
			{
				if (isVisited == value)
				{
					return;
				}

				isVisited = value;
				RaisePropertyChanged(() => IsVisited);
			}
		}

		public bool IsUserToVisit
		{
			get => isUserToVisit;
			set
			{
				if (isUserToVisit == value)
				{
					return;
				}

				isUserToVisit = value;
				RaisePropertyChanged(() => IsUserToVisit);
			}
		}

		public WpUser User
		{
			get => user;
			set
			{
				if (Equals(user, value)) return;
				user = value;
				RaisePropertyChanged(() => User);
			}
		}

		public class CustomerCreditStatus
		{
			public bool ToBlock { get; set; }
			public bool CreditWarning { get; set; }
		}
	}
}
