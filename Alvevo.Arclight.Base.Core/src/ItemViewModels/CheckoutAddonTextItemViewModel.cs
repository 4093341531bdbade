/*
 * Free-text checkout add-on whose Value is read from and written back to WpCheckoutAddOn.Value.
 * Its observable emits the item only after edits to Value pause for 500 ms, so typing does not
 * report every keystroke.
 */
using System;
using System.ComponentModel;
using System.Reactive.Linq;
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class CheckoutAddonTextItemViewModel : BaseCheckoutAddonItemViewModel
    {
        private string _value;

        public CheckoutAddonTextItemViewModel(string name, WpCheckoutAddOn checkoutAddOn, bool isRequired, bool isEditable = false)
            : base(name, isEditable, isRequired)
        {
            if (checkoutAddOn != null)
            {
                Value = checkoutAddOn.Value;
            }

            OrderCheckoutAddOnType = "text";
        }

        public virtual string Value
        {
            get => _value;
            set
            {
                // Ordinal comparison: a change in case alone still counts as a new value.
                if (string.Equals(_value, value, StringComparison.Ordinal)) return;
                _value = value;
                RaisePropertyChanged(() => HasValue);
                RaisePropertyChanged(() => Value);
            }
        }

        /// <summary>
        /// Throttle emits only once 500 ms pass without a new Value change: three edits 100 ms
        /// apart produce a single emission 500 ms after the last one.
        /// </summary>
        public override IObservable<BaseCheckoutAddonItemViewModel> GetObservable() => Observable
            .FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                ev => PropertyChanged += ev,
                ev => PropertyChanged -= ev)
            .Where(x => x.EventArgs.PropertyName == nameof(Value))
            .Select(x => this)
            .Throttle(TimeSpan.FromMilliseconds(500));

        /// <summary>
        /// Uses OrderCheckoutAddOnType rather than a fixed "text", so subclasses export their own
        /// type tag.
        /// </summary>
        public override WpCheckoutAddOn ConvertToWpCheckoutAddon() => new WpCheckoutAddOn
        {
            Type = OrderCheckoutAddOnType,
            Value = Value,
        };

        public override bool HasValue => !string.IsNullOrEmpty(Value);
    }
}
