using System;
using System.CodeDom.Compiler;
using Alvevo.Arclight.Base.Core.ViewModels;
using ZXing.Net.Mobile.Forms;
using XF = global::Xamarin.Forms;
using Syncfusion.XForms.Buttons;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Pages/NewSerialNumberBarcodeScannerPage.xaml")]
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class NewSerialNumberBarcodeScannerPage:BaseContentPage<NewSerialNumberBarcodeScannerViewModel> {
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Alvevo.Arclight.Base.UI.Pages.BaseContentPage<global::Alvevo.Arclight.Base.Core.ViewModels.NewSerialNumberBarcodeScannerViewModel> This;

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private ZXingScannerView scannerView;

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private ZXingDefaultOverlay scannerOverlay;

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private SfButton flashButton;

        [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0"), global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        private void __InitComponentRuntime () {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(NewSerialNumberBarcodeScannerPage));
            This = global::Xamarin.Forms.NameScopeExtensions.FindByName<BaseContentPage<NewSerialNumberBarcodeScannerViewModel>>(this, "This");
            scannerView = global::Xamarin.Forms.NameScopeExtensions.FindByName<ZXingScannerView>(this, "scannerView");
            scannerOverlay = global::Xamarin.Forms.NameScopeExtensions.FindByName<ZXingDefaultOverlay>(this, "scannerOverlay");
            flashButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<SfButton>(this, "flashButton");
        }

        static global::System.ValueTuple<string, bool> GetTitle (NewSerialNumberBarcodeScannerViewModel e)
        {
            var v = e;

            if (e != null)
                return (v.Title, true);
            return new global::System.ValueTuple<string, bool> ();
        }

        static object TitleSource (NewSerialNumberBarcodeScannerViewModel e)
        {
            return e;
        }

        static global::System.ValueTuple<bool, bool> GetIsPopupVisible (NewSerialNumberBarcodeScannerViewModel e)
        {
            var v = e;

            if (e != null)
                return (v.IsPopupVisible, true);
            return new global::System.ValueTuple<bool, bool> ();
        }

        static void SetIsPopupVisible (NewSerialNumberBarcodeScannerViewModel e, bool v)
        {
            var w = e;

            if (e != null)
                w.IsPopupVisible = v;
        }

        static object IsPopupVisibleSource (NewSerialNumberBarcodeScannerViewModel e)
        {
            return e;
        }

        static global::System.ValueTuple<ZXing.Mobile.MobileBarcodeScanningOptions, bool> GetAdjustableScanningOptions (NewSerialNumberBarcodeScannerViewModel e)
        {
            var v = e;

            if (e != null)
                return (v.AdjustableScanningOptions, true);
            return new global::System.ValueTuple<ZXing.Mobile.MobileBarcodeScanningOptions, bool> ();
        }

        static object AdjustableScanningOptionsSource (NewSerialNumberBarcodeScannerViewModel e)
        {
            return e;
        }

        static global::System.ValueTuple<global::System.Windows.Input.ICommand, bool> GetOnBarcodeScannedCommand (NewSerialNumberBarcodeScannerViewModel e)
        {
            var v = e;

            if (e != null)
                return (v.OnBarcodeScannedCommand, true);
            return new global::System.ValueTuple<global::System.Windows.Input.ICommand, bool> ();
        }

        static object OnBarcodeScannedCommandSource (NewSerialNumberBarcodeScannerViewModel e)
        {
            return e;
        }

        static global::System.ValueTuple<bool, bool> GetIsShowingScannerOverlay (NewSerialNumberBarcodeScannerViewModel e)
        {
            var v = e?.InitialParameter;

            if (v != null)
                return (v.IsShowingScannerOverlay, true);
            return new global::System.ValueTuple<bool, bool> ();
        }

        static void SetIsShowingScannerOverlay (NewSerialNumberBarcodeScannerViewModel e, bool v)
        {
            var w = e?.InitialParameter;

            if (w != null)
                w.IsShowingScannerOverlay = v;
        }

        static object IsShowingScannerOverlayViewModelSource (NewSerialNumberBarcodeScannerViewModel e)
        {
            return e;
        }

        static object IsShowingScannerOverlayParameterSource (NewSerialNumberBarcodeScannerViewModel e)
        {
            return e.InitialParameter;
        }

        static global::System.ValueTuple<global::System.Windows.Input.ICommand, bool> GetCancelCommand (NewSerialNumberBarcodeScannerViewModel e)
        {
            var v = e;

            if (e != null)
                return (v.CancelCommand, true);
            return new global::System.ValueTuple<global::System.Windows.Input.ICommand, bool> ();
        }

        static object CancelCommandSource (NewSerialNumberBarcodeScannerViewModel e)
        {
            return e;
        }

        static global::System.ValueTuple<bool, bool> GetIsShowingManuallyAddingControls (NewSerialNumberBarcodeScannerViewModel e)
        {
            var v = e?.InitialParameter;

            if (v != null)
                return (v.IsShowingManuallyAddingControls, true);
            return new global::System.ValueTuple<bool, bool> ();
        }

        static void SetIsShowingManuallyAddingControls (NewSerialNumberBarcodeScannerViewModel e, bool v)
        {
            var w = e?.InitialParameter;

            if (w != null)
                w.IsShowingManuallyAddingControls = v;
        }

        static object IsShowingManuallyAddingControlsViewModelSource (NewSerialNumberBarcodeScannerViewModel e)
        {
            return e;
        }

        static object IsShowingManuallyAddingControlsParameterSource (NewSerialNumberBarcodeScannerViewModel e)
        {
            return e.InitialParameter;
        }

        static global::System.ValueTuple<string, bool> GetScannedBarcode (NewSerialNumberBarcodeScannerViewModel e)
        {
            var v = e;

            if (e != null)
                return (v.ScannedBarcode, true);
            return new global::System.ValueTuple<string, bool> ();
        }

        static void SetScannedBarcode (NewSerialNumberBarcodeScannerViewModel e, string v)
        {
            var w = e;

            if (e != null)
                w.ScannedBarcode = v;
        }

        static object ScannedBarcodeSource (NewSerialNumberBarcodeScannerViewModel e)
        {
            return e;
        }

        static global::System.ValueTuple<global::System.Windows.Input.ICommand, bool> GetAddToScannedBarcodesCommand (NewSerialNumberBarcodeScannerViewModel e)
        {
            var v = e;

            if (e != null)
                return (v.AddToScannedBarcodesCommand, true);
            return new global::System.ValueTuple<global::System.Windows.Input.ICommand, bool> ();
        }

        static object AddToScannedBarcodesCommandSource (NewSerialNumberBarcodeScannerViewModel e)
        {
            return e;
        }

        static global::System.ValueTuple<bool, bool> GetHasScannedBarcodeItems (NewSerialNumberBarcodeScannerViewModel e)
        {
            var v = e;

            if (e != null)
                return (v.HasScannedBarcodeItems, true);
            return new global::System.ValueTuple<bool, bool> ();
        }

        static object HasScannedBarcodeItemsSource (NewSerialNumberBarcodeScannerViewModel e)
        {
            return e;
        }

        static global::System.ValueTuple<bool?, bool> GetIsGuidedModeProduct (NewSerialNumberBarcodeScannerViewModel e)
        {
            var v = e;

            if (e != null)
                return (v.IsGuidedModeProduct, true);
            return new global::System.ValueTuple<bool?, bool> ();
        }

        static object IsGuidedModeProductSource (NewSerialNumberBarcodeScannerViewModel e)
        {
            return e;
        }

        static global::System.ValueTuple<decimal, bool> GetGuidedModeSerialNumberItemsCount (NewSerialNumberBarcodeScannerViewModel e)
        {
            var v = e;

            if (e != null)
                return (v.GuidedModeSerialNumberItemsCount, true);
            return new global::System.ValueTuple<decimal, bool> ();
        }

        static object GuidedModeSerialNumberItemsCountSource (NewSerialNumberBarcodeScannerViewModel e)
        {
            return e;
        }

        static global::System.ValueTuple<decimal?, bool> GetTotalScannedBarcodesItemsCount (NewSerialNumberBarcodeScannerViewModel e)
        {
            var v = e;

            if (e != null)
                return (v.TotalScannedBarcodesItemsCount, true);
            return new global::System.ValueTuple<decimal?, bool> ();
        }

        static object TotalScannedBarcodesItemsCountSource (NewSerialNumberBarcodeScannerViewModel e)
        {
            return e;
        }

        static global::System.ValueTuple<global::System.Collections.ObjectModel.ObservableCollection<string>, bool> GetScannedBarcodesItems (NewSerialNumberBarcodeScannerViewModel e)
        {
            var v = e;

            if (e != null)
                return (v.ScannedBarcodesItems, true);
            return new global::System.ValueTuple<global::System.Collections.ObjectModel.ObservableCollection<string>, bool> ();
        }

        static void SetScannedBarcodesItems (NewSerialNumberBarcodeScannerViewModel e, global::System.Collections.ObjectModel.ObservableCollection<string> v)
        {
            var w = e;

            if (e != null)
                w.ScannedBarcodesItems = v;
        }

        static object ScannedBarcodesItemsSource (NewSerialNumberBarcodeScannerViewModel e)
        {
            return e;
        }

        static global::System.ValueTuple<global::System.Windows.Input.ICommand, bool> GetSecondCancelCommand (NewSerialNumberBarcodeScannerViewModel e)
        {
            var v = e;

            if (e != null)
                return (v.CancelCommand, true);
            return new global::System.ValueTuple<global::System.Windows.Input.ICommand, bool> ();
        }

        static object SecondCancelCommandSource (NewSerialNumberBarcodeScannerViewModel e)
        {
            return e;
        }

        static global::System.ValueTuple<global::System.Windows.Input.ICommand, bool> GetConfirmCommand (NewSerialNumberBarcodeScannerViewModel e)
        {
            var v = e;

            if (e != null)
                return (v.ConfirmCommand, true);
            return new global::System.ValueTuple<global::System.Windows.Input.ICommand, bool> ();
        }

        static object ConfirmCommandSource (NewSerialNumberBarcodeScannerViewModel e)
        {
            return e;
        }

        private sealed partial class TypedBindingClosure
        {
            internal object[] parentValues;
            internal NewSerialNumberBarcodeScannerPage root;
        }
    }
}
