/*
 * A checkout add-on for an ePOD QR code, whose Value holds the scanned code data as JSON. On
 * construction, a stored add-on value is deserialized into EpodQrCodeData, and its scan time, user
 * name and QR image are restored for display. When the item is editable, GoToQrScanningPageCommand
 * scans once and has IEpodService decrypt the text. Missing, undecryptable or expired codes all
 * get the same alert. Otherwise the scan time is stamped into the data, the display properties are
 * filled, and the JSON is stored in Value. The shorter constructor passes a null dialog and
 * scanner, so its instances must not run the scan command.
 */
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class CheckoutAddonEpodItemViewModel : CheckoutAddonTextItemViewModel
    {
        readonly IUserDialogs _dialog;
        readonly IBarcodeScannerService _barcodeScanner;
        readonly IEpodService _epod;

        /// <summary>
        /// Number of minutes after the code's CreationDateTime during which a scan is accepted.
        /// </summary>
        readonly int _epodQrCodeValidityDurationInMinutes;

        public CheckoutAddonEpodItemViewModel(string name,
                                              WpCheckoutAddOn checkoutAddOn,
                                              int epodQrCodeValidityDurationInMinutes,
                                              IUserDialogs dialog,
                                              IBarcodeScannerService barcodeScanner,
                                              IEpodService epod,
                                              bool isEditable = false,
                                              bool shouldAddTopSpacing = false,
                                              bool shouldAddBottomSpacing = false) : base(name: name,
                                                                                          checkoutAddOn: checkoutAddOn,
                                                                                          isRequired: false,
                                                                                          isEditable: isEditable)
        {
            _dialog = dialog;
            _epodQrCodeValidityDurationInMinutes = epodQrCodeValidityDurationInMinutes;
            _barcodeScanner = barcodeScanner;
            _epod = epod;

            this.ShouldAddTopSpacing = shouldAddTopSpacing;
            this.ShouldAddBottomSpacing = shouldAddBottomSpacing;
            // Type label sent with the converted add-on.
            this.OrderCheckoutAddOnType = "ePOD";

            if (checkoutAddOn != null)
            {
                this.Value = checkoutAddOn.Value;

                if (!string.IsNullOrEmpty(this.Value))
                {
                    // Value must be JSON for EpodQrCodeData. A malformed string makes JsonConvert
                    // throw out of the constructor.
                    this.ScannedQrCodeData = JsonConvert.DeserializeObject<EpodQrCodeData>(this.Value);
                    this.DateTimeOfScanningEpodQrCode = this.ScannedQrCodeData.DateTimeOfScanningEpodQrCode;
                    this.UserFullName = this.ScannedQrCodeData.UserFullName;
                }

                // The image is rebuilt only when parsed data exists. An empty stored value leaves
                // the item in its unscanned state.
                if (this.ScannedQrCodeData != null)
                {
                    this.QrCodeImage = _epod.GetQrImageSource(this.ScannedQrCodeData);
                }
            }
        }

        /// <summary>
        /// Display-only variant: isEditable is false and there is no dialog or scanner.
        /// </summary>
        public CheckoutAddonEpodItemViewModel(string name,
                                              WpCheckoutAddOn checkoutAddOn,
                                              int epodQrCodeValidityDurationInMinutes,
                                              IEpodService epod,
                                              bool shouldAddTopSpacing = false,
                                              bool shouldAddBottomSpacing = false) : this(name: name,
                                                                                          checkoutAddOn: checkoutAddOn,
                                                                                          epodQrCodeValidityDurationInMinutes: epodQrCodeValidityDurationInMinutes,
                                                                                          dialog: null,
                                                                                          barcodeScanner: null,
                                                                                          epod: epod,
                                                                                          isEditable: false,
                                                                                          shouldAddTopSpacing: shouldAddTopSpacing,
                                                                                          shouldAddBottomSpacing: shouldAddBottomSpacing)
        { }

        bool _shouldAddTopSpacing;
        /// <summary>
        /// Layout flag for space above this item. Like the flag below, it notifies only when the
        /// value actually changes.
        /// </summary>
        public bool ShouldAddTopSpacing
        {
            get => _shouldAddTopSpacing;
            set
            {
                if (_shouldAddTopSpacing == value)
                {
                    return;
                }

                _shouldAddTopSpacing = value;
                this.RaisePropertyChanged(nameof(ShouldAddTopSpacing));
            }
        }

        bool _shouldAddBottomSpacing;
        public bool ShouldAddBottomSpacing
        {
            get => _shouldAddBottomSpacing;
            set
            {
                if (_shouldAddBottomSpacing == value)
                {
                    return;
                }

                _shouldAddBottomSpacing = value;
                this.RaisePropertyChanged(nameof(ShouldAddBottomSpacing));
            }
        }

        private ImageSource _qrCodeImage;
        public ImageSource QrCodeImage
        {
            get => _qrCodeImage;
            set
            {
                if (Equals(_qrCodeImage, value))
                {
                    return;
                }

                _qrCodeImage = value;
                this.RaisePropertyChanged(nameof(QrCodeImage));
            }
        }

        /// <summary>
        /// HasScannedQrCode is derived from this property, so it is announced alongside it.
        /// </summary>
        private EpodQrCodeData _scannedQrCodeData;
        public EpodQrCodeData ScannedQrCodeData
        {
            get => _scannedQrCodeData;
            set
            {
                if (Equals(_scannedQrCodeData, value))
                {
                    return;
                }

                _scannedQrCodeData = value;
                this.RaisePropertyChanged(nameof(HasScannedQrCode));
                this.RaisePropertyChanged(nameof(ScannedQrCodeData));
            }
        }

        /// <summary>
        /// Holds default(DateTime) until a code is restored or scanned.
        /// </summary>
        private DateTime _dateTimeOfScanningEpodQrCode;
        public DateTime DateTimeOfScanningEpodQrCode
        {
            get => _dateTimeOfScanningEpodQrCode;
            set
            {
                if (DateTime.Equals(_dateTimeOfScanningEpodQrCode, value))
                {
                    return;
                }

                _dateTimeOfScanningEpodQrCode = value;
                this.RaisePropertyChanged(nameof(DateTimeOfScanningEpodQrCode));
            }
        }

        private string _userFullName;
        public string UserFullName
        {
            get => _userFullName;
            set
            {
                if (string.Equals(_userFullName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _userFullName = value;
                this.RaisePropertyChanged(nameof(UserFullName));
            }
        }

        public bool HasScannedQrCode => this.ScannedQrCodeData != null;

        /// <summary>
        /// Each read of the property creates a new Command wrapping the scan flow.
        /// </summary>
        public ICommand GoToQrScanningPageCommand => new Command(async () => await this.GoToQrScanningPageAsync());

        void ShowInvalidQrCodeDialog()
        {
            _dialog.Alert(message: AppResource.PleaseScanValidQr,
                          title: AppResource.InvalidCode,
                          okText: null);
        }

        async Task GoToQrScanningPageAsync()
        {
            // A scan the user backs out of returns silently, while a scan that yields an empty
            // string shows the invalid-code alert.
            var scanBarcodeResult = await _barcodeScanner.ScanOnceAsync();

            if (!scanBarcodeResult.IsBarcodeScanned)
            {
                return;
            }

            if (string.IsNullOrEmpty(scanBarcodeResult.ScannedBarcodeString))
            {
                this.ShowInvalidQrCodeDialog();
                return;
            }

            this.HandleScannedQrCode(scanBarcodeResult.ScannedBarcodeString);
        }

        void HandleScannedQrCode(string data)
        {
            // A null result means the text could not be decrypted into code data.
            var decryptedQrCodeData = _epod.DecryptQrCodeData(data);

            if (decryptedQrCodeData == null)
            {
                this.ShowInvalidQrCodeDialog();
                return;
            }

            // For example, a code created at 10:00 with 15 minutes of validity expires at 10:15.
            // Because the check below uses a strict greater-than, a scan at exactly 10:15 passes
            // and one at 10:16 is rejected. The comparison uses the local clock against
            // CreationDateTime as stored.
            var expirationDatetime = decryptedQrCodeData.CreationDateTime
                                                        .Add(TimeSpan.FromMinutes(_epodQrCodeValidityDurationInMinutes));

            var qrCodeHasExpired = DateTime.Now > expirationDatetime;

            if (qrCodeHasExpired)
            {
                this.ShowInvalidQrCodeDialog();
                return;
            }

            try
            {
                // The scan time is written into the data object itself, so the JSON stored in
                // Value includes it. Value is assigned last so it serializes the completed object.
                // Any exception in these steps shows the invalid-code alert instead of
                // propagating.
                this.ScannedQrCodeData = decryptedQrCodeData;
                this.ScannedQrCodeData.DateTimeOfScanningEpodQrCode = DateTime.Now;
                this.DateTimeOfScanningEpodQrCode = this.ScannedQrCodeData.DateTimeOfScanningEpodQrCode;
                this.UserFullName = this.ScannedQrCodeData.UserFullName;
                this.QrCodeImage = _epod.GetQrImageSource(this.ScannedQrCodeData);
                this.Value = JsonConvert.SerializeObject(this.ScannedQrCodeData);
            }
            catch
            {
                this.ShowInvalidQrCodeDialog();
            }
        }
    }
}
