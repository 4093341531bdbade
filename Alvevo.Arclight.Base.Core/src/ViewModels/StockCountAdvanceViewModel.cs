/*
 * Runs an advanced stock-count screen for a task. Initialize takes the task's incoming check rows
 * and loads the matching products from the repository. It fills in each row's name, SKU and image,
 * adds rows for base variations in the requested product groups that aren't already listed, and
 * wraps each row in its own group view model. View commands then edit expiry dates and add or
 * remove rows within a group. Confirming flattens every group back into line items, stores them on
 * the task parameter and closes with a true result. Initialize must run before the commands, since
 * they read the Products and Items it fills.
 */
namespace Alvevo.Arclight.Base.Core.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Acr.UserDialogs;
    using Alvevo.Arclight.Base.Core.Repositories;
    using Alvevo.Arclight.Base.Core.Models.WordPress;
    using System.Collections.ObjectModel;
    using Resources;
    using Alvevo.Arclight.Base.Core.ExtensionMethods;
    using Alvevo.Arclight.Base.Core.Models.Tasks;
    using Alvevo.Arclight.Base.Core.ItemViewModels;
    using Alvevo.Arclight.Base.Core.Models.Laravel.PostPayload;

    public class StockCountAdvanceViewModel : BaseViewModel<StockCountAdvancedTask, bool>
    {
        private readonly IProductRepository _productRepository;
        /// <summary>
        /// Assigned once in Initialize; ConvertToViewModelItems searches this list, so it has to be
        /// set before any row is converted.
        /// </summary>
        private IList<WpProduct> products;
        private ObservableCollection<ProductCheckItemGroupViewModel> items = new ObservableCollection<ProductCheckItemGroupViewModel>();

        public StockCountAdvanceViewModel(IProductRepository productRepository)
        {
            _productRepository = productRepository;
        }

        public override string Title => InitialParameter.TaskLabel;
        public IList<WpProduct> Products
        {
            get => this.products;
            private set
            {
                if (Equals(Products, value))
                    return;
                this.products = value;
                this.RaisePropertyChanged(nameof(Products));
            }
        }

        public ObservableCollection<ProductCheckItemGroupViewModel> Items
        {
            get => this.items;
            private set
            {
                if (Equals(Items, value))
                    return;
                this.items = value;
                this.RaisePropertyChanged(nameof(Items));
            }
        }

        public ICommand ConfirmationCommand
        {
            // A new Command is built on every read of this property, so each binding gets its own
            // instance.
            get => new Xamarin.Forms.Command(ConfirmationAsync);
        }

        public ICommand SelectExpiryDateCommand
            => new Xamarin.Forms.Command<ProductCheckItemViewModel>(async (ProductCheckItemViewModel itemViewModel) =>
            {
                await this.SelectExpiryDateCommandFunctionAsync(itemViewModel);
            });

        public ICommand ClearExpiryDateCommand
            => new Xamarin.Forms.Command<ProductCheckItemViewModel>((itemViewModel) =>
            {
                this.ClearExpiryDateCommandFunction(itemViewModel);
            });

        public ICommand AddNewRowProductCheckItemCommand
            => new Xamarin.Forms.Command<ProductCheckItemGroupViewModel>((itemGroupViewModel) =>
            {
                this.AddNewRowProductCheckItem(itemGroupViewModel);
            });

        public ICommand RemoveProductCheckItemCommand
            => new Xamarin.Forms.Command<ProductCheckItemViewModel>((itemViewModel) =>
            {
                this.RemoveProductCheckItem(itemViewModel);
            });

        public async override Task Initialize()
        {
            // Only enabled rows feed the product query: rows with a ProductId give IDs, and rows
            // with a non-empty group give group names. Disabled rows are still converted below.
            var productExistSkus = this.InitialParameter.ProductCheckItemViewModels.Where(x => x.IsEnable == true && x.ProductId.HasValue).Select(x => x.ProductId.Value).ToList();
            var productExistGroups = this.InitialParameter.ProductCheckItemViewModels.Where(x => x.IsEnable == true && !String.IsNullOrEmpty(x.ProductGroup)).Select(s => s.ProductGroup).ToList();

            Products = _productRepository.GetProductsByProductIdsAndProductGroups(CurrentSupplier, productExistSkus, productExistGroups).ToList();

            // ConvertToViewModelItems changes the incoming row objects in place. A row whose
            // product isn't found keeps the name and SKU it arrived with, and any row left with an
            // empty name or SKU is dropped.
            var productCheckItemViewModels = InitialParameter.ProductCheckItemViewModels.Select(x => ConvertToViewModelItems(x)).Where(x => !String.IsNullOrEmpty(x.ProductName) && !String.IsNullOrEmpty(x.ProductSku)).ToList();

            // Collects the variation IDs already present so group expansion doesn't add them
            // twice. A null VariationId becomes 0 and is filtered out, so rows with variations 12,
            // none and 30 give the list [12, 30].
            var itemsToExclude = new List<int>();
            if (!productCheckItemViewModels.IsNullOrEmpty())
            {
                var excludedVariationId = productCheckItemViewModels.Select(x => x.VariationId.GetValueOrDefault());
                excludedVariationId = excludedVariationId.Where(x => x != 0);
                itemsToExclude.AddRange(excludedVariationId);
            }

            // Group-derived rows are appended after the existing rows, so existing rows stay
            // first.
            var noAddedItem = GetProductGroupViewModelItems(Products, productExistGroups, itemsToExclude);
            if (!noAddedItem.IsNullOrEmpty())
                productCheckItemViewModels.AddRange(noAddedItem);

            var productCheckItemGroupViewModels = new List<ProductCheckItemGroupViewModel>();

            // Each row gets a group of its own, even when several rows share a SKU.
            foreach (var item in productCheckItemViewModels)
            {
                productCheckItemGroupViewModels.Add(new ProductCheckItemGroupViewModel(item));
            }

            Items = productCheckItemGroupViewModels.ToObservableCollection();

            // The base Initialize runs only after Items is populated.
            await base.Initialize();
        }

        /// <summary>
        /// Matching uses substring Contains, not equality: a product in group "Dairy" matches a
        /// requested group "Dairy-Chilled". Only the product's base variation is considered. A
        /// product with no base variation, or whose base variation ID is excluded, adds nothing.
        /// New rows are created without a Quantity.
        /// </summary>
        private IList<ProductCheckItemViewModel> GetProductGroupViewModelItems(IList<WpProduct> products, List<string> productGroups, List<int> variationIdToExclude)
        {
            var newItems = new List<ProductCheckItemViewModel>();

            foreach (var product in products)
            {
                if (!String.IsNullOrEmpty(product.ProductGroup) && productGroups.Any(i => i.Contains(product.ProductGroup)))
                {
                    var variation = product.GetBaseVariation();
                    if (variation != null && !variationIdToExclude.Any(i => i == variation.Id)) // we get unmatched variation
                    {
                        var newItem = new ProductCheckItemViewModel()
                        {
                            ProductId = product.Id,
                            VariationId = variation?.Id ?? 0,
                            ProductName = product?.Name ?? String.Empty,
                            ProductSku = variation.Sku,
                            ProductImage = variation.GetSmallThumbnailImageUrl(),
                        };
                        newItems.Add(newItem);
                    }
                }
            }
            return newItems;
        }

        private ProductCheckItemViewModel ConvertToViewModelItems(ProductCheckItemViewModel item)
        {
            // Null quantity becomes 0 first, so every row leaves with a quantity, even when its
            // product isn't found.
            item.Quantity = item.Quantity.GetValueOrDefault();

            var product = Products.FirstOrDefault(product => product.Id == item.ProductId);
            if (product == null)
            {
                return item;
            }

            item.ProductName = product?.Name ?? String.Empty;

            // With a variation ID, the SKU and image fall back from the variation to the product
            // to empty. An ID that isn't among the product's variations therefore falls back to
            // the product's values.
            if (item.VariationId.HasValue)
            {
                var variation = product.Variations.FirstOrDefault(variation => variation.Id == item.VariationId);
                item.ProductSku = variation?.Sku ?? product?.Sku ?? String.Empty;
                item.ProductImage = variation?.GetSmallThumbnailImageUrl() ?? product?.GetSmallThumbnailImageUrl() ?? String.Empty;
            }
            else
            {
                item.ProductSku = product?.Sku ?? String.Empty;
                item.ProductImage = product?.GetSmallThumbnailImageUrl() ?? String.Empty;
            }

            return item;
        }

        public async Task SelectExpiryDateCommandFunctionAsync(ProductCheckItemViewModel productCheckItemViewModel)
        {
            // The date is written only when the dialog returns a successful result, so cancelling
            // keeps the previous date. The one-button guard wraps the whole dialog.
            await EnsureOneButtonPressedAsync(async () =>
            {
                var result = await Dialog.GetDateAsync(productCheckItemViewModel.ExpiryDate);
                if (result != null && result.IsSuccessful)
                {
                    productCheckItemViewModel.ExpiryDate = result.Value;
                }
            });
        }

        public void ClearExpiryDateCommandFunction(ProductCheckItemViewModel productCheckItemViewModel)
        {
            EnsureOneButtonPressed(() =>
            {
                // The date is cleared only when its display string is non-empty; otherwise the tap
                // does nothing.
                if (!String.IsNullOrEmpty(productCheckItemViewModel.ExpiryDateString))
                {
                    productCheckItemViewModel.ExpiryDate = null;
                }
            });
        }

        public void AddNewRowProductCheckItem(ProductCheckItemGroupViewModel productCheckItemGroupViewModel)
        {
            EnsureOneButtonPressed(() =>
            {
                // The new row goes into the tapped group, not a new group.
                productCheckItemGroupViewModel.AddItem();
            });


        }

        public void RemoveProductCheckItem(ProductCheckItemViewModel itemViewModel)
        {
            EnsureOneButtonPressed(() =>
            {
                // The owning group is found by SKU with First, which needs at least one group with
                // that SKU and takes the first if several match.
                var productGroup = Items.First(item => item.ProductSku == itemViewModel.ProductSku);
                productGroup.RemoveItem(itemViewModel);
            });
        }

        public override bool OnBack()
        {
            // Returning true right away marks back as handled. The confirmation runs afterwards in
            // the foreground, and the page closes only if the user agrees to leave.
            RunInForeground(async () =>
            {
                if (await Dialog.ConfirmAsync(AppResource.ChangesNotSavedWarningMessage, AppResource.LeavePageWarningMessage))
                {
                    await Navigation.Close(this);
                }
            });

            return true;
        }

        public async void ConfirmationAsync()
        {
            // Declining returns before any task data is written.
            var isConfirm = await Dialog.ConfirmAsync(AppResource.AreYouSureYouWantToSaveYourChanges, title: AppResource.Confirm);
            if (!isConfirm)
            {
                return;
            }

            // Rows are collected group by group in Items order, and in list order within each
            // group.
            var items = new List<ProductCheckItemViewModel>();
            foreach (ProductCheckItemGroupViewModel itemGroup in Items)
            {
                items.AddRange(itemGroup.ItemList);
            }

            // The task rule ID is copied from the incoming parameter unchanged, together with one
            // line item per collected row.
            InitialParameter.SetTaskData(new LvTaskProductData
            {
                TaskRuleId = InitialParameter.TaskRuleId,
                LineItems = items.Select(x => ConvertToLineItemTaskData(x)).ToList()
            });

            // Closing with true is the bool result this view model declares.
            await Navigation.Close(this, true);
        }

        /// <summary>
        /// ProductId is read with .Value, so a row missing it throws here; a missing variation ID
        /// and quantity fall back to 0.
        /// </summary>
        private LvTaskLineItemData ConvertToLineItemTaskData(ProductCheckItemViewModel item)
        {
            // The expiry date is passed through unchanged and may be null.
            return new LvTaskLineItemData
            {
                ProductId = item.ProductId.Value,
                VariationId = item.VariationId.GetValueOrDefault(),
                Quantity = item.Quantity.GetValueOrDefault(),
                ExpiryDate = item.ExpiryDate
            };
        }
    }
}
