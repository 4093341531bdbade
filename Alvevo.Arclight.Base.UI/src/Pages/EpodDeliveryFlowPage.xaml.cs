/*
 * Shows a delivery prompt panel with a signature pad, bound to EpodDeliveryFlowViewModel. Once the
 * view model is set, every change of IsPromptVisible runs an animated show or hide of the panel
 * and its two dimmed backgrounds. The sign and reset buttons act on the pad and pass the result to
 * the view model.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MvvmCross;

using Alvevo.Arclight.Base.Core.ViewModels;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EpodDeliveryFlowPage : BaseContentPage<EpodDeliveryFlowViewModel>
    {
        /// <summary>
        /// Duration in milliseconds for the slide and background fades; the panel's own fade-in
        /// uses a shorter 100 ms.
        /// </summary>
        private readonly uint _transitionSpeed = 300;

        public EpodDeliveryFlowPage()
        {
            InitializeComponent();

            // The panel starts 100 units below its rest position, so the first show slides it up
            // to 0, and each hide moves it back to 100.
            Panel.TranslationY = 100;
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();

            this.OnChanged(ViewModel, () => ViewModel.IsPromptVisible, () =>
            {
                UpdatePromptVisibilityAsync(ViewModel.IsPromptVisible);
                return;
            }, false);
        }

        private void Sign_Clicked(object sender, EventArgs e)
        {
            signaturePad.Save();
            ViewModel.SignAndCloseESignaturePopup(signaturePad.ImageSource);
        }

        private void Reset_Clicked(object sender, EventArgs e)
        {
            // The pad and the view model's draft image are cleared together so they stay in step.
            signaturePad.Clear();
            ViewModel.RemoveESignatureImageInDraftModeCommand.Execute(null);
        }


        private async void UpdatePromptVisibilityAsync(bool isSynchronizingDataVisible)
        { 
            // Elements are made visible and set to zero opacity before animating, so the fade runs
            // from transparent up to 0.4 for the backgrounds and 1 for the panel.
            if (isSynchronizingDataVisible)
            {
                //Add to visual tree
                Panel.IsVisible = isSynchronizingDataVisible;
                PanelBackground.IsVisible = isSynchronizingDataVisible;
                PanelBgTopBar.IsVisible = isSynchronizingDataVisible;

                //Prepare animation
                PanelBackground.Opacity = 0;
                PanelBgTopBar.Opacity = 0;
                Panel.Opacity = 0;

                //Run animation
                await Task.WhenAll(
                    PanelBackground.FadeTo(0.4, _transitionSpeed, Easing.CubicInOut),
                    PanelBgTopBar.FadeTo(0.4, _transitionSpeed, Easing.CubicInOut),
                    Panel.FadeTo(1, 100, Easing.CubicInOut),
                    Panel.TranslateTo(0, 0, _transitionSpeed, Easing.CubicInOut)
                );
            }
            else
            {
                //Run animation
                await Task.WhenAll(
                    Panel.TranslateTo(0, 100, _transitionSpeed, Easing.CubicOut),
                    Panel.FadeTo(0, _transitionSpeed, Easing.SinOut),
                    PanelBgTopBar.FadeTo(0, _transitionSpeed, Easing.SinOut),
                    PanelBackground.FadeTo(0, _transitionSpeed, Easing.SinOut)
                );

                // Visibility is removed only after the fade-out finishes; hiding first would cut
                // the animation off.
                Panel.IsVisible = isSynchronizingDataVisible;
                PanelBackground.IsVisible = isSynchronizingDataVisible;
                PanelBgTopBar.IsVisible = isSynchronizingDataVisible;
            }

            return;
        }
    }
}
