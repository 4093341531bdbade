/*
 * A cart line used when ordering is prompted by a stock count. It extends the regular cart item
 * with the counted quantity, the attribute option chosen at the count, and whether a count
 * quantity was filled in. These values are copied from the StockCountCartItem passed to the
 * constructor. Quantity is overridden with its own backing field and clamped at zero. Selecting
 * the line does nothing. The observable that reports edits also includes StockCountQuantity, so
 * subscribers react to changes of the counted quantity as well as the usual line fields.
 */
using System;
using System.Reactive.Linq;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class OrderPromptingCartItemViewModel : CartItemViewModel, ILineItemViewModel
    {
        public OrderPromptingCartItemViewModel(
            CartViewModel parent,
            WpUser selectedUser,
            WpPointConfiguration pointConfiguration,
            WpProduct product,
            CartLineItem cartItem,
            string currencySymbol,
            bool canEditPrice,
            int branchId,
            string cartName,
            IProductIntegrityService productIntegrity,
            ICartService cart,
            ILineItemPriceExecutor lineItemPriceExecutor,
            ISettingsService settings,
            IRewardService reward,
            ITaxService tax,
            ILineItemDiscountService lineItemDiscountService,
            WpUser loginUser,
            bool isDirectB2C) : base(
            parent,
            selectedUser,
            pointConfiguration,
            product,
            cartItem,
            currencySymbol,
            canEditPrice,
            branchId,
            cartName,
            productIntegrity,
            cart,
            lineItemPriceExecutor, settings,
            reward,
            tax,
            lineItemDiscountService,
            loginUser,
            isDirectB2C)
        {
            // cartItem must be a StockCountCartItem; the as-cast yields null for any other type,
            // and the next line then throws a NullReferenceException.
            var orderPromptingCartItem = cartItem as StockCountCartItem;
            StockCountQuantity = orderPromptingCartItem.StockCountQuantity;
            StockCountSelectedAttributeOption = orderPromptingCartItem.StockCountSelectedAttributeOption;
            IsStockCountQuantityPopulated = orderPromptingCartItem.IsStockCountQuantityPopulated;
        }

        /// <summary>
        /// Cart quantity.
        /// </summary>
        private decimal _quantity;

        /// <summary>
        /// Gets or sets cart quantity.
        /// </summary>
        /// <value>
        /// Cart quantity.
        /// </value>
        public override decimal Quantity
        {
            get => _quantity;
            set
            {
                // The check compares the raw incoming value before clamping. For example, with a
                // current value of 0, setting -5 passes the check, stores 0 again and still raises
                // notifications.
                if (decimal.Equals(_quantity, value))
                    return;

                // Negative input is stored as zero, so the quantity never goes below zero; 3.5 is
                // stored as is and -2 becomes 0.
                _quantity = value >= 0 ? value : decimal.Zero;
                RaisePropertyChanged(() => Quantity);
                RaisePropertyChanged(() => Quantity);
                // Total is raised alongside Quantity so that bindings to the line total re-read it
                // after a quantity change.
                RaisePropertyChanged(() => Total);
            }
        }

        private decimal _stockCountQuantity;
        public decimal StockCountQuantity
        {
            get => _stockCountQuantity;
            set
            {
                if (decimal.Equals(_stockCountQuantity, value))
                    return;

                // Clamped the same way as Quantity: negative counts are stored as zero.
                _stockCountQuantity = value >= 0 ? value : decimal.Zero;
                RaisePropertyChanged(() => StockCountQuantity);
                RaisePropertyChanged(() => StockCountQuantity);
            }
        }

        private string _stockCountSelectedAttributeOption;
        public string StockCountSelectedAttributeOption
        {
            get => _stockCountSelectedAttributeOption;
            set
            {
                if (string.Equals(_stockCountSelectedAttributeOption, value))
                    return;

                _stockCountSelectedAttributeOption = value;
                RaisePropertyChanged(() => StockCountSelectedAttributeOption);
            }
        }

        private bool _isStockCountQuantityPopulated;
        public bool IsStockCountQuantityPopulated
        {
            get => _isStockCountQuantityPopulated;
            set
            {
                if (_isStockCountQuantityPopulated == value)
                    return;

                _isStockCountQuantityPopulated = value;
                RaisePropertyChanged(() => IsStockCountQuantityPopulated);
            }
        }

        /// <summary>
        /// Each read returns a new Command with an empty action, so selecting this line has no
        /// effect.
        /// </summary>
        public override ICommand SelectItemCommand => new Command(() => { });

        /// <summary>
        /// Wraps PropertyChanged in an Rx observable. Subscribing attaches a handler and disposing
        /// the subscription detaches it. Only changes to the listed properties pass through;
        /// StockCountSelectedAttributeOption and IsStockCountQuantityPopulated are not listed, so
        /// changes to them emit nothing.
        /// </summary>
        public override IObservable<System.Reactive.EventPattern<System.ComponentModel.PropertyChangedEventArgs>> GetObservable()
        {
            return Observable.FromEventPattern<System.ComponentModel.PropertyChangedEventHandler, System.ComponentModel.PropertyChangedEventArgs>(
                h => PropertyChanged += h,
                h => PropertyChanged -= h
            ).Where(x =>
                x.EventArgs.PropertyName == nameof(ProductRegularPrice) ||
                x.EventArgs.PropertyName == nameof(ProductUnitPrice) ||
                x.EventArgs.PropertyName == nameof(Quantity) ||
                x.EventArgs.PropertyName == nameof(Remark) ||
                x.EventArgs.PropertyName == nameof(BatchNumber) ||
                x.EventArgs.PropertyName == nameof(StockCountQuantity)
            );
        }
    }
}
