/*
 * Backs a page that shows and edits a user's details, creates a new customer or consumer account,
 * creates or updates a sub-user, adds a shipping address to the selected customer, and pauses the
 * account by marking it inactive. The mode comes from InitialParameter.UserDetailsMode and decides
 * which fields show, which validation rule ValidateSave applies, and which save path
 * SaveOrCreateUserDetails runs. Each input setter raises change events for the validity flags, the
 * save command and CanSave, so the page re-reads them. Initialize must run first: it loads the
 * viewed user, the country and state lists, and the phone regions. Picked photos and files collect
 * in MediaAttachmentItems and are uploaded before a new user is sent. A shared _isRunning flag
 * stops the photo and file pickers from overlapping.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Constants;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Exceptions;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.SharedLibrary.Utils;
using FFImageLoading;
using Force.DeepCloner;
using Humanizer;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Plugin.Media.Abstractions;
using Refit;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;
using WpCountry = Alvevo.Arclight.Base.Core.Models.WordPress.WpCountry;
using WpState = Alvevo.Arclight.Base.Core.Models.WordPress.WpState;
using WpAddress = Alvevo.Arclight.Base.Core.Models.WordPress.WpAddress;
using WpRole = Alvevo.Arclight.Base.Core.Models.WordPress.WpRole;
using WpError = Alvevo.Arclight.Base.Core.Models.WordPress.WpError;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
	public class UserDetailsViewModel : BaseViewModel<UserDetailsParameter, WpUser>, IFullNamesInput
	{
		private readonly IUserRepository _userRepository;
		/// <summary>
		/// Used to check phone numbers, to normalize them with the selected region before sending,
		/// and to set the default region code in Initialize.
		/// </summary>
		protected readonly IPhoneValidationService _phoneValidation;
		private readonly IMedia _media;
		private readonly IPhotoService _photo;
		private readonly ICameraService _camera;
		private readonly IBrowser _browser;
		/// <summary>
		/// Both this field and _filePickingService hold an IFilePickingService: this one serves the
		/// multi-file picker in PickFilesAsync, the other the single pick in PickPhotoAsync.
		/// </summary>
		private readonly IFilePickingService _fileService;
		private readonly IPdfExecutor _pdfExecutor;
		private readonly IFilePickingService _filePickingService;
		/// <summary>
		/// Shared guard for TakePhotoAsync, PickPhotoAsync and PickFilesAsync. A call that starts
		/// while another is running returns at once, and each of them clears the flag in finally.
		/// </summary>
		private bool _isRunning;
		private bool _isPauseActivityPopupVisible;
		private bool _isBusy;
		private string _firstName;
		private string _lastName;
		private string _email;
		private string _phoneNumber;
		private string _companyName;
		private string _companyRegistrationNumber;
		private string _streetAddressLine1;
		private string _streetAddressLine2;
		private string _postcode;
		private string _city;
		private IList<WpState> _states;
		private WpState _selectedState;
		private IList<WpCountry> _countries;
		private WpCountry _selectedCountry;
		private List<string> _regions;
		private string _selectedRegion;
		private IList<WpAttachment> _attachment;
		/// <summary>
		/// Next number for a shipping address. It serves both as the label suffix and as the
		/// PrimaryKey used to find the item later. It only grows, so keys stay unique after
		/// deletes: with addresses 1 to 3 loaded it is 4, and removing address 2 leaves keys 1 and
		/// 3.
		/// </summary>
		private int runningShippingAddressPrimaryKey = 1;
		private ObservableCollection<ShippingAddressItemViewModel> _shippingAddresses = new ObservableCollection<ShippingAddressItemViewModel>();
		private ObservableCollection<MediaAttachmentItemViewModel> _mediaAttachmentItems = new ObservableCollection<MediaAttachmentItemViewModel>();

		/// <summary>
		/// The two modes for which IsSubUserMode is true. In these modes state, city and postcode
		/// editing is off, and email and last-name visibility follow SubuserAttributeList.
		/// </summary>
		private static readonly UserDetailsMode[] SubUserModes =
		{
			UserDetailsMode.CreateSubUser,
			UserDetailsMode.UpdateSubUser
		};

		public UserDetailsViewModel(
			IPhoneValidationService phoneValidation,
			IUserRepository userRepository,
			IPhotoService photo,
			ICameraService camera,
			IFilePickingService fileService,
			IPdfExecutor pdfExecutor,
			IFilePickingService filePickingService,
			IBrowser browser)
		{
			_userRepository = userRepository;
			_phoneValidation = phoneValidation;
			_photo = photo;
			_camera = camera;
			_fileService = fileService;
			_pdfExecutor = pdfExecutor;
			_filePickingService = filePickingService;
			_browser = browser;
		}

		public bool IsDocumentVisible => !IsDirect && !IsDirectB2C;

		public bool IsPopupBackgroundVisible => IsPauseActivityPopupVisible;

		/// <summary>
		/// Null when no parameter or no sub-user was passed, which makes
		/// ShowSubUserFieldsForEditMode do nothing.
		/// </summary>
		private WpSubUser UpdatedSubUser => InitialParameter?.UpdatedSubUser;

		public bool IsLastNameVisible => IsLastNameVisibleInPage(UserDetailsMode);

		/// <summary>
		/// Each read builds a new Command, so a binding that re-reads the property gets a fresh
		/// instance.
		/// </summary>
		public Command CancelPauseAccountCommand
		{
			get { return new Command(() => { ShowPauseAccountPopup(false); }); }
		}

		public Command ConfirmPauseAccountCommand
		{
			get { return new Command(async () => { await ConfirmPauseAccountAsync(); }); }
		}

		public Command PauseAccountCommand
		{
			get { return new Command(() => { ShowPauseAccountPopup(true); }); }
		}

		/// <summary>
		/// The setter also raises IsPopupBackgroundVisible, because that property only mirrors this
		/// one.
		/// </summary>
		public bool IsPauseActivityPopupVisible
		{
			get => _isPauseActivityPopupVisible;
			private set
			{
				if (_isPauseActivityPopupVisible == value)
				{
					return;
				}

				_isPauseActivityPopupVisible = value;

				RaisePropertyChanged(() => IsPopupBackgroundVisible);
				RaisePropertyChanged(() => IsPauseActivityPopupVisible);
			}
		}

		public bool ShouldShowPauseButton => IsDirectB2C;

		public bool IsSaveDetailsButtonVisible => IsB2B;

		/// <summary>
		/// Outside the sub-user modes this follows the cloud consumer setting. In a sub-user mode
		/// an empty attribute list shows the field, otherwise the list must hold "Email" in any
		/// case: ["phone","EMAIL"] gives true, and null entries are compared as empty text.
		/// </summary>
		public bool IsEmailInputVisible
		{
			get
			{
				if (!IsSubUserMode(UserDetailsMode))
				{
					return Settings.CloudSettings.IsConsumerEmailInputVisibleInApp(AppConfiguration);
				}

				if (SubuserAttributeList.Count <= 0)
				{
					return true;
				}

				return SubuserAttributeList.Any(i => (i ?? "").Equals(nameof(WpUser.Email), StringComparison.OrdinalIgnoreCase));
			}
		}

		public bool IsEditEmailVisible => IsEmailInputVisible && !IsCreateMode;

		public override string Title => InitialParameter?.Title;

		/// <summary>
		/// The setter re-raises every command gated on !IsBusy, so bound controls read a new
		/// command and query CanExecute again. It also re-raises CanSave, because ValidateSave
		/// returns false while busy.
		/// </summary>
		public bool IsBusy
		{
			get => _isBusy;
			set
			{
				if (_isBusy == value)
				{
					return;
				}

				_isBusy = value;

				RaisePropertyChanged(() => TakePhotoCommand);
				RaisePropertyChanged(() => PickPhotoCommand);
				RaisePropertyChanged(() => PickFilesCommand);
				RaisePropertyChanged(() => CreateNewShippingAddressCommand);
				RaisePropertyChanged(() => SaveOrCreateUserDetailsCommand);
				RaisePropertyChanged(() => CanSave);
				RaisePropertyChanged(() => IsBusy);
			}
		}

		/// <summary>
		/// Setting the same text again, compared ordinally, returns early and raises nothing.
		/// Otherwise the validity flag, the save command and CanSave are re-raised. The other text
		/// inputs follow the same pattern.
		/// </summary>
		public string FirstName
		{
			get => _firstName;
			set
			{
				if (string.Equals(_firstName, value, StringComparison.Ordinal))
				{
					return;
				}

				_firstName = value;

				RaisePropertyChanged(() => IsFirstNameValid);
				RaisePropertyChanged(() => SaveOrCreateUserDetailsCommand);
				RaisePropertyChanged(() => CanSave);
				RaisePropertyChanged(() => FirstName);
			}
		}

		public string FirstNameText => UiUtils.GetFirstNameText(AppConfiguration);

		public string LastName
		{
			get => _lastName;
			set
			{
				if (string.Equals(_lastName, value, StringComparison.Ordinal))
				{
					return;
				}

				_lastName = value;

				RaisePropertyChanged(() => IsLastNameValid);
				RaisePropertyChanged(() => SaveOrCreateUserDetailsCommand);
				RaisePropertyChanged(() => CanSave);
				RaisePropertyChanged(() => LastName);
			}
		}

		public string Email
		{
			get => _email;
			set
			{
				if (string.Equals(_email, value, StringComparison.Ordinal))
				{
					return;
				}

				_email = value;

				RaisePropertyChanged(() => IsEmailInitialized);
				RaisePropertyChanged(() => IsEmailValid);
				RaisePropertyChanged(() => SaveOrCreateUserDetailsCommand);
				RaisePropertyChanged(() => CanSave);
				RaisePropertyChanged(() => Email);
			}
		}

		public bool IsEmailInitialized => Email == null;

		/// <summary>
		/// Phone changes also affect IsAddressValid and NormalizedPhoneNumber, so both are
		/// re-raised along with the usual flags.
		/// </summary>
		public string PhoneNumber
		{
			get => _phoneNumber;
			set
			{
				if (string.Equals(_phoneNumber, value, StringComparison.Ordinal))
				{
					return;
				}

				_phoneNumber = value;

				RaisePropertyChanged(() => IsPhoneNumberValid);
				RaisePropertyChanged(() => SaveOrCreateUserDetailsCommand);
				RaisePropertyChanged(() => IsAddressValid);
				RaisePropertyChanged(() => CanSave);
				RaisePropertyChanged(() => NormalizedPhoneNumber);
				RaisePropertyChanged(() => PhoneNumber);
			}
		}

		private bool IsFirstNameValid => !string.IsNullOrWhiteSpace(FirstName);

		/// <summary>
		/// The last name is only required when the page shows it.
		/// </summary>
		private bool IsLastNameValid => !IsLastNameVisible || !string.IsNullOrWhiteSpace(LastName);

		private bool IsEmailValid => !IsEmailInputVisible || EmailValidationUtil.IsValidEmailFormat(Email);

		/// <summary>
		/// A hidden phone input passes even when it is empty. Otherwise the number must pass
		/// IsValidPhoneFormat for the selected region.
		/// </summary>
		private bool IsPhoneNumberValid => IsValidPhoneFormat(PhoneNumber, SelectedRegion) || !IsPhoneInputVisible;

		public string CompanyName
		{
			get => _companyName;
			set
			{
				if (string.Equals(_companyName, value, StringComparison.Ordinal))
				{
					return;
				}

				_companyName = value;

				RaisePropertyChanged(() => IsCompanyNameValid);
				RaisePropertyChanged(() => SaveOrCreateUserDetailsCommand);
				RaisePropertyChanged(() => IsAddressValid);
				RaisePropertyChanged(() => CanSave);
				RaisePropertyChanged(() => CompanyName);
			}
		}

		public string CompanyRegistrationNumber
		{
			get => _companyRegistrationNumber;
			set
			{
				if (string.Equals(_companyRegistrationNumber, value, StringComparison.Ordinal))
				{
					return;
				}

				_companyRegistrationNumber = value;

				RaisePropertyChanged(() => IsCompanyRegistrationNumberValid);
				RaisePropertyChanged(() => CompanyRegistrationNumber);
			}
		}

		public string StreetAddressLine1
		{
			get => _streetAddressLine1;
			set
			{
				if (string.Equals(_streetAddressLine1, value, StringComparison.Ordinal))
				{
					return;
				}

				_streetAddressLine1 = value;

				RaisePropertyChanged(() => IsStreetAddressLine1Valid);
				RaisePropertyChanged(() => IsAddressValid);
				RaisePropertyChanged(() => SaveOrCreateUserDetailsCommand);
				RaisePropertyChanged(() => CanSave);
				RaisePropertyChanged(() => StreetAddressLine1);
			}
		}

		public string StreetAddressLine2
		{
			get => _streetAddressLine2;
			set
			{
				if (string.Equals(_streetAddressLine2, value, StringComparison.Ordinal))
				{
					return;
				}

				_streetAddressLine2 = value;

				RaisePropertyChanged(() => IsStreetAddressLine2Valid);
				RaisePropertyChanged(() => StreetAddressLine2);
			}
		}

		public string Postcode
		{
			get => _postcode;
			set
			{
				if (string.Equals(_postcode, value, StringComparison.Ordinal))
				{
					return;
				}

				_postcode = value;

				RaisePropertyChanged(() => IsPostcodeValid);
				RaisePropertyChanged(() => IsAddressValid);
				RaisePropertyChanged(() => SaveOrCreateUserDetailsCommand);
				RaisePropertyChanged(() => CanSave);
				RaisePropertyChanged(() => Postcode);
			}
		}

		public string City
		{
			get => _city;
			set
			{
				if (string.Equals(_city, value, StringComparison.Ordinal))
				{
					return;
				}

				_city = value;

				RaisePropertyChanged(() => IsCityValid);
				RaisePropertyChanged(() => IsAddressValid);
				RaisePropertyChanged(() => SaveOrCreateUserDetailsCommand);
				RaisePropertyChanged(() => CanSave);
				RaisePropertyChanged(() => City);
			}
		}

		/// <summary>
		/// A new list is passed to SetSelectedStateIfExists, which clears SelectedState when the
		/// list is null or empty. Otherwise the selection is left as it is, and IsValidState later
		/// decides whether it belongs to the country.
		/// </summary>
		public IList<WpState> States
		{
			get => _states;
			set
			{
				if (Equals(States, value))
				{
					return;
				}

				_states = value;

				SetSelectedStateIfExists(value);

				RaisePropertyChanged(() => States);
			}
		}

		/// <summary>
		/// The user being viewed: the SpecificUser passed in the parameter if there is one,
		/// otherwise the session user. The permission checks below use Session.CurrentUser instead,
		/// so they judge the signed-in user, not the viewed one.
		/// </summary>
		private WpUser CurrentUser => InitialParameter.SpecificUser ?? Session.CurrentUser;
		public bool IsUserAllowedToCreateShippingAddresses => Session.CurrentUser.Can("create_customer_shipping_addresses");
		public bool IsUserAllowedToViewShippingAddresses => Session.CurrentUser.Can("read_customer_shipping_addresses");
		public bool IsUserAllowedToEditShippingAddresses => Session.CurrentUser.Can("update_customer_shipping_addresses");
		public bool IsStateEditEnabled => !IsSubUserMode(UserDetailsMode);
		public bool IsCityEditEnabled => !IsSubUserMode(UserDetailsMode);
		public bool IsPostcodeEditEnabled => !IsSubUserMode(UserDetailsMode);

		public WpState SelectedState
		{
			get => _selectedState;
			set
			{
				if (Equals(_selectedState, value))
				{
					return;
				}

				_selectedState = value;

				RaisePropertyChanged(() => IsSelectedStateValid);
				RaisePropertyChanged(() => IsAddressValid);
				RaisePropertyChanged(() => SaveOrCreateUserDetailsCommand);
				RaisePropertyChanged(() => CanSave);
				RaisePropertyChanged(() => SelectedState);
			}
		}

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

				RaisePropertyChanged(() => Countries);
			}
		}

		/// <summary>
		/// After the notifications, the state list is replaced with the new country's states, or
		/// null if it has none. InitializeUserDetails therefore has to set the country before the
		/// state.
		/// </summary>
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

				RaisePropertyChanged(() => IsSelectedStateValid);
				RaisePropertyChanged(() => IsAddressValid);
				RaisePropertyChanged(() => SaveOrCreateUserDetailsCommand);
				RaisePropertyChanged(() => CanSave);
				RaisePropertyChanged(() => IsSelectedCountryValid);
				RaisePropertyChanged(() => SelectedCountry);

				SetStatesIfExists(value?.States);
			}
		}

		public List<string> Regions
		{
			get => _regions;
			private set
			{
				if (Equals(Regions, value))
				{
					return;
				}

				_regions = value;

				RaisePropertyChanged(() => Regions);
			}
		}

		private List<string> SubuserAttributeList => Settings.CloudSettings.Users.SubuserAttributeList;

		/// <summary>
		/// The region feeds both phone validation and normalization, so changing it re-raises their
		/// dependants.
		/// </summary>
		public string SelectedRegion
		{
			get => _selectedRegion;
			set
			{
				if (string.Equals(_selectedRegion, value, StringComparison.Ordinal))
				{
					return;
				}

				_selectedRegion = value;

				RaisePropertyChanged(() => IsPhoneNumberValid);
				RaisePropertyChanged(() => SaveOrCreateUserDetailsCommand);
				RaisePropertyChanged(() => IsAddressValid);
				RaisePropertyChanged(() => CanSave);
				RaisePropertyChanged(() => NormalizedPhoneNumber);
				RaisePropertyChanged(() => SelectedRegion);
			}
		}

		private bool IsCompanyNameValid => !string.IsNullOrWhiteSpace(CompanyName);

		private bool IsCompanyRegistrationNumberValid => !string.IsNullOrWhiteSpace(CompanyRegistrationNumber);

		private bool IsStreetAddressLine1Valid => !string.IsNullOrWhiteSpace(StreetAddressLine1);

		private bool IsStreetAddressLine2Valid => !string.IsNullOrWhiteSpace(StreetAddressLine2);

		private bool IsCityValid => !string.IsNullOrWhiteSpace(City);

		private bool IsPostcodeValid => !string.IsNullOrWhiteSpace(Postcode);

		private bool IsSelectedStateValid => IsValidState(SelectedCountry, SelectedState);

		/// <summary>
		/// The country counts as valid only when its code is found by WpCountry.GetCountry.
		/// </summary>
		private bool IsSelectedCountryValid => WpCountry.GetCountry(SelectedCountry.Code) != null;

		/// <summary>
		/// Falls back to ViewMode when no parameter was passed.
		/// </summary>
		private UserDetailsMode UserDetailsMode => InitialParameter?.UserDetailsMode ?? UserDetailsMode.ViewMode;

		public bool IsEditMode => UserDetailsMode == UserDetailsMode.EditMode;

		public bool IsCreateMode => UserDetailsMode == UserDetailsMode.CreateMode;
		
		public bool IsPhoneEnabled => IsCreateMode || IsSubUserMode(UserDetailsMode);

		public bool ShowAttachment => IsCreateMode;

		public bool IsAddShippingAddressMode => UserDetailsMode == UserDetailsMode.AddNewShippingAddressMode;

		public bool IsRepEditCreateMode => AppConfiguration.IsRep && !IsAddShippingAddressMode;

		/// <summary>
		/// A rep app with the Rep flag set returns true. A rep without it falls through to the
		/// Direct check, which only applies to direct apps. The flags are compared with == true, so
		/// an unset flag counts as false.
		/// </summary>
		public bool IsShippingAddressesEditable
		{
			get
			{
				if (AppConfiguration.IsRep && Settings.CloudSettings.SettingsShipping.EnableAddingShippingAddress.Rep == true)
				{
					return true;
				}

				if (AppConfiguration.IsDirect)
				{
					return Settings.CloudSettings.SettingsShipping.EnableAddingShippingAddress.Direct == true;
				}

				return false;
			}
		}

		public IList<WpAttachment> Attachment
		{
			get => _attachment;
			set
			{
				if (Equals(Attachment, value))
				{
					return;
				}

				_attachment = value;

				RaisePropertyChanged(() => Attachment);
			}
		}

		public ObservableCollection<ShippingAddressItemViewModel> ShippingAddresses
		{
			get => _shippingAddresses;
			set
			{
				if (Equals(ShippingAddresses, value))
				{
					return;
				}

				_shippingAddresses = value;

				RaisePropertyChanged(() => ShippingAddresses);
			}
		}

		public ObservableCollection<MediaAttachmentItemViewModel> MediaAttachmentItems
		{
			get => _mediaAttachmentItems;
			set
			{
				if (Equals(MediaAttachmentItems, value))
				{
					return;
				}

				_mediaAttachmentItems = value;

				RaisePropertyChanged(() => MediaAttachmentItems);
			}
		}

		public ICommand TakePhotoCommand => new Command(async () => { await TakePhotoAsync(); }, () => !IsBusy);

		public ICommand PickPhotoCommand => new Command(async () => { await PickPhotoAsync(); }, () => !IsBusy);

		public ICommand PickFilesCommand => new Command(async () => { await PickFilesAsync(); }, () => !IsBusy);

		public ICommand ViewSelectedAttachmentCommand => new Command<MediaAttachmentItemViewModel>(async (item) => { await ViewAttachmentAsync(item); });

		public ICommand CreateNewShippingAddressCommand => new Command(async () => { await CreateNewShippingAddressAsync(); }, () => !IsBusy);

		public ICommand SaveOrCreateUserDetailsCommand => new Command(() => { SaveOrCreateUserDetails(); });

		public ICommand UpdateOrDeleteCommand => new Command<ShippingAddressItemViewModel>(async (itemViewModel) =>
		{
			await UpdateOrDeleteAddressAsync(itemViewModel);
		});

		public bool IsAddressValid => IsCompanyNameValid &&
		                              IsPhoneNumberValid &&
		                              IsStreetAddressLine1Valid &&
		                              IsPostcodeValid &&
		                              IsCityValid &&
		                              IsSelectedStateValid &&
		                              IsSelectedCountryValid;

		public bool CanSave => ValidateSave(false);

		public bool CanChangePhoneNumber => IsDirectB2C;

		public ICommand ChangePhoneNumberCommand => new Command(async () => { await ChangePhoneNumberAsync(); });

		/// <summary>
		/// Recomputed on every read from the current phone number and region.
		/// </summary>
		private string NormalizedPhoneNumber => _phoneValidation.Normalize(PhoneNumber, SelectedRegion);

		public bool IsPhoneInputVisible => Settings.CloudSettings.IsConsumerPhoneInputVisibleInApp(AppConfiguration);

		/// <summary>
		/// Sends a prefilled message with the viewed user's full name to the number in the cloud
		/// settings, through the browser helper. The result is whatever that helper reports.
		/// </summary>
		private async Task<bool> ChangePhoneNumberAsync()
		{
			var phone = Settings.CloudSettings.PhoneForChangingPhoneNumber;
			var message = GetMessageForChangingPhoneNumber();

			return await UiUtils.SendWhatsappMessageAsync(_browser, phone, message);
		}

		private string GetMessageForChangingPhoneNumber()
		{
			var fullName = CurrentUser?.GetFullName() ?? string.Empty;
			return string.Format(AppResource.MessageForChangingPhoneNumberFormat, fullName);
		}
		
		private string GetMessageForPausingAccount()
		{
			var fullName = CurrentUser?.GetFullName() ?? string.Empty;
			var phone = CurrentUser?.Phone ?? string.Empty;

			return string.Format(AppResource.MessageForDeleteAccountFormat, fullName, phone);
		}

		/// <summary>
		/// Since &amp;&amp; binds tighter than ||, edit mode and direct create need (first and last
		/// name) or a company name, plus valid contact details. For example, first name "Ann", a
		/// visible but empty last name, a filled company name and a valid phone pass through the
		/// company name. Add-shipping mode uses IsAddressValid alone. All other modes need any one
		/// of company, first or last name, plus contact details.
		/// </summary>
		private bool ValidateSave(bool isShowingErrorPopup)
		{
			if (IsBusy)
			{
				return false;
			}

			var isDirectAndCreateMode = AppConfiguration.IsDirect && IsCreateMode;

			if (IsEditMode || isDirectAndCreateMode)
			{
				return (IsFirstNameValid && IsLastNameValid || IsCompanyNameValid) && PhoneEmailValidation();
			}

			if (IsAddShippingAddressMode)
			{
				return IsAddressValid;
			}

			var nameIsValid = IsCompanyNameValid || IsFirstNameValid || IsLastNameValid;
			var phoneEmailValid = PhoneEmailValidation();
			return nameIsValid && phoneEmailValid;
		}

		private bool PhoneEmailValidation()
		{
			if (!string.IsNullOrEmpty(PhoneNumber) && !string.IsNullOrEmpty(Email))
				return IsPhoneNumberValid && IsEmailValid;
			else if (!string.IsNullOrEmpty(PhoneNumber))
				return IsPhoneNumberValid;
			else if (!string.IsNullOrEmpty(Email))
				return IsEmailValid;
			return false;
		}

		/// <summary>
		/// Returns a completed task at once, while the loading work runs through RunInBackground.
		/// The loading dialog is hidden on both success and failure. The steps run in order: the
		/// default phone region first, then the user fields, then the region list, and last the
		/// sub-user fields, which overwrite the name and contact inputs.
		/// </summary>
		public override Task Initialize()
		{
			Dialog.ShowLoading(string.Empty);

			RunInBackground(async () =>
			{
				try
				{
					PhoneValidationService.InitializeDefaultRegionCode(_phoneValidation);
					InitializeUserDetails();

					// Two fixed region codes, with the first chosen. Setting it re-raises phone
					// validity and normalization.
					Regions = new List<string>() { "MY", "SG" };
					SelectedRegion = "MY";

					ShowSubUserFieldsForEditMode();
					Dialog.HideLoading();
				}
				catch (Exception e)
				{
					Dialog.HideLoading();
					await HandleExceptionAsync(e);
				}
			});

			return Task.CompletedTask;
		}

		/// <summary>
		/// Copies the passed sub-user's name, email and phone into the inputs. It then resets the
		/// region to the same default, so the phone is checked and normalized against it.
		/// </summary>
		private void ShowSubUserFieldsForEditMode()
		{
			WpSubUser updatedSubUser = UpdatedSubUser;

			if (updatedSubUser == null)
			{
				return;
			}

			FirstName = updatedSubUser.FirstName;
			LastName = updatedSubUser.LastName;
			Email = updatedSubUser.Email;
			PhoneNumber = updatedSubUser.Phone;
			SelectedRegion = "MY";
		}

		/// <summary>
		/// Lists all supported countries and selects the viewed user's billing country. When that
		/// country is not recognised, GetCountryOrDefault falls back to the "MY" code. Only edit
		/// mode fills the inputs; other modes start with just country and state set.
		/// </summary>
		public void InitializeUserDetails()
		{
			var currentUser = CurrentUser;

			Countries = WpCountry.SupportedCountries;
			SelectedCountry = WpCountry.GetCountryOrDefault(currentUser.BillingAddress.Country, "MY"); //Must set country first, as states depend on this

			States = SelectedCountry.States;
			SelectedState = WpState.GetState(currentUser.BillingAddress.Country, currentUser.BillingAddress.State);

			if (IsEditMode)
			{
				FirstName = currentUser.FirstName;
				LastName = currentUser.LastName;
				Email = currentUser.Email;
				PhoneNumber = currentUser.BillingAddress.Phone;

				CompanyName = currentUser.BillingAddress.CompanyName;
				CompanyRegistrationNumber = currentUser.BillingAddress.CompanyRegistrationNumber;
				StreetAddressLine1 = currentUser.BillingAddress.StreetAddressLine1;
				StreetAddressLine2 = currentUser.BillingAddress.StreetAddressLine2;
				Postcode = currentUser.BillingAddress.Postcode;
				City = currentUser.BillingAddress.City;

				// The primary shipping address comes first and the others follow, each numbered in
				// turn. A primary plus two others gets keys 1, 2 and 3 and leaves the counter at
				// 4. UpdateUserAsync depends on the primary being first.
				var addresses = new List<WpAddress> { currentUser.ShippingAddress };
				addresses.AddRange(currentUser.OtherShippingAddresses);
				foreach (var address in addresses)
				{
					ShippingAddresses.Add(
						new ShippingAddressItemViewModel(
							address,
							label: $"{AppResource.Shipping} {runningShippingAddressPrimaryKey}",
							runningShippingAddressPrimaryKey));
					runningShippingAddressPrimaryKey += 1;
				}
			}
		}

		/// <summary>
		/// Validation runs synchronously, and the save itself runs in the background. Any mode
		/// other than edit or add-shipping-address, including the sub-user modes, goes to
		/// SaveNewUserAsync, which branches again.
		/// </summary>
		private void SaveOrCreateUserDetails()
		{
			if (!ValidateSave(isShowingErrorPopup: true))
			{
				return;
			}

			RunInBackground(async () =>
			{
				if (IsEditMode)
				{
                    // No need to set currentUser here because it's done in UpdateUserAsync()
					await UpdateUserAsync();
				}
				else if (IsAddShippingAddressMode)
				{
					await AddNewShippingAddressAsync();
				}
				else
				{
					await SaveNewUserAsync();
				}
			});
		}

		/// <summary>
		/// Writes the inputs into the CurrentUser object itself, so the SpecificUser or session
		/// user changes before any call is made. The company field is built as "name (Reg No:
		/// number)": "Foo" and "123" become "Foo (Reg No: 123)". The session is updated before the
		/// repository call. Exceptions are not caught here.
		/// </summary>
		public async Task UpdateUserAsync(bool shouldSetAsCurrentUser = true)
		{
			WpUser currentUser = CurrentUser;
			currentUser.FirstName = FirstName;
			currentUser.LastName = LastName;
			currentUser.Email = Email;
			currentUser.BillingAddress.Phone = PhoneNumber;
			currentUser.BillingAddress.Company = $"{CompanyName} (Reg No: {CompanyRegistrationNumber})";
			currentUser.BillingAddress.StreetAddressLine1 = StreetAddressLine1;
			currentUser.BillingAddress.StreetAddressLine2 = StreetAddressLine2;
			currentUser.BillingAddress.Postcode = Postcode;
			currentUser.BillingAddress.City = City;
			currentUser.BillingAddress.State = SelectedState?.Code ?? string.Empty;
			currentUser.BillingAddress.Country = SelectedCountry.Code;

			// The first list item becomes the primary address and the rest become the others. With
			// an empty list the primary is null and the others an empty list.
			currentUser.ShippingAddress = ShippingAddresses?.FirstOrDefault()?.Address;
			currentUser.OtherShippingAddresses = ShippingAddresses?.Skip(1)?.Select(x => x.Address)?.ToList();

			if (shouldSetAsCurrentUser)
			{
				Session.SetCurrentUser(currentUser);
			}

			await _userRepository.UpdateUserDetailsAsync(Session.Supplier, currentUser);
			AnalyticsServiceUtil.TrackUserDetails(Analytics, currentUser);

			Dialog.Alert(AppResource.SuccessfullySavedUserDetails);
		}

		/// <summary>
		/// The sub-user modes hand off and return true right away. Other modes upload any
		/// attachments first, so Attachment holds the uploaded ids when the user is built. Only the
		/// ApiException path returns false. After a WpException or another error has been shown,
		/// the method still returns true.
		/// </summary>
		private async Task<bool> SaveNewUserAsync()
		{
			try
			{
				if (UserDetailsMode == UserDetailsMode.CreateSubUser)
				{
					return CreateSubUserViaApi();
				}
				
				if (UserDetailsMode == UserDetailsMode.UpdateSubUser)
				{
					return UpdateSubUserViaApi();
				}

				if (MediaAttachmentItems != null && MediaAttachmentItems.Any())
				{
					await UploadImagesAsync();
				}

				var userRole = GetUserRole();
				var representative = Session.CurrentUser;
				// The signed-in user's id becomes the preferred outlet, or 0 when there is none.
				var currentOutletId = representative?.Id ?? 0;
				var isRepOrDrive = AppConfiguration.IsRepOrDrive;
				var normalizedPhoneNumber = NormalizedPhoneNumber;

				WpUser newUser = new WpUser
				{
					FirstName = FirstName,
					LastName = LastName,
					Email = Email,
					ToGenerateEmailAndUsername = true,
					ToFailIfEmailAddressExists = true,
					Password = StringUtil.GenerateRandomString(24),
					Roles = new List<WpRole>
					{
						userRole
					},
					PreferredOutletId = currentOutletId
				};

				// Attachments, the representative link, the billing address and a price tag are
				// only set for rep-or-drive apps, direct apps, or when the email input is hidden.
				if (isRepOrDrive || IsEmailInputVisible == false || IsDirect)
				{
					newUser.Attachments = Attachment;
					newUser.RepresentativeId = CurrentUser.Id;
					newUser.BillingAddress = new WpAddress()
					{
						Phone = normalizedPhoneNumber,
						PendingPhone = null,
						Company = $"{CompanyName} (Reg No: {CompanyRegistrationNumber})",
						StreetAddressLine1 = StreetAddressLine1,
						StreetAddressLine2 = StreetAddressLine2,
						Postcode = Postcode,
						City = City,
						State = SelectedState?.Code ?? string.Empty,
						Country = SelectedCountry.Code
					};
					var defaultPriceTag = Settings.CloudSettings?.Users?.DefaultPriceTag ?? string.Empty;
					// A missing or empty default price tag in the settings is replaced by a fixed
					// default tag.
					var newPriceTag = string.IsNullOrEmpty(defaultPriceTag) ? "AlveVo" : defaultPriceTag;
					newUser.PriceTags = new[] { newPriceTag };
				}

				// Shipping addresses go with the new user only in rep-or-drive apps, with the
				// first entry as the primary.
				if (isRepOrDrive)
				{
					newUser.ShippingAddress = ShippingAddresses?.FirstOrDefault()?.Address;
					newUser.OtherShippingAddresses = ShippingAddresses?.Skip(1)?.Select(x => x.Address)?.ToList();
				}

				// when create customer
				var customerDefaultOutletId = Settings.CloudSettings?.Account?.DefaultBuyingLocationCode;
				// The branch id is set only when the setting parses as an integer: "12" gives 12,
				// and "A1" leaves it unset.
				if (!string.IsNullOrEmpty(customerDefaultOutletId) &&
				    int.TryParse(customerDefaultOutletId, out var branchId))
				{
					newUser.BranchId = branchId;
				}

				newUser.CurrencyCode = Settings.CurrencyCode;

				// The server's returned user replaces the local one, so analytics and the
				// "NewUserAdded" message carry what the server stored.
				newUser = await _userRepository.AddNewUserAsync(Session.Supplier, newUser);
				AnalyticsServiceUtil.TrackNewCustomer(Analytics, newUser);
				MessagingCenter.Send<object, WpUser>(this, "NewUserAdded", newUser);

				await Dialog.AlertAsync(AppResource.SuccessfulAddedCustomer);
				await Navigation.Close(this);
			}
			catch (ApiException apiException)
			{
				// The raw response body is tried first as a list of API errors. The generic
				// handler runs only when no errors could be shown.
				var response = apiException.Content;
				PrintingService.PrintDebugInfo("todo: error: SaveNewUserAsync()");
				PrintingService.PrintDebugInfo(response);
				if (!await DisplayErrorsFromApiAsync(response))
				{
					HandleException(apiException);
				}

				return false;
			}
			catch (WpException e)
			{
				await Dialog.AlertAsync(e.Message);
			}
			catch (Exception e)
			{
				HandleException(e);
			}

			return true;
		}

		/// <summary>
		/// The label is computed before navigating, so the page shows the number the address will
		/// get. A null address, as when the page is cancelled, adds nothing and leaves the counter
		/// unchanged.
		/// </summary>
		public async Task<bool> CreateNewShippingAddressAsync()
		{
			var label = $"{AppResource.Shipping} {runningShippingAddressPrimaryKey}";
			(WpAddress address, bool result) = await Navigation.Navigate<ShippingAddressViewModel, ShippingAddressParameter, (WpAddress, bool)>(
				new ShippingAddressParameter
				{
					Title = AppResource.CreateNewShippingAddress,
					IsEditable = true,
					Address = new WpAddress(),
					Label = label,
					IsEditing = false
				});

			if (address == null)
			{
				return false;
			}

			ShippingAddresses.Add(
				new ShippingAddressItemViewModel(
					address,
					label,
					runningShippingAddressPrimaryKey));
			runningShippingAddressPrimaryKey += 1;

			return true;
		}

		/// <summary>
		/// The edit page returns a flag and an address. A false flag changes nothing. A true flag
		/// with a null address deletes the item, and a true flag with an address replaces it. The
		/// item is found by PrimaryKey, not by reference.
		/// </summary>
		public async Task<bool> UpdateOrDeleteAddressAsync(ShippingAddressItemViewModel itemViewModel)
		{
			(WpAddress address, bool result) = await Navigation.Navigate<ShippingAddressViewModel, ShippingAddressParameter, (WpAddress, bool)>(
				new ShippingAddressParameter
				{
					Title = AppResource.EditShippingAddress,
					IsEditable = true,
					Address = itemViewModel.Address,
					Label = itemViewModel.Label,
					IsEditing = true
				});

			if (result)
			{
				if (address == null)
				{
					//Delete from ShippingAddresses
					ShippingAddresses.Remove(ShippingAddresses.First(x => x.PrimaryKey.Equals(itemViewModel.PrimaryKey)));
					return result;
				}

				ShippingAddresses.First(x => x.PrimaryKey.Equals(itemViewModel.PrimaryKey)).Address = address;
			}

			return result;
		}

		/// <summary>
		/// Returns true before the background update finishes. On success it alerts, reloads the
		/// calling page and closes this one. Any failure goes to HandleException and the page stays
		/// open.
		/// </summary>
		private bool UpdateSubUserViaApi()
		{
			RunInBackground(async () =>
			{
				try
				{
					WpSubUser wpSubUser = GenerateSubUserFromInput();
					wpSubUser = await FetchService.UpdateSubUserAsync(CurrentSupplier, CurrentUser, wpSubUser);

					Dialog.Alert(AppResource.SubUserIsUpdatedSuccessfully);
					await RefreshCallerPageAsync();
					await Navigation.Close(this);
				}
				catch (Exception e)
				{
					HandleException(e);
				}
			});

			return true;
		}

		/// <summary>
		/// The sender is optional, and the null-conditional call yields no task when it is missing,
		/// so there is nothing to await.
		/// </summary>
		private async Task RefreshCallerPageAsync()
		{
			var reloadTask = InitialParameter?.Sender?.ReloadAsync();
			if (reloadTask != null)
			{
				await reloadTask;
			}
		}

		/// <summary>
		/// Returns true at once, while the insert runs in the background. A non-empty Errors array
		/// in the server's reply is shown and the page stays open. Only an empty array leads to the
		/// success alert, the caller reload and the close.
		/// </summary>
		private bool CreateSubUserViaApi()
		{
			RunInBackground(async () =>
			{
				try
				{
					WpSubUser wpSubUser = GenerateSubUserFromInput();
					wpSubUser = await FetchService.InsertSubUserAsync(CurrentSupplier, CurrentUser, wpSubUser);

					WpError[] wpErrors = wpSubUser.Errors ?? new WpError[0];
					if (wpErrors.Length > 0)
					{
						await DisplayErrorsFromApiAsync(wpErrors);
						return;
					}

					Dialog.Alert(AppResource.SubUserIsCreatedSuccessfully);
					await RefreshCallerPageAsync();
					await Navigation.Close(this);
				}
				catch (ApiException e)
				{
					string content = e.Content ?? string.Empty;
					await DisplayErrorsFromApiAsync(content);
				}
				catch (Exception e)
				{
					HandleException(e);
				}
			});

			return true;
		}

		/// <summary>
		/// Returns false for an empty body or when parsing throws. It first tries the body as a
		/// single error with a message. Otherwise it reads the Errors array of a sub-user shaped
		/// body and passes it to the array overload.
		/// </summary>
		private async Task<bool> DisplayErrorsFromApiAsync(string response)
		{
			try
			{
				response = (response ?? "").Trim();
				if (string.IsNullOrEmpty(response))
				{
					return false;
				}

				WpError[] wpErrors;
				WpError singleError = JsonConvert.DeserializeObject<WpError>(response);
				if (singleError != null)
				{
					if (!string.IsNullOrEmpty(singleError.Message ?? ""))
					{
						wpErrors = new WpError[] { singleError };
						return await DisplayErrorsFromApiAsync(wpErrors);
					}
				}

				wpErrors = JsonConvert.DeserializeObject<WpSubUser>(response)?.Errors ?? new WpError[0];
				return await DisplayErrorsFromApiAsync(wpErrors);
			}
			catch (Exception e)
			{
				await HandleExceptionAsync(e, false);
				return false;
			}
		}

		/// <summary>
		/// Each message gets a full stop, and a newline separates messages. ["Email taken", "Phone
		/// invalid"] becomes "Email taken." and "Phone invalid." on two lines. It always returns
		/// true, so callers treat the errors as shown.
		/// </summary>
		private async Task<bool> DisplayErrorsFromApiAsync(WpError[] wpErrors)
		{
			string message = string.Empty;
			int wpsErrorsCount = wpErrors.Length;
			for (int index = 0; index < wpsErrorsCount; index++)
			{
				WpError error = wpErrors[index];
				message += error.Message + ".";

				if (index < (wpsErrorsCount - 1))
				{
					message += Environment.NewLine;
				}
			}

			await Dialog.AlertAsync(message, AppResource.Error);

			return true;
		}

		private WpSubUser GenerateSubUserFromInput()
		{
			var email = Email;
			// An id of 0 is used when no UpdatedId was passed, as in create mode.
			var id = InitialParameter?.UpdatedId ?? 0;
			var normalizedPhoneNumber = NormalizedPhoneNumber;
			var roles = DebugConstant.DummyRolesForSubUser;

			var newUser = new WpSubUser()
			{
				Email = email,
				Id = id,
				Phone = normalizedPhoneNumber,
				FirstName = FirstName,
				LastName = LastName,
				Roles = roles,
			};

			return newUser;
		}

		/// <summary>
		/// Builds the address from the form, turning null names into empty text. The selected
		/// customer is deep-cloned first, so the session copy changes only after the server update
		/// succeeds. The page then closes and returns a user whose billing address is the new
		/// address. Only WpException is caught here.
		/// </summary>
		private async Task AddNewShippingAddressAsync()
		{
			var wpAddress = new WpAddress
			{
				FirstName = FirstName ?? string.Empty,
				LastName = LastName ?? string.Empty,
				Phone = PhoneNumber,
				Email = Email,
				Company = CompanyName,
				StreetAddressLine1 = StreetAddressLine1,
				StreetAddressLine2 = StreetAddressLine2,
				Postcode = Postcode,
				City = City,
				State = SelectedState?.Code ?? string.Empty,
				Country = SelectedCountry.Code,
			};

			var user = new WpUser()
			{
				BillingAddress = wpAddress
			};

			var clonedCustomer = Session.SelectedCustomer.DeepClone();
			if (clonedCustomer.OtherShippingAddresses == null)
			{
				clonedCustomer.OtherShippingAddresses = new List<WpAddress>();
			}

			clonedCustomer.OtherShippingAddresses.Add(wpAddress);

			try
			{
				await _userRepository.UpdateUserDetailsAsync(Session.Supplier, clonedCustomer);

				Session.SetSelectedCustomer(clonedCustomer);
				AnalyticsServiceUtil.TrackNewCustomerShippingAddress(Analytics, clonedCustomer);
				MessagingCenter.Send<object, WpUser>(this, "UserUpdated", clonedCustomer);
				await Navigation.Close<WpUser>(this, user);
			}
			catch (WpException e)
			{
				await Dialog.AlertAsync(e.Message);
			}
		}

		private WpRole GetUserRole()
		{
			// Direct apps get the "consumer" role and others "customer". Name is the same word in
			// Humanizer title case, for example "Consumer".
			var role = new WpRole
			{
				Id = AppConfiguration.IsDirect ? "consumer" : "customer",
				Name = AppConfiguration.IsDirect
					? "consumer".Humanize(LetterCasing.Title)
					: "customer".Humanize(LetterCasing.Title)
			};
			return role;
		}

		/// <summary>
		/// An empty list is stored as null, so the States setter then clears SelectedState.
		/// </summary>
		private void SetStatesIfExists(IList<WpState> states)
		{
			if (states != null && states.Count > 0)
			{
				States = states;
				return;
			}

			States = null;
		}

		/// <summary>
		/// The current selection is cleared only when the new list has no states.
		/// </summary>
		private void SetSelectedStateIfExists(IList<WpState> states)
		{
			if (states != null && states.Count > 0)
			{
				return;
			}

			SelectedState = null;
		}

		/// <summary>
		/// Blank input fails. Input shorter than 7 raw characters, spaces and dashes included,
		/// fails without calling the library: "123456" fails, while "0123456789" goes on to
		/// IsPossibleForRegion with the region code.
		/// </summary>
		private bool IsValidPhoneFormat(string phoneNumber, string regionCode)
		{
			if (string.IsNullOrWhiteSpace(phoneNumber))
			{
				return false;
			}

			const int minPhoneNumberLength = 7;
			if (phoneNumber.Length < minPhoneNumberLength)
			{
				return false;
			}

			return _phoneValidation.IsPossibleForRegion(phoneNumber, regionCode);
		}

		private bool IsValidState(WpCountry country, WpState state)
		{
			// A null country is invalid. A country with no state list passes whatever state is
			// selected.
			if (country == null || country?.States == null || !country.States.Any())
			{
				return country != null;
			}

			// A null state is looked up by an empty code.
			if (country.GetState(state?.Code ?? string.Empty) == null)
			{
				return false;
			}

			return true;
		}

		private void RemoveSelectedImage(MediaAttachmentItemViewModel itemViewModel)
		{
			MediaAttachmentItems.Remove(itemViewModel);
		}

		/// <summary>
		/// Keeps both the local path and the bytes read at pick time, so uploading and viewing can
		/// use the bytes without reading the file again.
		/// </summary>
		private void AddNewImage(string image, byte[] fileBytes)
		{
			var newMediaAttachmentItem = new MediaAttachmentItemViewModel(localImagePath: image, fileBytes: fileBytes);
			MediaAttachmentItems.Add(newMediaAttachmentItem);
		}

		/// <summary>
		/// Runs the camera inside EnsureSingleNavigationAsync. A photo without a path is ignored.
		/// Unlike picked photos, taken photos are not compressed, and exceptions are not caught
		/// here.
		/// </summary>
		private async Task TakePhotoAsync()
		{
			try
			{
				if (_isRunning)
				{
					return;
				}

				_isRunning = true;

				await EnsureSingleNavigationAsync(async () =>
				{
					MediaFile photo = await _camera.TakePhotoAsync();
					
					if (photo != null && !string.IsNullOrEmpty(photo.Path))
					{
						byte[] fileBytes = photo.GetStream().ToByteArray();
						AddNewImage(photo.Path, fileBytes);
					}
				});
			}
			finally
			{
				_isRunning = false;
			}
		}

		private async Task PickPhotoAsync()
		{
			try
			{
				if (_isRunning)
				{
					return;
				}

				_isRunning = true;

				MediaFile photo = await _filePickingService.PickFileAsync();
				if (photo == null)
				{
					return;
				}
				
				// The bytes are read before CompressImageInStorage runs. The attachment therefore
				// keeps the content as picked, while the file on disk is compressed.
				using (Stream sourceStream = photo.GetStream())
				{
					byte[] fileBytes = sourceStream.ToByteArray();
					sourceStream.Close();
					
					var photoTathPath = photo.Path;

					// ReSharper disable once MethodHasAsyncOverload
					_photo.CompressImageInStorage(photo.Path);
					AddNewImage(photoTathPath, fileBytes);
				}
			}
			catch (Exception e)
			{
				HandleException(e);
			}
			finally
			{
				_isRunning = false;
			}
		}

		/// <summary>
		/// Jpg and png files are compressed on disk and added, pdf files are added as they are, and
		/// other files are skipped without notice. Extensions are matched case-insensitively, so
		/// "scan.PDF" is added.
		/// </summary>
		private async Task PickFilesAsync()
		{
			try
			{
				if (_isRunning)
				{
					return;
				}

				_isRunning = true;

				await EnsureSingleNavigationAsync(async () =>
				{
					var files = await _fileService.PickFilesAsync();

					if (files != null)
					{
						foreach (var file in files)
						{
							var filePath = file.FullPath;
							
							using (Stream sourceStream = await file.OpenReadAsync())
							{
								byte[] fileBytes = sourceStream.ToByteArray();
								sourceStream.Close();

								var fileName = file.FileName;
								if (fileName.EndsWith("jpg", StringComparison.OrdinalIgnoreCase)
								    || fileName.EndsWith("png", StringComparison.OrdinalIgnoreCase))
								{
									// ReSharper disable once MethodHasAsyncOverload
									_photo.CompressImageInStorage(filePath);
									AddNewImage(filePath, fileBytes);
								}
								else if (fileName.EndsWith("pdf", StringComparison.OrdinalIgnoreCase))
								{
									AddNewImage(filePath, fileBytes);
								}
							}
						}
					}
				});
			}
			catch (Exception e)
			{
				HandleException(e);
			}
			finally
			{
				_isRunning = false;
			}
		}

		/// <summary>
		/// A pdf is opened from its local path, or from its URL if it has none. An existing local
		/// file is shown from its bytes with a delete option and removed if the viewer asks for
		/// that; a remote one is shown without a delete result. Other files open in the image
		/// viewer, whose bool result says whether to remove the item.
		/// </summary>
		private async Task ViewAttachmentAsync(MediaAttachmentItemViewModel media)
		{
			var canAttachmentBeDeleted = true;

			await EnsureSingleNavigationAsync(async () =>
			{
				if (media.IsPdf)
				{
					var viewableUrl = media.ImageToUploadPath ?? media.ImageUrl;

					if (_pdfExecutor != null)
					{
						var shouldDeleteAttachment = false;
						if (File.Exists(viewableUrl))
						{
							var attachmentDataStream = new MemoryStream(media.FileBytes ?? File.ReadAllBytes(viewableUrl));
							shouldDeleteAttachment = await _pdfExecutor.ViewAsync(AppResource.ViewAttachment, attachmentDataStream, canDelete: canAttachmentBeDeleted);
						}
						else
						{
							await _pdfExecutor.ViewAsync(AppResource.ViewAttachment, viewableUrl);
						}

						if (shouldDeleteAttachment)
						{
							MediaAttachmentItems.Remove(media);
						}
					}
				}
				else
				{
					var isAttachmentRemoved = await Navigation.Navigate<ViewImageAttachmentViewModel, ViewImageAttachmentParameter, bool>(
						new ViewImageAttachmentParameter()
						{
							ImageToUploadPath = media.ImageToUploadPath,
							ImageUrlAttachment = media.ImageUrl,
							EnableDeletion = canAttachmentBeDeleted
						});

					if (isAttachmentRemoved)
					{
						RemoveSelectedImage(media);
					}
				}
			});
		}

		private async Task UploadImagesAsync()
		{
			if (MediaAttachmentItems == null && MediaAttachmentItems.Any(i => i.HasImagePath) == false)
			{
				return;
			}

			// Items without a local path are skipped. The index in each upload name is the item's
			// position in the whole list, so skipped items leave gaps. Company "Foo" at index 0
			// gives "Foo_attachment_0", and a pdf also gets "_" plus its path. Attachment is
			// replaced with the new list even when it is empty.
			var attachment = new List<WpAttachment>();
			int count = MediaAttachmentItems.Count;
			if (count > 0)
			{
				for (var i = 0; i < count; i++)
				{
					var item = MediaAttachmentItems[i];
					var imageToUploadPath = item.ImageToUploadPath;
					if (string.IsNullOrEmpty(imageToUploadPath))
					{
						continue;
					}

					// On iOS each upload waits 700 ms first.
					if (AnalyticsServiceUtil.IsUsingIos)
					{
						await Task.Delay(700);
					}

					Stream mediaStream = new MemoryStream(item.FileBytes ?? File.ReadAllBytes(imageToUploadPath));
					var isPdf = imageToUploadPath.EndsWith("pdf", StringComparison.OrdinalIgnoreCase);
					var media = await FetchService.UploadMedia(Session.Supplier,
						$"{CompanyName}_attachment_{i}{(isPdf ? "_" + imageToUploadPath : string.Empty)}", mediaStream);
					attachment.Add(
						new WpAttachment
						{
							Id = media.Id,
							Url = media.SourceUrl
						});
				}
			}

			Attachment = attachment;
		}

		/// <summary>
		/// The flag is set from a background task, then both popup properties are raised again.
		/// </summary>
		private void ShowPauseAccountPopup(bool isVisible)
		{
			RunInBackground(async () =>
			{
				IsPauseActivityPopupVisible = isVisible;
				await UpdateUiAsync();
			});
		}

		private async Task UpdateUiAsync()
		{
			await RaisePropertyChanged(() => IsPauseActivityPopupVisible);
			await RaisePropertyChanged(() => IsPopupBackgroundVisible);
		}

		private static bool IsSubUserMode(UserDetailsMode validated)
		{
			return SubUserModes.Any(i => i == validated);
		}

		/// <summary>
		/// Same rule as IsEmailInputVisible, but the sub-user list is searched for "last_name".
		/// </summary>
		private bool IsLastNameVisibleInPage(UserDetailsMode validated)
		{
			if (!IsSubUserMode(validated))
			{
				return Settings.CloudSettings.IsConsumerLastNameVisibleInApp(AppConfiguration);
			}

			if (SubuserAttributeList.Count <= 0)
			{
				return true;
			}

			return SubuserAttributeList.Any(i => i.Equals("last_name", StringComparison.OrdinalIgnoreCase));
		}

		private async Task<bool> ConfirmPauseAccountAsync()
		{
			var result = await DeactivateUserViaApiAsync();

			return result;
		}

		/// <summary>
		/// Marks the viewed user's object inactive in place, then saves it. A null reply or an
		/// exception shows the failure alert. Success opens the thank-you page and returns its
		/// result.
		/// </summary>
		private async Task<bool> DeactivateUserViaApiAsync()
		{
			try
			{
				Supplier supplier = CurrentSupplier;
				WpUser wpUser = CurrentUser;
				wpUser.Status = WpUser.StatusInactive;
				wpUser = await _userRepository.UpdateUserDetailsAsync(supplier, wpUser);

				if (wpUser == null)
				{
					return ShowFailDeactivateUserMessage();
				}

				return await NavigationExtensions.OpenThankYouPageAsync(Navigation);
			}
			catch (Exception e)
			{
				await HandleExceptionAsync(e, false);
				return ShowFailDeactivateUserMessage();
			}
		}

		/// <summary>
		/// Always returns true after the alert, so callers cannot tell this failure from success by
		/// the return value.
		/// </summary>
		private bool ShowFailDeactivateUserMessage()
		{
			Dialog.Alert(AppResource.FailToDeleteUser);
			return true;
		}

		private async Task<bool> SendWhatsappPauseAccount()
		{
			var phone = Settings.CloudSettings.PhoneForChangingPhoneNumber;
			var message = GetMessageForPausingAccount();

			return await UiUtils.SendWhatsappMessageAsync(_browser, phone, message);
		}

		public override void Prepare(UserDetailsParameter userDetailsParameter)
		{
			base.Prepare(userDetailsParameter);
		}
	}
}
