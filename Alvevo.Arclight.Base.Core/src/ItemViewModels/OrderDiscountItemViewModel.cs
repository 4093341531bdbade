/*
 * Backs one editable discount row in a cart. Its name, level, type, value, currency symbol and
 * totals are notifying properties, and two commands forward add and delete requests to the owning
 * CartViewModel. DiscountType drives the absolute/percentage choice: IsAbsoluteDiscount and both
 * button statuses are derived from it and from IsEditable, and the select commands change it only
 * while IsEditable is true. Setters skip equal values and announce dependent members before their
 * own, so bound buttons restyle when DiscountType, IsEditable or ParentViewModel change.
 */
using System;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class OrderDiscountItemViewModel : BaseItemViewModel
    {
        public OrderDiscountItemViewModel()
        {
        }

        private bool _canAdd;
        public bool CanAdd
        {
            get => _canAdd;
            set
            {
                if (_canAdd == value)
                {
                    return;
                }

                _canAdd = value;
                RaisePropertyChanged(() => CanAdd);
            }
        }

        private bool _canDelete;
        public bool CanDelete
        {
            get => _canDelete;
            set
            {
                if (_canDelete == value)
                {
                    return;
                }

                _canDelete = value;
                RaisePropertyChanged(() => CanDelete);
            }
        }

        private string _currencySymbol;
        public string CurrencySymbol
        {
            get => _currencySymbol;
            set
            {
                if (string.Equals(_currencySymbol, value, StringComparison.Ordinal))
                {
                    return;
                }

                _currencySymbol = value;
                RaisePropertyChanged(() => CurrencySymbol);
            }
        }

        private int _discountLevel;
        public int DiscountLevel
        {
            get => _discountLevel;
            set
            {
                if (_discountLevel == value)
                {
                    return;
                }

                _discountLevel = value;
                RaisePropertyChanged(() => DiscountLevel);
            }
        }

        private string _discountName;
        public string DiscountName
        {
            get => _discountName;
            set
            {
                if (string.Equals(_discountName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _discountName = value;
                RaisePropertyChanged(() => DiscountName);
            }
        }

        private string _discountType;
        public string DiscountType
        {
            get => _discountType;
            set
            {
                if (string.Equals(_discountType, value, StringComparison.Ordinal))
                {
                    return;
                }

                _discountType = value;
                // IsAbsoluteDiscount and both button statuses read DiscountType, so each is
                // announced whenever it changes.
                RaisePropertyChanged(() => IsAbsoluteDiscount);
                RaisePropertyChanged(() => AbsoluteDiscountButtonStatus);
                RaisePropertyChanged(() => PercentageDiscountButtonStatus);
                RaisePropertyChanged(() => DiscountType);
            }
        }

        private decimal _discountValue;
        public decimal DiscountValue
        {
            get => _discountValue;
            set
            {
                // decimal equality compares numeric value, so 1.0m and 1.00m are equal. A change
                // only in trailing zeros raises no notification and leaves the stored value's
                // scale as it was.
                if (decimal.Equals(_discountValue, value))
                {
                    return;
                }
                _discountValue = value;
                RaisePropertyChanged(() => DiscountValue);
            }
        }

        /// <summary>
        /// Only the exact, case-sensitive string "total" counts as absolute. The button statuses
        /// treat "percentage", null or any other value as a percentage discount.
        /// </summary>
        public bool IsAbsoluteDiscount => DiscountType == "total";

        private CartViewModel _parentViewModel;
        public CartViewModel ParentViewModel
        {
            get => _parentViewModel;
            set
            {
                if (object.Equals(_parentViewModel, value))
                {
                    return;
                }

                _parentViewModel = value;
                // Each read of AddCommand or DeleteCommand builds a new Command that calls the
                // current parent. Announcing them lets bindings refresh after the parent changes.
                RaisePropertyChanged(() => AddCommand);
                RaisePropertyChanged(() => DeleteCommand);
                RaisePropertyChanged(() => ParentViewModel);
            }
        }

        private bool _toShowTotal;
        public bool ToShowTotal
        {
            get => _toShowTotal;
            set
            {
                if (_toShowTotal == value)
                {
                    return;
                }

                _toShowTotal = value;
                RaisePropertyChanged(() => ToShowTotal);
            }
        }

        private decimal _taxInclusiveTotal;
        public decimal TaxInclusiveTotal
        {
            get => _taxInclusiveTotal;
            set
            {
                if (decimal.Equals(_taxInclusiveTotal, value))
                {
                    return;
                }

                _taxInclusiveTotal = value;
                RaisePropertyChanged(() => TaxInclusiveTotal);
            }
        }

        private CouponItemViewModel _couponItem;
        public CouponItemViewModel CouponItem
        {
            get => _couponItem;
            set
            {
                if (object.Equals(_couponItem, value))
                {
                    return;
                }

                _couponItem = value;
                RaisePropertyChanged(() => CouponItem);
            }
        }

        private bool _isFromCoupon;
        public bool IsFromCoupon
        {
            get => _isFromCoupon;
            set
            {
                if (_isFromCoupon == value)
                {
                    return;
                }

                _isFromCoupon = value;
                RaisePropertyChanged(() => IsFromCoupon);
            }
        }

        /// <summary>
        /// Starts true, so a new row allows switching the discount type until IsEditable is
        /// cleared.
        /// </summary>
        private bool _isEditable = true;
        public bool IsEditable
        {
            get => _isEditable;
            set
            {
                if (_isEditable == value)
                {
                    return;
                }

                _isEditable = value;
                // Both statuses and both select commands depend on IsEditable, so they are
                // announced before IsEditable itself.
                RaisePropertyChanged(() => AbsoluteDiscountButtonStatus);
                RaisePropertyChanged(() => PercentageDiscountButtonStatus);

                RaisePropertyChanged(() => SelectAbsoluteDiscount);
                RaisePropertyChanged(() => SelectPercentageDiscount);

                RaisePropertyChanged(() => IsEditable);
            }
        }

        /// <summary>
        /// The absolute button is Enabled whenever the type is "total", even when IsEditable is
        /// false. Otherwise it is Idle if the row is editable and Disabled if not, so DiscountType
        /// "percentage" with IsEditable false gives Disabled.
        /// </summary>
        public ButtonStatusType AbsoluteDiscountButtonStatus
        {
            get
            {
                if (IsAbsoluteDiscount)
                {
                    return ButtonStatusType.Enabled;
                }

                if (IsEditable)
                {
                    return ButtonStatusType.Idle;
                }

                return ButtonStatusType.Disabled;
            }
        }

        /// <summary>
        /// Mirrors the absolute status. With DiscountType "total", the percentage button is Idle
        /// when editable and Disabled when not; for any other type, including null, it is Enabled
        /// regardless of IsEditable.
        /// </summary>
        public ButtonStatusType PercentageDiscountButtonStatus
        {
            get
            {
                if (IsAbsoluteDiscount)
                {
                    if (IsEditable)
                    {
                        return ButtonStatusType.Idle;
                    }

                    return ButtonStatusType.Disabled;
                }

                return ButtonStatusType.Enabled;
            }
        }

        /// <summary>
        /// Executing either command requires ParentViewModel to be set. The row passes itself so
        /// the cart can add or remove this exact instance.
        /// </summary>
        public ICommand AddCommand => new Command(() => { this.ParentViewModel.AddDiscountItem(this); });

        public ICommand DeleteCommand => new Command(() => { this.ParentViewModel.DeleteDiscountItem(this); });

        public ICommand SelectAbsoluteDiscount => new Command(() => { SelectAbsoluteDiscountFunction(); });
        public ICommand SelectPercentageDiscount => new Command(() => { SelectPercentageDiscountFunction(); });

        /// <summary>
        /// A non-editable row ignores the request. Otherwise, setting DiscountType raises its
        /// notifications, which flip the buttons from percentage Enabled and absolute Idle to
        /// absolute Enabled and percentage Idle.
        /// </summary>
        private void SelectAbsoluteDiscountFunction()
        {
            if (!IsEditable)
            {
                return;
            }
            else
            {
                this.DiscountType = "total";
            }
        }

        /// <summary>
        /// Uses the same guard as the absolute selector. For the derived members, "percentage" is
        /// simply any value other than "total", so selecting it makes the percentage button
        /// Enabled.
        /// </summary>
        private void SelectPercentageDiscountFunction()
        {
            if (!IsEditable)
            {
                return;
            }
            else
            {
                this.DiscountType = "percentage";
            }
        }
    }
}
