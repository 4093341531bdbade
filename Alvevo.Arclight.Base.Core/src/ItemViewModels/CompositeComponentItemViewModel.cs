/*
 * Presents one component of a composite product for binding. It holds the selected catalog items
 * and the requirements for the component. It derives the total selected quantity, a multi-line
 * summary of the selections, and two eligibility flags. Each setter raises change notifications
 * for the computed properties that read it, so bound views refresh the flags and text together.
 */
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class CompositeComponentItemViewModel : BaseItemViewModel
    {
        private IList<CompositeComponentRequirement> _compositeComponentRequirements;
        private WpCompositeComponent _compositeComponent;
        private IList<CatalogItemViewModel> _selectedComponentProducts;
        private bool _isComponentEnabled;

        public CompositeComponentItemViewModel(WpCompositeComponent component)
        {
            CompositeComponent = component;
        }

        /// <summary>
        /// Built fresh on every read; FreeComponentProductsString returns the identical text
        /// through the same helper.
        /// </summary>
        public string SelectedComponentProductsString
        {
            get
            {
                return ToSelectedComponentProductsString();
            }
        }

        public bool IsComponentProductStringVisible
        {
            get
            {
                return !string.IsNullOrWhiteSpace(SelectedComponentProductsString);
            }
        }

        public string FreeComponentProductsString
        {
            get
            {
                return ToSelectedComponentProductsString();
            }
        }

        public IList<CompositeComponentRequirement> CompositeComponentRequirements
        {
            get => _compositeComponentRequirements;
            // Equals here compares list references, so mutating the same list in place and
            // assigning it back raises no notifications.
            set
            {
                if (Equals(CompositeComponentRequirements, value))
                {
                    return;
                }

                _compositeComponentRequirements = value;
                // Both flags read the requirement list, so they must be re-announced whenever it
                // is replaced.
                RaisePropertyChanged(nameof(IsComponentMeetAllRequirements));
                RaisePropertyChanged(nameof(IsComponentEligible));
                RaisePropertyChanged(nameof(CompositeComponentRequirements));
            }
        }

        public WpCompositeComponent CompositeComponent
        {
            get => _compositeComponent;
            set
            {
                if (Equals(_compositeComponent, value))
                {
                    return;
                }

                _compositeComponent = value;
                RaisePropertyChanged(nameof(CompositeComponent));
            }
        }

        public IList<CatalogItemViewModel> SelectedComponentProducts
        {
            get => _selectedComponentProducts;
            set
            {
                // As with the requirements, only assigning a different list instance triggers the
                // notifications below.
                if (Equals(SelectedComponentProducts, value))
                {
                    return;
                }

                _selectedComponentProducts = value;
                // Every property derived from the selections is notified. IsComponentEligible is
                // not, because it reads only the requirements.
                RaisePropertyChanged(nameof(SelectedComponentProductsString));
                RaisePropertyChanged(nameof(IsComponentProductStringVisible));
                RaisePropertyChanged(nameof(FreeComponentProductsString));
                RaisePropertyChanged(nameof(SelectedComponentProductsCount));
                RaisePropertyChanged(nameof(IsComponentMeetAllRequirements));
                RaisePropertyChanged(nameof(SelectedComponentProducts));
            }
        }

        public decimal SelectedComponentProductsCount
        {
            get
            {
                if (SelectedComponentProducts == null)
                {
                    return 0;
                }

                // Quantities are summed, not items counted; e.g. selections with quantities 1 and
                // 2.5 give 3.5.
                return SelectedComponentProducts.Sum(i => i.Quantity);
            }
        }

        /// <summary>
        /// Needs at least some selected quantity, then every requirement must be eligible; an empty
        /// requirement list counts as all eligible.
        /// </summary>
        public bool IsComponentMeetAllRequirements
        {
            get
            {
                if (SelectedComponentProductsCount <= 0)
                {
                    return false;
                }

                return CompositeComponentRequirements.All(c => c.IsEligible);
            }
        }

        public bool IsComponentEligible
        {
            get
            {
                // Same check as above, but it skips minimum-order requirements and ignores whether
                // anything is selected. This lets the component be judged before the order total
                // is known.
                return CompositeComponentRequirements.Where(w => w.RequirementType != "PWPMinimumOrderRequirementType").All(c => c.IsEligible);
            }
        }

        public bool IsComponentEnabled
        {
            get => _isComponentEnabled;
            set
            {
                if (_isComponentEnabled == value)
                {
                    return;
                }

                _isComponentEnabled = value;
                RaisePropertyChanged(nameof(IsComponentEnabled));
            }
        }

        /// <summary>
        /// Joins one line per selection with "\n" between entries and no trailing newline. It
        /// returns an empty string when nothing is selected, which hides the summary through
        /// IsComponentProductStringVisible.
        /// </summary>
        private string ToSelectedComponentProductsString()
        {
            string result = string.Empty;

            if (SelectedComponentProducts != null && (SelectedComponentProducts.Any()))
            {
                var lastItem = SelectedComponentProducts.Last();
                foreach (var item in SelectedComponentProducts)
                {
                    result += ToProductStirng(item);
                    if (!item.Equals(lastItem))
                    {
                        result += "\n";
                    }

                }
            }

            return result;
        }

        /// <summary>
        /// Produces e.g. "2 x Name (SKU)", reading the SKU from the product's allowed variation.
        /// </summary>
        private string ToProductStirng(CatalogItemViewModel item)
        {
            return $"{item.Quantity} x {item.ProductDisplayName} ({item.Product.AllowedVariation.Sku})";
        }

    }

}
