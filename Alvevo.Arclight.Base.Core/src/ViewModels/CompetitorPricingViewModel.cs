/*
 * Builds the editable rows of a competitor price-check task and writes the entered prices back
 * into it. Initialize reads the task's incoming rows and loads matching products from the
 * repository by product id and product group. It fills each row's name, SKU and image from those
 * products, then appends one row per product-group product whose base variation is not already
 * listed. Products is loaded first because ConvertToViewModelItems looks rows up in it. Once the
 * user agrees, ConfirmationAsync packs the rows that have a price and product id into the task
 * data and closes the page with a true result, while OnBack asks before leaving without saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Laravel.PostPayload;
using Alvevo.Arclight.Base.Core.Models.Tasks;
using Alvevo.Arclight.Base.Core.Repositories;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class CompetitorPricingViewModel : BaseViewModel<CompetitorPricingTask, bool>
    {
        private readonly IProductRepository _productRepository;
        /// <summary>
        /// Products loaded for the task's ids and groups; ConvertToViewModelItems matches rows
        /// against this list by Id, so it must be set before any row is converted.
        /// </summary>
        private IList<Models.WordPress.WpProduct> products;
        private System.Collections.ObjectModel.ObservableCollection<ProductCheckItemViewModel> items = new System.Collections.ObjectModel.ObservableCollection<ProductCheckItemViewModel>();

        public CompetitorPricingViewModel(IProductRepository productRepository)
        {
            _productRepository = productRepository;
        }

        public override string Title => InitialParameter.TaskLabel;

        public string CurrencySymbol => Settings.CurrencySymbol;

        public IList<Models.WordPress.WpProduct> Products
        {
            get => products;
            private set
            {
                if (Equals(Products, value)) return;
                products = value;
                RaisePropertyChanged(nameof(Products));
            }
        }
        public System.Collections.ObjectModel.ObservableCollection<ProductCheckItemViewModel> Items
        {
            get => items;
            private set
            {
                if (Equals(Items, value)) return;
                items = value;
                RaisePropertyChanged(nameof(Items));
            }
        }

        /// <summary>
        /// A new Command wrapping ConfirmationAsync is created on each read of this property.
        /// </summary>
        public ICommand ConfirmationCommand => new Command(ConfirmationAsync);

        public override async Task Initialize()
        {
            // Ids of the incoming rows that name a specific product; rows without a product id
            // contribute nothing here.
            var productIds = InitialParameter.ProductCheckItemViewModels
                                             .Where(x => x.ProductId.HasValue)
                                             .Select(x => x.ProductId.Value)
                                             .ToList();
            // Rows that carry a product group become price-check items that keep the rule id and
            // reference price, so that rows built from the group can inherit that reference price.
            var priceCheckItems = InitialParameter.ProductCheckItemViewModels
                                                  .Where(x => !string.IsNullOrEmpty(x.ProductGroup))
                                                  .Select(x => new PriceCheckItemViewModel
                                                  {
                                                      TaskRuleId = x.TaskRuleId,
                                                      ProductGroup = x.ProductGroup,
                                                      ReferencePrice = x.ReferencePrice
                                                  })
                                                  .ToList();
            var productGroups = priceCheckItems.Select(i => i.ProductGroup).ToList();

            // The overload taking group names fills Products, which ConvertToViewModelItems needs
            // in the next steps.
            Products = _productRepository.GetProductsByProductIdsAndProductGroups(CurrentSupplier, productIds, productGroups).ToList();

            // The same lookup with price-check items yields items whose Product, where set, feeds
            // the extra group rows built by GetProductGroupViewModelItems.
            var productsInformation = _productRepository.GetProductsByProductIdsAndProductGroups(CurrentSupplier, productIds, priceCheckItems)
                                                        .ToList();

            // Incoming rows are completed in place, and any row still lacking a name or SKU after
            // conversion is dropped.
            var items = InitialParameter.ProductCheckItemViewModels
                                        .Select(x => ConvertToViewModelItems(x))
                                        .Where(x => !string.IsNullOrEmpty(x.ProductName) && !string.IsNullOrEmpty(x.ProductSku))
                                        .ToList();

            var variationIdToExclude = new List<int>();
            if (!items.IsNullOrEmpty())
            {
                // Collects the variation ids already shown; a missing id becomes 0 and is skipped.
                // For example, if an explicit row holds variation 42 and a group product's base
                // variation is also 42, no second row is added for it.
                var variationIds = items.Select(x => x.VariationId.GetValueOrDefault()).Where(x => x != 0);
                variationIdToExclude.AddRange(variationIds);
            }
            var productGroupItem = GetProductGroupViewModelItems(productsInformation, variationIdToExclude);
            if (!productGroupItem.IsNullOrEmpty())
            {
                items.AddRange(productGroupItem);
            }
            // Assigning a new collection raises the Items change once, after all rows are in
            // place.
            Items = items.ToObservableCollection();
            await base.Initialize();
        }

        /// <summary>
        /// Makes one row per price-check item whose Product is set and whose base variation exists
        /// and is not excluded. Each row takes the product's id and name, the base variation's id,
        /// SKU and small thumbnail, and the group's reference price. Price is left unset for the
        /// user to enter.
        /// </summary>
        private IList<ProductCheckItemViewModel> GetProductGroupViewModelItems(List<PriceCheckItemViewModel> priceCheckItems, List<int> variationIdToExclude)
        {
            var list = new List<ProductCheckItemViewModel>();
            foreach (var item in priceCheckItems)
            {
                if (item.Product is null) continue;

                var product = item.Product;

                var baseVariation = product.GetBaseVariation();
                if (baseVariation is null || variationIdToExclude.Any(i => i == baseVariation.Id)) continue;

                var productCheckItem = new ProductCheckItemViewModel
                {
                    ProductId = product.Id,
                    VariationId = baseVariation?.Id ?? 0,
                    ProductName = product?.Name ?? string.Empty,
                    ProductSku = baseVariation.Sku,
                    ProductImage = baseVariation.GetSmallThumbnailImageUrl(),
                    ReferencePrice = item.ReferencePrice
                };
                list.Add(productCheckItem);
            }

            return list;
        }

        /// <summary>
        /// Fills name, SKU and image on the given row, mutating and returning the same instance.
        /// With a VariationId, SKU and image come from that variation of the product, or become
        /// empty if the product has no such variation; otherwise they come from the product itself.
        /// A row whose product is not in Products is returned untouched.
        /// </summary>
        private ProductCheckItemViewModel ConvertToViewModelItems(ProductCheckItemViewModel item)
        {
            var productInfo = Products.FirstOrDefault(product => product.Id == item.ProductId);
            if (productInfo is null) return item;

            item.ProductName = productInfo?.Name ?? string.Empty;
            if (item.VariationId.HasValue)
            {
                var variation = productInfo.Variations.FirstOrDefault(variation => variation.Id == item.VariationId);
                item.ProductSku = variation?.Sku ?? string.Empty;
                item.ProductImage = variation?.GetSmallThumbnailImageUrl() ?? string.Empty;
            }
            else
            {
                item.ProductSku = productInfo?.Sku ?? string.Empty;
                item.ProductImage = productInfo?.GetSmallThumbnailImageUrl() ?? string.Empty;
            }
            
            return item;
        }

        public override bool OnBack()
        {
            // The confirmation runs asynchronously, so true is returned at once; the page closes
            // only if the user accepts the unsaved-changes warning.
            RunInForeground(async () =>
            {
                var isOkayToLeaave = await Dialog.ConfirmAsync(Resources.AppResource.ChangesNotSavedWarningMessage, Resources.AppResource.LeavePageWarningMessage);
                if(isOkayToLeaave)
                    await Navigation.Close(this);
            }, false);
            return true;
        }

        public async void ConfirmationAsync()
        {
            // If the user declines, nothing is saved and the page stays open.
            var isOkayToUpdateTask = await Dialog.ConfirmAsync(Resources.AppResource.AreYouSureYouWantToSaveYourChanges, Resources.AppResource.Confirm);
            if (!isOkayToUpdateTask) return;

            // Only rows with an entered price and a product id are saved; rows left blank are dropped rather than
            // stored as empty prices.
            InitialParameter.SetTaskData(new LvTaskProductData
            {
                TaskRuleId = InitialParameter.TaskRuleId,
                LineItems = Items
                            .Where(x => x.Price.HasValue && x.ProductId.HasValue)
                            .Select(x => ConvertToLineItemTaskData(x))
                            .ToList()
            });

            // The true passed here matches the bool result type declared on the view model.
            await Navigation.Close(this, true);
        }

        /// <summary>
        /// Requires ProductId to have a value, which ConfirmationAsync guarantees by filtering rows
        /// first. VariationId, ReferencePrice and Price are copied as they are.
        /// </summary>
        private LvTaskLineItemData ConvertToLineItemTaskData(ProductCheckItemViewModel item)
        {
            var itemData = new LvTaskLineItemData
            {
                ProductId = item.ProductId.Value,
                VariationId = item.VariationId,
                ReferencePrice = item.ReferencePrice,
                Price = item.Price
            };
            return itemData;
        }
    }
}
