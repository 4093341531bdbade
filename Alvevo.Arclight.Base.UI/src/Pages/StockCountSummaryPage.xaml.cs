/*
 * Code-behind for a stock count summary page that fills a two-item segmented control from
 * localized resources, toggles an info section and animates a floating attachment panel over a
 * dimmed backdrop. The panel's state lives in _isPanelOn: TriggerPanel flips it, and
 * FloatPanelVisibilityAsync fades and slides the panel and its two backdrop layers to match. Once
 * the view model is set, the filter control is cancelled whenever the popup closes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.XForms.Border;
using Alvevo.Arclight.Base.Core.Services;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockCountSummaryPage : BaseContentPage<StockCountSummaryViewModel>
    {
        #region FIELDS
        private bool _isPanelOn;
        /// <summary>
        /// Duration in milliseconds for the slide and the backdrop fades; it is a uint because the
        /// Xamarin.Forms animation methods take the length as a uint.
        /// </summary>
        private readonly uint _transitionSpeed = 300;
        /// <summary>
        /// Starts true, so the info panel is shown first and the first tap collapses it.
        /// </summary>
        private bool _isInfoExpand = true;
        #endregion

        public StockCountSummaryPage()
        {
            InitializeComponent();
            UpdateSegmentedControlHeader();
            // With _isPanelOn still false this runs the hide branch, so the panel and backdrops
            // end up invisible; the call is not awaited.
            FloatPanelVisibilityAsync(_isPanelOn);
            // Puts the panel 100 units down at once, the same offset the hide branch animates to,
            // so the first open slides up from there.
            AttachmentPanel.TranslationY = 100;
        }
        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            this.OnChanged(this, ()=>IsPopupVisible, () => 
            {
                // The callback runs on each change of IsPopupVisible and acts only when it has
                // turned false.
                if (!IsPopupVisible)
                {
                    boFilters.Cancel();
                }
            });
        }

        #region METHODS
        private void UpdateSegmentedControlHeader()
        {
            var barSelections = new List<string>()
            {
                AppResource.Goods,
                AppResource.Summary,
            };
            segmentedControl.ItemsSource = barSelections;
        }

        private void ExpandInfo_Tapped(object sender, EventArgs e)
        {
            // After the toggle, the text and icon describe what the next tap will do.
            _isInfoExpand = !_isInfoExpand;
            if (_isInfoExpand)
            {
                IndicatorText.Text = AppResource.ShowLess;
                IndicatorIcon.Text = "\ue892";
            }
            else
            {
                IndicatorText.Text = AppResource.ShowMore;
                IndicatorIcon.Text = "\ue893";
            }

            InfoPanel.IsVisible = _isInfoExpand;
        }

        private void TriggerPanel(object sender, EventArgs e)
        {
            _isPanelOn = !_isPanelOn;
            FloatPanelVisibilityAsync(_isPanelOn);
        }

        private async void FloatPanelVisibilityAsync(bool isOn)
        {
            if (isOn)
            {
                // Each element is made visible at zero opacity first, so every fade starts from
                // fully transparent.
                AttachmentPanel.IsVisible = isOn;
                AttachmentPanelBg.IsVisible = isOn;
                AttachmentPanelBgTopBar.IsVisible = isOn;
                AttachmentPanelBg.Opacity = 0;
                AttachmentPanelBgTopBar.Opacity = 0;
                AttachmentPanel.Opacity = 0;
                // The backdrops fade to 0.4 over 300 ms while the panel slides back to offset 0,
                // but the panel reaches full opacity after only 100 ms.
                await Task.WhenAll(
                AttachmentPanelBg.FadeTo(0.4, _transitionSpeed, Easing.CubicInOut),
                AttachmentPanelBgTopBar.FadeTo(0.4, _transitionSpeed, Easing.CubicInOut),
                AttachmentPanel.FadeTo(1, 100, Easing.CubicInOut),
                AttachmentPanel.TranslateTo(0, 0, _transitionSpeed, Easing.CubicInOut));
            }
            else
            {
                await Task.WhenAll(
                    AttachmentPanel.TranslateTo(0, 100, _transitionSpeed, Easing.CubicOut),
                    AttachmentPanel.FadeTo(0, _transitionSpeed, Easing.SinOut),
                    AttachmentPanelBgTopBar.FadeTo(0, _transitionSpeed, Easing.SinOut),
                    AttachmentPanelBg.FadeTo(0, _transitionSpeed, Easing.SinOut));
                // Visibility is switched off only after the animations complete; hiding first
                // would cut the fade-out short.
                AttachmentPanel.IsVisible = isOn;
                AttachmentPanelBg.IsVisible = isOn;
                AttachmentPanelBgTopBar.IsVisible = isOn;
            }
        }
        #endregion
    }
}
