/*
 * Drop-down checkout add-on built on the text add-on: Value holds the label of the chosen option.
 * The constructor derives the option labels and falls back to the first label when the add-on
 * supplies no value. For labels ["Small", "Large"] and no add-on, Value becomes "Small". Unlike
 * the text add-on, its observable is not throttled and emits the current item right away on
 * subscription.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.SettingsPortal;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class CheckoutAddonSelectionItemViewModel : CheckoutAddonTextItemViewModel
    {
        private IList<WpSpOrderCheckoutAddonOption> _options;
        private IList<string> _visibleCheckoutAddonsOptions;

        public CheckoutAddonSelectionItemViewModel(string name, WpCheckoutAddOn checkoutAddOn, IList<WpSpOrderCheckoutAddonOption> options,
            bool isRequired, bool isEditable = false)
         : base(name, checkoutAddOn, isRequired, isEditable)
        {
            // Replaces the "text" tag set by the base constructor, so ConvertToWpCheckoutAddon
            // writes Type "select".
            OrderCheckoutAddOnType = "select";
            Options = options;

            // Labels are derived only here. Setting Options later leaves
            // VisibleCheckoutAddonOptions as it was.
            UpdateVisibleCheckoutAddonOptions(Options);

            if (checkoutAddOn != null)
            {
                Value = checkoutAddOn.Value;
            }

            // Null or empty options leave the label list null, so the null-conditional call makes
            // Value stay null.
            if (string.IsNullOrEmpty(Value))
            {
                Value = VisibleCheckoutAddonOptions?.FirstOrDefault();
            }
        }

        public IList<WpSpOrderCheckoutAddonOption> Options
        {
            get => _options;
            set
            {
                if (Equals(Options, value)) return;
                _options = value;
                RaisePropertyChanged(() => IsOptionEnabled);
                RaisePropertyChanged(() => Options);
            }
        }

        /// <summary>
        /// A choice is offered only with two or more options; a single option is fixed.
        /// </summary>
        public bool IsOptionEnabled => Options != null && Options.Count > 1 ;

        public IList<string> VisibleCheckoutAddonOptions
        {
            get => _visibleCheckoutAddonsOptions;
            set
            {
                if (Equals(VisibleCheckoutAddonOptions, value)) return;
                _visibleCheckoutAddonsOptions = value;
                RaisePropertyChanged(() => VisibleCheckoutAddonOptions);
            }
        }

        private void UpdateVisibleCheckoutAddonOptions(IList<WpSpOrderCheckoutAddonOption> options)
        {
            if (options != null && options.Any())
            {
                VisibleCheckoutAddonOptions = options.Select(x => x.Label).ToList();
            }
        }

        /// <summary>
        /// Emits the CheckoutAddonSelectionItemViewModel instance if Value changed...
        /// </summary>
        public override IObservable<BaseCheckoutAddonItemViewModel> GetObservable()
        {
            // No throttle, so each Value change is emitted at once.
            var observable = Observable
                .FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                    ev => PropertyChanged += ev,
                    ev => PropertyChanged -= ev)
                .Where(x => x.EventArgs.PropertyName == nameof(Value))
                .Select(x => this);

            return observable.StartWith(this);
        }
    }
}
