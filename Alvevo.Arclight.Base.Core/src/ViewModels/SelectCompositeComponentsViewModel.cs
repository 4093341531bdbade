/*
 * Lets the user choose quantities of the products in one component of a composite product, then
 * hands the choice back to the caller. Initialize copies the incoming parameter into properties,
 * builds one CatalogItemViewModel per component product with quantities seeded from any earlier
 * selection, and subscribes to each item's Quantity. Every quantity change rebuilds the selection
 * from the items and asks the product integrity service for fresh requirement progress. When the
 * component grants free units across different SKUs, the cheapest selected items are split into
 * paid and free entries. Confirm closes the screen with the selection and requirements, and the
 * confirm text and CanConfirm follow that requirement list.
 */
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using Alvevo.SharedLibrary.Utils;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    /// <summary>
    /// Input and result share one parameter type, so a selection returned by Confirm has the same
    /// shape as the SelectedComponentProducts that Initialize reads to seed quantities.
    /// </summary>
    public class SelectCompositeComponentsViewModel
        : BasePriceViewModelWithResult<CompositeComponentsParameter, CompositeComponentsParameter>
    {
        /// <summary>
        /// Apart from _productIntegrity, which computes requirements, these services are only
        /// handed on to every CatalogItemViewModel this class builds.
        /// </summary>
        private readonly IProductIntegrityService _productIntegrity;
        private readonly ILineItemPriceExecutor _lineItemPriceExecutor;
        private readonly ICartIntegrityService _cartIntegrity;
        private readonly ITaxService _tax;
        private readonly IRewardService _rewardService;
        private readonly IProductManagerService _productManager;

        /// <summary>
        /// Reads CompositeComponent directly, so this and Title have a value only after Initialize
        /// has set the component.
        /// </summary>
        public string ComponentSelectionName => CompositeComponent.ComponentSelectionName;

        public override string Title => ComponentSelectionName;

        /// <summary>
        /// Starts as an empty list so the counts and CanConfirm have a list before Initialize,
        /// which may replace it with whatever the parameter carries, null included.
        /// </summary>
        IList<CompositeComponentRequirement> _compositeComponentRequirements = new List<CompositeComponentRequirement>();
        public SelectCompositeComponentsViewModel(
            IProductIntegrityService productIntegrity,
            ILineItemPriceExecutor lineItemPriceExecutor,
            ICartIntegrityService cartIntegrity,
            ITaxService tax,
            IRewardService rewardService,
            IProductManagerService productManager)
        {
            _productIntegrity = productIntegrity;
            _lineItemPriceExecutor = lineItemPriceExecutor;
            _cartIntegrity = cartIntegrity;
            _tax = tax;
            _rewardService = rewardService;
            _productManager = productManager;
        }

        private WpUser _selectedUser;
        public WpUser SelectedUser
        {
            get => _selectedUser;
            set
            {
                if (Equals(_selectedUser, value))
                {
                    return;
                }

                _selectedUser = value;
                // SelectedUserItemViewModel is built from SelectedUser on every read, so it is
                // raised together with it.
                RaisePropertyChanged(() => SelectedUserItemViewModel);
                RaisePropertyChanged(() => SelectedUser);
            }
        }

        private string _currencySymbol;
        public string CurrencySymbol
        {
            get => _currencySymbol;
            set
            {
                if (string.Equals(_currencySymbol, value))
                {
                    return;
                }

                _currencySymbol = value;
                RaisePropertyChanged(() => CurrencySymbol);
            }
        }

        private int _branchId;
        public int BranchId
        {
            get => _branchId;
            set
            {
                if (_branchId == value)
                {
                    return;
                }

                _branchId = value;
                RaisePropertyChanged(() => BranchId);
            }
        }

        private WpPointConfiguration _pointConfiguration;
        public WpPointConfiguration PointConfiguration
        {
            get => _pointConfiguration;
            private set
            {
                if (Equals(_pointConfiguration, value))
                {
                    return;
                }

                _pointConfiguration = value;
                RaisePropertyChanged(() => PointConfiguration);
            }
        }

        private WpCompositeComponent _compositeComponent;
        public WpCompositeComponent CompositeComponent
        {
            get => _compositeComponent;
            set
            {
                if (Equals(_compositeComponent, value))
                {
                    return;
                }

                // Every property raised here is computed from the component, so bindings re-read
                // them whenever the component changes.
                _compositeComponent = value;
                RaisePropertyChanged(() => ComponentSelectionName);
                RaisePropertyChanged(() => Title);
                RaisePropertyChanged(() => MinimumItemsQuantity);
                RaisePropertyChanged(() => MinQuantityExists);
                RaisePropertyChanged(() => MaximumItemsQuantity);
                RaisePropertyChanged(() => MaxQuantityExists);
                RaisePropertyChanged(() => IsFlexiFreeComponent);
                RaisePropertyChanged(() => CompositeComponent);

            }
        }

        public decimal? MinimumItemsQuantity => CompositeComponent.MinimumQuantity;

        public decimal? MaximumItemsQuantity => CompositeComponent.MaximumQuantity;

        /// <summary>
        /// Lifted comparison on decimal?: a null or zero minimum both give false, so only a
        /// positive limit counts as existing.
        /// </summary>
        public bool MinQuantityExists => MinimumItemsQuantity > 0;

        public bool MaxQuantityExists => MaximumItemsQuantity > 0;

        public IList<CompositeComponentRequirement> CompositeComponentRequirements
        {
            get => _compositeComponentRequirements;
            set
            {
                // Lists compare by reference here, so assigning the same instance raises nothing
                // even if its contents changed.
                if (Equals(CompositeComponentRequirements, value))
                {
                    return;
                }

                _compositeComponentRequirements = value;

                RaisePropertyChanged(() => HasRequirements);
                RaisePropertyChanged(() => RequirementsTotalCount);
                RaisePropertyChanged(() => EligibleRequirementsCount);
                RaisePropertyChanged(() => CanConfirm);
                // ConfirmCommand creates a new Command on each read, so raising it makes the
                // binding pick up a command whose CanExecute reflects the new CanConfirm.
                RaisePropertyChanged(() => ConfirmCommand);
                RaisePropertyChanged(() => CompositeComponentRequirements);
            }
        }

        public bool HasRequirements => !CompositeComponentRequirements.IsNullOrEmpty();

        public int RequirementsTotalCount => CompositeComponentRequirements?.Count() ?? 0;

        /// <summary>
        /// Counts requirements whose IsEligible is true; with requirements 3 total and 2 eligible
        /// the view can show 2 of 3.
        /// </summary>
        public int EligibleRequirementsCount => CompositeComponentRequirements?.Count(i => i.IsEligible) ?? 0;

        ObservableCollection<CatalogItemViewModel> _items;
        public ObservableCollection<CatalogItemViewModel> Items
        {
            get => _items;
            set
            {
                if (Equals(Items, value))
                {
                    return;
                }

                _items = value;
                // Both properties are computed from Items, so they are raised whenever the
                // collection is replaced.
                RaisePropertyChanged(() => ItemCount);
                RaisePropertyChanged(() => HasFreeItemQuantity);
                RaisePropertyChanged(() => Items);
            }
        }

        IList<CatalogItemViewModel> _selectedComponentProducts;
        public IList<CatalogItemViewModel> SelectedComponentProducts
        {
            get => _selectedComponentProducts;
            set
            {
                if (Equals(SelectedComponentProducts, value))
                {
                    return;
                }

                _selectedComponentProducts = value;
                // The total is computed from the selection, so it is raised with every new
                // selection.
                RaisePropertyChanged(() => TotalPriceOfSelectedProducts);
                RaisePropertyChanged(() => SelectedComponentProducts);
            }
        }

        /// <summary>
        /// Null items count as zero; items with quantities 2, null item and 1.5 give 3.5.
        /// </summary>
        public decimal ItemCount => Items?.Sum(i => i?.Quantity ?? decimal.Zero) ?? decimal.Zero;

        public decimal TotalPriceOfSelectedProducts
        {
            get
            {
                if (SelectedComponentProducts.IsNullOrEmpty())
                {
                    return decimal.Zero;
                }

                // Null entries are skipped so one missing item does not break the sum.
                var items = SelectedComponentProducts.Where(i => i != null).ToList();
                var total = decimal.Zero;

                foreach (var item in items)
                {
                    // Each item picks its tax-inclusive or tax-exclusive unit price by its own
                    // display flag, so one total can mix both.
                    var itemPrice =
                        item.ShouldDisplayPriceInclusiveOfTax
                            ? item.ProductTaxInclusiveUnitPrice
                            : item.ProductUnitPrice;

                    total += itemPrice * item.Quantity;
                }

                // Rounded once at the end, not per item: 10.50 × 2 plus 3.333 × 3 is 30.999, shown
                // as 31.00.
                total = MathUtil.Round(total, 2);

                return total;
            }
        }

        private bool _isFlexiComponent;
        public bool IsFlexiComponent
        {
            get => _isFlexiComponent;
            set
            {
                if (_isFlexiComponent == value)
                {
                    return;
                }

                _isFlexiComponent = value;
                RaisePropertyChanged(() => IsFlexiFreeComponent);
                RaisePropertyChanged(() => IsFlexiComponent);

            }
        }

        /// <summary>
        /// True only when the screen was opened as a flexi component and the component itself
        /// reports being free.
        /// </summary>
        public bool IsFlexiFreeComponent => IsFlexiComponent && CompositeComponent.IsComponentFree();

        private int _flexiComboDealMinQuantity;
        public int FlexiComboDealMinQuantity
        {
            get => _flexiComboDealMinQuantity;
            set
            {
                if (_flexiComboDealMinQuantity == value)
                {
                    return;
                }

                _flexiComboDealMinQuantity = value;
                RaisePropertyChanged(() => FlexiComboDealMinQuantity);
            }
        }

        /// <summary>
        /// True when the summed quantity of all items is above zero.
        /// </summary>
        public bool HasFreeItemQuantity => ItemCount > decimal.Zero;

        public SelectedUserItemViewModel SelectedUserItemViewModel => SelectedUserItemViewModel.FromWpUser(this, SelectedUser);

        private string _confirmString;
        public string ConfirmString
        {
            get => _confirmString;
            set
            {
                if (string.Equals(_confirmString, value))
                {
                    return;
                }
                _confirmString = value;
                RaisePropertyChanged(() => ConfirmString);
            }


        }
        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if(_isBusy == value)
                {
                    return;
                }

                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }
        /// <summary>
        /// All over an empty list is true, so a component with no requirements can always be
        /// confirmed.
        /// </summary>
        public bool CanConfirm => CompositeComponentRequirements.All(c => c.IsEligible);

        public ICommand ConfirmCommand => new Command(() => Confirm(), () => CanConfirm);

        public override Task Initialize()
        {
            IsBusy = true;
            RunInBackground(() =>
            {
                // PointConfiguration, CurrencySymbol, BranchId and SelectedUser are set before
                // UpdateItems, because ToItemViewModel copies them into every item it builds.
                PointConfiguration = GetPointCongurationFromApi();

                CompositeComponent = InitialParameter?.CompositeComponent;
                CurrencySymbol = Settings.CurrencySymbol;
                BranchId = InitialParameter?.BranchId ?? 0;
                SelectedUser = InitialParameter?.SelectedUser;
                IsFlexiComponent = InitialParameter?.IsFlexiComponent ?? false;
                FlexiComboDealMinQuantity = InitialParameter?.FlexiComboDealMinQuantity ?? 0;
                // Requirements from the parameter are set before UpdateItems, so
                // UpdateSelectionValidation can carry the earlier minimum-order requirement into
                // the new calculation.
                CompositeComponentRequirements = InitialParameter?.CompositeComponentRequirements;

                if (InitialParameter?.SelectedComponentProducts != null)
                {
                    // The earlier selection must be in place before UpdateItems so
                    // GetSelectedQuantity can restore each item's quantity from it.
                    SelectedComponentProducts = InitialParameter.SelectedComponentProducts;
                    UpdateItems();
                }
                else
                {
                    // With no earlier selection, GetSelectedQuantity returns zero for every
                    // product, and the selection is then read back from items whose quantity is
                    // positive.
                    UpdateItems();

                    SelectedComponentProducts =
                        Items
                            .Where(item => item.Quantity > decimal.Zero)
                            .ToObservableCollection();
                }
            });

            IsBusy = false;
            return Task.CompletedTask;
        }

        /// <summary>
        /// One item view model per component product, each carrying the component's own discount
        /// settings.
        /// </summary>
        private IEnumerable<CatalogItemViewModel> ConvertToItemViewModels()
        {
            return
                CompositeComponent.Products
                    .Select(product => ToItemViewModel(product,
                        CompositeComponent.DiscountPercentage,
                        CompositeComponent.FixedPrice,
                        CompositeComponent.DiscountAmount,
                        CompositeComponent.DiscountOnRegularPrice));
        }

        private CatalogItemViewModel ToItemViewModel(WpProduct product,
                                                    decimal? discountPercentage,
                                                    decimal? fixedPrice,
                                                    decimal? discountAmount,
                                                    bool? discountOnRegularPrice)
        {
            // Each item receives this view model as parent together with the current screen state,
            // so the state must be set before items are built.
            var viewModel =
                    new CatalogItemViewModel(
                        parent: this,
                        discountPercentage: discountPercentage,
                        fixedPrice: fixedPrice,
                        discountAmount: discountAmount,
                        componentProduct: product,
                        discountOnRegularPrice: discountOnRegularPrice,
                        settings: Settings,
                        currencySymbol: CurrencySymbol,
                        branchId: BranchId,
                        selectedUser: SelectedUser,
                        quantity: GetSelectedQuantity(product),
                        productIntegrity: _productIntegrity,
                        lineItemPriceExecutor: _lineItemPriceExecutor,
                        cartIntegrity: _cartIntegrity,
                        tax: _tax,
                        rewardService: _rewardService,
                        productManager: _productManager,
                        canViewPrice: CanViewPrice,
                        cartName: CartName,
                        pointConfiguration: PointConfiguration);

            return viewModel;
        }

        /// <summary>
        /// Returns the summed quantity of all matching selected products, or 0 when nothing matches
        /// or there is no selection yet.
        /// </summary>
        private decimal GetSelectedQuantity(WpProduct componentProduct)
        {
            // Entries for the same product are summed, so a paid entry of 3 and a free entry of 1
            // for one product restore an item quantity of 4.
            return SelectedComponentProducts?.Where(p => AreMatching(componentProduct, p)).Sum(p => p.Quantity) ?? decimal.Zero;
        }

        private bool AreMatching(WpProduct componentProduct, CatalogItemViewModel selectedComponentProduct)
        {
            // Products with different ids never match, whatever their variations.
            if (componentProduct.Id != selectedComponentProduct.Product.Id)
            {
                return false;
            }

            // The variation is checked only when the component restricts one; a selected item with
            // no variation then has a null id and does not match.
            if (componentProduct.AllowedVariation != null)
            {
                if (componentProduct.AllowedVariation.Id != selectedComponentProduct.SelectedVariation?.Id)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Runs in the background because Navigation.Close is awaited.
        /// </summary>
        private void Confirm()
        {
            RunInBackground(async() =>
            {
                // Returns the current selection and requirements under the cart name from the
                // incoming parameter.
                await Navigation.Close(this, new CompositeComponentsParameter(InitialParameter.CartName)
                {
                    SelectedComponentProducts = SelectedComponentProducts,
                    CompositeComponentRequirements = CompositeComponentRequirements
                });
            });
        }

        private void UpdateItems()
        {
            // Replaces every item with a new view model, so quantities come only from
            // GetSelectedQuantity and the current selection.
            Items = ConvertToItemViewModels().ToObservableCollection();

            // Requirements and confirm text are refreshed once for the seeded quantities before
            // any change arrives.
            UpdateSelectionValidation();

            foreach (var item in Items)
            {
                // Each item's Quantity change runs UpdateItem, which drives all later
                // recalculation.
                this.OnChanged(item, () => item.Quantity, () =>
                {
                    UpdateItem();
                });
            }
        }

        private void UpdateItem()
        {
            RunInBackground(() =>
            {
                // The selection is rebuilt from Items each time, so entries from an earlier
                // free-item split are discarded before the split runs again.
                SelectedComponentProducts =
                    Items
                        .Where(item => item.Quantity > decimal.Zero)
                        .ToList();

                // Requirements must be refreshed before the free-item check, which reads their
                // eligibility.
                UpdateSelectionValidation();
                // May replace the selection just built with paid and free entries, so the total
                // raised below includes that split.
                CheckAndConvertToFreeSelectedItemsIfRequirementMet();

                RaisePropertyChanged(() => ItemCount);
                RaisePropertyChanged(() => TotalPriceOfSelectedProducts);

                RaisePropertyChanged(() => RequirementsTotalCount);
                RaisePropertyChanged(() => EligibleRequirementsCount);
            });
        }

        private void UpdateSelectionValidation()
        {
            //Retrieves the latest information about the requirements progress.
            var quantityRequirement =
                CompositeComponentRequirements
                    ?.FirstOrDefault(i => i.RequirementType == "PWPMinimumOrderRequirementType");

            // Passes the current component, selection and earlier minimum-order requirement to the
            // service, and the setter then raises the counts, CanConfirm and ConfirmCommand.
            CompositeComponentRequirements =
                _productIntegrity.GetRequirementsOfCompositeComponents(
                    CompositeComponent,
                    SelectedComponentProducts,
                    quantityRequirement);

            // Only whether a maximum exists changes the text: with minimum 1, maximum 5 and
            // ItemCount 3 it reads Confirm (3/5); without a maximum it reads Confirm (3).
            if (MinQuantityExists && MaxQuantityExists)
            {
                ConfirmString = AppResource.Confirm + " (" + ItemCount.ToString() + "/" + MaximumItemsQuantity.ToString() + ")";
            }
            else if (MinQuantityExists && !MaxQuantityExists)
            {
                ConfirmString = AppResource.Confirm + " (" + ItemCount.ToString() + ")";
            }
            else if (!MinQuantityExists && MaxQuantityExists)
            {
                ConfirmString = AppResource.Confirm + " (" + ItemCount.ToString() + "/" + MaximumItemsQuantity.ToString() + ")";
            }
            else
            {
                ConfirmString = AppResource.Confirm + " (" + ItemCount.ToString() + ")";

                RaisePropertyChanged(() => CanConfirm);
            }
        }

        private void CheckAndConvertToFreeSelectedItemsIfRequirementMet()
        {
            // A null or zero free quantity means the component offers no free units, and the
            // selection stays as built.
            if (CompositeComponent.DifferentSkuFreeQuantity.GetValueOrDefault() == 0)
            {
                return;
            }

            // Only quantity-type requirements gate the free units.
            var quantityRequirement =
                CompositeComponentRequirements
                    .Where(req => req.RequirementType == "QuantityRequirementType");

            // If there are no quantity requirements, All over the empty sequence is true and the
            // conversion still runs.
            if (!(quantityRequirement?.All(i => i.IsEligible) == true))
            {
                return;
            }

            // Units still to give away, used up as the loop hands them out.
            decimal differentSkuFreeQuantity = CompositeComponent.DifferentSkuFreeQuantity.GetValueOrDefault();

            // Ordered by ascending unit price so the cheapest items become free first.
            var ableToFreeComponents =
                Items
                    .Where(item => item.Quantity > decimal.Zero)
                    .OrderBy(o => o.ProductUnitPrice)
                    .ToList();

            List<CatalogItemViewModel> freeComponentProducts = new List<CatalogItemViewModel>();

            var newSelectedComponentProducts = new List<CatalogItemViewModel>();

            // Example with 3 free units: A at price 2 with quantity 2 becomes a free A of 2,
            // leaving 1; B at price 5 with quantity 4 becomes a paid B of 3 and a free B of 1.
            for (int i = 0; i < ableToFreeComponents.Count; i++)
            {
                // A fresh item view model is built so the paid entry gets its own quantity without
                // changing the item shown in Items.
                CatalogItemViewModel item = ToItemViewModel(
                    ableToFreeComponents[i].Product,
                    CompositeComponent.DiscountPercentage,
                    CompositeComponent.FixedPrice,
                    CompositeComponent.DiscountAmount,
                    CompositeComponent.DiscountOnRegularPrice);

                item.Quantity = ableToFreeComponents[i].Quantity;
                // If the item has more units than the free ones left, only the remainder stays
                // paid; once the free units reach zero, every later item stays fully paid.
                if (item.Quantity > differentSkuFreeQuantity)
                {
                    item.Quantity = item.Quantity - differentSkuFreeQuantity;
                    newSelectedComponentProducts.Add(item);

                    // The leftover free units are added as a separate entry and the count drops to
                    // zero, so no later item gets any.
                    if (differentSkuFreeQuantity > 0)
                    {
                        // The product is deep-cloned so the free entry holds its own copy of the
                        // product.
                        var wpProduct = Force.DeepCloner.DeepClonerExtensions.DeepClone(ableToFreeComponents[i].Product);
                        freeComponentProducts.Add(GetFreeComponentProduct(wpProduct, 
                            differentSkuFreeQuantity));
                        differentSkuFreeQuantity = 0;
                    }
                }
                else
                {
                    // Here the whole quantity fits in the remaining free units, so the item
                    // becomes a single free entry.
                    decimal quantity = ableToFreeComponents[i].Quantity;
                    var freeComponentProduct = GetFreeComponentProduct(item.Product, quantity);
                    freeComponentProducts.Add(freeComponentProduct);
                    differentSkuFreeQuantity = differentSkuFreeQuantity - quantity;
                }
            }

            // Free entries follow all paid entries in the new selection.
            newSelectedComponentProducts.AddRange(freeComponentProducts);

            // Items keep their original quantities; only the selection holds the split.
            SelectedComponentProducts = newSelectedComponentProducts;
        }

        private CatalogItemViewModel GetFreeComponentProduct(WpProduct product, decimal quantity)
        {
            // Passes 100 as the discount percentage and no fixed price, discount amount or
            // regular-price flag, unlike ToItemViewModel, which uses the component's own discount
            // settings.
            int i = 100;
            var freeComponentProduct = new CatalogItemViewModel(parent: this,
                discountPercentage: i,
                fixedPrice: null,
                discountAmount: null,
                componentProduct: product,
                discountOnRegularPrice: null,
                settings: Settings,
                currencySymbol: CurrencySymbol,
                branchId: BranchId,
                selectedUser: SelectedUser,
                quantity: quantity,
                productIntegrity: _productIntegrity,
                lineItemPriceExecutor: _lineItemPriceExecutor,
                cartIntegrity: _cartIntegrity,
                tax: _tax,
                rewardService: _rewardService,
                productManager: _productManager,
                canViewPrice: CanViewPrice,
                cartName: CartName,
                pointConfiguration: PointConfiguration);

            return freeComponentProduct;
        }


        /// <summary>
        /// Falls back to "MainCart" when no parameter or cart name was given.
        /// </summary>
        public string CartName => InitialParameter?.CartName ?? "MainCart";

    }
}
