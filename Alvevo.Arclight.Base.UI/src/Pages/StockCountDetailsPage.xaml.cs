/*
 * Code-behind for the stock count details page. The constructor fills the segmented control with
 * its three headers. While the page is shown, Android's soft keyboard resizes the window, and
 * panning is restored when the page hides. When the popup hides, the filters are cancelled. When
 * the view model's attachment-panel flag changes, the panel and its dimmed background are animated
 * in or out, and ClosePanel just clears that flag so closing runs through the same handler.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Application = Xamarin.Forms.Application;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class StockCountDetailsPage : BaseContentPage<StockCountDetailsViewModel>
    {
        private const int _smallDotSize = 20;
        private const int _bigDotSize = 30;

        /// <summary>
        /// Duration in milliseconds for the panel and background animations. The panel's fade-in
        /// uses a shorter fixed 100.
        /// </summary>
        private readonly uint _transitionSpeed = 300;

        public StockCountDetailsPage()
        {
            InitializeComponent();
            UpdateSegmentedControlHeader();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Resize shrinks the layout so the keyboard doesn't cover inputs on this page.
            Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>()
                .UseWindowSoftInputModeAdjust(Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Resize);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Pan is set back on leaving, so the resize mode applies only while this page is
            // showing.
            Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>()
               .UseWindowSoftInputModeAdjust(Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Pan);
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();

            this.OnChanged(this, () => IsPopupVisible, () =>
            {
                if (!IsPopupVisible)
                    boFilters.Cancel();
            }, false);

            this.OnChanged(ViewModel, () => ViewModel.IsAttachmentPanelVisible, () =>
            {
                FloatPanelVisibilityAsync(ViewModel?.IsAttachmentPanelVisible ?? false);
                AttachmentPanel.TranslationY = 100;
            }, true);
        }

        private void UpdateSegmentedControlHeader()
        {
            var Headers = new List<string>() { AppResource.Count, AppResource.Goods, AppResource.Summary };
            segmentedControl.ItemsSource = Headers;
        }

        private async void FloatPanelVisibilityAsync(bool isOn)
        {
            if (isOn)
            {
                // Visibility is turned on at zero opacity so the fade starts from transparent
                // instead of flashing fully drawn.
                AttachmentPanel.IsVisible = isOn;
                AttachmentPanelBg.IsVisible = isOn;
                AttachmentPanelBg.Opacity = 0;
                AttachmentPanel.Opacity = 0;

                // The background fades to 40% dim while the panel fades in quickly and slides to
                // its resting offset of 0.
                await Task.WhenAll(AttachmentPanelBg.FadeTo(.4, _transitionSpeed, Easing.CubicInOut),
                                   AttachmentPanel.FadeTo(1, 100, Easing.CubicInOut),
                                   AttachmentPanel.TranslateTo(0, 0, _transitionSpeed, Easing.CubicInOut));
            }
            else
            {
                await Task.WhenAll(AttachmentPanel.TranslateTo(0, 100, _transitionSpeed, Easing.CubicOut),
                                   AttachmentPanel.FadeTo(0, _transitionSpeed, Easing.SinOut),
                                   AttachmentPanelBg.FadeTo(0, _transitionSpeed, Easing.SinOut));

                // Hiding waits for the slide and fades to finish, otherwise they would be cut off.
                AttachmentPanel.IsVisible = isOn;
                AttachmentPanelBg.IsVisible = isOn;
            }
        }

        public void ClosePanel(object sender, System.EventArgs e)
        {
            ViewModel.IsAttachmentPanelVisible = false;
        }
    }
}
