/*
 * Drives the coupon details page's overlay animations from view-model flags. Once the view model
 * is set, three watchers pass changes of IsRedeemCouponPopupVisible, RedeemCouponFailPopupVisible
 * and IsCouponPopupVisible to methods that show or hide three dimming background layers. Two of
 * those paths also slide and fade InitialLoadingPanel. Every path works on the same background
 * elements and uses the shared 300 ms transition speed.
 */
using System;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using Alvevo.Arclight.Base.Core.Interfaces;
using Xamarin.Forms;
#pragma warning disable RECS0432

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class CouponDetailsPage : BaseContentPage<CouponDetailsViewModel>
    {
        public CouponDetailsPage()
        {
            // Any exception from inflating the layout or the first sizing is passed to
            // PrintingService rather than rethrown, so the page is still constructed.
            try
            {
                InitializeComponent();
                // Starts the panel 100 units below its resting place; the show animations slide it
                // up to 0, and the redeem hide path sends it back to 100.
                InitialLoadingPanel.TranslationY = 100;
                barcodeEncoding.Height = barcodeEncoding.Width = 200;
            }
            catch (Exception ex)
            {
                PrintingService.PrintDebugInfo(ex);
            }
        }

        /// <summary>
        /// Duration in milliseconds for the slides and the background fades; the panel's own
        /// fade-in uses a fixed 100 ms instead.
        /// </summary>
        private readonly uint _transitionSpeed = 300;

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();

            // Subscribe to the ViewModel's property changes.
            this.OnChanged(ViewModel, () => ViewModel.IsRedeemCouponPopupVisible, () =>
            {
                // Each handler rereads the current flag and passes it on, so one method covers
                // both showing and hiding.
                RedeemCouponPopup(ViewModel.IsRedeemCouponPopupVisible);
            });
            

            this.OnChanged(ViewModel, () => ViewModel.RedeemCouponFailPopupVisible, () =>
            {
                ShowFailPopup(ViewModel.RedeemCouponFailPopupVisible);
            });

            this.OnChanged(ViewModel, () => ViewModel.IsCouponPopupVisible, () =>
            {
                ShowPopupBackground(ViewModel.IsCouponPopupVisible);
            });
        }

        private void ShowPopupBackground(bool isVisible)
        {
            InitialLoadingPanelBg.IsVisible = isVisible;
            InitialLoadingPanelBgBtm.IsVisible = isVisible;
            InitialLoadingPanelBgTopBar.IsVisible = isVisible;
            
            // Only the show case animates; for false the three layers are simply hidden above,
            // with no fade and no panel movement.
            if (isVisible)
            {
                // For example, the layers fade to 0.4 opacity over 300 ms, while the panel reaches
                // full opacity after 100 ms and keeps sliding from 100 to 0 until 300 ms.
                InitialLoadingPanelBg.FadeTo(0.4, _transitionSpeed, Easing.CubicInOut);
                InitialLoadingPanelBgBtm.FadeTo(0.4, _transitionSpeed, Easing.CubicInOut);
                InitialLoadingPanelBgTopBar.FadeTo(0.4, _transitionSpeed, Easing.CubicInOut);
                InitialLoadingPanel.FadeTo(1, 100, Easing.CubicInOut);
                InitialLoadingPanel.TranslateTo(0, 0, _transitionSpeed, Easing.CubicInOut);
            }
        }

        /// <summary>
        /// Forwards the failure flag unchanged.
        /// </summary>
        private void ShowFailPopup(bool isVisible)
        {
            RedeemCouponFailPopup(isVisible);
        }

        private void RedeemCouponPopup(bool isVisible)
        {
            if (isVisible)
            {
                InitialLoadingPanelBg.IsVisible = isVisible;
                InitialLoadingPanelBgBtm.IsVisible = isVisible;
                InitialLoadingPanelBgTopBar.IsVisible = isVisible;
                // The combined task is not awaited, so the method returns while the animations are
                // still running.
                Task.WhenAll(InitialLoadingPanelBg.FadeTo(0.4, _transitionSpeed, Easing.CubicInOut),
                    InitialLoadingPanelBgBtm.FadeTo(0.4, _transitionSpeed, Easing.CubicInOut),
                    InitialLoadingPanelBgTopBar.FadeTo(0.4, _transitionSpeed, Easing.CubicInOut),
                    InitialLoadingPanel.FadeTo(1, 100, Easing.CubicInOut),
                    InitialLoadingPanel.TranslateTo(0, 0, _transitionSpeed, Easing.CubicInOut));
            }
            else
            {
                // This task is not awaited either, so the IsVisible assignments below run as soon
                // as the fades and the slide start, not after they finish.
                Task.WhenAll(
                    InitialLoadingPanel.TranslateTo(0, 100, _transitionSpeed, Easing.CubicOut),
                    InitialLoadingPanel.FadeTo(0, _transitionSpeed, Easing.SinOut),
                    InitialLoadingPanelBgTopBar.FadeTo(0, _transitionSpeed, Easing.SinOut),
                    InitialLoadingPanelBg.FadeTo(0, _transitionSpeed, Easing.SinOut),
                    InitialLoadingPanelBgBtm.FadeTo(0, _transitionSpeed, Easing.SinOut));
                InitialLoadingPanelBgBtm.IsVisible = isVisible;
                InitialLoadingPanelBg.IsVisible = isVisible;
                InitialLoadingPanelBgTopBar.IsVisible = isVisible;
            }
        }

        /// <summary>
        /// Unlike RedeemCouponPopup, this dims and restores only the three background layers and
        /// leaves InitialLoadingPanel's position and opacity unchanged.
        /// </summary>
        private void RedeemCouponFailPopup(bool isVisible)
        {
            if (isVisible)
            {
                InitialLoadingPanelBg.IsVisible = isVisible;
                InitialLoadingPanelBgBtm.IsVisible = isVisible;
                InitialLoadingPanelBgTopBar.IsVisible = isVisible;
                Task.WhenAll(InitialLoadingPanelBg.FadeTo(0.4, _transitionSpeed, Easing.CubicInOut),
                    InitialLoadingPanelBgBtm.FadeTo(0.4, _transitionSpeed, Easing.CubicInOut),
                    InitialLoadingPanelBgTopBar.FadeTo(0.4, _transitionSpeed, Easing.CubicInOut));
            }
            else
            {
                Task.WhenAll(
                    InitialLoadingPanelBgTopBar.FadeTo(0, _transitionSpeed, Easing.SinOut),
                    InitialLoadingPanelBg.FadeTo(0, _transitionSpeed, Easing.SinOut),
                    InitialLoadingPanelBgBtm.FadeTo(0, _transitionSpeed, Easing.SinOut));
                InitialLoadingPanelBgBtm.IsVisible = isVisible;
                InitialLoadingPanelBg.IsVisible = isVisible;
                InitialLoadingPanelBgTopBar.IsVisible = isVisible;
            }
        }
    }
}
