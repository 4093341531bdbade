/*
 * Holds one product line of a check task. The constructor copies the variation, product and group
 * from an LvRule and stores the given task rule id; name, SKU, image, quantity, expiry date,
 * prices and flags are filled in later through their setters. Every setter returns early when the
 * new value equals the stored one; otherwise it stores the value and calls RaisePropertyChanged.
 * The derived read-only properties are not stored; the setter of the value they read also raises
 * their names, so they refresh together.
 */
using System;
using System.Runtime.CompilerServices;
using Alvevo.Arclight.Base.Core.Models.Laravel;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class ProductCheckItemViewModel : BaseItemViewModel
    {
        private int? _variationId;
        public int? VariationId
        {
            get => _variationId;
            set
            {
                // Equals on the boxed nullable values treats two nulls as equal and compares
                // numbers by value, so assigning the same id again raises nothing.
                if (Equals(VariationId, value)) return;
                _variationId = value;
                RaisePropertyChanged(nameof(VariationId));
            }
        }

        private int? _productId;
        public int? ProductId
        {
            get => _productId;
            set
            {
                if (Equals(ProductId, value)) return;
                _productId = value;
                RaisePropertyChanged(nameof(ProductId));
            }
        }

        private int _taskRuleId;

        public int TaskRuleId
        {
            get => _taskRuleId;
            set
            {
                if (_taskRuleId == value) return;
                _taskRuleId = value;
                RaisePropertyChanged(nameof(TaskRuleId));
            }
        }

        private string _productGroup;

        public string ProductGroup
        {
            get => _productGroup;
            set
            {
                // Ordinal comparison is case-sensitive, so a change in letter case alone still
                // counts as a change and raises notification, while null to null does not.
                if (string.Equals(_productGroup, value, StringComparison.Ordinal))
                {
                    return;
                }

                _productGroup = value;
                RaisePropertyChanged(nameof(ProductGroup));
            }
        }
        
        
        /// <summary>
        /// Assigns through the property setters, so each value that differs from its default raises
        /// its notification. The rule must be non-null because its members are read directly.
        /// </summary>
        public ProductCheckItemViewModel(LvRule rule, int taskRuleId)
        {
            TaskRuleId = taskRuleId;
            VariationId = rule.VariationId;
            ProductId = rule.ProductId;
            ProductGroup = rule.ProductGroup;
        }

        /// <summary>
        /// Leaves every field at its default: null ids, strings, quantity, date and prices, a zero
        /// task rule id and false flags.
        /// </summary>
        public ProductCheckItemViewModel()
        {
        }

        private string _productName;

        public string ProductName
        {
            get => _productName;
            set
            {
                if (string.Equals(_productName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _productName = value;
                RaisePropertyChanged(nameof(ProductName));
            }
        }

        private string _productSku;

        public string ProductSku
        {
            get => _productSku;
            set
            {
                if (string.Equals(_productSku, value, StringComparison.Ordinal))
                {
                    return;
                }

                _productSku = value;
                RaisePropertyChanged(nameof(ProductSku));
            }
        }

        private string _productImage;

        public string ProductImage
        {
            get => _productImage;
            set
            {
                if (string.Equals(_productImage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _productImage = value;
                RaisePropertyChanged(nameof(ProductImage));
            }
        }

        private int? _quantity;
        public int? Quantity
        {
            get => _quantity;
            set
            {
                if (Equals(Quantity, value)) return;
                _quantity = value;
                RaisePropertyChanged(nameof(Quantity));
            }
        }

        private DateTime? _expiryDate;
        public DateTime? ExpiryDate
        {
            get => _expiryDate;
            set
            {
                if (Equals(ExpiryDate, value)) return;
                _expiryDate = value;
                // Both derived properties read ExpiryDate and are raised before ExpiryDate itself.
                // Without these calls, bound views would keep the old date text and clear-button
                // state.
                RaisePropertyChanged(nameof(ExpiryDateString));
                RaisePropertyChanged(nameof(IsClearExpiryDateEnable));
                RaisePropertyChanged(nameof(ExpiryDate));
            }
        }

        /// <summary>
        /// A null date yields an empty string rather than null. A set date is formatted as a
        /// two-digit day, a two-digit month and a four-digit year, separated by dashes.
        /// </summary>
        public string ExpiryDateString => ExpiryDate?.ToString("dd-MM-yyyy") ?? string.Empty;

        /// <summary>
        /// ExpiryDateString is empty only when ExpiryDate is null, so this is true exactly when a
        /// date is set.
        /// </summary>
        public bool IsClearExpiryDateEnable => !string.IsNullOrWhiteSpace(ExpiryDateString);

        private decimal? _referencePrice;
        public decimal? ReferencePrice
        {
            get => _referencePrice;
            set
            {
                if (Equals(ReferencePrice, value)) return;
                _referencePrice = value;
                // IsReferencePriceVisible reads only ReferencePrice, so it is raised here;
                // IsReferencePriceDiscounted has no effect on it.
                RaisePropertyChanged(nameof(IsReferencePriceVisible));
                RaisePropertyChanged(nameof(ReferencePrice));
            }
        }

        private bool _isReferencePriceDiscounted;
        public bool IsReferencePriceDiscounted
        {
            get => _isReferencePriceDiscounted;
            set
            {
                if (_isReferencePriceDiscounted == value) return;
                _isReferencePriceDiscounted = value;
                RaisePropertyChanged(nameof(IsReferencePriceDiscounted));
            }
        }

        /// <summary>
        /// False for null, zero or negative prices: 0 gives false and 0.01 gives true.
        /// </summary>
        public bool IsReferencePriceVisible => ReferencePrice != null && ReferencePrice > 0;

        private decimal? _price;
        public decimal? Price
        {
            get => _price;
            set
            {
                if (Equals(Price, value)) return;
                _price = value;
                RaisePropertyChanged(nameof(Price));
            }
        }

        private bool _isEnable;

        public bool IsEnable
        {
            get => _isEnable;
            set
            {
                if (_isEnable == value) return;
                _isEnable = value;
                RaisePropertyChanged(nameof(IsEnable));
            }
        }

        private bool _isLastOfGroup;
        public bool IsLastOfGroup
        {
            get => _isLastOfGroup;
            set
            {
                if (_isLastOfGroup == value) return;
                _isLastOfGroup = value;
                RaisePropertyChanged(nameof(IsLastOfGroup));
            }
        }
    }
}
