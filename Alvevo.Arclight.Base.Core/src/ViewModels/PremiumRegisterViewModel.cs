/*
 * Backs a form that moves the current user from the General tier to the Premium tier. The form
 * collects an identity number, a delivery address, an agreement flag, and either two Mykad photos
 * or one passport photo. Three CheckoutAddonFileItemViewModel instances capture the photos, and
 * each capture sets an image source and a HasFilled flag. Every form setter re-raises CanSubmit so
 * bindings recheck the submit rules. SubmitCommand checks CanSubmit, uploads the chosen photos
 * through IFetchService, builds attachments and supporting information, and calls PostChangeTier.
 * It then opens the congratulation page with this instance as its consumer.
 */
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using MvvmCross;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    /// <summary>
    /// After a successful post, GoToCongratulatePageAsync receives this instance as an
    /// ICongratulationPageConsumer, so the button texts, button commands and Source below are read
    /// from here.
    /// </summary>
    public class PremiumRegisterViewModel : BaseViewModel, ICongratulationPageConsumer
    {
        /// <summary>
        /// Null until Initialize sets it to false; CanSubmit accepts only true, so null counts as
        /// not agreed.
        /// </summary>
        private bool? isAgreed;

        public PremiumRegisterViewModel(
            IPhotoService photo,
            IMedia media,
            ICameraService camera,
            IFetchService fetchService)
        {
            // _addOn, _pdfExecutor and _filePickingService must be assigned before the three
            // CreateCheckoutAddon calls below, because that method reads these fields; moving
            // these lines after the calls would pass nulls into every file item.
            _addOn = new WpCheckoutAddOn();
            _pdfExecutor = Mvx.IoCProvider.Resolve<IPdfExecutor>();
            _filePickingService = Mvx.IoCProvider.Resolve<IFilePickingService>();

            // nameof passes the field's own name, for example "_fileMykadBack", as the item name.
            _fileMykadBack = CreateCheckoutAddon(nameof(_fileMykadBack), photo, media, camera);
            _fileMykadFront = CreateCheckoutAddon(nameof(_fileMykadFront), photo, media, camera);
            _filePassport = CreateCheckoutAddon(nameof(_filePassport), photo, media, camera);

            _fetchService = fetchService;

            // A change to the identity number, the agreement or the address reruns
            // UpdateUiPhotoUploader with a null sender, which matches none of the file items and
            // so only re-raises CanSubmit.
            this.OnChanged(() => IdCard, () => UpdateUiPhotoUploader(null));
            this.OnChanged(() => IsAgreed, () => UpdateUiPhotoUploader(null));
            this.OnChanged(() => DeliveryAddress, () => UpdateUiPhotoUploader(null));
        }

        /// <summary>
        /// Builds a file item that shares the single _addOn with the other two items, passing the
        /// navigation, dialog and executor from this view model.
        /// </summary>
        private CheckoutAddonFileItemViewModel CreateCheckoutAddon(
            string name,
            IPhotoService photo,
            IMedia media,
            ICameraService camera)
        {
            try
            {
                return new CheckoutAddonFileItemViewModel(
                    name,
                    _addOn,
                    photo,
                    camera,
                    Navigation,
                    _pdfExecutor,
                    _filePickingService,
                    Dialog,
                    false,
                    false,
                    false);
            }
            catch (Exception ex)
            {
                // If the full constructor throws, the error is reported and a reduced item with no
                // add-on, photo service, camera or file picker is built, so the field is still
                // assigned unless this second construction throws too.
                HandleException(ex);
                return new CheckoutAddonFileItemViewModel(
                    name,
                    null,
                    null,
                    null,
                    Navigation,
                    _pdfExecutor,
                    null,
                    Dialog,
                    false);
            }
        }

        /// <summary>
        /// Returns false with no side effects when the form is incomplete. Otherwise it shows the
        /// loading dialog, queues the post on the background runner and returns true at once,
        /// before any upload finishes.
        /// </summary>
        private bool SubmitFormViaBackground()
        {
            if (!CanSubmit)
            {
                return false;
            }

            Dialog.ShowLoading(string.Empty);

            RunInBackground(async () =>
            {
                try
                {
                    await PostPremiumFormViaApiAsync();
                }
                catch (Exception ex)
                {
                    await HandleExceptionAsync(ex);
                }

                // Runs after the post whether it succeeded, threw or returned early, so the dialog
                // opened above is always closed here.
                Dialog.HideLoading();
            });

            return true;
        }

        /// <summary>
        /// Each read builds a new command; the argument is parsed with System.Uri, so a null or
        /// malformed string throws when the command runs.
        /// </summary>
        public ICommand ClickURLCommand => new Command<string>((url) => { Device.OpenUri(new System.Uri(url)); });

        /// <summary>
        /// Uploads only the photos for the active document type, back then front for Mykad, and
        /// then posts the tier change with status "pending" and navigates. Mykad is checked first,
        /// so when both flags are true only the two Mykad photos are uploaded. An exception from an
        /// upload stops the method before PostChangeTier is reached; exceptions from the post or
        /// navigation are handled the same way.
        /// </summary>
        private async System.Threading.Tasks.Task PostPremiumFormViaApiAsync()
        {
            try
            {
                Dialog.ShowLoading(string.Empty);

                var currentSupplier = CurrentSupplier;
                var currentUser = CurrentUser;

                var mediaStream = (System.IO.Stream)null;
                var fileName = string.Empty;

                WpMedia uploadedMykadBack = null;
                WpMedia uploadedMykadFront = null;
                WpMedia uploadedPassport = null;

                if (ShouldDisplayMykad)
                {
                    mediaStream = _fileMykadBack.LastMediaStream;
                    fileName = ConstantValues.GetMykadBackFileName(currentUser);
                    uploadedMykadBack = await _fetchService.UploadMedia(currentSupplier, fileName, mediaStream);

                    mediaStream = _fileMykadFront.LastMediaStream;
                    fileName = ConstantValues.GetMykadFrontFileName(currentUser);
                    uploadedMykadFront = await _fetchService.UploadMedia(currentSupplier, fileName, mediaStream);
                }
                else if (ShouldDisplayPassport)
                {
                    mediaStream = _filePassport.LastMediaStream;
                    fileName = ConstantValues.GetMykadPassportFileName(currentUser);
                    uploadedPassport = await _fetchService.UploadMedia(currentSupplier, fileName, mediaStream);
                }
                else
                {
                    // Neither document type is active, so nothing is uploaded or posted; this
                    // early return also skips the HideLoading at the end, leaving the caller to
                    // hide the dialog.
                    return;
                }

                // An upload that returned null is left out of the attachment list rather than sent
                // with an empty id.
                var attachments = CreateAttachments(uploadedMykadBack, uploadedMykadFront, uploadedPassport);
                var supportingInformation = CreateSupportingInformation();

                await _fetchService.PostChangeTier(
                    currentSupplier,
                    currentUser,
                    NorroVoEnum.General,
                    NorroVoEnum.Premium,
                    attachments,
                    supportingInformation,
                    "pending");

                // Hidden before navigating; the call after the catch hides it a second time on
                // this path.
                Dialog.HideLoading();
                await Navigation.GoToCongratulatePageAsync(this);
            }
            catch (Exception ex)
            {
                await HandleExceptionAsync(ex);
            }

            Dialog.HideLoading();
        }

        /// <summary>
        /// Adds one keyed attachment per non-null upload, in back, front, passport order. For
        /// example, a Mykad submission with both uploads gives two entries keyed "IC Photo Back"
        /// and "IC Photo Front", while three nulls give an empty list.
        /// </summary>
        private static List<WpAttachment> CreateAttachments(
            WpMedia uploadedMykadBack,
            WpMedia uploadedMykadFront,
            WpMedia uploadedPassport)
        {
            var attachments = new List<WpAttachment>();

            if (uploadedMykadBack != null)
            {
                var attachment = CreateAttachment("IC Photo Back", uploadedMykadBack);
                attachments.Add(attachment);
            }

            if (uploadedMykadFront != null)
            {
                var attachment = CreateAttachment("IC Photo Front", uploadedMykadFront);
                attachments.Add(attachment);
            }

            if (uploadedPassport != null)
            {
                var attachment = CreateAttachment("Passport Photo", uploadedPassport);
                attachments.Add(attachment);
            }

            return attachments;
        }

        private static WpAttachment CreateAttachment(string key, WpMedia media)
        {
            // Id falls back to 0 when media is null.
            return new WpAttachment
            {
                Id = media?.Id ?? 0,
                Key = key
            };
        }

        /// <summary>
        /// The trimmed identity number goes to IcNumber when Mykad is active and to PassportNumber
        /// when passport is active; the other field becomes empty, and both get the number if both
        /// flags are set. For example, IdCard " 12345 " with only Mykad active yields IcNumber
        /// "12345" and PassportNumber "". The whole trimmed address goes into StreetAddressLine1
        /// only.
        /// </summary>
        private WpSupportingInformation CreateSupportingInformation()
        {
            var idCardNumber = (IdCard ?? "").Trim();
            var icNumber = ShouldDisplayMykad ? idCardNumber : string.Empty;
            var passport = ShouldDisplayPassport ? idCardNumber : string.Empty;
            var buildingName = (DeliveryAddress ?? "").Trim();

            return new WpSupportingInformation()
            {
                IcNumber = icNumber,
                PassportNumber = passport,
                ShippingAddress = new WpAddress()
                {
                    StreetAddressLine1 = buildingName
                }
            };
        }

        /// <summary>
        /// Hands the resets to RunInBackground and returns a completed task without waiting, so
        /// these defaults may land after Initialize returns. The resets select Mykad mode, clear
        /// all three photo flags, set the agreement to false rather than null, and offer a
        /// one-entry region list with that entry selected.
        /// </summary>
        public override System.Threading.Tasks.Task Initialize()
        {
            RunInBackground(() =>
            {
                try
                {
                    IsAgreed = false;
                    ShouldDisplayMykad = true;

                    HasFilledMykadBack = false;
                    HasFilledMykadFront = false;
                    HasFilledPassport = false;

                    Regions = new List<string>() { "MY" };
                    SelectedRegion = "MY";

                    IdCard = string.Empty;
                }
                catch (Exception ex)
                {
                    HandleException(ex);
                }
            });

            return System.Threading.Tasks.Task.CompletedTask;
        }

        /// <summary>
        /// A new Command is built on each read, so setters that raise SubmitCommand make bindings
        /// fetch a fresh instance; the bool from SubmitFormViaBackground is discarded.
        /// </summary>
        public Command SubmitCommand => new Command(() =>
        {
            SubmitFormViaBackground();
        });

        private WpUser CurrentUser => Session.CurrentUser;

        /// <summary>
        /// Checks run in this order: a non-blank address, the agreement exactly true, both Mykad
        /// photos when Mykad is active, the passport photo when passport is active, and finally a
        /// non-blank identity number. With neither document type active, the photo checks are
        /// skipped and the result can still be true.
        /// </summary>
        public bool CanSubmit
        {
            get
            {
                if (string.IsNullOrEmpty((DeliveryAddress ?? "").Trim()))
                {
                    return false;
                }

                if (IsAgreed != true)
                {
                    return false;
                }

                if (ShouldDisplayMykad)
                {
                    if (!HasFilledMykadBack || !HasFilledMykadFront)
                    {
                        return false;
                    }
                }

                if (ShouldDisplayPassport)
                {
                    if (!HasFilledPassport)
                    {
                        return false;
                    }
                }

                // Reading this property writes the trimmed number back through the IdCard setter,
                // which raises further notifications whenever trimming changed the text.
                IdCard = (IdCard ?? "").Trim();
                return !string.IsNullOrEmpty(IdCard);
            }
        }

        private string idCard = string.Empty;
        /// <summary>
        /// The setter ignores ordinal-equal values; otherwise it notifies CanSubmit and
        /// SubmitCommand before IdCard itself.
        /// </summary>
        public string IdCard
        {
            get => idCard;
            set
            {
                if (string.Equals(idCard, value, System.StringComparison.Ordinal))
                    return;

                idCard = value;
                RaisePropertyChanged(() => CanSubmit);
                RaisePropertyChanged(() => SubmitCommand);
                RaisePropertyChanged(() => IdCard);
            }
        }

        public bool? IsAgreed
        {
            get => isAgreed;
            set
            {
                // This is a nullable comparison: null and false differ, so moving from null to
                // false still raises notifications.
                if (IsAgreed == value)
                    return;

                isAgreed = value;
                RaisePropertyChanged(() => CanSubmit);
                RaisePropertyChanged(() => SubmitCommand);
                RaisePropertyChanged(() => IsAgreed);
            }
        }

        public override string Title => AppResource.PremiumRegistration;

        private ImageSource mykadBackImageSource;
        /// <summary>
        /// The setter is private and is called only from TakePhotoAndDisplayImageAsync after a back
        /// photo capture that produced a stream.
        /// </summary>
        public ImageSource MykadBackImageSource
        {
            get => mykadBackImageSource;
            private set
            {
                if (Equals(mykadBackImageSource, value))
                    return;

                mykadBackImageSource = value;
                RaisePropertyChanged(() => MykadBackImageSource);
            }
        }

        private IList<WpCountry> countries;
        /// <summary>
        /// Gets or set the list of selectable country.
        /// </summary>
        public IList<WpCountry> Countries
        {
            get => countries;
            set
            {
                if (Equals(Countries, value))
                    return;

                countries = value;
                RaisePropertyChanged(() => Countries);
            }
        }

        private IEnumerable<string> regions;
        public IEnumerable<string> Regions
        {
            get => regions;
            set
            {
                if (Equals(Regions, value))
                    return;

                regions = value;
                RaisePropertyChanged(() => Regions);
            }
        }

        private string selectedRegion;
        public string SelectedRegion
        {
            get => selectedRegion;
            set
            {
                if (string.Equals(selectedRegion, value, System.StringComparison.Ordinal))
                    return;

                selectedRegion = value;
                RaisePropertyChanged(() => SelectedRegion);
            }
        }

        /// <summary>
        /// Starts as an empty collection rather than null; Equals compares references here, so
        /// assigning any other collection instance always notifies.
        /// </summary>
        private ObservableCollection<BaseCheckoutAddonItemViewModel> checkoutAddOns = new ObservableCollection<BaseCheckoutAddonItemViewModel>();
        public ObservableCollection<BaseCheckoutAddonItemViewModel> CheckoutAddOns
        {
            get => checkoutAddOns;
            set
            {
                if (Equals(CheckoutAddOns, value))
                    return;

                checkoutAddOns = value;
                RaisePropertyChanged(() => CheckoutAddOns);
            }
        }

        /// <summary>
        /// Each of the three photo commands routes its own file item into the same capture path,
        /// and TakePhotoAndDisplayImageAsync tells the items apart by reference.
        /// </summary>
        public ICommand TakePhotoCommandMykadBack => new Command(() =>
        {
            TakePhotoViaForeground(_fileMykadBack);
        });

        public ICommand TakePhotoCommandMykadFront => new Command(() =>
        {
            TakePhotoViaForeground(_fileMykadFront);
        });

        public ICommand TakePhotoCommandPassport => new Command(() =>
        {
            TakePhotoViaForeground(_filePassport);
        });

        private ImageSource mykadFrontImageSource;
        public ImageSource MykadFrontImageSource
        {
            get => mykadFrontImageSource;
            private set
            {
                if (Equals(mykadFrontImageSource, value))
                    return;

                mykadFrontImageSource = value;
                RaisePropertyChanged(() => MykadFrontImageSource);
            }
        }

        private ImageSource passportImageSource;
        public ImageSource PassportImageSource
        {
            get => passportImageSource;
            private set
            {
                if (Equals(passportImageSource, value))
                    return;

                passportImageSource = value;
                RaisePropertyChanged(() => PassportImageSource);
            }
        }

        private bool shouldDisplayMykad;
        /// <summary>
        /// This flag and ShouldDisplayPassport are set independently, and nothing here clears one
        /// when the other is set; with both true, CanSubmit requires all three photos.
        /// </summary>
        public bool ShouldDisplayMykad
        {
            get => shouldDisplayMykad;
            set
            {
                if (shouldDisplayMykad == value)
                    return;

                shouldDisplayMykad = value;
                RaisePropertyChanged(() => CanSubmit);
                RaisePropertyChanged(() => SubmitCommand);
                RaisePropertyChanged(() => ShouldDisplayMykad);
            }
        }

        private bool shouldDisplayPassport;
        public bool ShouldDisplayPassport
        {
            get => shouldDisplayPassport;
            set
            {
                if (shouldDisplayPassport == value)
                    return;

                shouldDisplayPassport = value;
                RaisePropertyChanged(() => CanSubmit);
                RaisePropertyChanged(() => SubmitCommand);
                RaisePropertyChanged(() => ShouldDisplayPassport);
            }
        }

        private bool hasFilledMykadBack;
        /// <summary>
        /// Becomes true only after a capture that yielded a stream, and only Initialize resets it
        /// here. It also notifies IsMykadBackButtonVisible, its inverse, so bindings see both
        /// values change together.
        /// </summary>
        private bool HasFilledMykadBack
        {
            get => hasFilledMykadBack;
            set
            {
                if (hasFilledMykadBack == value)
                {
                    return;
                }

                hasFilledMykadBack = value;
                RaisePropertyChanged(() => CanSubmit);
                RaisePropertyChanged(() => SubmitCommand);
                RaisePropertyChanged(() => IsMykadBackButtonVisible);
                RaisePropertyChanged(() => HasFilledMykadBack);
            }
        }

        private bool hasFilledMykadFront;
        private bool HasFilledMykadFront
        {
            get => hasFilledMykadFront;
            set
            {
                if (hasFilledMykadFront == value)
                {
                    return;
                }

                hasFilledMykadFront = value;
                RaisePropertyChanged(() => CanSubmit);
                RaisePropertyChanged(() => SubmitCommand);
                RaisePropertyChanged(() => IsMykadFrontButtonVisible);
                RaisePropertyChanged(() => HasFilledMykadFront);
            }
        }

        private bool hasFilledPassport;
        private bool HasFilledPassport
        {
            get => hasFilledPassport;
            set
            {
                if (hasFilledPassport == value)
                    return;

                hasFilledPassport = value;
                RaisePropertyChanged(() => CanSubmit);
                RaisePropertyChanged(() => SubmitCommand);
                RaisePropertyChanged(() => IsPassportButtonVisible);
                RaisePropertyChanged(() => HasFilledPassport);
            }
        }

        /// <summary>
        /// Each of these is the negation of its HasFilled flag.
        /// </summary>
        public bool IsMykadBackButtonVisible => !HasFilledMykadBack;
        public bool IsMykadFrontButtonVisible => !HasFilledMykadFront;
        public bool IsPassportButtonVisible => !HasFilledPassport;

        public Command ButtonOneCommand => new Command(() =>
        {
        });

        /// <summary>
        /// Returns to the home page for AppConfiguration.Type with the navigation stack cleared.
        /// </summary>
        public Command ButtonTwoCommand => new Command(async () =>
        {
            await Navigation.GoToNewHomePageAndClearNavigationStackAsync(AppConfiguration.Type);
        });

        public string ButtonOneText => string.Empty;

        public string ButtonTwoText => AppResource.Done;

        /// <summary>
        /// Identifies this page as the source when acting as a congratulation page consumer.
        /// </summary>
        public NorroVoEnum Source => NorroVoEnum.PremiumRegisterPage;

        public Command GoToWebsiteCommand => new Command(async () => await GoToWebsiteAsync());

        private string email;
        /// <summary>
        /// Gets or set the email.
        /// </summary>
        public string Email
        {
            get => email;
            set
            {
                if (string.Equals(email, value, System.StringComparison.Ordinal))
                    return;

                email = value;
                RaisePropertyChanged(() => Email);
            }
        }

        public bool IsEmailVisible => false;

        private string deliveryAddress;
        /// <summary>
        /// Gets or set the delivery address.
        /// </summary>
        public string DeliveryAddress
        {
            get => deliveryAddress;
            set
            {
                if (string.Equals(deliveryAddress, value, System.StringComparison.Ordinal))
                    return;

                deliveryAddress = value;
                RaisePropertyChanged(() => CanSubmit);
                RaisePropertyChanged(() => SubmitCommand);
                RaisePropertyChanged(() => DeliveryAddress);
            }
        }

        public string TermConditions => AppResource.TermAndConditions;

        /// <summary>
        /// Returns false only for a null sender; otherwise it queues the capture on the foreground
        /// runner and returns true before the photo is taken. The popup is hidden after the capture
        /// task ends, whatever that task returned.
        /// </summary>
        protected bool TakePhotoViaForeground(CheckoutAddonFileItemViewModel sender)
        {
            if (sender == null)
            {
                return false;
            }

            RunInForeground(async () =>
            {
                await TakePhotoAndDisplayImageAsync(sender);
                IsPopupVisible = false;
            });

            return true;
        }

        /// <summary>
        /// If the capture leaves LastMediaStream null, nothing changes and the method returns
        /// false. Otherwise the image at LastMediaPath is loaded into the source that matches the
        /// sender, that slot's HasFilled flag is set, and UpdateUiPhotoUploader re-raises the
        /// source and CanSubmit. A sender matching none of the three fields still reaches
        /// UpdateUiPhotoUploader and returns true. Exceptions are handled and give false.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> TakePhotoAndDisplayImageAsync(
            CheckoutAddonFileItemViewModel sender)
        {
            try
            {
                await sender.TakeMediaAsync();

                if (sender.LastMediaStream == null)
                {
                    return false;
                }

                var filePath = sender.LastMediaPath;

                if (sender == _fileMykadBack)
                {
                    MykadBackImageSource = UiUtils.GetImageSourceFromFilePath(filePath);
                    HasFilledMykadBack = true;
                }
                else if (sender == _fileMykadFront)
                {
                    MykadFrontImageSource = UiUtils.GetImageSourceFromFilePath(filePath);
                    HasFilledMykadFront = true;
                }
                else if (sender == _filePassport)
                {
                    PassportImageSource = UiUtils.GetImageSourceFromFilePath(filePath);
                    HasFilledPassport = true;
                }

                return UpdateUiPhotoUploader(sender);
            }
            catch (Exception ex)
            {
                await HandleExceptionAsync(ex);
            }

            return false;
        }

        /// <summary>
        /// Matches the sender by reference to re-raise one image source, then always re-raises
        /// CanSubmit and returns true; a null sender only re-raises CanSubmit.
        /// </summary>
        private bool UpdateUiPhotoUploader(CheckoutAddonFileItemViewModel sender)
        {
            if (sender == _fileMykadBack)
            {
                RaisePropertyChanged(() => MykadBackImageSource);
            }
            else if (sender == _fileMykadFront)
            {
                RaisePropertyChanged(() => MykadFrontImageSource);
            }
            else if (sender == _filePassport)
            {
                RaisePropertyChanged(() => PassportImageSource);
            }

            RaisePropertyChanged(() => CanSubmit);
            return true;
        }

        /// <summary>
        /// Opens a fixed web page through UiUtils.TryOpenInBrowserAsync.
        /// </summary>
        private async System.Threading.Tasks.Task GoToWebsiteAsync()
        {
            await UiUtils.TryOpenInBrowserAsync("https://rewards.example/privacy-policy");
        }

        /// <summary>
        /// These are the per-slot file items created in the constructor. Their LastMediaStream and
        /// LastMediaPath hold the latest capture, which the upload and display code reads.
        /// </summary>
        private readonly CheckoutAddonFileItemViewModel _fileMykadBack;
        private readonly CheckoutAddonFileItemViewModel _fileMykadFront;
        private readonly CheckoutAddonFileItemViewModel _filePassport;

        /// <summary>
        /// A single add-on instance shared by all three file items.
        /// </summary>
        private readonly WpCheckoutAddOn _addOn;
        private readonly IFetchService _fetchService;
        private readonly IPdfExecutor _pdfExecutor;
        private readonly IFilePickingService _filePickingService;
    }
}
