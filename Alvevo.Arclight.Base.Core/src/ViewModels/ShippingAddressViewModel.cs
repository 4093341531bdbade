/*
 * Edits one shipping address and hands the result back to the page that opened it. Initialization
 * copies the incoming address into bindable properties, then fills the country, state and region
 * lists. Each setter raises change notices for the checks that depend on it, so CanSave and
 * IsAddressValid stay current as the user types. Choosing a country replaces the state list, and
 * an empty or missing list clears the selected state. Save and delete both close the page with a
 * tuple whose flag is true; delete sends a null address.
 */
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.SharedLibrary.Utils;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    /// <summary>
    /// The result tuple is the address to keep (null after a delete) and a flag that both save and
    /// delete set to true.
    /// </summary>
    public class ShippingAddressViewModel : BaseViewModel<ShippingAddressParameter, (WpAddress Address, bool ShouldReloadList)>
    {
        /// <summary>
        /// Supplies the region-aware phone check that IsValidPhoneFormat calls after its own null
        /// and length checks.
        /// </summary>
        protected readonly IPhoneValidationService _phoneValidation;

        public override string Title => InitialParameter?.Title;
        public bool IsEditable => InitialParameter.IsEditable;
        /// <summary>
        /// Reads the permission from the signed-in user, so it reflects Session.CurrentUser at the
        /// time of binding.
        /// </summary>
        public bool IsUserAllowedToDeleteShippingAddresses => Session.CurrentUser.Can("delete_customer_shipping_addresses");

        private string _phoneNumber;
        public string PhoneNumber
        {
            get => _phoneNumber;
            set
            {
                // All text setters follow one pattern: an unchanged value returns early with no
                // notices, and the dependent checks are raised before the property itself.
                if (string.Equals(_phoneNumber, value))
                {
                    return;
                }

                _phoneNumber = value;

                RaisePropertyChanged(nameof(IsPhoneNumberValid));
                RaisePropertyChanged(nameof(CanSave));
                RaisePropertyChanged(nameof(PhoneNumber));
            }
        }

        private string _email;
        public string Email
        {
            get => _email;
            set
            {
                if (string.Equals(_email, value))
                {
                    return;
                }

                _email = value;

                RaisePropertyChanged(nameof(IsEmailValid));
                RaisePropertyChanged(nameof(CanSave));
                RaisePropertyChanged(nameof(Email));
            }
        }

        private string _firstName;
        public string FirstName
        {
            get => _firstName;
            set
            {
                if (string.Equals(_firstName, value))
                {
                    return;
                }

                _firstName = value;

                // Name validity isn't part of CanSave, so this setter raises only the name's own
                // check and not CanSave.
                RaisePropertyChanged(nameof(IsFirstNameValid));
                RaisePropertyChanged(nameof(FirstName));
            }
        }

        private string _lastName;
        public string LastName
        {
            get => _lastName;
            set
            {
                if (string.Equals(_lastName, value))
                {
                    return;
                }

                _lastName = value;

                RaisePropertyChanged(nameof(IsLastNameValid));
                RaisePropertyChanged(nameof(LastName));
            }
        }

        private string _streetAddressLine1;
        public string StreetAddressLine1
        {
            get => _streetAddressLine1;
            set
            {
                if (string.Equals(_streetAddressLine1, value))
                {
                    return;
                }

                _streetAddressLine1 = value;

                RaisePropertyChanged(nameof(IsStreetAddressLine1Valid));
                RaisePropertyChanged(nameof(IsAddressValid));
                RaisePropertyChanged(nameof(CanSave));
                RaisePropertyChanged(nameof(StreetAddressLine1));
            }
        }

        private string _streetAddressLine2;
        public string StreetAddressLine2
        {
            get => _streetAddressLine2;
            set
            {
                if (string.Equals(_streetAddressLine2, value))
                {
                    return;
                }

                // The second street line is optional, so it feeds no validity check and raises no
                // dependents.
                _streetAddressLine2 = value;

                RaisePropertyChanged(nameof(StreetAddressLine2));
            }
        }

        private string _postcode;
        public string Postcode
        {
            get => _postcode;
            set
            {
                if (string.Equals(_postcode, value))
                {
                    return;
                }

                _postcode = value;

                RaisePropertyChanged(nameof(IsPostcodeValid));
                RaisePropertyChanged(nameof(IsAddressValid));
                RaisePropertyChanged(nameof(CanSave));
                RaisePropertyChanged(nameof(Postcode));
            }
        }

        private string _city;
        public string City
        {
            get => _city;
            set
            {
                if (string.Equals(_city, value))
                {
                    return;
                }

                _city = value;

                RaisePropertyChanged(nameof(IsCityValid));
                RaisePropertyChanged(nameof(IsAddressValid));
                RaisePropertyChanged(nameof(CanSave));
                RaisePropertyChanged(nameof(City));
            }
        }

        private WpState _selectedState;
        public WpState SelectedState
        {
            get => _selectedState;
            set
            {
                // Object equality; for a type that doesn't override Equals this compares
                // references, so an equal state from another lookup still counts as a change.
                if (Equals(_selectedState, value))
                {
                    return;
                }

                _selectedState = value;

                RaisePropertyChanged(nameof(IsSelectedStateValid));
                RaisePropertyChanged(nameof(IsAddressValid));
                RaisePropertyChanged(nameof(CanSave));
                RaisePropertyChanged(nameof(SelectedState));
            }
        }

        public string Label => InitialParameter?.Label;
        public string ActionButtonLabel => InitialParameter.IsEditing ? AppResource.Save : AppResource.Create;

        private IList<WpState> _states;
        public IList<WpState> States
        {
            get => _states;
            set
            {
                // Equality here is the list's own Equals, which for ordinary list types is a
                // reference comparison: assigning the same list again does nothing.
                if (Equals(States, value))
                {
                    return;
                }

                _states = value;
                // Runs before States is raised, so an empty or null list clears SelectedState
                // through SetSelectedStateIfExists.
                SetSelectedStateIfExists(value);
                RaisePropertyChanged(nameof(States));
            }
        }

        private WpCountry _selectedCountry;
        public WpCountry SelectedCountry
        {
            get => _selectedCountry;
            set
            {
                if (Equals(_selectedCountry, value))
                {
                    return;
                }

                _selectedCountry = value;

                // State validity depends on the country, so it is raised here along with the
                // country's own checks before the state list is replaced.
                RaisePropertyChanged(nameof(IsSelectedStateValid));
                RaisePropertyChanged(nameof(IsAddressValid));
                RaisePropertyChanged(nameof(CanSave));
                RaisePropertyChanged(nameof(IsSelectedCountryValid));
                RaisePropertyChanged(nameof(SelectedCountry));

                // Passes null when the country is null; SetStatesIfExists turns null or empty into
                // a null States, which in turn clears SelectedState.
                SetStatesIfExists(value?.States);
            }
        }

        private IList<WpCountry> _countries;
        public IList<WpCountry> Countries
        {
            get => _countries;
            set
            {
                if (Equals(Countries, value))
                {
                    return;
                }

                _countries = value;
                RaisePropertyChanged(nameof(Countries));
            }
        }


        private IEnumerable<string> _regions;
        public IEnumerable<string> Regions
        {
            get => _regions;
            set
            {
                if (Equals(Regions, value))
                {
                    return;
                }
                _regions = value;
                RaisePropertyChanged(nameof(Regions));
            }
        }

        private string _selectedRegion;
        public string SelectedRegion
        {
            get => _selectedRegion;
            set
            {
                if (string.Equals(_selectedRegion, value))
                {
                    return;
                }

                _selectedRegion = value;

                // The region is the second input to the phone check, so changing it can flip both
                // phone validity and CanSave.
                RaisePropertyChanged(nameof(IsPhoneNumberValid));
                RaisePropertyChanged(nameof(CanSave));
                RaisePropertyChanged(nameof(SelectedRegion));
            }
        }

        private bool IsFirstNameValid => !string.IsNullOrWhiteSpace(FirstName);
        private bool IsLastNameValid => !string.IsNullOrWhiteSpace(LastName);
        /// <summary>
        /// Passes when the number fits the region, or whenever the phone field is hidden, so a
        /// hidden field never blocks saving.
        /// </summary>
        private bool IsPhoneNumberValid => IsValidPhoneFormat(PhoneNumber, SelectedRegion) || !IsPhoneInputVisible;
        private bool IsEmailValid => EmailValidationUtil.IsValidEmailFormat(Email);
        private bool IsStreetAddressLine1Valid => !string.IsNullOrWhiteSpace(StreetAddressLine1);
        private bool IsCityValid => !string.IsNullOrWhiteSpace(City);
        private bool IsPostcodeValid => !string.IsNullOrWhiteSpace(Postcode);
        private bool IsSelectedStateValid => IsValidState(SelectedCountry, SelectedState);

        private bool IsSelectedCountryValid
        {
            get
            {
                // The country counts as valid only if its code is found again by
                // WpCountry.GetCountry.
                var country = WpCountry.GetCountry(SelectedCountry.Code);
                return country != null;
            }
        }

        public bool IsAddressValid => IsStreetAddressLine1Valid && IsPostcodeValid && IsCityValid && IsSelectedStateValid && IsSelectedCountryValid;
        /// <summary>
        /// Saving also needs a valid email and phone and an editable form; the names and the state
        /// list have no part in it beyond IsAddressValid.
        /// </summary>
        public bool CanSave => IsEmailValid && IsPhoneNumberValid && IsAddressValid && IsEditable;

        /// <summary>
        /// A new Command is built on each read, and its can-execute check is only IsEditable, not
        /// CanSave; SaveAddressAsync checks CanSave itself.
        /// </summary>
        public ICommand SaveAddressCommand => new Command(async () => await SaveAddressAsync(), () => IsEditable);
        public ICommand DeleteAddressCommand => new Command(async () => await DeleteAddressAsync(), () => IsEditable);

        public override Task Initialize()
        {
            // The initializer is handed to RunInBackground and not awaited, so Initialize returns
            // a completed task straight away.
            RunInBackground(InitializeShippingAddress);

            return Task.CompletedTask;
        }

        public void InitializeShippingAddress()
        {
            var address = InitialParameter.Address;
            PhoneNumber = address.Phone;
            Email = address.Email;
            FirstName = address.FirstName;
            LastName = address.LastName;
            StreetAddressLine1 = address.StreetAddressLine1;
            StreetAddressLine2 = address.StreetAddressLine2;
            Postcode = address.Postcode;
            City = address.City;
            // The region list holds the single code "MY", and it is selected at once so the phone
            // check has a region.
            Regions = new List<string> { "MY" };
            SelectedRegion = "MY";

            Countries = WpCountry.SupportedCountries;
            // An address whose country can't be resolved falls back to the code "MY".
            SelectedCountry = WpCountry.GetCountryOrDefault(address.Country, "MY");
            // When the country setter has already set this list, the early return makes this a
            // no-op; otherwise an empty list clears the state.
            States = SelectedCountry.States;
            // The state is set last because the country and state-list assignments above can clear
            // it.
            SelectedState = WpState.GetState(address.Country, address.State);
        }

        public ShippingAddressViewModel(IPhoneValidationService phoneValidation)
        {
            _phoneValidation = phoneValidation;
        }

        public async Task SaveAddressAsync()
        {
            // Guards against a call from a binding or code path that skipped the command's
            // can-execute check.
            if (!CanSave)
            {
                return;
            }

            // With no state chosen, State is stored as an empty string rather than null.
            WpAddress address = new WpAddress
            {
                Phone = PhoneNumber,
                Email = Email,
                FirstName = FirstName,
                LastName = LastName,
                StreetAddressLine1 = StreetAddressLine1,
                StreetAddressLine2 = StreetAddressLine2,
                Postcode = Postcode,
                City = City,
                State = SelectedState?.Code ?? string.Empty,
                Country = SelectedCountry.Code
            };

            // Closing with true tells the caller to reload its address list.
            await Navigation.Close(this, (address, true));
        }

        public async Task DeleteAddressAsync()
        {
            var isConfirmDelete = await Dialog.ConfirmAsync(AppResource.DeleteShippingAddressQuestion, AppResource.DeleteShippingAddress, AppResource.Delete, AppResource.Cancel);
            // On cancel the page stays open and returns nothing.
            if (isConfirmDelete)
            {
                // Send null as (address, true) the 'true' to indicate proceeding to delete
                await Navigation.Close(this, ((WpAddress)null, true));
            }
        }

        private bool IsValidPhoneFormat(string phoneNumber, string regionCode)
        {
            if (string.IsNullOrWhiteSpace(phoneNumber))
            {
                return false;
            }

            // Numbers shorter than seven characters fail here without a call to the service; for
            // example, "12345" has length 5 and returns false.
            if (phoneNumber.Length < 7)
            {
                return false;
            }

            return _phoneValidation.IsPossibleForRegion(phoneNumber, regionCode);
        }

        /// <summary>
        /// The phone field's visibility comes from cloud settings for this app configuration; when
        /// hidden, IsPhoneNumberValid passes.
        /// </summary>
        public bool IsPhoneInputVisible => Settings.CloudSettings.IsConsumerPhoneInputVisibleInApp(AppConfiguration);

        private void SetStatesIfExists(IList<WpState> states)
        {
            // Only a non-null list with at least one state is kept; null or empty gives States
            // null.
            if (states is { Count: > 0 })
            {
                States = states;
                return;
            }

            States = null;
        }

        private void SetSelectedStateIfExists(IList<WpState> states)
        {
            if (states is { Count: > 0 })
            {
                States = states;
                return;
            }

            // Runs when the new state list is null or empty, so no state stays selected for a
            // country without states.
            SelectedState = null;
        }
        private bool IsValidState(WpCountry country, WpState state)
        {
            // A missing country never passes; a country with no states needs no state and passes.
            if (country == null || (country?.States == null || !country.States.Any()))
            {
                return country != null;
            }

            // With states present, the selected state must be found in this country's list by its
            // code; a state from another country fails.
            var stateIsOfCountry = country.GetState(state?.Code ?? string.Empty);
            if (stateIsOfCountry == null)
            {
                return false;
            }

            return true;
        }
    }
}
