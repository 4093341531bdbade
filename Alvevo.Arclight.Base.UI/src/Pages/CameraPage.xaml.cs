/*
 * Code-behind for a camera page that maps its slider, tap and switch events onto the CameraView's
 * zoom, lens and flash settings, and passes each captured image's data and rotation to the view
 * model. The availability handler sizes the zoom slider from the camera's limits and enables
 * shutter and zoom only while a camera is available.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XCT = Xamarin.CommunityToolkit.UI.Views;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class CameraPage : BaseContentPage<CameraViewModel>
    {
        /// <summary>
        /// False selects the default camera and true the front one.
        /// </summary>
        private bool IsCameraSwitch { get; set; }

        public CameraPage()
        {
            InitializeComponent();
            IsCameraSwitch = false;
        }

        private void ZoomSlider_ValueChanged(object sender, ValueChangedEventArgs e) 
        {
            CameraViewArea.Zoom = (float)ZoomSlider.Value;
        }

        private void FrontCameraSwitch_Tapped(object sender, System.EventArgs e)
        {
            // Each tap alternates between front and default camera.
            IsCameraSwitch =  !IsCameraSwitch;
            CameraViewArea.CameraOptions = IsCameraSwitch ? XCT.CameraOptions.Front : XCT.CameraOptions.Default;
        }

        private void FlashSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            CameraViewArea.FlashMode = e.Value ? XCT.CameraFlashMode.On : XCT.CameraFlashMode.Off;
        }

        private void CameraView_OnAvailable(object sender, bool isCameraAvailable) {

            if (isCameraAvailable)
            {
                // Starts the slider at the camera's current zoom.
                this.ZoomSlider.Value = CameraViewArea.Zoom;

                var maximumZoom = CameraViewArea.MaxZoom;

                // A MaxZoom not above both the slider minimum and current value falls back to a
                // one-unit range, e.g. minimum 1 gives maximum 2.
                if (maximumZoom > ZoomSlider.Minimum && maximumZoom > ZoomSlider.Value) {
                    ZoomSlider.Maximum = maximumZoom;
                } else
                {
                    ZoomSlider.Maximum = ZoomSlider.Minimum + 1;
                }               
            }

            // Also disables both controls again if the camera later reports unavailable.
            ShutterButton.IsEnabled = isCameraAvailable;
            ZoomSlider.IsEnabled = isCameraAvailable;
        }

        private async void CameraView_MediaCaptured(object sender, MediaCapturedEventArgs e)
        {
            await ViewModel.CaptureImageAsync(e.ImageData, e.Rotation);
        }
    }
}
