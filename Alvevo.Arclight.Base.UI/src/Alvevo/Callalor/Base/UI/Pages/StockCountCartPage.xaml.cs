/*
 * Binds the stock count cart page's title, menu and popup state, supplier indicator, branch and
 * supervisor labels, and attachment panel visibility to view model properties by name.
 */
using Alvevo.Callalor.Base.Core.ViewModels;
using Xamarin.Forms;

namespace Alvevo.Callalor.Base.UI.Pages
{
    public partial class StockCountCartPage : BaseContentPage<StockCountCartViewModel>
    {
        public StockCountCartPage()
        {
			// Runs first because it creates the named XAML elements that the bindings below use.
			InitializeComponent();

			This.SetBinding(TitleProperty, "Title");
			// Two-way, so visibility changes made on the page are written back to the view model.
			This.SetBinding(IsMenuVisibleProperty, "IsMenuVisible", BindingMode.TwoWay);
			This.SetBinding(IsPopupVisibleProperty, "IsPopupVisible", BindingMode.TwoWay);
			This.SetBinding(ShowMenuCommandProperty, "ShowMenuCommand");

			IndicatorText.SetBinding(Label.TextProperty, "CurrentSupplierName");
			IndicatorIcon.SetBinding(Label.TextProperty, "CurrentSupplierLogoUrl");

			lblStockCountIndicator.SetBinding(Label.TextProperty, "InitialParameter.Branch.Name");
			lblDamagePhotosIndicator.SetBinding(Label.TextProperty, "InitialParameter.SupervisorName");

			// The background and the panel share one property, so they show and hide together.
			AttachmentPanelBg.SetBinding(IsVisibleProperty, "IsItemDetailsVisible", BindingMode.TwoWay);
			AttachmentPanel.SetBinding(IsVisibleProperty, "IsItemDetailsVisible", BindingMode.TwoWay);
        }
	}
}
