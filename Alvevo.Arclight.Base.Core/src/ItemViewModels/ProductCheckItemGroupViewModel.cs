/*
 * Groups check items for one product: the first item is deep-cloned into a template, AddItem
 * appends fresh copies of it after clearing the last-of-group flag on existing items, and
 * RemoveItem drops one item.
 */
using System.Collections.ObjectModel;
using Force.DeepCloner;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class ProductCheckItemGroupViewModel : BaseItemViewModel
    {
        public ObservableCollection<ProductCheckItemViewModel> ItemList { get; } = new ObservableCollection<ProductCheckItemViewModel>();

        public ProductCheckItemGroupViewModel(ProductCheckItemViewModel product)
        {
            ItemList.Add(product);
            product.IsLastOfGroup = true;

            ProductSku = product.ProductSku;
            ProductName = product.ProductName;
            ProductImage = product.ProductImage;
            // Cloned after the flag is set, so each item AddItem builds from this template starts
            // marked as last of the group.
            BaseProduct = product.DeepClone();
        }

        public ProductCheckItemViewModel BaseProduct { get; }

        public string ProductSku { get;  }

        public string ProductName { get;  }

        public string ProductImage { get;  }

        public void AddItem()
        {
            foreach (ProductCheckItemViewModel itemVewModel in ItemList)
            {
                itemVewModel.IsLastOfGroup = false;
            }

            // A deep copy, so edits to earlier items do not carry into the new one.
            var newItem = BaseProduct.DeepClone();
            ItemList.Add(newItem);
        }

        public void RemoveItem(ProductCheckItemViewModel itemViewModel)
        {
            ItemList.Remove(itemViewModel);
        }
    }
}
