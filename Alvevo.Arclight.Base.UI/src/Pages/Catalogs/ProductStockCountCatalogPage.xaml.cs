/*
 * Shows a product stock count catalog page whose attachment panel and dimmed backdrop slide and
 * fade in or out whenever the view model's IsAttachmentPanelVisible flag changes. The subscription
 * made in OnViewModelSet is the only path to the animation, so ClosePanel hides the panel just by
 * clearing that flag. While the page is shown, Android's app-wide keyboard mode is switched to
 * resize and later set back to pan.
 */
using System;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.ViewModels.Catalogs;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace Alvevo.Arclight.Base.UI.Pages.Catalogs
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class ProductStockCountCatalogPage : BaseContentPage<ProductStockCountCatalogViewModel>
    {
        /// <summary>
        /// Animation duration in milliseconds, shared by the slide and the backdrop fades.
        /// </summary>
        private readonly uint _transitionSpeed = 300;

        public ProductStockCountCatalogPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The setting is app-wide, so OnDisappearing must reset it to Pan.
            Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Resize);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Pan);
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            this.OnChanged(ViewModel, () => ViewModel.IsAttachmentPanelVisible, () =>
            {
                FloatPanelVisibilityAsync(this?.ViewModel?.IsAttachmentPanelVisible ?? false);
                // FloatPanelVisibilityAsync returns at its first await, so this runs after its
                // animations have started.
                AttachmentPanel.TranslationY = 100;
            }, true);
        }

        private async void FloatPanelVisibilityAsync(bool isOn)
        {
            if (isOn == true)
            {
                AttachmentPanel.IsVisible = isOn;
                AttachmentPanelBg.IsVisible = isOn;

                // Zeroed so the fades start from transparent.
                AttachmentPanelBg.Opacity = 0;
                AttachmentPanel.Opacity = 0;

                // Backdrop fades to 0.4 and the panel slides up over 300 ms, while the panel fades
                // in within 100 ms.
                await Task.WhenAll(
                    AttachmentPanelBg.FadeTo(0.4, _transitionSpeed, Easing.CubicInOut),
                    AttachmentPanel.FadeTo(1, 100, Easing.CubicInOut),
                    AttachmentPanel.TranslateTo(0, 0, _transitionSpeed, Easing.CubicInOut)
                );

                // Set only after all three animations finish.
                ViewModel.ToScrollToBottom = true;
            }
            else
            {
                await Task.WhenAll(
                    AttachmentPanel.TranslateTo(0, 100, _transitionSpeed, Easing.CubicOut),
                    AttachmentPanel.FadeTo(0, _transitionSpeed, Easing.SinOut),
                    AttachmentPanelBg.FadeTo(0, _transitionSpeed, Easing.SinOut)
                );
                // Hidden only after the exit animation completes, so it stays visible while it
                // runs.
                AttachmentPanel.IsVisible = isOn;
                AttachmentPanelBg.IsVisible = isOn;
            }
        }

        public void ClosePanel(object sender, EventArgs e)
        {
            ViewModel.IsAttachmentPanelVisible = false;
        }
    }
}
