/*
 * Shows and hides a popup panel with three dimmed background layers on the stamp program page. The
 * constructor starts the panel hidden and shifted 100 units down. Once the view model is set, each
 * change of its IsStampProgramPopupVisible property flips a private flag. That flag decides
 * whether the layers fade and slide in or fade and slide out.
 */
using Alvevo.Arclight.Base.Core.Constants;
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross;
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class StampProgramPage : BaseContentPage<StampProgramViewModel>
    {
        /// <summary>
        /// Page-side panel state: it starts false and is flipped by ShowPopup rather than copied
        /// from the view model.
        /// </summary>
        private bool _isPanelOn;
        /// <summary>
        /// Duration in milliseconds for the slides and most fades.
        /// </summary>
        private readonly uint _transitionSpeed = 300;
        public StampProgramPage()
        {
            InitializeComponent();

            // Runs while _isPanelOn is still false, so the panel and its backgrounds start hidden.
            AccountAlreadyRegisterPopup(_isPanelOn);

            // Shifts the panel down so that the first show slides it up to 0.
            InitialLoadingPanel.TranslationY = 100;
        }

        protected override void OnViewModelSet()
        {
            try
            {
                base.OnViewModelSet();

                // Fires on every change, whatever the new value, and each call toggles the panel.
                this.OnChanged(this.ViewModel, () => this.ViewModel.IsStampProgramPopupVisible, () =>
                {
                    this.ShowPopup();
                });

            }
            catch (Exception e)
            {
                ViewModel?.HandleExceptionAsync(e);
            }
        }

        #region [METHODS]
        void ShowPopup()
        {
            // For example, two notifications go false to true to false, which shows the panel and
            // then hides it.
            _isPanelOn = !_isPanelOn;
            AccountAlreadyRegisterPopup(_isPanelOn);
        }

        void AccountAlreadyRegisterPopup(bool isVisible)
        {
            if (isVisible)
            {
                InitialLoadingPanel.IsVisible = isVisible;
                InitialLoadingPanelBg.IsVisible = isVisible;
                InitialLoadingPanelBgBtm.IsVisible = isVisible;
                InitialLoadingPanelBgTopBar.IsVisible = isVisible;

                InitialLoadingPanelBg.Opacity = 0;
                InitialLoadingPanelBgBtm.Opacity = 0;
                InitialLoadingPanelBgTopBar.Opacity = 0;
                InitialLoadingPanel.Opacity = 0;

                var bg = InitialLoadingPanelBg.FadeTo(0.4, _transitionSpeed, Easing.CubicInOut);
                var btm = InitialLoadingPanelBgBtm.FadeTo(0.4, _transitionSpeed, Easing.CubicInOut);
                var topBar = InitialLoadingPanelBgTopBar.FadeTo(0.4, _transitionSpeed, Easing.CubicInOut);
                // The panel reaches full opacity in 100 ms, while the backgrounds settle at 0.4
                // over 300 ms.
                var panel = InitialLoadingPanel.FadeTo(1, 100, Easing.CubicInOut);
                var y = InitialLoadingPanel.TranslateTo(0, 0, _transitionSpeed, Easing.CubicInOut);

                Task.WhenAll(bg, btm, topBar, panel, y);
            }
            else
            {
                var y = InitialLoadingPanel.TranslateTo(0, 100, _transitionSpeed, Easing.CubicOut);
                var panel = InitialLoadingPanel.FadeTo(0, _transitionSpeed, Easing.SinOut);
                var topBar = InitialLoadingPanelBgTopBar.FadeTo(0, _transitionSpeed, Easing.SinOut);
                var bg = InitialLoadingPanelBg.FadeTo(0, _transitionSpeed, Easing.SinOut);
                var btm = InitialLoadingPanelBgBtm.FadeTo(0, _transitionSpeed, Easing.SinOut);
                Task.WhenAll(y, panel, topBar, bg, btm);

                InitialLoadingPanel.IsVisible = isVisible;
                InitialLoadingPanelBgBtm.IsVisible = isVisible;
                InitialLoadingPanelBg.IsVisible = isVisible;
                InitialLoadingPanelBgTopBar.IsVisible = isVisible;
            }
        }
        #endregion
    }
}
