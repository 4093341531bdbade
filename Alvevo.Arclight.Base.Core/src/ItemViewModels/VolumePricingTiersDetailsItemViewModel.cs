/*
 * Holds the volume-pricing state shown for one item: a list of tier groups, the tiers split into
 * quantity, size, weight and subtotal collections, and the related mixed-SKU products with their
 * thumbnails. Each setter returns early on an equal value and otherwise raises change
 * notifications for the derived properties that read its field, so bound counts, flags, image
 * lists and the dialog title refresh together. Derived values are computed again on every read
 * rather than cached. The two commands forward to the Parent view model's commands and pass this
 * instance, so Parent must be set before either one runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class VolumePricingTiersDetailsItemViewModel : BaseItemViewModel
    {
        #region Fields

        private ObservableCollection<VolumePricingListItemViewModel> _volumePricingItems =
            new ObservableCollection<VolumePricingListItemViewModel>();

        private IList<WpProductTableRatePricingItem> _allVolumePricingItems = new List<WpProductTableRatePricingItem>();

        private ObservableCollection<VolumePricingItemViewModel> _quantityVolumePricingItems =
            new ObservableCollection<VolumePricingItemViewModel>();

        private ObservableCollection<VolumePricingItemViewModel> _sizeVolumePricingItems =
            new ObservableCollection<VolumePricingItemViewModel>();

        private ObservableCollection<VolumePricingItemViewModel> _weightVolumePricingItems =
            new ObservableCollection<VolumePricingItemViewModel>();

        private ObservableCollection<VolumePricingItemViewModel> _subtotalVolumePricingItems =
            new ObservableCollection<VolumePricingItemViewModel>();

        private IList<WpProduct> _mixedSkuProducts = new List<WpProduct>();

        /// <summary>
        /// The view model that the two commands in this class forward to.
        /// </summary>
        private ItemDetailsViewModel _parent;
        private int? _groupTagId;

        private string _productGroup;

        private bool _isViewMoreDealsVisible;
        private bool _isMixedSkuPricingGroup;

        #endregion Fields

        /// <summary>
        /// Prices can be shown only when the inherited IsDirectB2C is false; no setter in this
        /// class raises a change for this property.
        /// </summary>
        public bool CanViewPrice => !IsDirectB2C;

        #region Properties

        public ItemDetailsViewModel Parent
        {
            get { return _parent; }
            set
            {
                // The static two-argument Equals also returns true when both sides are null, so
                // setting null over null raises nothing.
                if (Equals(_parent, value))
                {
                    return;
                }
                _parent = value;
                // The command properties read Parent only when they run, so notifying them makes
                // bindings fetch fresh command instances after the parent changes.
                RaisePropertyChanged(nameof(ShowMixedSkuVolumePricingDetailsCommand));
                RaisePropertyChanged(nameof(GoToMixSkuCommand));
                RaisePropertyChanged(nameof(Parent));
            }
        }

        /// <summary>
        /// This is used for the title for the volume pricing dialog box
        /// </summary>
        public string VolumePricingTitle =>
            !IsMixedSkuPricingGroup ? AppResource.VolumePrice : AppResource.MixedSKUDealsTitle;

        public int? GroupTagId
        {
            get { return _groupTagId; }
            set
            {
                // Nullable comparison treats null == null as true and null against 5 as false, so
                // only real changes raise the notification.
                if (GroupTagId == value)
                {
                    return;
                }

                _groupTagId = value;
                RaisePropertyChanged(nameof(GroupTagId));
            }
        }

        public string ProductGroup
        {
            get { return _productGroup; }
            set
            {
                // An ordinal comparison is case-sensitive, so changing "Box" to "box" counts as a
                // change and notifies.
                if (string.Equals(_productGroup, value, StringComparison.Ordinal))
                {
                    return;
                }
                _productGroup = value;
                RaisePropertyChanged(nameof(ProductGroup));
            }
        }

        public ObservableCollection<VolumePricingListItemViewModel> VolumePricingItems
        {
            get { return _volumePricingItems; }
            set
            {
                // Collections are compared by reference, so assigning a new collection with the
                // same items still notifies, while Add or Remove on the current collection does
                // not refresh FirstVisibleVolumePricing.
                if (Equals(VolumePricingItems, value))
                {
                    return;
                }
                _volumePricingItems = value;
                // The first visible tier and its text are both derived from this collection, so
                // they are raised together with it.
                RaisePropertyChanged(nameof(FirstVisibleVolumePricing));
                RaisePropertyChanged(nameof(FirstVisibleVolumePricingText));
                RaisePropertyChanged(nameof(VolumePricingItems));
            }
        }

        public IList<WpProductTableRatePricingItem> AllVolumePricingItems
        {
            get { return _allVolumePricingItems; }
            set
            {
                if (Equals(AllVolumePricingItems, value))
                {
                    return;
                }
                _allVolumePricingItems = value;
                RaisePropertyChanged(nameof(AllVolumePricingItems));
            }
        }

        public ObservableCollection<VolumePricingItemViewModel> QuantityVolumePricingItems
        {
            get { return _quantityVolumePricingItems; }
            set
            {
                if (Equals(QuantityVolumePricingItems, value))
                {
                    return;
                }
                _quantityVolumePricingItems = value;
                // Replacing a tier collection can flip its Has flag and change the header count.
                // The same three notifications repeat in the size, weight and subtotal setters.
                RaisePropertyChanged(nameof(HasQuantityVolumePricingItems));
                RaisePropertyChanged(nameof(VisibleVolumePricingHeaderCount));
                RaisePropertyChanged(nameof(QuantityVolumePricingItems));
            }
        }

        public ObservableCollection<VolumePricingItemViewModel> SizeVolumePricingItems
        {
            get { return _sizeVolumePricingItems; }
            set
            {
                if (Equals(SizeVolumePricingItems, value))
                {
                    return;
                }
                _sizeVolumePricingItems = value;
                RaisePropertyChanged(nameof(HasSizeVolumePricingItems));
                RaisePropertyChanged(nameof(VisibleVolumePricingHeaderCount));
                RaisePropertyChanged(nameof(SizeVolumePricingItems));
            }
        }

        public ObservableCollection<VolumePricingItemViewModel> WeightVolumePricingItems
        {
            get { return _weightVolumePricingItems; }
            set
            {
                if (Equals(WeightVolumePricingItems, value))
                {
                    return;
                }
                _weightVolumePricingItems = value;
                RaisePropertyChanged(nameof(HasWeightVolumePricingItems));
                RaisePropertyChanged(nameof(VisibleVolumePricingHeaderCount));
                RaisePropertyChanged(nameof(WeightVolumePricingItems));
            }
        }

        public ObservableCollection<VolumePricingItemViewModel> SubtotalVolumePricingItems
        {
            get { return _subtotalVolumePricingItems; }
            set
            {
                if (Equals(SubtotalVolumePricingItems, value))
                {
                    return;
                }
                _subtotalVolumePricingItems = value;
                RaisePropertyChanged(nameof(HasSubtotalVolumePricingItems));
                RaisePropertyChanged(nameof(VisibleVolumePricingHeaderCount));
                RaisePropertyChanged(nameof(SubtotalVolumePricingItems));
            }
        }

        /// <summary>
        /// Counts the tier categories that have at least one entry, giving a value from 0 to 4. For
        /// example, quantity and weight tiers present with size and subtotal empty gives 2. The
        /// count refreshes only when a collection is replaced, not when the items inside it change.
        /// </summary>
        public int VisibleVolumePricingHeaderCount
        {
            get
            {
                var count = 0;
                if (HasQuantityVolumePricingItems)
                {
                    count++;
                }
                if (HasSizeVolumePricingItems)
                {
                    count++;
                }
                if (HasWeightVolumePricingItems)
                {
                    count++;
                }
                if (HasSubtotalVolumePricingItems)
                {
                    count++;
                }
                return count;
            }
        }

        public bool IsViewMoreDealsVisible
        {
            get { return _isViewMoreDealsVisible; }
            set
            {
                if (_isViewMoreDealsVisible == value)
                {
                    return;
                }
                _isViewMoreDealsVisible = value;
                RaisePropertyChanged(nameof(IsViewMoreDealsVisible));
            }
        }

        /// <summary>
        /// This used to determine if the pricing grouping is by mixed sku or not.
        /// </summary>
        public bool IsMixedSkuPricingGroup
        {
            get { return _isMixedSkuPricingGroup; }
            set
            {
                // VolumePricingTitle chooses its resource string from this flag, so the title is
                // re-raised with it.
                if (_isMixedSkuPricingGroup == value)
                {
                    return;
                }
                _isMixedSkuPricingGroup = value;
                RaisePropertyChanged(nameof(VolumePricingTitle));
                RaisePropertyChanged(nameof(IsMixedSkuPricingGroup));
            }
        }

        // Additional Properties

        public bool HasQuantityVolumePricingItems => !QuantityVolumePricingItems.IsNullOrEmpty();
        public bool HasSizeVolumePricingItems => !SizeVolumePricingItems.IsNullOrEmpty();
        public bool HasWeightVolumePricingItems => !WeightVolumePricingItems.IsNullOrEmpty();
        public bool HasSubtotalVolumePricingItems => !SubtotalVolumePricingItems.IsNullOrEmpty();

        /// <summary>
        /// The related products for the cross sells mix sku
        /// </summary>
        public IList<WpProduct> MixedSkuProducts
        {
            get { return _mixedSkuProducts; }
            set
            {
                if (Equals(MixedSkuProducts, value))
                {
                    return;
                }

                // All five image and count properties read this list. For example, 8 products
                // display 5 thumbnails, leave 3 undisplayed and make IsMixedSkuProductMoreThanFive
                // true, while 3 products display 3 and leave 0.
                _mixedSkuProducts = value;
                RaisePropertyChanged(nameof(HasMixedSkuProducts));
                RaisePropertyChanged(nameof(MixedSkuProductImages));
                RaisePropertyChanged(nameof(DisplayMixedSkuProductImages));
                RaisePropertyChanged(nameof(NumberOfUndisplayedImags));
                RaisePropertyChanged(nameof(IsMixedSkuProductMoreThanFive));
                RaisePropertyChanged(nameof(MixedSkuProducts));
            }
        }

        /// <summary>
        /// Indicates whether there's any mixed sku products
        /// </summary>
        public bool HasMixedSkuProducts => !MixedSkuProducts.IsNullOrEmpty();

        /// <summary>
        /// The total images of mixed sku products
        /// </summary>
        public IList<string> MixedSkuProductImages => MixedSkuProducts.Select(p => p.GetSmallThumbnailImageUrl()).ToList();

        /// <summary>
        /// The first five images to be displayed
        /// </summary>
        public IList<string> DisplayMixedSkuProductImages =>
            MixedSkuProducts.Take(5).Select(p => p.GetSmallThumbnailImageUrl()).ToList();

        /// <summary>
        /// Checks if the mixed sku product is more than five
        /// </summary>
        public bool IsMixedSkuProductMoreThanFive => MixedSkuProducts.Count > 5;

        /// <summary>
        /// Number of undisplayed products
        /// </summary>
        public int NumberOfUndisplayedImags => MixedSkuProducts.Count - DisplayMixedSkuProductImages.Count;

        /// <summary>
        /// Walks the groups in order and returns the first tier whose ConditionValue is not zero.
        /// For example, group A with values [0, 0] followed by group B with [0, 10, 20] returns B's
        /// 10 tier. It returns null when VolumePricingItems is empty or every tier is zero.
        /// </summary>
        public VolumePricingItemViewModel FirstVisibleVolumePricing
        {
            get
            {
                foreach (var volumePricingList in VolumePricingItems)
                {
                    var visibleVolumePricing =
                        volumePricingList.VolumePricing.FirstOrDefault(i => i.ConditionValue != decimal.Zero);
                    if (visibleVolumePricing != null)
                    {
                        return visibleVolumePricing;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// This falls back to an empty string when no tier qualifies. The getter reads
        /// FirstVisibleVolumePricing twice, so the scan runs twice.
        /// </summary>
        public string FirstVisibleVolumePricingText => FirstVisibleVolumePricing != null
            ? FirstVisibleVolumePricing.DiscountOfferString
            : string.Empty;

        /// <summary>
        /// A new Command is built on each read. Running it dereferences Parent and passes this item
        /// so the parent knows which pricing details to show.
        /// </summary>
        public ICommand ShowMixedSkuVolumePricingDetailsCommand => new Command(() =>
        {
            Parent.ShowMixedSkuVolumePricingDetailsCommand.Execute(this);
        });

        /// <summary>
        /// This works the same way as the command above but forwards to the parent's mixed-SKU
        /// navigation command.
        /// </summary>
        public ICommand GoToMixSkuCommand => new Command(() =>
        {
            Parent.GoToMixSkuCommand.Execute(this);
        });

        #endregion Properties
    }
}
