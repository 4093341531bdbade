/*
 * Shows and hides a popup panel made of four views, with fade and slide animations, driven by two
 * view-model flags and an OK button. The constructor hides the panel and moves it down.
 * OnViewModelSet then routes either flag's changes through ShowPopup, which stores the state in
 * _isPanelOn and calls AccountAlreadyRegisterPopup to animate.
 */
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class RegisterPage : BaseContentPage<RegisterViewModel>
    {
        /// <summary>
        /// Holds whether the panel should show; it starts false, so the constructor's first call
        /// hides the panel.
        /// </summary>
        private bool _isPanelOn;
        /// <summary>
        /// Duration in milliseconds for the background fades and the slide; the panel's own fade-in
        /// uses a fixed 100 ms instead.
        /// </summary>
        private readonly uint _transitionSpeed = 300;
        public RegisterPage()
        {
            InitializeComponent();

            AccountAlreadyRegisterPopup(_isPanelOn);
            // Starts the panel 100 units below its resting place, so the show path's
            // TranslateTo(0, 0) slides it up into view.
            InitialLoadingPanel.TranslationY = 100;
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();

            // Both flags drive the same panel, so whichever flag changed last decides whether it
            // shows.
            this.OnChanged(ViewModel, () => ViewModel.IsAlreadyRegisteredPopupVisible, () =>
            {
                ShowPopup(ViewModel.IsAlreadyRegisteredPopupVisible);
            });

            this.OnChanged(ViewModel, () => ViewModel.IsSuccessfullyRegistered, () =>
            {
                ShowPopup(ViewModel.IsSuccessfullyRegistered);
            });
        }

        private void ShowPopup(bool isVisible)
        {
            // A true value always shows the panel; a false value hides it.
            _isPanelOn = isVisible;

            if (isVisible)
            {
                _isPanelOn = true;
            }

            AccountAlreadyRegisterPopup(_isPanelOn);
        }

        /// <summary>
        /// The show path makes the views visible at opacity 0, then fades the backgrounds to 0.4
        /// and the panel to 1 while sliding it up. The animations start without being awaited, and
        /// the return skips the hide code.
        /// </summary>
        private void AccountAlreadyRegisterPopup(bool isVisible)
        {
            if (isVisible)
            {
                InitialLoadingPanel.IsVisible = isVisible;
                InitialLoadingPanelBg.IsVisible = isVisible;
                InitialLoadingPanelBgBtm.IsVisible = isVisible;
                InitialLoadingPanelBgTopBar.IsVisible = isVisible;

                // Hide
                InitialLoadingPanelBg.Opacity = 0;
                InitialLoadingPanelBgBtm.Opacity = 0;
                InitialLoadingPanelBgTopBar.Opacity = 0;
                InitialLoadingPanel.Opacity = 0;

                // Run Animations at the same time
                Task.WhenAll(
                    InitialLoadingPanelBg.FadeTo(0.4, _transitionSpeed, Easing.CubicInOut),
                    InitialLoadingPanelBgBtm.FadeTo(0.4, _transitionSpeed, Easing.CubicInOut),
                    InitialLoadingPanelBgTopBar.FadeTo(0.4, _transitionSpeed, Easing.CubicInOut),
                    InitialLoadingPanel.FadeTo(1, 100, Easing.CubicInOut),
                    InitialLoadingPanel.TranslateTo(0, 0, _transitionSpeed, Easing.CubicInOut)
                    );
                return;

            }

            // Run Animations at the same time
            Task.WhenAll(

                InitialLoadingPanel.TranslateTo(0, 100, _transitionSpeed, Easing.CubicOut),
                InitialLoadingPanel.FadeTo(0, _transitionSpeed, Easing.SinOut),
                    InitialLoadingPanelBgTopBar.FadeTo(0, _transitionSpeed, Easing.SinOut),
                    InitialLoadingPanelBgBtm.FadeTo(0, _transitionSpeed, Easing.SinOut),
                    InitialLoadingPanelBg.FadeTo(0, _transitionSpeed, Easing.SinOut)
                    );

            // The earlier slide back to offset 100 restores the start position for the next show.
            InitialLoadingPanel.IsVisible = isVisible;
            InitialLoadingPanelBgBtm.IsVisible = isVisible;
            InitialLoadingPanelBg.IsVisible = isVisible;
            InitialLoadingPanelBgTopBar.IsVisible = isVisible;

        }

        /// <summary>
        /// Only btOk hides the panel here; the view-model flags stay as they were.
        /// </summary>
        private void SfButton_Clicked(object sender, System.EventArgs e)
        {
            if (sender == btOk)
            {
                _isPanelOn = false;
                AccountAlreadyRegisterPopup(false);
            }
        }
    }
}
