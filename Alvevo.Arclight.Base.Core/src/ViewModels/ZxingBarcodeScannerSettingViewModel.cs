/*
 * Lets the user edit two scanner timing values as text, try a scan, and save the values.
 * Initialize loads both stored integers, defaulting to 10 and 15, into string properties bound to
 * the page. The test and save commands each parse those strings, reject anything not above zero,
 * and then either run one scan or store both values and close the page. Parse failures become
 * toasts instead of escaping the async commands.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using Microsoft.AppCenter.Crashes;
using MvvmCross;
using MvvmCross.ViewModels;
using Xamarin.Forms;
using Xamarin.Essentials.Interfaces;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class ZxingBarcodeScannerSettingViewModel : BaseViewModel
    {
        #region Injectables
        private readonly IBarcodeScannerService _barcodeScanner;
        private readonly IPreferences _preferences;
        public ZxingBarcodeScannerSettingViewModel(IBarcodeScannerService barcodeScanner, IPreferences preferences)
        {
            _barcodeScanner = barcodeScanner;
            _preferences = preferences;
        }
        #endregion

        #region Command
        /// <summary>
        /// Each read of this expression-bodied property builds a new Command, so a binding gets a
        /// fresh instance every time it asks.
        /// </summary>
        public ICommand BarcodeScanTestCommand => new Command(async () => await BarcodeScanTestFunctionAsync());
        public ICommand BarcodeParameterSavedCommand =>
            new Command(async () => await BarcodeParameterSavedFunctionAsync());

        #endregion
        #region Fields & Properties
        public override string Title => AppResource.BarcodeScannerSettings;
        private string _initialDelayBeforeAnalyzingFrames;

        public string InitialDelayBeforeAnalyzingFrames {
            get => _initialDelayBeforeAnalyzingFrames;
            set {
                // Ordinal comparison skips the change notification when the text is unchanged,
                // including null compared with null.
                if (string.Equals(_initialDelayBeforeAnalyzingFrames, value, StringComparison.Ordinal))
                    return;

                _initialDelayBeforeAnalyzingFrames = value;
                RaisePropertyChanged(() => InitialDelayBeforeAnalyzingFrames);
            }
        }

        private string _delayBetweenAnalyzingFramesEntry;

        public string DelayBetweenAnalyzingFramesEntry {
            get => _delayBetweenAnalyzingFramesEntry;
            set {
                if (string.Equals(_delayBetweenAnalyzingFramesEntry, value, StringComparison.Ordinal))
                    return;

                _delayBetweenAnalyzingFramesEntry = value;
                RaisePropertyChanged(() => DelayBetweenAnalyzingFramesEntry);
            }
        }

        private string _barcodeScannedResult;

        public string BarcodeScannedResult {
            get => _barcodeScannedResult;
            set {
                if (string.Equals(_barcodeScannedResult, value, StringComparison.Ordinal))
                    return;

                _barcodeScannedResult = value;
                RaisePropertyChanged(() => BarcodeScannedResult);
            }
        }

        #endregion
        #region Method

        /// <summary>
        /// Initialize
        /// </summary>
        /// <returns></returns>
        public override Task Initialize()
        {
            // The stored integer is read under a key constant owned by the scanner service and
            // shown as text; 10 is returned when nothing has been stored yet.
            InitialDelayBeforeAnalyzingFrames = _preferences.Get(ZxingBarcodeScannerService.initialDelayBeforeAnalyzingFrames, 10).ToString();
            DelayBetweenAnalyzingFramesEntry = _preferences.Get(ZxingBarcodeScannerService.delayBetweenAnalyzingFramesKey, 15).ToString();

            return base.Initialize();
        }
        /// <summary>
        /// Barcode Scan Test
        /// </summary>
        /// <returns></returns>
        public async Task BarcodeScanTestFunctionAsync()
        {
            try
            {
                // Convert.ToInt32 turns a null string into 0, which the positive check below then
                // rejects. Text like "abc" or "1.5" throws FormatException, which is handled in
                // the catch.
                var intValue = Convert.ToInt32(DelayBetweenAnalyzingFramesEntry);
                var initialValue = Convert.ToInt32(InitialDelayBeforeAnalyzingFrames);

                // Both values must be at least 1; for example, "0" for either one shows this toast
                // and no scan starts.
                if (intValue <= 0||initialValue<=0)
                {
                    Dialog.ShowToast("Please ensure parameter is greater than 0.");
                    return;
                }
                var result = await _barcodeScanner.ScanOnceAsync();
                // Interpolating first turns a null barcode string into an empty one, so Trim has a
                // value to work on.
                BarcodeScannedResult = $"{result.ScannedBarcodeString}".Trim();
            }
            catch (Exception e)
            {
                // Only a parse failure shows a toast here, recognised by its type; any
                // other exception ends the test without a message.
                if (e is FormatException)
                {
                    Dialog.ShowToast("Please ensure parameter input is a whole number.");
                }
            }
        }
        /// <summary>
        /// Barcode Parameter Saved
        /// </summary>
        /// <returns></returns>
        public async Task BarcodeParameterSavedFunctionAsync()
        {
            try
            {
                // Nothing is parsed or checked until the user confirms; if they decline, the edits
                // stay on screen unsaved.
                if (await Dialog.ConfirmAsync("Do you want to save the barcode parameters settings?", AppResource.Confirm))
                {
                    var intValue = Convert.ToInt32(DelayBetweenAnalyzingFramesEntry);
                    var initialValue = Convert.ToInt32(InitialDelayBeforeAnalyzingFrames);

                    if (intValue <= 0||initialValue<=0)
                    {
                        Dialog.ShowToast("Please ensure parameter is greater than 0.");
                        return;
                    }

                    // Both values are written only after both have parsed and passed the check, so
                    // a save never stores one value without the other.
                    _preferences.Set(ZxingBarcodeScannerService.delayBetweenAnalyzingFramesKey, intValue);
                    _preferences.Set(ZxingBarcodeScannerService.initialDelayBeforeAnalyzingFrames, initialValue);

                    // The page closes only after a successful save; a failed check or a parse
                    // error leaves it open.
                    await Navigation.Close(this);
                }
            }
            catch (Exception e)
            {
                // As in the test command, only a FormatException shows a message. An
                // OverflowException from a number too large for an int ends the save silently,
                // with nothing stored.
                if (e is FormatException)
                {
                    Dialog.ShowToast("Please ensure parameter input is a whole number.");
                }
            }
        }
        #endregion
    }
}
