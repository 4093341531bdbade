/*
 * Drives a three-step electronic proof-of-delivery flow for a single order: Verify, then
 * Confirmation, then Completed, with ConfirmCommand moving from one tab to the next. On Verify,
 * the driver either checks an SMS one-time code sent through the Azure service or enters a bypass
 * remark instead. On Confirmation, the required fields are a receiver name, a receiver
 * identification number, a signature and proof-of-delivery files. The add-on files and signature
 * are uploaded first, then a GPS fix is taken, then the order is stamped and placed. Many computed
 * properties depend on each other, so every setter re-raises the dependents that the UI binds to.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Humanizer;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Alvevo.SharedLibrary.ExtensionMethods.ExceptionExtensionMethods;
using static Xamarin.Essentials.Permissions;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    /// <summary>
    /// The result type is bool. The Completed tab closes the view with true.
    /// </summary>
    public class EpodDeliveryFlowViewModel : BaseViewModel<EpodDeliveryFlowParameter, bool>
    {
        /// <summary>
        /// An entered code counts as complete only at exactly this many characters. For example,
        /// "1234" passes and "123" does not.
        /// </summary>
        private const int VerificationCodeLength = 4;

        private readonly ICheckoutAddonService _checkoutAddonService;
        private readonly IPhoneValidationService _phoneValidation;
        private readonly IAzureService _azureService;
        private readonly ITransactionManager _transaction;
        private readonly ITripService _tripService;
        private readonly ILocationService _location;
        private readonly IPermissionService _permission;

        /// <summary>
        /// These hold the last GPS fix. ObtainLocationAsync reuses them once both are set, so later
        /// calls in the same flow skip a new location lookup.
        /// </summary>
        private double? _latitude;
        private double? _longitude;
        private WpOrder _resultCloudOrder;
        private bool _isBusy;
        private bool _isPromptVisible;
        private EpodDeliveryFlowTab _currentTab;
        private IDisposable _itemsObserver;
        private PopupType _currentBottomPopup;
        private string _yourPhoneNumber;
        private string _verificationCode;
        private ImageSource _signatureImage;
        private string _eSignatureReceiverName;
        private string _eSignatureReceiverIc;
        private CheckoutAddonFileItemViewModel _fileCheckoutAddon;
        private string _eSignatureReceiverNameInPopup;
        private string _eSignatureReceiverIcInPopup;
        private bool _shouldSaveSignatureInPopup;
        private string _bypassingRemark;
        private EpodBypassRemarkPopupModel _popupModel;
        private bool _isVerificationCodeRequested;
        private int _countDownSeconds;
        private string _selectedRegion;
        /// <summary>
        /// Starts as an empty collection. Initialize replaces it with the list from the add-on
        /// service.
        /// </summary>
        private ObservableCollection<BaseCheckoutAddonItemViewModel> _checkoutAddOns = new ObservableCollection<BaseCheckoutAddonItemViewModel>();

        /// <summary>
        /// Kept as a notifying property so that assigning the same coordinate does not raise a
        /// change. The tuple assignments in ObtainLocationAsync go through these setters.
        /// </summary>
        private double? Latitude
        {
            get => _latitude;
            set
            {
                if (Nullable.Equals(Latitude, value))
                {
                    return;
                }
                _latitude = value;
                RaisePropertyChanged(() => Latitude);
            }
        }

        private double? Longitude
        {
            get => _longitude;
            set
            {
                if (Nullable.Equals(Longitude, value))
                {
                    return;
                }
                _longitude = value;
                RaisePropertyChanged(() => Longitude);
            }
        }

        /// <summary>
        /// Holds the order returned by a successful placement. ViewDetailsCommand opens its detail
        /// page after the flow is completed.
        /// </summary>
        private WpOrder ResultCloudOrder
        {
            get => _resultCloudOrder;
            set
            {
                if (Equals(_resultCloudOrder, value))
                {
                    return;
                }
                _resultCloudOrder = value;
                RaisePropertyChanged(() => ResultCloudOrder);
            }
        }

        /// <summary>
        /// Filled once in Initialize from the phone validation service's supported region codes. It
        /// stays empty if the service returns null.
        /// </summary>
        public List<string> Regions { get; } = new();

        /// <summary>
        /// Only stores the injected services. Collections and subscriptions are set up later, in
        /// Initialize.
        /// </summary>
        public EpodDeliveryFlowViewModel(ICheckoutAddonService checkoutAddonService, IPhoneValidationService phoneValidation, IAzureService azureService, ITransactionManager transaction, ITripService tripService, ILocationService location, IPermissionService permission)
        {
            _checkoutAddonService = checkoutAddonService;
            _phoneValidation = phoneValidation;
            _azureService = azureService;
            _transaction = transaction;
            _tripService = tripService;
            _location = location;
            _permission = permission;
        }

        public override string Title => AppResource.EpodPageTitle;

        #region Binding Properties

        /// <summary>
        /// The enable flags below have no backing fields, so a busy change must notify each of
        /// them. SendVerificationCodeCommand is re-raised because its getter builds a new Command,
        /// and this lets the view re-query CanExecute.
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

                RaisePropertyChanged(() => CanSendVerificationCode);
                RaisePropertyChanged(() => SendVerificationCodeCommand);
                RaisePropertyChanged(() => IsConfirmationTabValid);
                RaisePropertyChanged(() => IsConfirmButtonEnabled);
                RaisePropertyChanged(() => IsVerifyTabValid);
                RaisePropertyChanged(() => IsBusy);
            }
        }

        public bool IsPromptVisible
        {
            get => _isPromptVisible;
            set
            {
                if (_isPromptVisible == value)
                {
                    return;
                }
                _isPromptVisible = value;
                RaisePropertyChanged(() => IsPromptVisible);
            }
        }

        /// <summary>
        /// Changing the tab re-evaluates the three tab flags, the string form used by the view, and
        /// the Confirm button state. The Confirm state has a different rule on each tab.
        /// </summary>
        public EpodDeliveryFlowTab CurrentTab
        {
            get => _currentTab;
            set
            {
                if (_currentTab == value)
                {
                    return;
                }
                _currentTab = value;
                RaisePropertyChanged(() => IsVerifyTab);
                RaisePropertyChanged(() => IsConfirmationTab);
                RaisePropertyChanged(() => IsCompletedTab);
                RaisePropertyChanged(() => CurrentTabString);
                RaisePropertyChanged(() => IsConfirmButtonEnabled);
                RaisePropertyChanged(() => CurrentTab);
            }
        }

        public bool IsVerifyTab => CurrentTab == EpodDeliveryFlowTab.Verify;
        public bool IsConfirmationTab => CurrentTab == EpodDeliveryFlowTab.Confirmation;
        public bool IsCompletedTab => CurrentTab == EpodDeliveryFlowTab.Completed;
        public string CurrentTabString => CurrentTab.ToString();

        /// <summary>
        /// Holds the merged subscription to the add-on items created in Initialize. ViewDestroy
        /// disposes it.
        /// </summary>
        public IDisposable ItemsObserver
        {
            get => _itemsObserver;
            set
            {
                if (Equals(_itemsObserver, value))
                {
                    return;
                }
                _itemsObserver = value;
                RaisePropertyChanged(() => ItemsObserver);
            }
        }

        /// <summary>
        /// Stores the bottom sheet popup that is currently being shown to the user.<br />
        /// See also <seealso cref="DismissPopupCommand"/> to dismiss the popup.
        /// </summary>
        public PopupType CurrentBottomPopup
        {
            get => _currentBottomPopup;
            set
            {
                if (_currentBottomPopup == value)
                {
                    return;
                }
                _currentBottomPopup = value;
                RaisePropertyChanged(() => CurrentBottomPopup);
            }
        }

        /// <summary>
        /// Dismisses the currently active popup.
        /// </summary>
        public ICommand DismissPopupCommand => new Command(DismissPopup);

        /// <summary>
        /// Confirm action for each tab.
        /// </summary>
        public ICommand ConfirmCommand => new Command(async () =>
        {
            // Each `when` guard repeats the enable rule, so a Confirm press on an invalid tab
            // matches no case and does nothing.
            switch (CurrentTab)
            {
                case EpodDeliveryFlowTab.Verify when IsVerifyTabValid:
                {
                    // When a bypass remark is present, the OR short-circuits: no OTP request is
                    // made and the result is true.
                    BusyProcessesCount++;
                    var result = IsBypassing || await _azureService.PostSmsOtpVerify(CurrentSupplier, NormalizedPhoneNumber, VerificationCode);
                    BusyProcessesCount--;

                    // A rejected code leaves the user on Verify with an alert, so they can retype
                    // the code or resend it.
                    if (result)
                    {
                        CurrentTab = EpodDeliveryFlowTab.Confirmation;
                        break;
                    }

                    await Dialog.AlertAsync(AppResource.InvalidVerificationCodeMessage);
                    break;
                }
                case EpodDeliveryFlowTab.Confirmation when IsConfirmationTabValid:
                {
                    // The busy counter is raised for the whole upload-and-place sequence. Every
                    // exit path below must decrement it exactly once, or the form stays disabled.
                    BusyProcessesCount++;
                    // Re-notifies IsBusy after the counter change, so Confirm and the related
                    // flags re-read it before the long-running work starts.
                    await RaisePropertyChanged(() => IsBusy);

                    // The order object from the navigation parameter is the one that gets mutated
                    // and placed.
                    var order = InitialParameter.Order;

                    try
                    {
                        // Files and the signature are uploaded before the order is placed. If the
                        // upload fails, the order is never marked delivered.
                        var checkoutAddonPayload = CheckoutAddOns.Select(x => x.ConvertToWpCheckoutAddon()).ToList();
                        await _checkoutAddonService.UploadEpodFilesAndAnnotateOrderAsync(order, checkoutAddonPayload, SignatureImage);
                    }
                    catch (Exception exception)
                    {
                        // A web exception gets the generic no-connection message. Any other
                        // failure shows its own message.
                        if (exception.IsWebException())
                        {
                            Dialog.Alert(AppResource.NoInternetConnection);
                        }
                        else
                        {
                            Dialog.Alert(exception.Message);
                        }

                        PrintingService.PrintDebugInfo(exception);

                        BusyProcessesCount--;
                        // Leaving the switch here keeps the user on Confirmation with everything
                        // they entered, so they can retry.
                        break;
                    }

                    // Returns false only when location permission is denied. A failed GPS lookup
                    // still continues, and the coordinates are then left unset.
                    if (!await ObtainLocationAsync())
                    {
                        BusyProcessesCount--;
                        return;
                    }

                    // Coordinates are written only when both values are known. Otherwise the
                    // order's received-at location fields keep whatever they already held.
                    if (Latitude is {} && Longitude is {})
                    {
                        order.ReceivedAtLatitude = Latitude.Value;
                        order.ReceivedAtLongitude = Longitude.Value;
                    }
                    // The trip service returns the order to use from here on. The later field
                    // assignments go to that returned instance.
                    order = _tripService.UpdateDeliveredAtField(order);
                    order.EpodBypassRemark = BypassingRemark;
                    // The receipt time is stored in UTC. The photo watermark, by contrast, uses
                    // local time.
                    order.ReceivedAt = DateTime.UtcNow;
                    order.ReceivedBy = ESignatureReceiverName;
                    order.ReceivedByIdentificationNumber = ESignatureReceiverIc;
                    order.ReceivedByPhone = YourPhoneNumber;
                    order.StatusSlug = "delivered";

                    // On success, the value returned from placement is kept as ResultCloudOrder
                    // for the details page. The locally built order is what goes on to the trip
                    // side effect.
                    var result = await _transaction.PlaceOrderAsync(order, true);
                    if (!result.IsSuccessful)
                    {
                        // A failed placement is reported the same way as a failed upload above,
                        // and the tab stays on Confirmation.
                        Dialog.Alert(result.Exception?.Message);
                        BusyProcessesCount--;
                        break;
                    }
                    ResultCloudOrder = result.Value;

                    // Runs only after a successful placement. It receives the original order-view
                    // parameter carried in the flow's initial parameter.
                    _tripService.TripDeliveryTaskSideEffect(order, InitialParameter.InitialParameterFromOrderViewModel);

                    BusyProcessesCount--;
                    // The counter is released before the tab changes. The Completed tab's Confirm
                    // state is true regardless of busy.
                    CurrentTab = EpodDeliveryFlowTab.Completed;
                    break;
                }
                // On the last tab, Confirm simply closes the flow and returns true to the caller.
                case EpodDeliveryFlowTab.Completed:
                    await Navigation.Close(this, true);
                    break;
            }
        });

        /// <summary>
        /// Hides whichever bottom popup is showing without copying any draft values back.
        /// Cancelling the signature popup therefore leaves the committed name, identification
        /// number and image unchanged.
        /// </summary>
        private void DismissPopup()
        {
            IsPopupVisible = false;
        }

        /// <summary>
        /// The phone number feeds both the send-code check and the Verify and Confirmation validity
        /// rules, so all of them are re-raised along with the normalized number.
        /// </summary>
        public string YourPhoneNumber
        {
            get => _yourPhoneNumber;
            set
            {
                if (string.Equals(_yourPhoneNumber, value, StringComparison.Ordinal))
                {
                    return;
                }
                _yourPhoneNumber = value;

                RaisePropertyChanged(() => CanSendVerificationCode);
                RaisePropertyChanged(() => SendVerificationCodeCommand);
                RaisePropertyChanged(() => NormalizedPhoneNumber);
                RaisePropertyChanged(() => IsVerifyTabValid);
                RaisePropertyChanged(() => IsConfirmButtonEnabled);
                RaisePropertyChanged(() => IsRequiredFieldNotEmpty);
                RaisePropertyChanged(() => IsConfirmationTabValid);
                RaisePropertyChanged(() => YourPhoneNumber);
            }
        }

        /// <summary>
        /// Each keystroke re-checks the code length rule, which gates both Verify and Confirmation.
        /// </summary>
        public string VerificationCode
        {
            get => _verificationCode;
            set
            {
                if (string.Equals(_verificationCode, value, StringComparison.Ordinal))
                {
                    return;
                }
                _verificationCode = value;
                RaisePropertyChanged(() => IsVerificationCodeValid);
                RaisePropertyChanged(() => IsVerifyTabValid);
                RaisePropertyChanged(() => IsConfirmButtonEnabled);
                RaisePropertyChanged(() => IsRequiredFieldNotEmpty);
                RaisePropertyChanged(() => IsConfirmationTabValid);
                RaisePropertyChanged(() => VerificationCode);
            }
        }

        /// <summary>
        /// The signature summary is shown as soon as any one of the signature image, receiver name
        /// or identification number is present.
        /// </summary>
        public bool IsESignatureResultVisible =>
            HasSignature || !IEnumerableExtensionMethods.IsNullOrEmpty(ESignatureReceiverName) || !IEnumerableExtensionMethods.IsNullOrEmpty(ESignatureReceiverIc);

        public ImageSource SignatureImage
        {
            get => _signatureImage;
            set
            {
                if (Equals(_signatureImage, value))
                {
                    return;
                }
                _signatureImage = value;
                RaisePropertyChanged(() => HasSignature);

                RaisePropertyChanged(() => IsESignatureResultVisible);
                RaisePropertyChanged(() => OpenESignaturePopupCommand);
                RaisePropertyChanged(() => IsRequiredFieldNotEmpty);
                RaisePropertyChanged(() => IsConfirmationTabValid);
                RaisePropertyChanged(() => IsConfirmButtonEnabled);
                RaisePropertyChanged(() => SignatureImage);
            }
        }

        /// <summary>
        /// Signature presence is judged only by whether an image has been set.
        /// </summary>
        public bool HasSignature => SignatureImage is not null;

        public string ESignatureReceiverName
        {
            get => _eSignatureReceiverName;
            set
            {
                if (string.Equals(_eSignatureReceiverName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _eSignatureReceiverName = value;
                RaisePropertyChanged(() => IsESignatureResultVisible);
                RaisePropertyChanged(() => OpenESignaturePopupCommand);
                RaisePropertyChanged(() => IsRequiredFieldNotEmpty);
                RaisePropertyChanged(() => IsConfirmationTabValid);
                RaisePropertyChanged(() => IsConfirmButtonEnabled);
                RaisePropertyChanged(() => ESignatureReceiverName);
            }
        }

        public string ESignatureReceiverIc
        {
            get => _eSignatureReceiverIc;
            set
            {
                if (string.Equals(_eSignatureReceiverIc, value, StringComparison.Ordinal))
                {
                    return;
                }

                _eSignatureReceiverIc = value;
                RaisePropertyChanged(() => IsESignatureResultVisible);
                RaisePropertyChanged(() => OpenESignaturePopupCommand);
                RaisePropertyChanged(() => IsRequiredFieldNotEmpty);
                RaisePropertyChanged(() => IsConfirmationTabValid);
                RaisePropertyChanged(() => IsConfirmButtonEnabled);
                RaisePropertyChanged(() => ESignatureReceiverIc);
            }
        }

        /// <summary>
        /// Only the first add-on is consulted. First throws on an empty collection, so this needs
        /// the list from Initialize to hold at least one item.
        /// </summary>
        public bool IsProofOfDeliveryExists => CheckoutAddOns.First().HasValue;

        /// <summary>
        /// Replacing the collection re-raises the validity flags. Changes inside the items reach
        /// the UI through the ItemsObserver subscription instead.
        /// </summary>
        public ObservableCollection<BaseCheckoutAddonItemViewModel> CheckoutAddOns
        {
            get => _checkoutAddOns;
            set
            {
                if (Equals(CheckoutAddOns, value))
                {
                    return;
                }
                _checkoutAddOns = value;

                RaisePropertyChanged(() => IsProofOfDeliveryExists);

                RaisePropertyChanged(() => IsRequiredFieldNotEmpty);
                RaisePropertyChanged(() => IsConfirmationTabValid);
                RaisePropertyChanged(() => IsConfirmButtonEnabled);
                RaisePropertyChanged(() => CheckoutAddOns);
            }
        }

        public ICommand ShowFilePickerCommand => new Command<CheckoutAddonFileItemViewModel>(addon =>
        {
            ShowFilePicker(addon);
        });

        /// <summary>
        /// Remembers which file add-on opened the upload-source popup, so that TakePhoto adds the
        /// media to that item.
        /// </summary>
        public CheckoutAddonFileItemViewModel FileCheckoutAddon
        {
            get => _fileCheckoutAddon;
            set
            {
                if (Equals(_fileCheckoutAddon, value))
                {
                    return;
                }
                _fileCheckoutAddon = value;
                RaisePropertyChanged(() => FileCheckoutAddon);
            }
        }

        /// <summary>
        /// The add-on must be stored before the popup opens, because the popup's actions read
        /// FileCheckoutAddon.
        /// </summary>
        private void ShowFilePicker(CheckoutAddonFileItemViewModel fileAddon)
        {
            FileCheckoutAddon = fileAddon;
            CurrentBottomPopup = PopupType.ChooseUploadFrom;
            ShowPopupCommand.Execute(null);
        }

        public ICommand TakePhotoCommand => new Command(() =>
        {
            TakePhoto();
        });

        protected void TakePhoto()
        {
            RunInForeground(async () =>
            {
                // A location fix is obtained first so the watermark can carry coordinates. If
                // permission is denied, no photo is taken.
                if (!await ObtainLocationAsync())
                {
                    return;
                }

                // The watermark lines are built at capture time, so the timestamp reflects when
                // the photo was taken.
                await FileCheckoutAddon?.TakeMediaAsync(GetWatermark());

                IsPopupVisible = false;
            });
        }

        /// <summary>
        /// Builds two watermark lines: local time as day/month/year with a 12-hour clock and AM/PM,
        /// and the coordinates. Unknown coordinates print as empty text, giving "GPS Location: , ".
        /// </summary>
        private string[] GetWatermark()
        {
            return new[]
            {
                $"Timestamp: {DateTime.Now.ToString("dd/MM/yyyy, hh:mm tt", System.Globalization.CultureInfo.InvariantCulture)}",
                $"GPS Location: {Latitude}, {Longitude}"
            };
        }

        /// <summary>
        /// This draft field and the next two are edited inside the signature popup. They only reach
        /// the committed properties through SignAndCloseESignaturePopup.
        /// </summary>
        public string ESignatureReceiverNameInPopup
        {
            get => _eSignatureReceiverNameInPopup;
            set
            {
                if (string.Equals(_eSignatureReceiverNameInPopup, value, StringComparison.Ordinal))
                {
                    return;
                }

                _eSignatureReceiverNameInPopup = value;
                RaisePropertyChanged(() => ESignatureReceiverNameInPopup);
            }
        }

        public string ESignatureReceiverIcInPopup
        {
            get => _eSignatureReceiverIcInPopup;
            set
            {
                if (string.Equals(_eSignatureReceiverIcInPopup, value, StringComparison.Ordinal))
                {
                    return;
                }

                _eSignatureReceiverIcInPopup = value;
                RaisePropertyChanged(() => ESignatureReceiverIcInPopup);
            }
        }

        public bool ShouldSaveSignatureInPopup
        {
            get => _shouldSaveSignatureInPopup;
            set
            {
                if (_shouldSaveSignatureInPopup == value)
                {
                    return;
                }
                _shouldSaveSignatureInPopup = value;
                RaisePropertyChanged(() => ShouldSaveSignatureInPopup);
            }
        }

        /// <summary>
        /// Lets the next signature close replace an existing image, since setting the flag makes
        /// SignAndCloseESignaturePopup store the new drawing.
        /// </summary>
        public ICommand RemoveESignatureImageInDraftModeCommand => new Command(() =>
        {
            ShouldSaveSignatureInPopup = true;
        });

        /// <summary>
        /// Copies the committed values into the popup drafts before showing it.
        /// </summary>
        public ICommand OpenESignaturePopupCommand => new Command(() =>
        {
            CurrentBottomPopup = PopupType.ESignature;
            // With no signature yet, a new drawing is saved on close. With an existing one, that
            // image is kept unless the draft removal command sets this flag.
            ShouldSaveSignatureInPopup = !HasSignature;
            ESignatureReceiverNameInPopup = ESignatureReceiverName;
            ESignatureReceiverIcInPopup = ESignatureReceiverIc;
            ShowPopupCommand.Execute(null);
        });

        /// <summary>
        /// The name and identification number are always committed from the drafts. The image is
        /// replaced only when the save flag is set.
        /// </summary>
        public void SignAndCloseESignaturePopup(ImageSource imageSource)
        {
            if (ShouldSaveSignatureInPopup)
            {
                SignatureImage = imageSource;
            }
            ESignatureReceiverName = ESignatureReceiverNameInPopup;
            ESignatureReceiverIc = ESignatureReceiverIcInPopup;

            IsPopupVisible = false;
            RaisePropertyChanged(() => IsRequiredFieldNotEmpty);
        }

        /// <summary>
        /// A non-empty remark switches the flow into bypass mode, which drops the phone and code
        /// requirements on both tabs.
        /// </summary>
        public string BypassingRemark
        {
            get => _bypassingRemark;
            set
            {
                if (string.Equals(_bypassingRemark, value, StringComparison.Ordinal))
                {
                    return;
                }
                _bypassingRemark = value;

                RaisePropertyChanged(() => IsBypassing);
                RaisePropertyChanged(() => IsVerificationCodeRequestedOrBypassed);
                RaisePropertyChanged(() => IsVerifyTabValid);
                RaisePropertyChanged(() => IsConfirmButtonEnabled);
                RaisePropertyChanged(() => IsRequiredFieldNotEmpty);
                RaisePropertyChanged(() => IsConfirmationTabValid);
                RaisePropertyChanged(() => BypassingRemark);
            }
        }

        /// <summary>
        /// Built once on first access and reused afterwards. ParentContext points back here so the
        /// prompt can work with this view model.
        /// </summary>
        public EpodBypassRemarkPopupModel PopupModel => _popupModel ??= new EpodBypassRemarkPopupModel
        {
            Title = AppResource.BypassPhoneVerificationTitle,
            Message = AppResource.BypassPhoneVerificationMessage,
            ParentContext = this
        };

        /// <summary>
        /// Only shows the bypass prompt. Bypass mode itself begins when BypassingRemark receives
        /// text.
        /// </summary>
        public ICommand BypassCommand => new Command(() =>
        {
            IsPromptVisible = true;
        });
        
        /// <summary>
        /// Formats the countdown into the resend label, for example showing 42 while 42 seconds
        /// remain.
        /// </summary>
        public string ResendText => string.Format(AppResource.ResendOtp, CountDownSeconds);

        public bool IsVerificationCodeRequested
        {
            get => _isVerificationCodeRequested;
            set
            {
                if (_isVerificationCodeRequested == value)
                {
                    return;
                }
                _isVerificationCodeRequested = value;
                
                RaisePropertyChanged(() => IsVerificationCodeRequestedOrBypassed);
                RaisePropertyChanged(() => IsVerificationCodeRequested);
            }
        }

        /// <summary>
        /// Lets the view treat a sent code and an active bypass the same way when choosing what to
        /// show.
        /// </summary>
        public bool IsVerificationCodeRequestedOrBypassed => IsVerificationCodeRequested || IsBypassing;
            
        public int CountDownSeconds
        {
            get => _countDownSeconds;
            set
            {
                if (_countDownSeconds == value)
                {
                    return;
                }
                _countDownSeconds = value;
                
                RaisePropertyChanged(() => ResendText);
                RaisePropertyChanged(() => CanResendVerificationCode);
                RaisePropertyChanged(() => CanSendVerificationCode);
                RaisePropertyChanged(() => SendVerificationCodeCommand);
                RaisePropertyChanged(() => CountDownSeconds);
            }
        }

        /// <summary>
        /// Resending is allowed only when the countdown has reached 0, which is also its starting
        /// value before any code is sent.
        /// </summary>
        public bool CanResendVerificationCode => CountDownSeconds == 0;
        /// <summary>
        /// Sending requires three things: the countdown is finished, the number passes the format
        /// check for the selected region, and nothing is busy.
        /// </summary>
        public bool CanSendVerificationCode => CanResendVerificationCode && IsValidPhoneFormat(YourPhoneNumber, SelectedRegion) && !IsBusy;

        /// <summary>
        /// Any non-empty remark counts, including one made only of whitespace.
        /// </summary>
        public bool IsBypassing => !IEnumerableExtensionMethods.IsNullOrEmpty(BypassingRemark);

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

                RaisePropertyChanged(() => CanSendVerificationCode);
                RaisePropertyChanged(() => SendVerificationCodeCommand);
                RaisePropertyChanged(() => NormalizedPhoneNumber);
                RaisePropertyChanged(() => SelectedRegion);
            }
        }

        /// <summary>
        /// The raw input must be all digits. For example, "0123456789" passes the pattern, while
        /// "+60123" or "012-345" fail before either validation service is asked.
        /// </summary>
        private bool IsValidPhoneFormat(string phoneNumber, string regionCode) => !string.IsNullOrWhiteSpace(phoneNumber)
                                       && System.Text.RegularExpressions.Regex.IsMatch(phoneNumber, @"^\d+$")
                                       && PhoneValidationService.IsValidPhone(phoneNumber)
                                       && _phoneValidation.IsPossibleForRegion(phoneNumber, regionCode);

        /// <summary>
        /// The service call is awaited before the countdown starts, so the timer begins only after
        /// the send returns.
        /// </summary>
        public ICommand SendVerificationCodeCommand => new Command(async () =>
        {
            if (CanSendVerificationCode)
            {
                BusyProcessesCount++;
                await _azureService.PostSmsOtpSend(CurrentSupplier, NormalizedPhoneNumber);
                // The countdown runs in the background and is not awaited, so the busy counter
                // drops right after it starts. It decrements before each one-second delay, so 60
                // reaches 0 after 59 delays, and resend is enabled from then on.
                _ = Task.Run(async () =>
                {
                    CountDownSeconds = 60;
                    IsVerificationCodeRequested = true;
                    RaisePropertyChanged(() => ResendText);
                    while (CountDownSeconds > 0)
                    {
                        CountDownSeconds--;
                        RaisePropertyChanged(() => ResendText);
                        await Task.Delay(1000);
                    }
                });
                BusyProcessesCount--;
            }
        }, () => CanSendVerificationCode);

        /// <summary>
        /// The region-normalized form of the typed number. It is used both to send and to verify
        /// the code, so the two calls agree.
        /// </summary>
        private string NormalizedPhoneNumber => _phoneValidation.Normalize(YourPhoneNumber, SelectedRegion);

        #endregion

        #region Button Commands

        /// <summary>
        /// Opens the details of the placed order first, then closes this flow with a true result.
        /// </summary>
        public ICommand ViewDetailsCommand => new Command(async () =>
        {
            await Navigation.GoToOrderDetailPageAsync(new OrderParameter(ResultCloudOrder), true);
            await Navigation.Close(this, true);
        });

        #endregion

        #region Binding Properties Decision

        /// <summary>
        /// Null and empty codes are rejected before the length is read.
        /// </summary>
        private bool IsVerificationCodeValid => !IEnumerableExtensionMethods.IsNullOrEmpty(VerificationCode) &&
                                                (VerificationCode.Length == VerificationCodeLength);

        /// <summary>
        /// Determines whether a Confirm button should be enabled
        /// </summary>
        public bool IsConfirmButtonEnabled => CurrentTab switch
        {
            EpodDeliveryFlowTab.Verify => IsVerifyTabValid,
            EpodDeliveryFlowTab.Confirmation => IsConfirmationTabValid,
            _ => true
        };

        /// <summary>
        /// Confirmation adds busy-state gating on top of the full required-field rule.
        /// </summary>
        private bool IsConfirmationTabValid => IsRequiredFieldNotEmpty && IsBusy is false;

        /// <summary>
        /// On Verify, bypass mode alone satisfies both the phone and code conditions. Otherwise a
        /// number and a 4-character code are needed.
        /// </summary>
        private bool IsVerifyTabValid =>
            (IsBypassing || !IEnumerableExtensionMethods.IsNullOrEmpty(YourPhoneNumber)) &&
            (IsBypassing || IsVerificationCodeValid) &&
            IsBusy is false;

        /// <summary>
        /// Repeats the Verify conditions, so bypassing still counts on Confirmation. It also
        /// requires the receiver name, identification number, first add-on value and signature
        /// image.
        /// </summary>
        public bool IsRequiredFieldNotEmpty =>
            (IsBypassing || !IEnumerableExtensionMethods.IsNullOrEmpty(YourPhoneNumber)) &&
            (IsBypassing || IsVerificationCodeValid) &&
            !IEnumerableExtensionMethods.IsNullOrEmpty(ESignatureReceiverName) &&
            !IEnumerableExtensionMethods.IsNullOrEmpty(ESignatureReceiverIc) &&
            IsProofOfDeliveryExists &&
            HasSignature;

        #endregion

        #region MvxViewModelResult<bool>

        public override Task Initialize()
        {
            // Replaces the collection through the setter so the dependent validity flags are
            // raised.
            CheckoutAddOns = _checkoutAddonService.InitializeForEpod();

            // Subscribes to every add-on present at this moment. The 1 ms throttle collapses a
            // burst of item changes into a single re-evaluation of the required-field rule.
            ItemsObserver = CheckoutAddOns
                .Select(x => x.GetObservable())
                .Merge()
                .Throttle(1.Milliseconds())
                .Subscribe(_ =>
                {
                    RaisePropertyChanged(() => IsRequiredFieldNotEmpty);
                });

            this.OnChanged(this, () => YourPhoneNumber, () =>
            {
                RaisePropertyChanged(() => CanSendVerificationCode);
            }, false);

            // A null list from the service falls back to an empty one, so Regions is always safe
            // to bind.
            var regions = _phoneValidation.SupportedRegionCodes ?? new List<string>();

            Regions.Clear();
            Regions.AddRange(regions);

            // Set and initialize initial region code
            SelectedRegion = "MY";
            // Called after SelectedRegion is set, so both the view model and the shared validation
            // service start from a default region.
            PhoneValidationService.InitializeDefaultRegionCode(_phoneValidation);

            base.Initialize();
            return Task.CompletedTask;
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            // Releases the add-on subscription so item changes stop reaching this view model after
            // the view is gone.
            ItemsObserver?.Dispose();

            base.ViewDestroy(viewFinishing);
        }

        #endregion

        private async Task<bool> ObtainLocationAsync()
        {
            // Permission is checked on every call, even when coordinates are already cached.
            if (!await _permission.EnsurePermissionsAsync<LocationWhenInUse>())
            {
                Dialog.Alert(AppResource.GpsLocationPermissionAlertMessage);
                return false;
            }

            // Once both coordinates are known, no new lookup happens, so the photo watermark and
            // the delivered order share the same fix.
            if (Latitude is {} && Longitude is {})
            {
                return true;
            }

            // Waits up to five seconds for a fix. On failure both coordinates are cleared, so the
            // next call tries again.
            var result = await _location.GetLocationAsync(TimeSpan.FromSeconds(5));
            if (result.IsSuccessful)
            {
                (Latitude, Longitude) = (result.Value.Latitude, result.Value.Longitude);
            }
            else
            {
                (Latitude, Longitude) = (null, null);
            }
            // Returns true whether or not a fix was found. Callers test Latitude and Longitude for
            // null themselves.
            return true;
        }
    }
}
