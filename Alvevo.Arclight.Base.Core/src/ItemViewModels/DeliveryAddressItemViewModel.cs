/*
 * Wraps one WordPress address as a selectable list item. The constructor copies the address fields
 * into properties that raise change notifications, then builds FullAddressString once by calling
 * ToString. Later changes to City, Phone and the other parts do not rebuild that string. Selection
 * is handed to the parent view model: ToggleSelectionCommand passes this item to the parent's own
 * command. Every setter returns early when the value is unchanged, so notifications fire only on
 * real changes.
 */
using System;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class DeliveryAddressItemViewModel : BaseItemViewModel
    {
        SelectDeliveryAddressViewModel parent;
        string fullNameString;
        Models.WordPress.WpAddress address;
        string city;
        string company;
        string country;
        string phone;
        string postcode;
        string state;
        string streetAddressLine1;
        string streetAddressLine2;
        string fullAddressString;
        string defaultIncotermType;
        string defaultIncotermFrom;
        string defaultIncotermTo;

		public DeliveryAddressItemViewModel(SelectDeliveryAddressViewModel parent,
			Models.WordPress.WpAddress address)
        {
            // Parent is set first because ToggleSelectionCommand reads it when the command runs.
            this.Parent = parent;

            this.FullNameString = address.ToFullNameString();
			this.Company = address.Company;
			this.StreetAddressLine1 = address.StreetAddressLine1;
			this.StreetAddressLine2 = address.StreetAddressLine2;
			this.City = address.City;
			this.Postcode = address.Postcode;
			this.State = address.State;
			this.Country = address.Country;
            this.Phone = address.Phone;
            // Address must be assigned before the ToString call below, because ToString reads
            // Address.Code and would throw if the field were still null.
            this.Address = address;

            this.DefaultIncotermType = address.DefaultIncotermType;
            this.DefaultIncotermFrom = address.DefaultIncotermFrom;
            this.DefaultIncotermTo = address.DefaultIncotermTo;
            // This is a snapshot taken at construction; no setter recomputes it.
            this.FullAddressString = this.ToString();
		}

        /// <summary>
        /// Changing the parent also raises a change for ToggleSelectionCommand, so bound views read
        /// the getter again and get a new command instance.
        /// </summary>
        public SelectDeliveryAddressViewModel Parent
        {
            get => parent;
            set
            {
                // object.Equals accepts null on either side, so setting null twice in a row raises
                // nothing.
                if(object.Equals(this.parent, value))
                {
                    return;
                }
                this.parent = value;
                this.RaisePropertyChanged(() => ToggleSelectionCommand);
                this.RaisePropertyChanged(() => this.Parent);
            }
        }

		public string FullNameString
		{
			get => this.fullNameString;
			set
			{
				// The ordinal comparison treats case differences as changes, so "smith" replaced
				// by "Smith" raises a notification.
				if (String.Equals(fullNameString, value, StringComparison.Ordinal))
				{
					return;
				}

				this.fullNameString = value;
				this.RaisePropertyChanged(() => FullNameString);
			}
		}

        public Models.WordPress.WpAddress Address
		{
			get => address;
			set
			{
                if(object.Equals(this.address, value))
                {
                    return;
                }
				this.address = value;
				this.RaisePropertyChanged(() => this.Address);
			}
		}

		public string City
		{
			get => this.city;
			set
			{
				if (String.Equals(this.city, value, StringComparison.Ordinal))
				{
					return;
				}

				this.city = value;
				this.RaisePropertyChanged(() => this.City);
			}
		}

        public string Company
		{
			get => company;
			set
			{
				if (string.Equals(this.company, value, StringComparison.Ordinal))
				{
					return;
				}

				this.company = value;
				this.RaisePropertyChanged(() => this.Company);
			}
		}

		public string Country
		{
			get => this.country;
			set
			{
				if (string.Equals(this.country, value, StringComparison.Ordinal))
				{
					return;
				}

				this.country = value;
				this.RaisePropertyChanged(() => this.Country);
			}
		}

		public string Phone
		{
			get => this.phone;
			set
			{
				if (string.Equals(this.phone, value, StringComparison.Ordinal))
				{
					return;
				}

				this.phone = value;
				this.RaisePropertyChanged(() => this.Phone);
			}
		}

		public string Postcode
		{
			get => this.postcode;
			set
			{
				if (string.Equals(this.postcode, value, StringComparison.Ordinal))
				{
					return;
				}

				this.postcode = value;
				this.RaisePropertyChanged(() => this.Postcode);
			}
		}

		public string State
		{
			get => this.state;
			set
			{
				if (string.Equals(this.state, value, StringComparison.Ordinal))
				{
					return;
				}

				this.state = value;
				this.RaisePropertyChanged(() => this.State);
			}
		}

		public string StreetAddressLine1
		{
			get => this.streetAddressLine1;
			set
			{
				if (string.Equals(this.streetAddressLine1, value, StringComparison.Ordinal))
				{
					return;
				}

				this.streetAddressLine1 = value;
				this.RaisePropertyChanged(() => this.StreetAddressLine1);
			}
		}

		public string StreetAddressLine2
		{
			get => this.streetAddressLine2;
			set
			{
				if (string.Equals(this.streetAddressLine2, value, StringComparison.Ordinal))
				{
					return;
				}

				this.streetAddressLine2 = value;
				this.RaisePropertyChanged(() => this.StreetAddressLine2);
			}
		}

		public string FullAddressString
		{
			get => this.fullAddressString;
			set
			{
				if (string.Equals(this.fullAddressString, value, StringComparison.Ordinal))
				{
					return;
				}

				this.fullAddressString = value;
				this.RaisePropertyChanged(() => this.FullAddressString);
			}
		}

        /// <summary>
        /// The three incoterm values are copied from the address but are not used in ToString.
        /// </summary>
        public string DefaultIncotermType
		{
            get => this.defaultIncotermType;
			set
			{
                if (string.Equals(this.defaultIncotermType, value, StringComparison.Ordinal))
				{
					return;
				}

                this.defaultIncotermType = value;
                this.RaisePropertyChanged(() => this.DefaultIncotermType);
			}
		}

        public string DefaultIncotermFrom
		{
            get => this.defaultIncotermFrom;
			set
			{
                if (string.Equals(this.defaultIncotermFrom, value, StringComparison.Ordinal))
				{
					return;
				}

                this.defaultIncotermFrom = value;
                this.RaisePropertyChanged(() => this.DefaultIncotermFrom);
			}
		}

        public string DefaultIncotermTo
		{
            get => this.defaultIncotermTo;
			set
			{
                if (string.Equals(this.defaultIncotermTo, value, StringComparison.Ordinal))
				{
					return;
				}

                this.defaultIncotermTo = value;
                this.RaisePropertyChanged(() => this.DefaultIncotermTo);
			}
		}



		/// <summary>
		/// Each read of this expression-bodied property builds a new Command. Running it forwards
		/// this item to the parent's command and throws if Parent is null.
		/// </summary>
		public ICommand ToggleSelectionCommand => new Command(() =>
		{
			Parent.ToggleSelectionCommand.Execute(this);
		});

		/// <summary>
		/// Builds the display text from the optional code line, the name, an optional phone part
		/// and a comma-separated address built from parts that are not blank.
		/// </summary>
		public override string ToString()
        {
            var text = string.Empty;

            // The code line is added only when Address.Code is not blank; this line needs Address
            // to be non-null.
            text += string.IsNullOrWhiteSpace(this.Address.Code) ? string.Empty : this.Address.Code + "\n";
            text += this.FullNameString;

            if (!string.IsNullOrWhiteSpace(this.Phone))
            {
                // Passing string.Empty as the previous text means the phone part never gets a
                // leading comma.
                text += ToLineOrEmpty("Tel: " + this.Phone, string.Empty);
                text += "\n";
            }

            var addressText = string.Empty;

			addressText += this.ToLineOrEmpty(this.StreetAddressLine1, addressText);
			addressText += this.ToLineOrEmpty(this.StreetAddressLine2, addressText);
			addressText += this.ToLineOrEmpty(this.City, addressText);
			addressText += this.ToLineOrEmpty(this.State, addressText);
			addressText += this.ToLineOrEmpty(this.Postcode, addressText);
			addressText += this.ToLineOrEmpty(this.Country, addressText);

            // Trim removes the trailing newline added after the phone when no address part
            // follows, and any surrounding whitespace.
            return (text + addressText).Trim();
		}

		/// <summary>
		/// Trims the part, using ?. so a null part is allowed. A blank part gives an empty string.
		/// When the previous text is blank, the part is returned as it is; otherwise ", " is put in
		/// front of it.
		/// </summary>
		String ToLineOrEmpty(String str, String prevStr)
		{
			str = str?.Trim();

			if (String.IsNullOrWhiteSpace(prevStr))
			{
				return String.IsNullOrWhiteSpace(str) ? String.Empty : str;
			}

			return !String.IsNullOrWhiteSpace(str) ? $", {str}" : String.Empty;
		}
    }
}
