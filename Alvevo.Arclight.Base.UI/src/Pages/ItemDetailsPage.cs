/*
 * Builds a bundle product's detail block as a vertical stack of SKU label, quantity label, stock
 * view and separator, bound to paths on the inherited binding context. Styles come from
 * FindPageStyle, which checks page resources first.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Views;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
	public partial class ItemDetailsPage : BaseContentPage<ItemDetailsViewModel>
	{
		private View CreateBundleProductDetailsView()
		{
			var root = new StackLayout
			{
				Spacing = 0d
			};

			var skuLabel = new Label
			{
				Style = FindPageStyle("LabelSecondary")
			};
			skuLabel.SetBinding(Label.TextProperty, new Binding("AllowedVariation.Sku"));
			root.Children.Add(skuLabel);

			var quantityLabel = new Label
			{
				Style = FindPageStyle("LabelMain")
			};
			quantityLabel.SetBinding(Label.TextProperty, new Binding("BundleProductQuantityDetails"));
			root.Children.Add(quantityLabel);

			var stockQuantityView = new StockQuantityView();
			// Rebinding the context makes the stock view's own bindings resolve against this
			// nested object instead of the page's context.
			stockQuantityView.SetBinding(BindableObject.BindingContextProperty, new Binding("ProductStockQuantityItemViewModel"));
			root.Children.Add(stockQuantityView);

			var separator = new BoxView
			{
				Margin = new Thickness(0d, 4d),
				Style = FindPageStyle("Separator")
			};
			root.Children.Add(separator);

			return root;
		}

		private Style FindPageStyle(string key)
		{
			// Falls back to application resources when the page lacks the key; that indexer throws
			// if neither has it.
			if (Resources != null && Resources.TryGetValue(key, out var value))
			{
				return (Style)value;
			}
			return (Style)Application.Current.Resources[key];
		}
	}
}
