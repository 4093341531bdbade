/*
 * Builds the editable product list for a share-of-shelf task passed in at navigation, and writes
 * the entered quantities back into that task on confirmation. Initialize gathers enabled product
 * ids and product groups, loads matching products into Products, fills in name, SKU and image on
 * each incoming item, drops items still lacking name or SKU, then appends one item per grouped
 * product whose base variation is not yet listed. ConfirmationAsync turns Items into line items on
 * the task and closes with true. OnBack asks before leaving and closes without a result.
 */
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Models.Laravel.PostPayload;
using Alvevo.Arclight.Base.Core.Models.Tasks;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using MvvmCross.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class ShareOfShelfViewModel : BaseViewModel<ShareOfShelfTask, bool>
    {
        private readonly IProductRepository _productRepository;
        /// <summary>
        /// Starts as an empty collection so bindings see a non-null list before Initialize replaces
        /// it.
        /// </summary>
        private ObservableCollection<ProductCheckItemViewModel> items = new ObservableCollection<ProductCheckItemViewModel>();
        private IList<WpProduct> products;

        public ShareOfShelfViewModel(IProductRepository productRepository)
        {
            _productRepository = productRepository;
        }

        public ObservableCollection<ProductCheckItemViewModel> Items
        {
            get { return items; }
            private set
            {
                // ObservableCollection keeps reference equality, so a change is raised only when a
                // different instance is assigned.
                if (Equals(Items, value))
                {
                    return;
                }

                items = value;
                RaisePropertyChanged(() => Items);
            }
        }

        public override string Title => InitialParameter.TaskLabel;
        /// <summary>
        /// Each read of the property creates a new Command instance.
        /// </summary>
        public ICommand ConfirmationCommand => new Command(ConfirmationAsync);

        public IList<WpProduct> Products
        {
            get { return products; }
            private set
            {
                if (Equals(Products, value))
                {
                    return;
                }

                products = value;
                RaisePropertyChanged(() => Products);
            }
        }

        public override async Task Initialize()
        {
            // Only enabled items feed the repository query, but every incoming item, enabled or
            // not, is converted and kept below.
            var productIds = InitialParameter
                                .ProductCheckItemViewModels
                                .Where(x => x.IsEnable && x.ProductId.HasValue)
                                .Select(x => x.ProductId.Value)
                                .ToList();
            var productGroups = InitialParameter
                                .ProductCheckItemViewModels
                                .Where(x => x.IsEnable && !string.IsNullOrEmpty(x.ProductGroup))
                                .Select(x => x.ProductGroup)
                                .ToList();

            // This has to run before the conversion below, because ConvertToViewModelItems looks
            // products up in Products.
            Products = _productRepository.GetProductsByProductIdsAndProductGroups(CurrentSupplier, productIds, productGroups).ToList();
            // The conversion changes the incoming item objects in place. An item whose product was
            // not loaded keeps whatever name and SKU it already had.
            var initialDatas = InitialParameter
                            .ProductCheckItemViewModels
                            .Select(x => ConvertToViewModelItems(x))
                            .Where(x => !string.IsNullOrEmpty(x.ProductName) && !string.IsNullOrEmpty(x.ProductSku))
                            .ToList();

            var variationIdToExclude = new List<int>();
            if (!initialDatas.IsNullOrEmpty())
            {
                // Zero and missing variation ids are left out. For example, items with variation
                // ids 12, null and 0 give an exclusion list of just {12}.
                var tempIds = initialDatas
                                .Select(x => x.VariationId.GetValueOrDefault())
                                .Where(x => x != 0);
                variationIdToExclude.AddRange(tempIds);
            }

            var productGroupProductDatas = GetProductGroupViewModelItems(Products, productGroups, variationIdToExclude);
            if (!productGroupProductDatas.IsNullOrEmpty())
            {
                initialDatas.AddRange(productGroupProductDatas);
            }

            Items = initialDatas.ToObservableCollection();

            await base.Initialize();
        }

        private IList<ProductCheckItemViewModel> GetProductGroupViewModelItems(IList<WpProduct> products, List<string> productGroups, List<int> variationIdToExclude)
        {
            var items = new List<ProductCheckItemViewModel>();

            foreach (var product in products)
            {
                // The match is by substring. A requested group "Snacks-Large" contains "Snacks",
                // so a product in group "Snacks" is accepted.
                if (string.IsNullOrEmpty(product.ProductGroup) || !productGroups.Any(i => i.Contains(product.ProductGroup)))
                {
                    continue;
                }

                var basevariation = product.GetBaseVariation();
                // Products without a base variation are skipped, as are those whose base variation
                // already appears among the incoming items, so no variation is listed twice.
                if (basevariation is null
                    || variationIdToExclude.Any(i => i == basevariation.Id))
                {
                    continue;
                }

                // Items added here have no Quantity, so they are saved with quantity zero unless
                // the user enters one.
                var item = new ProductCheckItemViewModel
                {
                    ProductId = product.Id,
                    VariationId = basevariation?.Id ?? 0,
                    ProductName = product?.Name ?? string.Empty,
                    ProductSku = basevariation.Sku,
                    ProductImage = basevariation.GetSmallThumbnailImageUrl(),
                };

                items.Add(item);
            }

            return items;
        }

        private ProductCheckItemViewModel ConvertToViewModelItems(ProductCheckItemViewModel item)
        {
            // Lookup is by product id. If nothing matches, the item is returned untouched.
            var product = Products.FirstOrDefault(product => product.Id == item.ProductId);
            if (product is null)
            {
                return item;
            }

            item.ProductName = product?.Name ?? string.Empty;
            // With a variation id, SKU and image come from that variation. If the variation is not
            // found on the product, the SKU becomes null and the filter in Initialize removes the
            // item.
            if (item.VariationId.HasValue)
            {
                var productVariation = product.Variations.FirstOrDefault(variation => variation.Id == item.VariationId);
                item.ProductSku = productVariation?.Sku;
                item.ProductImage = productVariation?.GetSmallThumbnailImageUrl();
            }
            else
            {
                // Without a variation id, product-level values are used. A null SKU becomes empty,
                // which also gets the item filtered out.
                item.ProductSku = product?.Sku ?? string.Empty;
                item.ProductImage = product?.GetSmallThumbnailImageUrl() ?? string.Empty;
            }

            return item;
        }

        public override bool OnBack()
        {
            // The dialog runs in the background while true is returned at once. The page closes
            // only if the user accepts leaving.
            RunInForeground(async () =>
            {
                var result = await Dialog.ConfirmAsync(AppResource.ChangesNotSavedWarningMessage, AppResource.LeavePageWarningMessage);
                if (result)
                {
                    await Navigation.Close(this);
                }
            });

            return true;
        }

        public async void ConfirmationAsync()
        {
            // Declining the confirmation leaves the task data unchanged and the page open.
            if (!await Dialog.ConfirmAsync(AppResource.AreYouSureYouWantToSaveYourChanges, AppResource.Confirm))
            {
                return;
            }

            // Every row in Items becomes a line item, in list order, including rows the user never
            // edited.
            InitialParameter.SetTaskData(new LvTaskProductData
            {
                TaskRuleId = InitialParameter.TaskRuleId,
                LineItems = Items.Select(x => ConvertToLineItemTaskData(x)).ToList(),
            });

            // Closing with true reports to the caller that the task data was saved.
            await Navigation.Close(this, true);
        }

        /// <summary>
        /// This assumes every item has a product id. Value throws InvalidOperationException
        /// when it is null. A missing variation id is sent as zero, meaning "no variation".
        /// </summary>
        private LvTaskLineItemData ConvertToLineItemTaskData(ProductCheckItemViewModel item)
        {
            // A quantity that was never entered is sent as zero.
            return new LvTaskLineItemData
            {
                ProductId = item.ProductId.Value,
                VariationId = item.VariationId.GetValueOrDefault(),
                Quantity = item.Quantity.GetValueOrDefault(),
            };
        }
    }
}
