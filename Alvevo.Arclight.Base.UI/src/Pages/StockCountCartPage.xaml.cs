/*
 * Code-behind for a stock count page with a two-tab view, a collapsible info panel and a sliding
 * attachment panel. Changes to the view model's IsAttachmentPanelVisible drive the panel's show
 * and hide animation, and changes to HasProofOfDamage reset the page to the first tab. Tab
 * selection changes, indicator taps and that reset all go through the two indicator handlers,
 * which set the selected tab and swap the dots' color and size.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages;

[MvxContentPagePresentation(WrapInNavigationPage = true)]
public partial class StockCountCartPage : BaseContentPage<Alvevo.Arclight.Base.Core.ViewModels.StockCountCartViewModel>
{
    /// <summary>
    /// Starts true, so the first ExpandInfo tap collapses the info panel.
    /// </summary>
    private bool _isInfoExpand = true;
    /// <summary>
    /// Animation duration in milliseconds; the attachment panel's fade-in uses a fixed 100 instead.
    /// </summary>
    private readonly uint _transitionSpeed = 300;
    /// <summary>
    /// The selected indicator dot gets _bigDotSize (30) and the other gets _smallDotSize (20).
    /// </summary>
    private const int _smallDotSize = 20;
    private const int _bigDotSize = 30;

    public StockCountCartPage()
    {
        InitializeComponent();
    }

    private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
    {
        ViewModel.IsMenuVisible = false;
    }
    protected override void OnViewModelSet()
    {
        base.OnViewModelSet();

        // The animation is started without being awaited, so TranslationY is set to 100 as soon as
        // FloatPanelVisibilityAsync reaches its first await.
        OnChanged(ViewModel, () => ViewModel.IsAttachmentPanelVisible, () =>
        {
            FloatPanelVisibilityAsync(ViewModel?.IsAttachmentPanelVisible ?? false);
            AttachmentPanel.TranslationY = 100;
        });

        // Any change of HasProofOfDamage, to true or to false, selects the first tab.
        OnChanged(ViewModel, () => ViewModel.HasProofOfDamage, () =>
        {
            lblStockCountIndicator_Tapped(null, null);
        });
    }

    private async void FloatPanelVisibilityAsync(bool isOn)
    {
        // Both views are made visible at opacity 0 before they fade in. The background fades only
        // to 0.4, so it stays a dimmed overlay.
        if (isOn)
        {
            AttachmentPanel.IsVisible = isOn;
            AttachmentPanelBg.IsVisible = isOn;
            AttachmentPanelBg.Opacity = 0;
            AttachmentPanel.Opacity = 0;

            await Task.WhenAll(AttachmentPanelBg.FadeTo(0.4, _transitionSpeed, Easing.CubicInOut),
                       AttachmentPanel.FadeTo(1, 100, Easing.CubicInOut),
                       AttachmentPanel.TranslateTo(0, 0, _transitionSpeed, Easing.CubicInOut));
        }
        else
        {
            // Visibility is turned off only after the slide-down and fades finish, so the closing
            // animation can be seen.
            await Task.WhenAll(AttachmentPanel.TranslateTo(0, 100, _transitionSpeed, Easing.CubicOut),
                   AttachmentPanel.FadeTo(0, _transitionSpeed, Easing.SinOut),
                   AttachmentPanelBg.FadeTo(0, _transitionSpeed, Easing.SinOut));

            AttachmentPanel.IsVisible = isOn;
            AttachmentPanelBg.IsVisible = isOn;
        }
    }

    /// <summary>
    /// Only clears the flag; the OnChanged handler set in OnViewModelSet runs the hide animation.
    /// </summary>
    public void ClosePanel(object sender, EventArgs e)
    {
        ViewModel.IsAttachmentPanelVisible = false;
    }

    private void ExpandInfo_Tapped(object sender, EventArgs e)
    {
        _isInfoExpand = !_isInfoExpand;

        if (_isInfoExpand)
        {
            IndicatorText.Text = Alvevo.Arclight.Base.Core.Resources.AppResource.ShowLess;
            IndicatorIcon.Text = "\uE892";
        }
        else
        {
            IndicatorText.Text = Alvevo.Arclight.Base.Core.Resources.AppResource.ShowMore;
            IndicatorIcon.Text = "\uE893";
        }

        // After the flip, true shows the panel with the ShowLess text and false hides it with
        // ShowMore.
        InfoPanel.IsVisible = _isInfoExpand;
    }

    private void lblStockCountIndicator_Tapped(object sender, EventArgs e)
    {
        Tab.SelectedIndex = 0;

        lblStockCountIndicator.TextColor = Alvevo.Arclight.Base.Core.Enums.ColorStyle.BlueBadgeColor;
        lblStockCountIndicator.FontSize = _bigDotSize;

        lblDamagePhotosIndicator.TextColor = Alvevo.Arclight.Base.Core.Enums.ColorStyle.VeryLightGreyColor;
        lblDamagePhotosIndicator.FontSize = _smallDotSize;
    }

    private void lblDamagePhotosIndicator_Tapped(object sender, EventArgs e)
    {
        Tab.SelectedIndex = 1;

        lblStockCountIndicator.TextColor = Alvevo.Arclight.Base.Core.Enums.ColorStyle.VeryLightGreyColor;
        lblStockCountIndicator.FontSize = _smallDotSize;

        lblDamagePhotosIndicator.TextColor = Alvevo.Arclight.Base.Core.Enums.ColorStyle.BlueBadgeColor;
        lblDamagePhotosIndicator.FontSize = _bigDotSize;
    }

    private void Tab_SelectionChanged(object sender, Syncfusion.XForms.TabView.SelectionChangedEventArgs e)
    {
        // Index 0 maps to the stock count dot, and any other index maps to the damage photos dot.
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
