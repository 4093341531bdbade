/*
 * Builds the data template for one product group: each view it creates stacks the group's SKU,
 * name and image above a nested layout filled from the group's item list. Bindings are given by
 * property name, so they resolve against the group view model set as binding context.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{

    public partial class StockCountAdvancePage : BaseContentPage<StockCountAdvanceViewModel>
    {
        private static DataTemplate CreateProductGroupTemplate()
        {
            // The factory runs once per displayed group, so every group gets its own controls.
            return new DataTemplate(() =>
            {
                var skuLabel = new Label();
                skuLabel.SetBinding(Label.TextProperty, nameof(ProductCheckItemGroupViewModel.ProductSku));

                var nameLabel = new Label();
                nameLabel.SetBinding(Label.TextProperty, nameof(ProductCheckItemGroupViewModel.ProductName));

                var productImage = new Image();
                productImage.SetBinding(Image.SourceProperty, nameof(ProductCheckItemGroupViewModel.ProductImage));

                var itemList = new StackLayout();
                // The attached BindableLayout property generates this StackLayout's children from
                // ItemList.
                itemList.SetBinding(BindableLayout.ItemsSourceProperty, nameof(ProductCheckItemGroupViewModel.ItemList));

                return new StackLayout
                {
                    Children = { skuLabel, nameLabel, productImage, itemList }
                };
            });
        }
    }
}
