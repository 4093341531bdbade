/*
 * Backs one editable discount row of a line item: it copies fields from a LineItemDiscountModel
 * and decides whether the discount is a percentage ("percentage") or a per-unit amount ("unit"),
 * and whether each of the two type buttons is selected, idle or disabled. The model's
 * AllowUnitDiscount and AllowPercentageDiscount, together with IsEditable, IsReadOnly and
 * DiscountType, feed computed properties: the button statuses, the enable flags behind the two
 * select commands, and a separator color. Those computed values have no fields, so each setter
 * re-raises every property that depends on it. The two commands only switch DiscountType, whose
 * setter then refreshes the statuses.
 */
using System;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class LineItemDiscountItemViewModel : BaseItemViewModel
    {
        private int _id;
        private int _level;
        private bool _isFoc;
        private bool _canAdd;
        private bool _canDelete;
        private bool _isReadOnly;
        private string _discountTypeName;
        /// <summary>
        /// Starts as percentage, the same value GetDocumentType falls back to; the only other value
        /// compared anywhere is "unit".
        /// </summary>
        private string _discountType = "percentage";
        private decimal _discountValue;
        /// <summary>
        /// Starts editable, so a row made with the parameterless constructor lets either type be
        /// chosen until IsEditable is cleared.
        /// </summary>
        private bool _isEditable = true;
        private bool _toShowUnitPrice;
        private decimal _unitPrice;
        private string _currencySymbol;
        private bool _selectAbsoluteDiscountEnable = true;
        private bool _selectPercentageDiscountEnable = true;
        private LineItemDiscountModel _lineItemDiscount;

        /// <summary>
        /// Leaves LineItemDiscount null; the properties that read the model's allow flags need it
        /// set before they are evaluated.
        /// </summary>
        public LineItemDiscountItemViewModel()
        {
        }

        public LineItemDiscountItemViewModel(LineItemDiscountModel lineItemDiscount, string currencySymbol)
        {
            // The model must be non-null here, as its Id is read first.
            Id = lineItemDiscount.Id;
            // Assigned before GetDocumentType runs, because that method reads the allow flags
            // through this property.
            LineItemDiscount = lineItemDiscount;
            CurrencySymbol = currencySymbol;
            Level = lineItemDiscount.Level;
            DiscountTypeName = lineItemDiscount.Name;
            IsFoc = lineItemDiscount.IsFoc;
            IsEditable = lineItemDiscount.IsEditable;
            // Done last because it also sets both select-enable flags from the rule, so the
            // commands' CanExecute matches the model once construction ends.
            DiscountType = GetDocumentType(lineItemDiscount);
        }

        public int Id
        {
            get => _id;
            set
            {
                if (_id == value)
                {
                    return;
                }

                _id = value;
                RaisePropertyChanged(()=>Id);
            }
        }

        public int Level
        {
            get => _level;
            set
            {
                if (_level == value)
                {
                    return;
                }

                _level = value;
                RaisePropertyChanged(()=>Level);
            }
        }

        public bool IsFoc
        {
            get => _isFoc;
            set
            {
                if (_isFoc == value)
                {
                    return;
                }

                _isFoc = value;
                RaisePropertyChanged(()=>IsFoc);
            }
        }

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
                RaisePropertyChanged(()=>CanAdd);
            }
        }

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
                RaisePropertyChanged(()=>CanDelete);
            }
        }

        public bool IsReadOnly
        {
            get => _isReadOnly;
            set
            {
                if (_isReadOnly == value)
                {
                    return;
                }

                _isReadOnly = value;
                // Value editability and the separator color both depend on IsReadOnly, so they are
                // refreshed with it.
                RaisePropertyChanged(() => IsDiscountValueEditable);
                RaisePropertyChanged(()=>VerticalSeparatorColor);
                RaisePropertyChanged(()=>IsReadOnly);

            }
        }

        public bool IsDiscountValueEditable
        {
            // Both conditions must hold: a read-only row or a non-editable rule locks the value,
            // and only IsReadOnly false with IsEditable true gives true.
            get => !IsReadOnly && IsEditable;
        }
        

        public string DiscountTypeName
        {
            get => _discountTypeName;
            set
            {
                if (string.Equals(_discountTypeName, value,StringComparison.Ordinal))
                {
                    return;
                }

                _discountTypeName = value;
                RaisePropertyChanged(()=>DiscountTypeName);
            }
        }

        public string DiscountType
        {
            get => _discountType;
            set
            {
                if (string.Equals(_discountType, value,StringComparison.Ordinal))
                {
                    return;
                }

                _discountType = value;
                // Every property that compares against "unit" or reads the button statuses is
                // re-raised, because none of them stores its own value.
                RaisePropertyChanged(()=>IsAbsoluteDiscount);
                RaisePropertyChanged(()=>AbsoluteDiscountButtonStatus);
                RaisePropertyChanged(()=>PercentageDiscountButtonStatus);
                RaisePropertyChanged(()=>VerticalSeparatorColor);
                RaisePropertyChanged(()=>DiscountType);
            }
        }

        public decimal DiscountValue
        {
            get => _discountValue;
            set
            {
                if (decimal.Equals(_discountValue, value))
                {
                    return;
                }

                _discountValue = value;
                RaisePropertyChanged(()=>DiscountValue);
            }
        }

        /// <summary>
        /// Only the exact, case-sensitive string "unit" counts as absolute; any other value, null
        /// included, is treated as percentage.
        /// </summary>
        public bool IsAbsoluteDiscount
            => DiscountType == "unit";

        public bool IsUnitDiscountAllowed
            => LineItemDiscount.AllowUnitDiscount;

        public bool IsPercentageDiscountAllowed
            => LineItemDiscount.AllowPercentageDiscount;

        public bool IsAllDiscountSelectable
            => IsUnitDiscountAllowed && IsPercentageDiscountAllowed;
        
        public ButtonStatusType AbsoluteDiscountButtonStatus
        {
            get
            {
                // The selected type's button shows Enabled, while the other one is Idle when it
                // may still be picked and Disabled otherwise. Example: DiscountType "percentage",
                // IsEditable true and AllowUnitDiscount false give Disabled here, while
                // PercentageDiscountButtonStatus returns Enabled.
                if (IsAbsoluteDiscount)
                {
                    return ButtonStatusType.Enabled;
                }

                if (IsEditable)
                {
                    return !IsUnitDiscountAllowed ? ButtonStatusType.Disabled : ButtonStatusType.Idle;
                }

                return ButtonStatusType.Disabled;
            }
        }

        public ButtonStatusType PercentageDiscountButtonStatus
        {
            get
            {
                // Mirror of AbsoluteDiscountButtonStatus: while "unit" is selected this button is
                // Idle only if the row is editable and percentage discounts are allowed; otherwise
                // percentage is the selected type and shows Enabled.
                if (IsAbsoluteDiscount)
                {
                    if (IsEditable)
                    {
                        return !IsPercentageDiscountAllowed ? ButtonStatusType.Disabled : ButtonStatusType.Idle;
                    }

                    return ButtonStatusType.Disabled;
                }

                return ButtonStatusType.Enabled;
            }
        }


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
                // IsEditable feeds value editability, the separator color, both button statuses
                // and both select-enable flags, so all of them are re-raised; the command
                // properties are re-raised too, so bindings fetch new instances whose CanExecute
                // sees the new state.
                RaisePropertyChanged(() => IsDiscountValueEditable);
                RaisePropertyChanged(()=>VerticalSeparatorColor);
                RaisePropertyChanged(()=>AbsoluteDiscountButtonStatus);
                RaisePropertyChanged(()=>PercentageDiscountButtonStatus);
                RaisePropertyChanged(()=>IsSelectAbsoluteDiscountEnable);
                RaisePropertyChanged(()=>SelectAbsoluteDiscount);
                RaisePropertyChanged(()=>IsSelectPercentageDiscountEnable);
                RaisePropertyChanged(()=>SelectPercentageDiscount);
                RaisePropertyChanged(()=>IsEditable);
            }
        }

        public bool ToShowUnitPrice
        {
            get => _toShowUnitPrice;
            set
            {
                if (_toShowUnitPrice == value)
                {
                    return;
                }

                _toShowUnitPrice = value;
                RaisePropertyChanged(()=>ToShowUnitPrice);
            }
        }

        public decimal UnitPrice
        {
            get => _unitPrice;
            set
            {
                if (decimal.Equals(_unitPrice, value))
                {
                    return;
                }

                _unitPrice = value;
                RaisePropertyChanged(()=>UnitPrice);
            }
        }

        public string CurrencySymbol
        {
            get => _currencySymbol;
            set
            {
                if (string.Equals(_currencySymbol, value,StringComparison.Ordinal))
                {
                    return;
                }

                _currencySymbol = value;
                RaisePropertyChanged(()=>CurrencySymbol);
            }
        }

        public bool SelectAbsoluteDiscountEnable
        {
            get => _selectAbsoluteDiscountEnable;
            set
            {
                if (_selectAbsoluteDiscountEnable == value)
                {
                    return;
                }

                _selectAbsoluteDiscountEnable = value;
                // Re-raising the command property makes the binding take a freshly built Command,
                // which re-evaluates CanExecute against this flag.
                RaisePropertyChanged(() => IsSelectAbsoluteDiscountEnable);
                RaisePropertyChanged(() => SelectAbsoluteDiscount);
                RaisePropertyChanged(()=>SelectAbsoluteDiscountEnable);
            }
        }

        public bool SelectPercentageDiscountEnable
        {
            get => _selectPercentageDiscountEnable;
            set
            {
                if (_selectPercentageDiscountEnable == value)
                {
                    return;
                }

                _selectPercentageDiscountEnable = value;
                RaisePropertyChanged(() => IsSelectPercentageDiscountEnable);
                RaisePropertyChanged(() => SelectPercentageDiscount);
                RaisePropertyChanged(()=>SelectPercentageDiscountEnable);
            }
        }

        /// <summary>
        /// Needs both the rule-derived flag and IsEditable, so a non-editable row can switch to
        /// neither type.
        /// </summary>
        public bool IsSelectAbsoluteDiscountEnable
            => SelectAbsoluteDiscountEnable && IsEditable;

        public bool IsSelectPercentageDiscountEnable
            => SelectPercentageDiscountEnable && IsEditable;

        //It's not good to do this, but it's better than doing the same thing on 2 views (I'd need to declare the 2 colors cards in more than 1 xaml file)
        public Color VerticalSeparatorColor
        {
            get
            {
                // The darker LightGray is used only when the percentage button is Disabled and the
                // value cannot be edited; both colors are looked up in the application's resources
                // on every read.
                var color = PercentageDiscountButtonStatus == ButtonStatusType.Disabled && !IsDiscountValueEditable
                  ? (Color)Application.Current.Resources["LightGray"]
                  : (Color)Application.Current.Resources["VeryLightGray"];

                return color;
            }
        }

        public ICommand SelectAbsoluteDiscount
        {
            get
            {
                // A new Command is built on every read, with no stored instance; its action only
                // changes DiscountType, and the setter does the rest.
                return new Command(() =>
                {
                    DiscountType = "unit";
                }, () =>
                {
                    return IsSelectAbsoluteDiscountEnable;
                });
            }
        }

        public ICommand SelectPercentageDiscount
        {
            get
            {
                return new Command(() =>
                {
                    DiscountType = "percentage";
                }, () =>
                {
                    return IsSelectPercentageDiscountEnable;
                });
            }
        }

        public LineItemDiscountModel LineItemDiscount
        {
            get => _lineItemDiscount;
            set
            {
                if (Equals(_lineItemDiscount, value))
                {
                    return ;
                }

                _lineItemDiscount = value;
                // Every property derived from the model's allow flags is re-raised when the model
                // is replaced, since each reads the model on demand.
                RaisePropertyChanged(()=>IsUnitDiscountAllowed);
                RaisePropertyChanged(()=>IsAllDiscountSelectable);
                RaisePropertyChanged(()=>AbsoluteDiscountButtonStatus);
                RaisePropertyChanged(()=>IsPercentageDiscountAllowed);
                RaisePropertyChanged(()=>PercentageDiscountButtonStatus);
                RaisePropertyChanged(()=>VerticalSeparatorColor);
                RaisePropertyChanged(()=>LineItemDiscount);
            }
        }

        private string GetDocumentType(LineItemDiscountModel lineItemDiscount)
        {
            // With no model, both types stay selectable and percentage is chosen.
            if (lineItemDiscount == null)
            {
                //if there isn't a Line Discount Rule return percentage type by default
                SelectPercentageDiscountEnable = true;
                SelectAbsoluteDiscountEnable = true;
                return "percentage";
            }
            
            // isAbsoluteDiscountTypeAllowed is taken from IsPercentageDiscountAllowed and
            // isPercentageDiscountTypeAllowed from IsUnitDiscountAllowed, and the lines below use
            // them in that pairing.
            var isAbsoluteDiscountTypeAllowed = IsPercentageDiscountAllowed;
            var isPercentageDiscountTypeAllowed = IsUnitDiscountAllowed;

            //Enable or Disable discounts in the page, based on Rule
            SelectPercentageDiscountEnable = isAbsoluteDiscountTypeAllowed;
            SelectAbsoluteDiscountEnable = isPercentageDiscountTypeAllowed;
            
            // Worked cases: percentage allowed returns "percentage" whatever the unit flag is;
            // only unit allowed returns "unit"; neither allowed falls back to "percentage" with
            // both select flags false.
            if(isAbsoluteDiscountTypeAllowed)
                return "percentage";
            
            return isPercentageDiscountTypeAllowed ? "unit" : "percentage";
        }


    }
}
