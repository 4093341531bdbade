/*
 * Holds the display state for one group of wholesale line items: its image, selection flag,
 * attribute option and quantity total. Setters ignore unchanged values and also notify HasImage
 * and IsQuantityTotalVisible, which are computed from ImageUrl and QuantityTotal on each read.
 */
using System;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class WholesaleLineItemGroupItemViewModel : BaseItemViewModel
    {
        #region Fields

        private string _imageUrl;
        private bool _isSelected;
        private string _groupAttributeOption;
        private decimal _quantityTotal;

        #endregion Fields

        #region Properties

        /// <summary>
        /// An empty or whitespace-only URL counts as no image, so " " gives false.
        /// </summary>
        public bool HasImage => !string.IsNullOrWhiteSpace(ImageUrl);

        public string ImageUrl
        {
            get { return _imageUrl; }
            set
            {
                if (string.Equals(_imageUrl, value, StringComparison.Ordinal))
                {
                    return;
                }
                _imageUrl = value;
                RaisePropertyChanged(nameof(HasImage));
                RaisePropertyChanged(nameof(ImageUrl));
            }
        }

        /// <summary>
        /// The total shows only when it is positive, so zero or a negative value hides it.
        /// </summary>
        public bool IsQuantityTotalVisible => QuantityTotal > 0;

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value)
                {
                    return;
                }
                _isSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }

        public string GroupAttributeOption
        {
            get { return _groupAttributeOption; }
            set
            {
                if (string.Equals(_groupAttributeOption, value, StringComparison.Ordinal))
                {
                    return;
                }
                _groupAttributeOption = value;
                RaisePropertyChanged(nameof(GroupAttributeOption));
            }
        }

        public decimal QuantityTotal
        {
            get { return _quantityTotal; }
            set
            {
                // Decimal equality compares numeric value, so changing 1.0m to 1.00m raises no
                // notification.
                if (Equals(_quantityTotal, value))
                {
                    return;
                }
                _quantityTotal = value;
                RaisePropertyChanged(nameof(IsQuantityTotalVisible));
                RaisePropertyChanged(nameof(QuantityTotal));
            }
        }

        #endregion Properties
    }
}
