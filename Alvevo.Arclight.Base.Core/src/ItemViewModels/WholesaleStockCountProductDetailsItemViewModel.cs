/*
 * Presents one wholesale product as a grid of variations for stock counting. Variations are
 * grouped into rows by one attribute and listed within a row by a second attribute, both taken
 * from the product's bulk variation input. Two parallel line item lists are kept: the counting
 * list receives edits, confirming copies them to the confirmed list and totals them into the
 * inherited count quantities, and closing copies the confirmed values back to discard the edits.
 * The counting mode flag decides whether totals and the confirm check use good or damaged
 * quantities. The first six groups are shown by default, selecting a group filters the visible
 * line items, and a line item can be turned into a cart item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;
using Humanizer;
using MvvmCross.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class WholesaleStockCountProductDetailsItemViewModel : StockCountIntemPopupItemViewModel
    {
        /// <summary>
        /// All row groups in the order of the product's group attribute options;
        /// VisibleLineItemGroups is either the first LineItemGroupColumnCount of these or this same
        /// list.
        /// </summary>
        IList<WholesaleLineItemGroupItemViewModel> lineItemGroups;
        /// <summary>
        /// Last confirmed counts, built separately from the counting list but in the same order and
        /// length, since CopyToLineItemList pairs the two lists by index.
        /// </summary>
        IList<WholesaleStockCountLineItemViewModel> confirmedLineItems = new List<WholesaleStockCountLineItemViewModel>();
        /// <summary>
        /// Line items being edited while stock counting; only these have change subscriptions, so
        /// only their edits refresh the totals and the confirm command.
        /// </summary>
        IList<WholesaleStockCountLineItemViewModel> stockCountingLineItems = new List<WholesaleStockCountLineItemViewModel>();
        readonly IProductIntegrityService _productIntegrity;
        readonly IMvxNavigationService _navigation;
        readonly ISettingsService _settings;
        IList<WholesaleLineItemGroupItemViewModel> visibleLineItemGroups = new List<WholesaleLineItemGroupItemViewModel>();
        /// <summary>
        /// Line items of the selected group only: a filtered subset of StockCountingLineItems that
        /// shares the same item objects.
        /// </summary>
        IList<WholesaleStockCountLineItemViewModel> visibleStockCountingLineItems = new List<WholesaleStockCountLineItemViewModel>();
        /// <summary>
        /// When true, totals and the confirm check use damaged quantities instead of good counts.
        /// </summary>
        bool isCountingDamagedItems = false;
        bool isStockCounting;
        bool isSwitchingLineItemGroup;
        bool canShowMore;
        bool isAddToCartInProgress;
        int selectedLineItemIndex;
        string displayGroupAttributeName;
        string groupAttributeName;
        string lineItemAttributeName;
        string selectedGroupAttributeOption;
        public WholesaleStockCountProductDetailsItemViewModel(
            IProductIntegrityService productIntegrity,
            ISettingsService settings,
            WpProduct product,
            IMvxNavigationService navigation) : base(productIntegrity)
        {
            _productIntegrity = productIntegrity;
            _navigation = navigation;
            _settings = settings;

            // The attribute names must be set before the list builders run, because ToLineItems
            // reads them through these properties. The row attribute forms the groups and the
            // column attribute the items within a group.
            GroupAttributeName = product.BulkVariationInput.RowAttributeName;
            LineItemAttributeName = product.BulkVariationInput.ColumnAttributeName;
            DisplayGroupAttributeName = GroupAttributeName.Humanize(LetterCasing.Title);

            LineItemGroups = ToLineItemGroups(product, GroupAttributeName);
            // ToLineItems is called twice so the counting and confirmed lists hold distinct
            // objects in the same order; editing one leaves the other's values untouched until
            // they are copied.
            StockCountingLineItems = ToLineItems(product);
            ConfirmedLineItems = ToLineItems(product);

            // Each quantity or photo change on a counting item re-raises the dependent totals and
            // the command property, so bindings re-read CanConfirmStockCounting through a fresh
            // Command instance.
            foreach (WholesaleStockCountLineItemViewModel lineItem in StockCountingLineItems)
            {
                OnChanged(
                lineItem,
                () => lineItem.StockCountQuantity,
                () =>
                {
                    RaisePropertyChanged(() => StockCountingQuantity);
                    RaisePropertyChanged(() => CanConfirmStockCounting);
                    RaisePropertyChanged(() => ConfirmStockCountingCommand);
                    return;

                });
                OnChanged(
                lineItem,
                () => lineItem.StockCountDamagedQuantity,
                () =>
                {
                    RaisePropertyChanged(() => StockCountDamagedQuantity);
                    RaisePropertyChanged(() => StockCountingQuantity);
                    RaisePropertyChanged(() => CanConfirmStockCounting);
                    RaisePropertyChanged(() => ConfirmStockCountingCommand);
                    return;

                });
                OnChanged(
                lineItem,
                () => lineItem.DamagedItemPhotosCount,
                () =>
                {
                    RaisePropertyChanged(() => CanConfirmStockCounting);
                    RaisePropertyChanged(() => ConfirmStockCountingCommand);
                    return;

                });
            }

            // With eight groups and six columns, CanShowMore is true and the first six are shown;
            // with six or fewer, all groups are visible and the toggle stays off.
            CanShowMore = lineItemGroups.Count > LineItemGroupColumnCount;

            VisibleLineItemGroups = lineItemGroups.Take(LineItemGroupColumnCount).ToList();

            // Starts with the first group selected so the visible line item list is filled when
            // the view opens.
            SelectLineItemGroup(lineItemGroups.FirstOrDefault());
        }

        public bool IsCountingDamagedItems
        {
            get => isCountingDamagedItems;
            set
            {
                if (isCountingDamagedItems == value)
                {
                    return;
                }

                isCountingDamagedItems = value;

                // Toggling the mode changes which quantity the totals and the confirm check sum,
                // so those properties are re-raised.
                RaisePropertyChanged(() => CanConfirmStockCounting);
                RaisePropertyChanged(() => ConfirmStockCountingCommand);
                RaisePropertyChanged(() => StockCountingQuantity);
                RaisePropertyChanged(() => IsCountingDamagedItems);
            }
        }

        /// <summary>
        /// Judged on the inherited confirmed totals rather than the counting list. It becomes true
        /// only after ConfirmStockCounting stores a good or damaged total above zero, and it stays
        /// false while a cart add is running.
        /// </summary>
        public bool CanConfirm => !IsAddToCartInProgress && (StockCountQuantity > 0 || StockCountDamagedQuantity > 0);

        /// <summary>
        /// In damaged mode every counting item must pass IsValidStockCountDamage and the damaged
        /// total must exceed zero. For example, damaged quantities 2 and 0 pass when both items are
        /// valid, but one invalid item fails even with a total of 2. In normal mode only the
        /// good-count total must exceed zero.
        /// </summary>
        public bool CanConfirmStockCounting
        {
            get
            {
                if (IsCountingDamagedItems)
                {
                    bool allvalidDamage = this.StockCountingLineItems.All(i => i.IsValidStockCountDamage);

                    if (allvalidDamage)
                    {
                        return this.StockCountingLineItems.Sum(i => i.StockCountDamagedQuantity) > 0;
                    }
                    else
                        return false;
                }
                else
                {
                    return StockCountingLineItems.Sum(i => i.StockCountQuantity) > 0;
                }
            }
        }
        public bool IsStockCounting
        {
            get => isStockCounting;
            set
            {
                if (isStockCounting == value)
                {
                    return;
                }

                isStockCounting = value;

                RaisePropertyChanged(() => IsStockCounting);
            }
        }

        public bool IsSwitchingLineItemGroup
        {
            get => isSwitchingLineItemGroup;
            set
            {
                if (isSwitchingLineItemGroup == value)
                {
                    return;
                }

                isSwitchingLineItemGroup = value;

                RaisePropertyChanged(() => IsSwitchingLineItemGroup);
            }
        }

        public int SelectedLineItemIndex
        {
            get => selectedLineItemIndex;
            set
            {
                if (selectedLineItemIndex == value)
                {
                    return;
                }

                selectedLineItemIndex = value;

                RaisePropertyChanged(() => SelectedLineItemIndex);
            }
        }

        public string DisplayGroupAttributeName
        {
            get => displayGroupAttributeName;
            set
            {
                if (string.Equals(displayGroupAttributeName, value))
                {
                    return;
                }

                displayGroupAttributeName = value;

                RaisePropertyChanged(() => DisplayGroupAttributeName);
            }
        }

        public string GroupAttributeName
        {
            get => groupAttributeName;
            set
            {
                if (string.Equals(groupAttributeName, value))
                {
                    return;
                }

                groupAttributeName = value;

                RaisePropertyChanged(() => GroupAttributeName);
            }
        }

        IList<WholesaleLineItemGroupItemViewModel> LineItemGroups
        {
            get => lineItemGroups;
            set
            {
                // Lists are compared by reference, so assigning the same list instance after
                // changing its contents raises nothing.
                if (object.Equals(LineItemGroups, value))
                {
                    return;
                }

                lineItemGroups = value;

                RaisePropertyChanged(() => SelectedGroupLineItemsCount);
                RaisePropertyChanged(() => SelectLineItemGroupCommand);
                RaisePropertyChanged(() => ShowLessCommand);
                RaisePropertyChanged(() => ShowMoreCommand);
                RaisePropertyChanged(() => LineItemGroups);
            }
        }

        public IList<WholesaleStockCountLineItemViewModel> ConfirmedLineItems
        {
            get => confirmedLineItems;
            set
            {
                if (object.Equals(ConfirmedLineItems, value))
                {
                    return;
                }

                confirmedLineItems = value;

                RaisePropertyChanged(() => CloseStockCountingCommand);
                RaisePropertyChanged(() => ConfirmStockCountingCommand);
                RaisePropertyChanged(() => ConfirmedLineItems);
            }
        }

        public IList<WholesaleStockCountLineItemViewModel> StockCountingLineItems
        {
            get => stockCountingLineItems;
            set
            {
                if (object.Equals(StockCountingLineItems, value))
                {
                    return;
                }

                stockCountingLineItems = value;

                RaisePropertyChanged(() => CanConfirmStockCounting);
                RaisePropertyChanged(() => ConfirmStockCountingCommand);
                RaisePropertyChanged(() => StockCountingQuantity);
                RaisePropertyChanged(() => SelectLineItemGroupCommand);
                RaisePropertyChanged(() => CloseStockCountingCommand);
                RaisePropertyChanged(() => StockCountingLineItems);
            }
        }

        public string LineItemAttributeName
        {
            get => lineItemAttributeName;
            set
            {
                if (string.Equals(lineItemAttributeName, value))
                {
                    return;
                }

                lineItemAttributeName = value;

                RaisePropertyChanged(() => LineItemAttributeName);
            }
        }

        public IList<WholesaleLineItemGroupItemViewModel> VisibleLineItemGroups
        {
            get => visibleLineItemGroups;
            set
            {
                if (object.Equals(VisibleLineItemGroups, value))
                {
                    return;
                }

                visibleLineItemGroups = value;

                RaisePropertyChanged(() => VisibleLineItemGroups);
            }
        }

        public IList<WholesaleStockCountLineItemViewModel> VisibleStockCountingLineItems
        {
            get => visibleStockCountingLineItems;
            set
            {
                if (object.Equals(VisibleStockCountingLineItems, value))
                {
                    return;
                }

                visibleStockCountingLineItems = value;

                RaisePropertyChanged(() => SelectLineItemGroupCommand);
                RaisePropertyChanged(() => VisibleStockCountingLineItems);
            }
        }

        /// <summary>
        /// After SelectLineItemGroup this is 1 when the chosen group is in LineItemGroups.
        /// </summary>
        public int SelectedGroupLineItemsCount
        {
            get
            {
                return LineItemGroups.Count(i => i.IsSelected);
            }
        }

        /// <summary>
        /// Number of groups shown before ShowMore, and also the threshold used for CanShowMore.
        /// </summary>
        public int LineItemGroupColumnCount
        {
            get
            {
                return 6;
            }
        }

        public string SelectedGroupAttributeOption
        {
            get => selectedGroupAttributeOption;
            set
            {
                if (string.Equals(selectedGroupAttributeOption, value))
                {
                    return;
                }

                selectedGroupAttributeOption = value;

                RaisePropertyChanged(() => SelectedGroupAttributeOption);
            }
        }

        /// <summary>
        /// Total of the counting list in the current mode. For example, good counts 3 and 4 give 7
        /// in normal mode, while damaged quantities 1 and 0 give 1 in damaged mode.
        /// </summary>
        public decimal StockCountingQuantity
        {
            get
            {
                if (IsCountingDamagedItems)
                {
                    return StockCountingLineItems.Sum(i => i.StockCountDamagedQuantity);
                }
                else
                {
                    return StockCountingLineItems.Sum(i => i.StockCountQuantity);
                }
            }
        }

        /// <summary>
        /// Set only in the constructor; ShowMore and ShowLess leave it unchanged.
        /// </summary>
        public bool CanShowMore
        {
            get => canShowMore;
            set
            {
                if (canShowMore == value)
                {
                    return;
                }

                canShowMore = value;

                RaisePropertyChanged(() => CanShowMore);
            }
        }

        /// <summary>
        /// Raises CanConfirm because this flag blocks confirmation while a cart add is underway.
        /// </summary>
        public bool IsAddToCartInProgress
        {
            get => isAddToCartInProgress;
            set
            {
                if (isAddToCartInProgress == value)
                {
                    return;
                }

                isAddToCartInProgress = value;

                RaisePropertyChanged(() => CanConfirm);
                RaisePropertyChanged(() => IsAddToCartInProgress);
            }
        }

        /// <summary>
        /// Command properties build a new Command on every read, so raising a command property name
        /// makes a bound control take a command whose state reflects the current values.
        /// </summary>
        public ICommand SelectLineItemGroupCommand => new Command<WholesaleLineItemGroupItemViewModel>(SelectLineItemGroup);

        public ICommand ShowLessCommand => new Command(ShowLess);

        public ICommand ShowMoreCommand => new Command(ShowMore);

        public ICommand EditWholesaleStockCountItemCommand => new Command(EditWholesaleStockCountItem);

        public ICommand EditWholesaleStockCountDammagedItemCommand => new Command(EditWholesaleStockCountDammagedItem);
        public ICommand CloseStockCountingCommand => new Command(CloseStockCounting);

        /// <summary>
        /// Disabled unless CanConfirmStockCounting holds. The line item change handlers and the
        /// mode setter raise this property, so the button's enabled state follows the edits.
        /// </summary>
        public ICommand ConfirmStockCountingCommand
        {
            get
            {
                return new Command(() =>
                {
                    ConfirmStockCounting();
                }, () => CanConfirmStockCounting);
            }
        }

        void ConfirmStockCount()
        {
            confirmedLineItems.Clear();

            ConfirmedLineItems = new List<WholesaleStockCountLineItemViewModel>(StockCountingLineItems);
        }

        /// <summary>
        /// Copies good and damaged quantities and photos from referenceLineItems onto
        /// replaceLineItems at the same index, so both lists must come from ToLineItems on the same
        /// product to line up. The loop runs over replaceLineItems.Count, so a shorter reference
        /// list would throw.
        /// </summary>
        void CopyToLineItemList(
            IList<WholesaleStockCountLineItemViewModel> referenceLineItems,
            IList<WholesaleStockCountLineItemViewModel> replaceLineItems)
        {
            for (int i = 0; i < replaceLineItems.Count; i++)
            {
                WholesaleStockCountLineItemViewModel lineItem = referenceLineItems[i];

                replaceLineItems[i].StockCountDamagedQuantity = lineItem.StockCountDamagedQuantity;
                // When replaceLineItems is the counting list, setting these quantities fires the
                // change subscriptions, so totals refresh when edits are discarded.
                replaceLineItems[i].StockCountQuantity = lineItem.StockCountQuantity;

                // A new collection is made for each item, so later adding or removing photos on
                // one side does not change the other side, though the photo objects themselves are
                // shared.
                ObservableCollection<MediaAttachmentItemViewModel> photos = new ObservableCollection<MediaAttachmentItemViewModel>(lineItem.DamagedItemPhotos);

                replaceLineItems[i].DamagedItemPhotos = photos;
            }
        }

        /// <summary>
        /// Builds one group per distinct value of the group attribute among all variations,
        /// including hidden ones that ToLineItems drops, then orders the groups by the product's
        /// option list. Options with no variation are skipped, as are variation values missing from
        /// that list. For example, options Red, Blue, Green with variations only in Blue and Red
        /// give Red then Blue.
        /// </summary>
        List<WholesaleLineItemGroupItemViewModel> ToLineItemGroups(WpProduct product, string groupAttributeName)
        {
            var lineItemGroups = product
                .Variations
                .GroupBy(v => v.GetAttributeOption(groupAttributeName))
                .Select(group =>
                {
                    // The group image is the first variation thumbnail that is not blank, or null
                    // if no variation has one.
                    string imageUrl = group
                        .Select(variation => variation.GetSmallThumbnailImageUrl())
                        .FirstOrDefault(url => !string.IsNullOrWhiteSpace(url));

                    return new WholesaleLineItemGroupItemViewModel
                    {
                        GroupAttributeOption = group.Key,
                        ImageUrl = imageUrl
                    };
                })
                .ToList();

            var result = new List<WholesaleLineItemGroupItemViewModel>();

            foreach (string groupAttributeOption in product.GetAttributeOptions(groupAttributeName))
            {
                WholesaleLineItemGroupItemViewModel lineItemGroup = lineItemGroups
                    .FirstOrDefault(g => g.GroupAttributeOption == groupAttributeOption);

                if (lineItemGroup != null)
                {
                    result.Add(lineItemGroup);
                }
            }

            return result;
        }

        /// <summary>
        /// Makes one line item per variation not flagged ToHide (null counts as shown), then orders
        /// the items group by group and, within a group, by the line item attribute's options. For
        /// example, groups Red, Blue and sizes S, M give Red S, Red M, Blue S, Blue M. A
        /// combination with no variation is skipped, and when two variations share a combination
        /// only the first is kept.
        /// </summary>
        List<WholesaleStockCountLineItemViewModel> ToLineItems(WpProduct product)
        {
            // StockQuantity starts null and photos start empty; prices come from the variation,
            // and a missing regular price becomes 0.
            var lineItems = product
                .Variations
                .Where(v => v.ToHide != true)
                .Select(variation => new WholesaleStockCountLineItemViewModel(_productIntegrity, _navigation, _settings)
                {
                    DamagedItemPhotos = new ObservableCollection<MediaAttachmentItemViewModel>(),
                    AttributeOption = variation.GetAttributeOption(LineItemAttributeName),
                    CurrencySymbol = CurrencySymbol,
                    DisplayAttributeName = LineItemAttributeName.Humanize(LetterCasing.Title),
                    GroupAttributeOption = variation.GetAttributeOption(GroupAttributeName),
                    Product = product,
                    ProductRegularPrice = variation.RegularPrice.GetValueOrDefault(),
                    ProductUnitPrice = variation.EffectivePrice,
                    SelectedVariation = variation,
                    StockQuantity = null,
                    TaxClass = product.TaxClass,
                })
                .ToList();

            var result = new List<WholesaleStockCountLineItemViewModel>();

            foreach (string groupAttributeOption in product.GetAttributeOptions(GroupAttributeName))
            {
                foreach (string lineItemAttributeOption in product.GetAttributeOptions(LineItemAttributeName))
                {
                    WholesaleStockCountLineItemViewModel lineItem = lineItems
                        .FirstOrDefault(i => i.GroupAttributeOption == groupAttributeOption && i.AttributeOption == lineItemAttributeOption);

                    if (lineItem != null)
                    {
                        result.Add(lineItem);
                    }
                }
            }

            return result;
        }



        /// <summary>
        /// Marks only the given group as selected and replaces the visible line items with the
        /// counting items whose group option matches. IsSwitchingLineItemGroup is true for the
        /// duration so the view can react to the swap.
        /// </summary>
        void SelectLineItemGroup(WholesaleLineItemGroupItemViewModel lineItemGroup)
        {
            IsSwitchingLineItemGroup = true;
            // Empties the previous visible list in place before the new filtered list is assigned.
            VisibleStockCountingLineItems.Clear();
            SelectedGroupAttributeOption = lineItemGroup?.GroupAttributeOption;

            foreach (WholesaleLineItemGroupItemViewModel group in LineItemGroups)
            {
                group.IsSelected = group == lineItemGroup;
            }

            VisibleStockCountingLineItems = StockCountingLineItems
                .Where(lineItem => lineItem.GroupAttributeOption == lineItemGroup.GroupAttributeOption)
                .ToList();
            IsSwitchingLineItemGroup = false;
        }

        /// <summary>
        /// Returns to the first LineItemGroupColumnCount groups, as a new list.
        /// </summary>
        void ShowLess()
        {
            VisibleLineItemGroups = LineItemGroups.Take(LineItemGroupColumnCount).ToList();
        }

        /// <summary>
        /// Shows every group by assigning LineItemGroups itself.
        /// </summary>
        void ShowMore()
        {
            VisibleLineItemGroups = LineItemGroups;
        }

        /// <summary>
        /// Enters counting mode for good quantities. The mode is set before IsStockCounting, so the
        /// view opens already showing normal totals.
        /// </summary>
        void EditWholesaleStockCountItem()
        {

            IsCountingDamagedItems = false;
            IsStockCounting = true;
        }

        /// <summary>
        /// Enters counting in damaged mode; here IsStockCounting is raised before the mode changes.
        /// </summary>
        void EditWholesaleStockCountDammagedItem()
        {
            IsStockCounting = true;
            IsCountingDamagedItems = true;
        }
        /// <summary>
        /// Discards unconfirmed edits by copying the confirmed values back onto the counting items,
        /// then leaves counting mode.
        /// </summary>
        void CloseStockCounting()
        {

            CopyToLineItemList(ConfirmedLineItems, StockCountingLineItems);
            IsStockCounting = false;
        }
        /// <summary>
        /// Stores the edits as confirmed, then totals both good and damaged quantities into the
        /// inherited count properties, whichever mode was active. For example, confirmed counts 2
        /// and 3 with damaged quantities 1 and 0 store 5 and 1.
        /// </summary>
        void ConfirmStockCounting()
        {
            CopyToLineItemList(StockCountingLineItems, ConfirmedLineItems);

            StockCountQuantity = ConfirmedLineItems.Sum(i => i.StockCountQuantity);

            StockCountDamagedQuantity = ConfirmedLineItems.Sum(i => i.StockCountDamagedQuantity);
            RaisePropertyChanged(() => StockCountQuantity);
            RaisePropertyChanged(() => StockCountDamagedQuantity);

            IsStockCounting = false;

            RaisePropertyChanged(() => CanConfirm);

        }
        /// <summary>
        /// Builds a stock count cart item for one variation line; Quantity and StockCountQuantity
        /// both carry the good count. The display name joins product name, group option and item
        /// option, as in "Shirt - Red, M". ProductAttributeOptions comes from the product attribute
        /// whose name matches the group attribute ignoring case, or is null when none matches.
        /// Photos are converted only when the line item reports having some; otherwise an empty
        /// list is sent. UserId is null when no user is selected.
        /// </summary>
        public CartLineItem ToCartLineItem(
            WholesaleStockCountLineItemViewModel lineItem)
        {
            var cartLineItem = new StockCountCartItem
            {
                Quantity = lineItem.StockCountQuantity,
                Barcode = lineItem.SelectedVariation.Barcode,
                VariationShelf = lineItem.SelectedVariation.VariationShelf,
                ImageUrl = lineItem.SelectedVariation.GetSmallThumbnailImageUrl(),
                Product = Product,
                ProductId = lineItem.SelectedVariation.Id,
                ProductAttributeOptions = lineItem
                .Product
                .Attributes
                .FirstOrDefault(attribute => attribute.Name.ToLower() == GroupAttributeName.ToLower())
                ?.Options,
                ProductAttributeOptionName = DisplayGroupAttributeName,
                ProductDisplayName = lineItem.Product.ProductDisplayName + " - " + lineItem.GroupAttributeOption + ", " + lineItem.AttributeOption,
                ProductRegularPrice = lineItem.ProductRegularPrice,
                ProductSelectedAttributeOption = lineItem.GroupAttributeOption,
                ProductSku = lineItem.Product.Sku,
                ProductUnitPrice = lineItem.ProductUnitPrice,
                TaxClass = lineItem.TaxClass,
                UserId = SelectedUser?.Id,
                Weight = lineItem.SelectedVariation.Weight.GetValueOrDefault(),
                Status = lineItem.Status,
                StockCountProductId = lineItem.SelectedVariation.Id,
                StockCountQuantity = lineItem.StockCountQuantity,
                StockCountSelectedAttributeOption = lineItem.GroupAttributeOption,
                StockCountDamagedQuantity = lineItem.StockCountDamagedQuantity,
                DamagedItemPhotos = lineItem.HasDamagedItemPhotos ? lineItem.DamagedItemPhotos.Select(i => MediaAttachmentItemViewModel.ToDamagedStockCountItemPhoto(i)).ToList() : new List<DamagedStockCountItemPhoto>(),
                Remark = LineItemRemark
            };

            return cartLineItem;
        }
    }
}
