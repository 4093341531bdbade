/*
 * Animates two coupon-redemption popups, a success panel and a fail panel, over a shared set of
 * four background layers, driven by three boolean properties of the page's view model. Once the
 * view model is set, changes to those properties are routed to methods that show or hide the
 * matching popup or only the dimmed background. Both popup methods and the background method write
 * the same four layers, so whichever call runs last decides their visibility and opacity. Showing
 * makes the layers visible and starts fades and a slide, while hiding starts the reverse
 * animations without waiting for them.
 */
using System;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CouponListPage : BaseContentPage<CouponListViewModel>
    {
        /// <summary>
        /// Duration in milliseconds for most fades and slides. The popup panels fade in over a
        /// fixed 100 ms instead, so a panel is fully opaque while its 300 ms slide is still
        /// running.
        /// </summary>
        private readonly uint _transitionSpeed = 300;

        public CouponListPage()
        {
            InitializeComponent();
            // Both popups start hidden, which also sets all four background layers invisible.
            RedeemCouponPopup(false);
            RedeemCouponFailPopup(false);

            // Both panels are pushed 100 units down. Showing slides a panel to 0 and hiding slides
            // it back to 100, so the panel rises from below.
            InitialLoadingPanel.TranslationY = 100;
            InitialLoadingPanelFail.TranslationY = 100;
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            // Each callback reads the property again rather than receiving a value, so it passes
            // whatever the view model holds when the callback runs.
            OnChanged(ViewModel, () => ViewModel.IsRedeemCouponPopupVisible, () => {
                ShowSuccessPopup(ViewModel.IsRedeemCouponPopupVisible);
            });
            OnChanged(ViewModel, () => ViewModel.IsRedeemCouponFailPopupVisible, () => {
                ShowFailPopup(ViewModel.IsRedeemCouponFailPopupVisible);
            });
            OnChanged(ViewModel, () => ViewModel.IsCouponPopupVisible, () => {
                ShowPopupBackground(ViewModel.IsCouponPopupVisible);
            });
        }   
        
        /// <summary>
        /// Toggles only the background layers and the success panel, leaving the fail panel
        /// untouched. Unlike the popup methods, it does not reset opacity to 0 first, so a fade-in
        /// starts from whatever opacity the layers currently have.
        /// </summary>
        private void ShowPopupBackground(bool isVisible)
        {
            InitialLoadingPanelBg.IsVisible = isVisible;
            InitialLoadingPanelBgBtm.IsVisible = isVisible;
            InitialLoadingPanelBgBtm2.IsVisible = isVisible;
            InitialLoadingPanelBgTopBar.IsVisible = isVisible;

            // Fading the background layers to 0.4 opacity dims the list behind the panel rather
            // than covering it.
            if (isVisible)
            {
                _ = InitialLoadingPanelBg.FadeTo(0.4, _transitionSpeed, Easing.CubicInOut);
                _ = InitialLoadingPanelBgBtm.FadeTo(0.4, _transitionSpeed, Easing.CubicInOut);
                _ = InitialLoadingPanelBgBtm2.FadeTo(0.4, _transitionSpeed, Easing.CubicInOut);
                _ = InitialLoadingPanelBgTopBar.FadeTo(0.4, _transitionSpeed, Easing.CubicInOut);
                _ = InitialLoadingPanel.FadeTo(1, 100, Easing.CubicInOut);
                _ = InitialLoadingPanel.TranslateTo(0, 0, _transitionSpeed, Easing.CubicInOut);
            }
            else
            {
                _ = InitialLoadingPanel.TranslateTo(0, 100, _transitionSpeed, Easing.CubicOut);
                _ = InitialLoadingPanel.FadeTo(0, _transitionSpeed, Easing.SinOut);
                _ = InitialLoadingPanelBgTopBar.FadeTo(0, _transitionSpeed, Easing.SinOut);
                _ = InitialLoadingPanelBg.FadeTo(0, _transitionSpeed, Easing.SinOut);
                _ = InitialLoadingPanelBgBtm2.FadeTo(0, _transitionSpeed, Easing.SinOut);
                _ = InitialLoadingPanelBgBtm.FadeTo(0, _transitionSpeed, Easing.SinOut);
            }
        }

        private void ShowFailPopup(bool isVisible)
        {
            RedeemCouponFailPopup(isVisible);
        }

        private void ShowSuccessPopup(bool isVisible)
        {
            RedeemCouponPopup(isVisible);
        }

        /// <summary>
        /// Shows or hides the success panel together with the background layers.
        /// </summary>
        private void RedeemCouponPopup(bool isVisible)
        {
            if (isVisible)
            {
                InitialLoadingPanelBg.IsVisible = isVisible;
                InitialLoadingPanelBgBtm.IsVisible = isVisible;
                InitialLoadingPanelBgBtm2.IsVisible = isVisible;
                InitialLoadingPanelBgTopBar.IsVisible = isVisible;

                // Resetting opacity to 0 before fading makes every show start from fully
                // transparent, even if an earlier animation left the layers part-way.
                InitialLoadingPanelBg.Opacity = 0;
                InitialLoadingPanelBgBtm.Opacity = 0;
                InitialLoadingPanelBgBtm2.Opacity = 0;
                InitialLoadingPanelBgTopBar.Opacity = 0;

                InitialLoadingPanel.Opacity = 0;

                // The combined task is discarded, so this method returns at once while the
                // animations run on.
                _ = Task.WhenAll(new[]  {
                    InitialLoadingPanelBg.FadeTo(0.4, _transitionSpeed, Easing.CubicInOut),
                    InitialLoadingPanelBgBtm.FadeTo(0.4, _transitionSpeed, Easing.CubicInOut),
                    InitialLoadingPanelBgBtm2.FadeTo(0.4, _transitionSpeed, Easing.CubicInOut),
                    InitialLoadingPanelBgTopBar.FadeTo(0.4, _transitionSpeed, Easing.CubicInOut),
                    InitialLoadingPanel.FadeTo(1, 100, Easing.CubicInOut),
                    InitialLoadingPanel.TranslateTo(0, 0, _transitionSpeed, Easing.CubicInOut)
                });
            }
            else
            {
                _ = Task.WhenAll(new[] {
                    InitialLoadingPanel.TranslateTo(0, 100, _transitionSpeed, Easing.CubicOut),
                    InitialLoadingPanel.FadeTo(0, _transitionSpeed, Easing.SinOut),
                    InitialLoadingPanelBgTopBar.FadeTo(0, _transitionSpeed, Easing.SinOut),
                    InitialLoadingPanelBg.FadeTo(0, _transitionSpeed, Easing.SinOut),
                    InitialLoadingPanelBgBtm2.FadeTo(0, _transitionSpeed, Easing.SinOut),
                    InitialLoadingPanelBgBtm.FadeTo(0, _transitionSpeed, Easing.SinOut)
                });

                // These assignments run right after the fade-out animations are started, not after
                // they finish.
                InitialLoadingPanelBgBtm.IsVisible = isVisible;
                InitialLoadingPanelBgBtm2.IsVisible = isVisible;
                InitialLoadingPanelBg.IsVisible = isVisible;
                InitialLoadingPanelBgTopBar.IsVisible = isVisible;
            }
        }

        /// <summary>
        /// Follows the same steps as RedeemCouponPopup but for the fail panel, whose own IsVisible
        /// is also toggled along with the layers.
        /// </summary>
        private void RedeemCouponFailPopup(bool isVisible)
        {
            if (isVisible)
            {
                InitialLoadingPanelFail.IsVisible = isVisible;
                InitialLoadingPanelBg.IsVisible = isVisible;
                InitialLoadingPanelBgBtm.IsVisible = isVisible;
                InitialLoadingPanelBgBtm2.IsVisible = isVisible;
                InitialLoadingPanelBgTopBar.IsVisible = isVisible;

                InitialLoadingPanelBg.Opacity = 0;
                InitialLoadingPanelBgBtm.Opacity = 0;
                InitialLoadingPanelBgBtm2.Opacity = 0;
                InitialLoadingPanelBgTopBar.Opacity = 0;

                InitialLoadingPanelFail.Opacity = 0;

                _ = Task.WhenAll(new[]  {
                    InitialLoadingPanelBg.FadeTo(0.4, _transitionSpeed, Easing.CubicInOut),
                    InitialLoadingPanelBgBtm.FadeTo(0.4, _transitionSpeed, Easing.CubicInOut),
                    InitialLoadingPanelBgBtm2.FadeTo(0.4, _transitionSpeed, Easing.CubicInOut),
                    InitialLoadingPanelBgTopBar.FadeTo(0.4, _transitionSpeed, Easing.CubicInOut),
                    InitialLoadingPanelFail.FadeTo(1, 100, Easing.CubicInOut),
                    InitialLoadingPanelFail.TranslateTo(0, 0, _transitionSpeed, Easing.CubicInOut)
                });
            }
            else
            {
                _ = Task.WhenAll(new[] {
                    InitialLoadingPanelFail.TranslateTo(0, 100, _transitionSpeed, Easing.CubicOut),
                    InitialLoadingPanelFail.FadeTo(0, _transitionSpeed, Easing.SinOut),
                    InitialLoadingPanelBgTopBar.FadeTo(0, _transitionSpeed, Easing.SinOut),
                    InitialLoadingPanelBg.FadeTo(0, _transitionSpeed, Easing.SinOut),
                    InitialLoadingPanelBgBtm2.FadeTo(0, _transitionSpeed, Easing.SinOut),
                    InitialLoadingPanelBgBtm.FadeTo(0, _transitionSpeed, Easing.SinOut)
                });
                InitialLoadingPanelFail.IsVisible = isVisible;
                InitialLoadingPanelBgBtm.IsVisible = isVisible;
                InitialLoadingPanelBgBtm2.IsVisible = isVisible;
                InitialLoadingPanelBg.IsVisible = isVisible;
                InitialLoadingPanelBgTopBar.IsVisible = isVisible;
            }
        }

        /// <summary>
        /// Only the cancel button is handled: it hides the success popup directly, without changing
        /// the view model property. Any other sender does nothing.
        /// </summary>
        private void SfButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (sender == btCancelRedeem)
                {
                    RedeemCouponPopup(false);
                }
            }
            catch (Exception ex)
            {
                // The exception is passed to the view model with false as the second argument. The
                // returned task is not awaited, and nothing happens if no view model is set.
                ViewModel?.HandleExceptionAsync(ex, false);
            }
            
        }
    }
}
