/*
 * Sets up a barcode scanner view and a scan-line animation for the trip document scanning page,
 * and builds an item template that deletes a document when tapped. The constructor fixes the
 * scanner's decoding options before anything is scanned. OnAppearing starts the animation loop and
 * OnDisappearing stops it; both go through the scannerAnimationVersion counter, which the loop
 * checks after each pass.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Syncfusion.ListView.XForms;
using Alvevo.Arclight.Base.UI.Views.Templates;
using Xamarin.Essentials;
using ZXing.Net.Mobile.Forms;
using ZXing;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TripDocumentScanningPage : BaseContentPage<TripDocumentScanningViewModel>
    {

        public TripDocumentScanningPage()
        {
            InitializeComponent();

          
            this.scannerView.Options.CharacterSet = "Latin";
           
            this.scannerView.Options.TryHarder = true;
           
            this.scannerView.Options.AutoRotate = true;

            this.scannerView.Options.UseFrontCameraIfAvailable = false;
            this.scannerView.Options.TryInverted = false;
            this.scannerView.Options.TryHarder = true;
            this.scannerView.Options.TryHarder = true;
            this.scannerView.Options.UseNativeScanning = false;
            this.scannerView.Options.CharacterSet = "Latin";
        
            // Decoding is limited to these seven symbologies, and barcodes in any other format are
            // not reported.
            this.scannerView.Options.PossibleFormats = new System.Collections.Generic.List<BarcodeFormat> {
                BarcodeFormat.ITF,
                BarcodeFormat.CODE_128,
                BarcodeFormat.QR_CODE,
                BarcodeFormat.AZTEC,
                BarcodeFormat.CODE_39, 
                BarcodeFormat.CODE_93, 
                BarcodeFormat.MSI,
            };

        }

        /// <summary>
        /// Generation counter for the animation loop. Each loop keeps the value it started with and
        /// exits once the counter has moved on, so incrementing the counter stops any running loop.
        /// </summary>
        int scannerAnimationVersion;

        protected override void OnAppearing()
        {
            base.OnAppearing();
            LoadScannerAnimation();
        }

        protected override void OnDisappearing()
        {
            // The increment comes before cancelling, so a loop that resumes after its cancelled
            // TranslateTo sees a stale version and exits instead of starting another pass.
            scannerAnimationVersion++;
            ViewExtensions.CancelAnimations(scannerLine);
            base.OnDisappearing();
        }

        async void LoadScannerAnimation()
        {
            // The loop runs until the page disappears or another call to OnAppearing starts a
            // newer loop on the same line.
            var version = ++scannerAnimationVersion;
            while (version == scannerAnimationVersion)
            {
                // Slides the line down to the scanner's bottom edge over 1500 ms. For example,
                // with a 400-high scanner and a 4-high line it ends at offset 396.
                await scannerLine.TranslateTo(0, scannerView.Height - scannerLine.Height, 1500, Easing.Linear);
                // A zero duration snaps the line back to the top, so each visible pass runs top to
                // bottom only.
                await scannerLine.TranslateTo(0, 0, 0);
            }
        }

        DataTemplate CreateDeleteDocumentTemplate()
        {
            return new DataTemplate(() =>
            {
                var deleteTap = new TapGestureRecognizer();
                // The cell's own BindingContext is the item, so the command is found on the
                // nearest ancestor whose context is the page's view model.
                deleteTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("DeleteDocumentCommand",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(TripDocumentScanningViewModel))));
                // "." passes the bound item itself, telling the command which document to delete.
                deleteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

                var deleteIcon = new Label
                {
                    AutomationId = "btnDeleteProduct",
                    Style = (Style)Application.Current.Resources["IconFontArclight"],
                    Text = "\uE863",
                    TextColor = Color.White
                };

                var iconGrid = new Grid
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                iconGrid.Children.Add(deleteIcon);

                var rootGrid = new Grid
                {
                    Margin = new Thickness(0, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill
                };
                rootGrid.SetDynamicResource(VisualElement.BackgroundColorProperty, "DangerColor");
                // The tap is attached to the root grid, so the whole coloured area responds and
                // not just the icon.
                rootGrid.GestureRecognizers.Add(deleteTap);
                rootGrid.Children.Add(iconGrid);

                return rootGrid;
            });
        }
    }
}
