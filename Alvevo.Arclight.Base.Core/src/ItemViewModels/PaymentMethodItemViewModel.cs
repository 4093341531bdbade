using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    /// <summary>
    /// Item row for one payment method choice. CanConfirm and IsApprovalRequired are derived, so
    /// every setter that feeds them raises their change as well as its own.
    /// </summary>
    public class PaymentMethodItemViewModel : BaseItemViewModel
    {
        private readonly IUserDialogs _dialog;
        private decimal _amount;

        private string _description;
        private string _svgIconPath;
        private bool _isInstantSelection;
        private bool _isPriority;
        private bool _isInvoiceFinancingProvider;
        private DateTime? _valueDate;
        private DateTime? _minValueDate;
        private DateTime? _maxValueDate;
        private bool _isSelected;
        private bool _isEnabled;
        private decimal? _userCreditLimit;
        private bool _isCreditNotePaymentMethodOption;
        private string _name;
        private bool _canModifyAmount;
        private IPaymentMethod _paymentMethod;

        /// <summary>
        /// The dialog service is only used to let the user pick the value date.
        /// </summary>
        public PaymentMethodItemViewModel(IUserDialogs dialog)
        {
            _dialog = dialog;
        }

        /// <summary>
        /// Gets or sets the amount specified for this PaymentMethod.
        /// </summary>
        /// <value>The amount.</value>
        public decimal Amount
        {
            get => _amount;
            set
            {
                // Decimal equality is numeric, so 5.0 and 5.00 count as the same and a change of
                // scale alone raises nothing.
                if (decimal.Equals(_amount, value))
                {
                    return;
                }

                _amount = value;
                // CanConfirm reads Amount, so bound confirm controls would keep a stale state
                // without this. Example: enabled with Amount 0 gives false, Amount 0.01 gives
                // true, and any negative amount gives false.
                RaisePropertyChanged(nameof(CanConfirm));
                RaisePropertyChanged(nameof(Amount));
            }
        }

        /// <summary>
        /// Gets a Boolean value indicating if the Payment Method can confirm.
        /// </summary>
        /// <value><c>true</c> if this instance can confirm; otherwise, <c>false</c>.</value>
        public bool CanConfirm => Amount > 0 && IsEnabled;

        /// <summary>
        /// Gets or sets the payment method description.
        /// </summary>
        /// <value>The description.</value>
        public string Description
        {
            get => _description;
            set
            {
                if (string.Equals(_description, value, StringComparison.Ordinal))
                {
                    return;
                }

                _description = value;
                // HasDescription is derived from Description. Null, empty and whitespace-only text
                // all count as no description.
                RaisePropertyChanged(nameof(HasDescription));
                RaisePropertyChanged(nameof(Description));
            }
        }

        /// <summary>
        /// Gets or sets the payment method svg icon.
        /// </summary>
        /// <value>The svg icon path.</value>
        public string SvgIconPath
        {
            get => _svgIconPath;
            set
            {
                if (string.Equals(_svgIconPath, value, StringComparison.Ordinal))
                {
                    return;
                }

                _svgIconPath = value;
                RaisePropertyChanged(nameof(SvgIconPath));
            }
        }

        /// <summary>
        /// Gets a Boolean value indicating if this payment method has description.
        /// </summary>
        /// <value><c>true</c> if this instance has a description; otherwise, <c>false</c>.</value>
        public bool HasDescription => !string.IsNullOrWhiteSpace(Description);

        /// <summary>
        /// Gets or sets a value indicating if this payment method is an instant selection.
        /// </summary>
        /// <value><c>true</c> if this instance is instant selection; otherwise, <c>false</c>.</value>
        public bool IsInstantSelection
        {
            get => _isInstantSelection;
            set
            {
                if (_isInstantSelection == value)
                {
                    return;
                }

                _isInstantSelection = value;
                RaisePropertyChanged(nameof(IsInstantSelection));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if this is a priority payment method.
        /// </summary>
        /// <value><c>true</c> if this instance is payment method priority; otherwise, <c>false</c>.</value>
        public bool IsPriority
        {
            get => _isPriority;
            set
            {
                if (_isPriority == value)
                {
                    return;
                }

                _isPriority = value;
                RaisePropertyChanged(nameof(IsPriority));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if this payment method is an invoice financing provider.
        /// </summary>
        /// <value><c>true</c> if this instance is an invoice financing provider; otherwise, <c>false</c>.</value>
        public bool IsInvoiceFinancingProvider
        {
            get => _isInvoiceFinancingProvider;
            set
            {
                if (_isInvoiceFinancingProvider == value)
                {
                    return;
                }

                _isInvoiceFinancingProvider = value;
                RaisePropertyChanged(nameof(IsInvoiceFinancingProvider));
            }
        }

        /// <summary>
        /// Gets or sets value date the PaymentMethod.
        /// </summary>
        /// <value>The Value Date.</value>
        public DateTime? ValueDate
        {
            get => _valueDate;
            set
            {
                // Nullable equality treats two nulls as equal, so clearing an already empty date
                // raises nothing. DateTime equality compares ticks only, so a value that differs
                // only in Kind is ignored.
                if (ValueDate.Equals(value))
                {
                    return;
                }

                _valueDate = value;
                RaisePropertyChanged(nameof(ValueDate));
            }
        }

        /// <summary>
        /// Gets or sets Minimum value date the PaymentMethod.
        /// </summary>
        /// <value>The Value Date.</value>
        public DateTime? MinValueDate
        {
            get => _minValueDate;
            set
            {
                // Together with MaxValueDate, this is passed to the date dialog. Setting it does
                // not adjust an existing ValueDate.
                if (MinValueDate.Equals(value))
                {
                    return;
                }

                _minValueDate = value;
                RaisePropertyChanged(nameof(MinValueDate));
            }
        }

        /// <summary>
        /// Gets or sets Maximum value date the PaymentMethod.
        /// </summary>
        /// <value>The Value Date.</value>
        public DateTime? MaxValueDate
        {
            get => _maxValueDate;
            set
            {
                if (MaxValueDate.Equals(value))
                {
                    return;
                }

                _maxValueDate = value;
                RaisePropertyChanged(nameof(MaxValueDate));
            }
        }

        /// <summary>
        /// Gets or sets a Boolean value indicating if it is selected.
        /// </summary>
        /// <value>The <c>true</c> if is selected; otherwise, <c>false</c>.</value>
        public bool IsSelected
        {
            get => _isSelected;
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

        /// <summary>
        /// Get or sets a boolean value indicating if it is Enabled.
        /// </summary>
        /// <value><c>true</c> if is enabled; otherwise, <c>false</c>.</value>
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (_isEnabled == value)
                {
                    return;
                }

                _isEnabled = value;
                // CanConfirm also reads IsEnabled, so a disabled method can never confirm,
                // whatever its amount.
                RaisePropertyChanged(nameof(CanConfirm));
                RaisePropertyChanged(nameof(IsEnabled));
            }
        }

        /// <summary>
        /// Get or sets the user credit limit.
        /// </summary>
        /// <value>The user's credit limit.</value>
        public decimal? UserCreditLimit
        {
            get => _userCreditLimit;
            set
            {
                // A null limit and a limit of 0 are different values, so switching between them
                // raises a change.
                if (UserCreditLimit.Equals(value))
                {
                    return;
                }

                _userCreditLimit = value;
                RaisePropertyChanged(nameof(UserCreditLimit));
            }
        }

        /// <summary>
        /// Gets or sets a boolean value indicating if this view model should be shown as the optional payment method for credit note.
        /// </summary>
        public bool IsCreditNotePaymentMethodOption
        {
            get => _isCreditNotePaymentMethodOption;
            set
            {
                if (_isCreditNotePaymentMethodOption == value)
                {
                    return;
                }

                _isCreditNotePaymentMethodOption = value;
                RaisePropertyChanged(nameof(IsCreditNotePaymentMethodOption));
            }
        }

        /// <summary>
        /// Gets or sets the Name of the payment method.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get => _name;
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal))
                {
                    return;
                }

                _name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// Gets or sets a Boolean value indicating if the Payment Method can modify the amount.
        /// </summary>
        /// <value><c>true</c> if this instance can modify amount; otherwise, <c>false</c>.</value>
        public bool CanModifyAmount
        {
            get => _canModifyAmount;
            set
            {
                if (_canModifyAmount == value)
                {
                    return;
                }

                _canModifyAmount = value;
                RaisePropertyChanged(nameof(CanModifyAmount));
            }
        }

        public IPaymentMethod PaymentMethod
        {
            get => _paymentMethod;
            set
            {
                // This uses the implementation's Equals, which is reference equality unless
                // overridden. An equal replacement raises nothing.
                if (Equals(_paymentMethod, value))
                {
                    return;
                }

                _paymentMethod = value;
                // IsApprovalRequired is derived from PaymentMethod and must be refreshed whenever
                // it is replaced.
                RaisePropertyChanged(nameof(IsApprovalRequired));
                RaisePropertyChanged(nameof(PaymentMethod));
            }
        }

        /// <summary>
        /// Without a payment method, no approval is required.
        /// </summary>
        public bool IsApprovalRequired => PaymentMethod?.IsApprovalRequired() ?? false;

        /// <summary>
        /// The command awaits the dialog flow, so ValueDate is set only after the dialog returns a
        /// result.
        /// </summary>
        public ICommand SelectValueDateCommand => new Command(async () =>
        {
            await SelectValueDateAsync();
        });

        /// <summary>
        /// Passes the current, minimum and maximum value dates to the dialog. A cancelled or failed
        /// dialog leaves ValueDate unchanged. A successful one goes through the setter so bindings
        /// update.
        /// </summary>
        private async Task SelectValueDateAsync()
        {
            var result = await _dialog.GetDateAsync(ValueDate, MinValueDate, MaxValueDate);
            if (!result.IsSuccessful)
            {
                return;
            }

            ValueDate = result.Value;
        }
    }
}
