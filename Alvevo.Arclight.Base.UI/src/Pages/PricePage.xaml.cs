/*
 * Shows a price page whose history list uses a code-built item template, and swaps a hidden
 * placeholder for the price label when a button is toggled.
 */
using System;
using Syncfusion.XForms.TabView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Elements;
using MvvmCross;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class PricePage : BaseContentPage<PriceViewModel>
    {
        bool visible;

        public PricePage()
        {
            InitializeComponent();
            // This must follow InitializeComponent, which creates priceHistoryList.
            priceHistoryList.ItemTemplate = new DataTemplate(new PriceItemTemplate().LoadDataTemplate);
        }

        private void ToggleMinimumPriceVisibility(object sender, EventArgs e)
        {
            // The flag starts false, so the first toggle shows priceLabel and hides hiddenPrice.
            visible = !visible;
            hiddenPrice.IsVisible = !visible;
            priceLabel.IsVisible = visible;
            btnVisibility.Text = visible ? "\uE846" : "\uE847";
        }
    }
}
