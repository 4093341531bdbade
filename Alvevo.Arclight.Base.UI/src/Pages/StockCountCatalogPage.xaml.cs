/*
 * Code-behind for a two-tab page that turns view model property changes into UI actions and keeps
 * two tab indicator labels matched to the selected tab. Once the view model is set, OnChanged
 * callbacks focus the search entry, slide the attachment panel in or out, and return to the first
 * tab when HasProofOfDamage changes. Both the indicator tap handlers and the tab's
 * SelectionChanged route through the same two methods, so the highlighted indicator and the
 * selected tab stay together.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.TabView;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class StockCountCatalogPage : BaseContentPage<StockCountCatalogViewModel>
    {
        public StockCountCatalogPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Font sizes for the indicator labels: the selected tab's indicator uses the big size and
        /// the other uses the small size.
        /// </summary>
        private const int _smallDotSize = 20;
        private const int _bigDotSize = 30;
        /// <summary>
        /// Duration in milliseconds for most attachment panel animations.
        /// </summary>
        readonly uint _transitionSpeed = 300;

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();


            this.OnChanged(ViewModel, () => ViewModel.IsSearchVisible, () =>
            {
                if (ViewModel.IsSearchVisible)
                {
                    searchEntry.Focus();
                }
            });
            this.OnChanged(ViewModel, () => ViewModel.IsAttachmentPanelVisible, () =>
            {
                // The method is async void and is not awaited, so this callback continues at the
                // next line once the method reaches its first await.
                FloatPanelVisibilityAsync(ViewModel?.IsAttachmentPanelVisible ?? false);
                AttachmentPanel.TranslationY = 100;
            });
            this.OnChanged(ViewModel, () => ViewModel.HasProofOfDamage, () =>
            {
                // The tap handler ignores its arguments, so passing nulls is enough to select tab
                // 0 and restyle the indicators.
                lblStockCountIndicator_Tapped(null, null);
            });

        }
        private void SearchEntry_Focused(object sender, FocusEventArgs e)
        {
            // Queued on the main thread rather than applied inline. It selects the whole text, and
            // a length of 0 is used when Text is null.
            Dispatcher.BeginInvokeOnMainThread(() =>
            {
                searchEntry.CursorPosition = 0;
                searchEntry.SelectionLength = searchEntry.Text?.Length ?? 0;
            });
        }
        /// <summary>
        /// When showing, both views are made visible at opacity 0 before fading in: the background
        /// to 0.4 over 300 ms and the panel to 1 over 100 ms while it slides to Y 0. When hiding,
        /// visibility is turned off only after all three animations finish.
        /// </summary>
        private async void FloatPanelVisibilityAsync(bool isOn)
        {
            if (isOn)
            {
                AttachmentPanel.IsVisible = isOn;
                AttachmentPanelBg.IsVisible = isOn;
                AttachmentPanelBg.Opacity = 0;
                AttachmentPanel.Opacity = 0;

                await Task.WhenAll(
                    AttachmentPanelBg.FadeTo(0.4, _transitionSpeed, Easing.CubicInOut),
                    AttachmentPanel.FadeTo(1, 100, Easing.CubicInOut),
                    AttachmentPanel.TranslateTo(0, 0, _transitionSpeed, Easing.CubicInOut));
            }
            else
            {
                await Task.WhenAll(
                    AttachmentPanel.TranslateTo(0, 100, _transitionSpeed, Easing.CubicOut),
                    AttachmentPanel.FadeTo(0, _transitionSpeed, Easing.SinOut),
                    AttachmentPanelBg.FadeTo(0, _transitionSpeed, Easing.SinOut)
                        );

                AttachmentPanel.IsVisible = isOn;
                AttachmentPanelBg.IsVisible = isOn;
            }
        }
        public void ClosePanel(object sender, EventArgs e)
        {
            ViewModel.IsAttachmentPanelVisible = false;
        }

        private void lblStockCountIndicator_Tapped(object sender, EventArgs e)
        {
            Tab.SelectedIndex = 0;

            lblStockCountIndicator.TextColor = ColorStyle.BlueBadgeColor;
            lblStockCountIndicator.FontSize = _bigDotSize;

            lblDamagePhotosIndicator.TextColor = ColorStyle.VeryLightGreyColor;
            lblDamagePhotosIndicator.FontSize = _smallDotSize;
        }

        private void lblDamagePhotosIndicator_Tapped(object sender, EventArgs e)
        {
            Tab.SelectedIndex = 1;

            lblStockCountIndicator.TextColor = ColorStyle.VeryLightGreyColor;
            lblStockCountIndicator.FontSize = _smallDotSize;

            lblDamagePhotosIndicator.TextColor = ColorStyle.BlueBadgeColor;
            lblDamagePhotosIndicator.FontSize = _bigDotSize;
        }

        private void Tab_SelectionChanged(object sender, Syncfusion.XForms.TabView.SelectionChangedEventArgs e)
        {
            // Any index other than 0 is treated as the damage photos tab.
            if (e.Index == 0)
            {
                lblStockCountIndicator_Tapped(null, null);
            }
            else
            {
                lblDamagePhotosIndicator_Tapped(null, null);
            }
        }
    }
}
