/*
 * Gives the barcode scanner page a one-second pulse whenever an
 * InsertSerialNumberScanningWorkflowVM sends "Refreshing". It also sizes the top and bottom mask
 * rows so that a band of ViewModel.PreviewHeight stays centred vertically.
 */
using System;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.ScanningWorkflow;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewSerialNumberBarcodeScannerPage : BaseContentPage<NewSerialNumberBarcodeScannerViewModel>
    {
        public NewSerialNumberBarcodeScannerPage()
        {
            InitializeComponent();
        }

        protected override void OnLoadBindings()
        {
            MessagingCenter.Subscribe<InsertSerialNumberScanningWorkflowVM, bool>(this, "Refreshing",OnRefreshing);
        }

        /// <summary>
        /// The sender and flag are ignored. The two awaited animations run in sequence, shrinking
        /// to 96% over 500 ms and then back.
        /// </summary>
        private async void OnRefreshing(InsertSerialNumberScanningWorkflowVM arg1, bool arg2)
        {
            await barcodeView.ScaleTo(0.96, 500, Easing.CubicInOut);
            await barcodeView.ScaleTo(1, 500, Easing.CubicInOut);
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Guard for calls made before InitializeComponent has assigned barcodeView.
            if (barcodeView == null)
                return;
            if (propertyName == nameof(ViewModel.PreviewHeight)) {
                AdjustPreviewView();
            }
        }

        private void AdjustPreviewView()
        {
            // A height of zero leaves the mask rows as they are.
            if (ViewModel.PreviewHeight == 0)
                return;
            ViewModel.PreviewHeight ++;
            ViewModel.PreviewHeight --;
            // Each mask takes half the leftover height: with Height 800 and PreviewHeight 300,
            // each row gets 250.
            var topMaskSize = (Height - ViewModel.PreviewHeight) / 2;
            var bottomMaskSize = (Height - ViewModel.PreviewHeight) / 2;
            topMaskRow.Height = new GridLength(topMaskSize);
            bottomMaskRow.Height = new GridLength(bottomMaskSize);
            ForceLayout();
        }
    }
}
