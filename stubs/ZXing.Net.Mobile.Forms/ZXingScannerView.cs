// Stand-in for ZXing.Net.Mobile.Forms.ZXingScannerView (ZXing.Net.Mobile.Forms, not served here): the camera
// is the device's part, so this is a plain view where the camera preview would be. The host hands it what the
// camera saw - a decoded text (ScanText), a ZXing result (RaiseScanResult) or raw frame pixels (ProcessFrame,
// decoded with ZXing.Net under Options) - and, while IsScanning and IsAnalyzing, it sets Result, raises
// OnScanResult and runs ScanResultCommand with the result.
using System.Windows.Input;
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
	public class ZXingScannerView : ContentView
	{
		public delegate void ScanResultDelegate(Result result);

		public static readonly BindableProperty OptionsProperty = BindableProperty.Create(nameof(Options), typeof(MobileBarcodeScanningOptions), typeof(ZXingScannerView), null);
		public MobileBarcodeScanningOptions Options { get => (MobileBarcodeScanningOptions)GetValue(OptionsProperty); set => SetValue(OptionsProperty, value); }

		public static readonly BindableProperty IsScanningProperty = BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false);
		public bool IsScanning { get => (bool)GetValue(IsScanningProperty); set => SetValue(IsScanningProperty, value); }

		public static readonly BindableProperty IsAnalyzingProperty = BindableProperty.Create(nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), true);
		public bool IsAnalyzing { get => (bool)GetValue(IsAnalyzingProperty); set => SetValue(IsAnalyzingProperty, value); }

		public static readonly BindableProperty IsTorchOnProperty = BindableProperty.Create(nameof(IsTorchOn), typeof(bool), typeof(ZXingScannerView), false);
		public bool IsTorchOn { get => (bool)GetValue(IsTorchOnProperty); set => SetValue(IsTorchOnProperty, value); }

		public static readonly BindableProperty ResultProperty = BindableProperty.Create(nameof(Result), typeof(Result), typeof(ZXingScannerView), null, BindingMode.TwoWay);
		public Result Result { get => (Result)GetValue(ResultProperty); set => SetValue(ResultProperty, value); }

		public static readonly BindableProperty ScanResultCommandProperty = BindableProperty.Create(nameof(ScanResultCommand), typeof(ICommand), typeof(ZXingScannerView), null);
		public ICommand ScanResultCommand { get => (ICommand)GetValue(ScanResultCommandProperty); set => SetValue(ScanResultCommandProperty, value); }

		public static readonly BindableProperty AutoFocusOptionsProperty = BindableProperty.Create(nameof(AutoFocusOptions), typeof(object), typeof(ZXingScannerView), null);
		public object AutoFocusOptions { get => (object)GetValue(AutoFocusOptionsProperty); set => SetValue(AutoFocusOptionsProperty, value); }


		public event ScanResultDelegate OnScanResult;

		public ZXingScannerView()
		{
			BackgroundColor = Color.Black;
		}

		/// <summary>Turns the torch on when it is off and off when it is on.</summary>
		public void ToggleTorch() => IsTorchOn = !IsTorchOn;

		/// <summary>Focusing is the camera's part; nothing to do without one.</summary>
		public void AutoFocus()
		{
		}

		public void AutoFocus(int x, int y)
		{
		}

		/// <summary>The host hands in a text the camera decoded.</summary>
		public bool ScanText(string text, BarcodeFormat format = BarcodeFormat.QR_CODE) => RaiseScanResult(new Result(text, null, null, format));

		/// <summary>The host hands in one camera frame; it is decoded with ZXing.Net under Options.</summary>
		public bool ProcessFrame(byte[] pixels, int width, int height, RGBLuminanceSource.BitmapFormat format)
		{
			if (!IsScanning || !IsAnalyzing)
				return false;
			var result = MobileBarcodeScanner.Decode(Options, pixels, width, height, format);
			return result != null && RaiseScanResult(result);
		}

		/// <summary>Passes a result on while scanning and analysing; false when it was ignored.</summary>
		public bool RaiseScanResult(Result result)
		{
			if (result == null || !IsScanning || !IsAnalyzing)
				return false;
			Result = result;
			OnScanResult?.Invoke(result);
			if (ScanResultCommand != null && ScanResultCommand.CanExecute(result))
				ScanResultCommand.Execute(result);
			return true;
		}
	}
}
