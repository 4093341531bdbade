/*
 * Collects a payment's amount, date, cheque or document number and proof-of-payment image, checks
 * them against the requirement flags carried by the navigation parameter, and returns them in a
 * NewPaymentResult when the view closes. Initialize copies the parameter's values through the
 * property setters and can start camera capture at once. Each editable setter re-raises CanConfirm
 * and ConfirmCommand, so bindings re-read the command and the confirm button's enabled state is
 * recomputed. Images come either from the gallery through IMedia, compressed in storage, or from
 * the camera service.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.Enums;
using MvvmCross.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class NewPaymentViewModel : BaseViewModel<NewPaymentParameter, NewPaymentResult>
    {
        #region Fields

        private readonly IMedia _media;
        private readonly IPhotoService _photo;
        private readonly ICameraService _camera;
        private decimal _amount;
        private DateTime? _paymentDate;
        private string _chequeNumber;
        private MediaFile _proofOfPaymentImageFile;

        #endregion

        #region Ctor

        public NewPaymentViewModel(
            IMedia media,
            IPhotoService photo,
            ICameraService camera)
        {
            _media = media;
            _photo = photo;
            _camera = camera;
        }

        #endregion

        #region Properties

        public decimal Amount
        {
            get => _amount;
            set
            {
                // Setting the same value returns early, so no change notifications fire.
                if (decimal.Equals(_amount, value))
                    return;
                _amount = value;
                RaisePropertyChanged(nameof(CanConfirm));
                RaisePropertyChanged(nameof(ConfirmCommand));
                RaisePropertyChanged(nameof(Amount));
            }
        }

        public string ProofOfPaymentText => IsDirectB2C ? AppResource.UploadReceipt : AppResource.ProofOfPayment;

        public bool CanConfirm
        {
            get
            {
                // A zero or negative amount blocks confirmation even when every other requirement
                // is met, e.g. Amount 0 with a date, cheque number and image present still gives
                // false.
                if (Amount <= decimal.Zero)
                {
                    return false;
                }

                if (IsPaymentDateRequired)
                {
                    if (!PaymentDate.HasValue)
                    {
                        return false;
                    }
                }

                // A whitespace-only number such as "   " counts as missing.
                if (IsChequeNumberRequired
                    && string.IsNullOrWhiteSpace(ChequeNumber))
                {
                    return false;
                }

                if (IsProofOfPaymentRequired
                    && ProofOfPaymentImageFile is null)
                {
                    return false;
                }

                return true;
            }
        }

        public DateTime? PaymentDate
        {
            get => _paymentDate;
            set
            {
                // Nullable comparison: two nulls, or two equal dates, return early without
                // notifications.
                if (PaymentDate == value)
                    return;
                _paymentDate = value;
                RaisePropertyChanged(nameof(CanConfirm));
                RaisePropertyChanged(nameof(ConfirmCommand));
                RaisePropertyChanged(nameof(PaymentDate));
            }
        }

        public string ChequeNumber
        {
            get => _chequeNumber;
            set
            {
                // Ordinal comparison, so a change only in letter case still counts as a new value
                // and notifies.
                if (string.Equals(_chequeNumber, value, StringComparison.Ordinal))
                    return;
                _chequeNumber = value;
                RaisePropertyChanged(nameof(CanConfirm));
                RaisePropertyChanged(nameof(ConfirmCommand));
                RaisePropertyChanged(nameof(ChequeNumber));
            }
        }

        /// <summary>
        /// Create mode labels the button Next; every other mode labels it Confirm.
        /// </summary>
        public String ConfirmButtonText => Mode == Mode.Create
            ? AppResource.Next
            : AppResource.Confirm;

        /// <summary>
        /// These flags are read from InitialParameter on every get and raise no notifications of
        /// their own, so they reflect the parameter passed to this view model.
        /// </summary>
        public bool CanModifyAmount => InitialParameter.CanModifyAmount;

        public bool IsPaymentDateRequired => InitialParameter.IsPaymentDateRequired;

        public bool IsChequeNumberRequired => InitialParameter.IsChequeNumberRequired;

        public bool IsProofOfPaymentRequired => InitialParameter.IsProofOfPaymentRequired;

        public Mode Mode => InitialParameter.Mode;

        public MediaFile ProofOfPaymentImageFile
        {
            get => _proofOfPaymentImageFile;
            set
            {
                // The static object.Equals tolerates nulls, so clearing an already empty image is
                // a no-op.
                if (Equals(_proofOfPaymentImageFile, value))
                    return;
                _proofOfPaymentImageFile = value;
                RaisePropertyChanged(nameof(CanConfirm));
                RaisePropertyChanged(nameof(ConfirmCommand));
                RaisePropertyChanged(nameof(ProofOfPaymentImageFile));
            }
        }

        public bool IsChequePaymentMethod => InitialParameter.IsChequePaymentMethod;

        public string ChequeNumberLabel => IsChequePaymentMethod ? AppResource.ChequeNumber : AppResource.DocumentNumber;

        public string PaymentDateLabel => IsChequePaymentMethod ? AppResource.ChequeDate : AppResource.PaymentDate;

        public override string Title => ProofOfPaymentText;

        /// <summary>
        /// A new Command is built on every read; raising ConfirmCommand in the setters makes
        /// bindings fetch a fresh instance whose canExecute evaluates CanConfirm against current
        /// state.
        /// </summary>
        public ICommand ConfirmCommand => new Command(
            execute: async () => await ConfirmAsync(),
            canExecute: () => CanConfirm);

        public ICommand PickPhotoCommand => new Command(PickPhoto);
        public ICommand TakePhotoCommand => new Command(TakePhoto);


        #endregion

        #region Methods

        public override Task Initialize()
        {
            // Values go through the setters rather than the fields so CanConfirm and the command
            // refresh; the returned task completes without waiting for this work.
            RunInBackground(action: () =>
            {
                Amount = InitialParameter.Amount;
                PaymentDate = InitialParameter.PaymentDate;
                ChequeNumber = InitialParameter.ChequeNumber;
                ProofOfPaymentImageFile = InitialParameter.ProofOfPaymentImageFile;
                
                // When proof is required and the parameter brought no image, the camera opens
                // straight away instead of waiting for the user.
                if (IsProofOfPaymentRequired && ProofOfPaymentImageFile is null)
                {
                    TakePhoto();
                }
            });

            return Task.CompletedTask;
        }

        private async Task ConfirmAsync()
        {
            // The result carries the current values, which may still be null for optional fields.
            await Navigation.Close(this, new NewPaymentResult
            {
                Amount = Amount,
                PaymentDate = PaymentDate,
                ChequeNumber = ChequeNumber,
                ProofOfPaymentImageFile = ProofOfPaymentImageFile
            });
        }

        private void PickPhoto()
        {
            RunInForeground(action: async () =>
            {
                try
                {
                    // IMedia is initialized before IsPickPhotoSupported is read, and again on
                    // every pick.
                    await _media.Initialize();

                    if (!_media.IsPickPhotoSupported)
                    {
                        ShowToast(AppResource.PickPhotoIsNotSupportedOnThisDevice);
                        return;
                    }

                    MediaFile result = await _media.PickPhotoAsync();

                    // A null result leaves the existing image untouched.
                    if (result is null)
                    {
                        return;
                    }

                    // The picked file is compressed in place at its path before the view model
                    // keeps a reference to it.
                    _photo.CompressImageInStorage(result.Path);

                    ProofOfPaymentImageFile = result;
                }
                catch (Exception e)
                {
                    // Failures from initialization, picking or compression go to
                    // HandleExceptionAsync, and the image stays as it was.
                    HandleExceptionAsync(e);
                }
            });
        }

        private void TakePhoto()
        {
            RunInForeground(action: async () =>
            {
                await EnsureSingleNavigationAsync(action: async () =>
                {
                    MediaFile result = await _camera.TakePhotoAsync();

                    // A null result or one without a path keeps the current image; unlike picking,
                    // the camera image is stored without compression and without a local
                    // try/catch.
                    if (!(result is null)
                        && !string.IsNullOrEmpty(result.Path))
                    {
                        ProofOfPaymentImageFile = result;
                    }
                });
            });
        }

        #endregion
    }
}
