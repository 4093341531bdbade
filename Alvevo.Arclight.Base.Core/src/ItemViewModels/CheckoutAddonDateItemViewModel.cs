/*
 * A checkout add-on field for picking a date. Value holds the chosen date as a "yyyyMMdd" string,
 * and that string is sent back in a WpCheckoutAddOn of type "text". Date holds the picked DateTime
 * that the date dialog opens on. SelectDateCommand sets Date and then Value from the dialog's
 * result, and ResetCommand clears both. GetObservable emits this item once Value has stopped
 * changing for 500 ms. Loading from an existing add-on sets only Value, so Date stays null until
 * the user picks a date.
 */
using System;
using System.Windows.Input;
using ReactiveUI;
using Xamarin.Forms;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using System.Linq;
using System.Reactive.Linq;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class CheckoutAddonDateItemViewModel : BaseCheckoutAddonItemViewModel
    {
        readonly IUserDialogs _dialog;

        private DateTime? _date;
        public DateTime? Date
        {
            get => _date;
            set
            {
                // Assigning the same date, including null to null, raises no notifications.
                if (Nullable.Equals(_date, value))
                {
                    return;
                }

                _date = value;
                // Bindings are told to re-read ResetCommand whenever the date changes.
                this.RaisePropertyChanged(nameof(ResetCommand));
                this.RaisePropertyChanged(nameof(Date));
            }
        }

        /// <summary>
        /// Recomputed from Value. The Value setter raises its change so the reset button follows
        /// every edit.
        /// </summary>
        public bool IsResetButtonVisible => !this.Value.IsNullOrEmpty();

        public CheckoutAddonDateItemViewModel(IUserDialogs userDialogs,
                                              string name,
                                              WpCheckoutAddOn checkoutAddOn,
                                              bool isRequired,
                                              bool isEditable = false) : base(name: name,
                                                                              isEditable: isEditable,
                                                                              isRequired: isRequired)
        {
            _dialog = userDialogs;

            if (checkoutAddOn != null)
            {
                this.Value = checkoutAddOn.Value;
            }

            // Type label carried into the converted WpCheckoutAddOn.
            this.OrderCheckoutAddOnType = "text";
        }

        string _value;
        public virtual string Value
        {
            get => _value;
            set
            {
                // Ordinal comparison skips identical strings. The derived properties
                // IsResetButtonVisible and HasValue are announced together with Value.
                if (string.Equals(_value, value, StringComparison.Ordinal))
                {
                    return;
                }

                _value = value;
                this.RaisePropertyChanged(nameof(IsResetButtonVisible));
                this.RaisePropertyChanged(nameof(HasValue));
                this.RaisePropertyChanged(nameof(Value));
            }
        }

        public override IObservable<BaseCheckoutAddonItemViewModel> GetObservable()
        {
            // Only Value changes pass the filter. Throttle restarts its 500 ms window on each
            // change, so changes at 0 ms and 300 ms produce a single emission at about 800 ms.
            // Disposing the subscription unhooks the PropertyChanged handler.
            return Observable.FromEventPattern<System.ComponentModel.PropertyChangedEventHandler, System.ComponentModel.PropertyChangedEventArgs>(ev => this.PropertyChanged += ev, ev => this.PropertyChanged -= ev)
                .Where(x => x.EventArgs.PropertyName == nameof(Value))
                .Select(x => this)
                .Throttle(TimeSpan.FromMilliseconds(500));
        }

        public override WpCheckoutAddOn ConvertToWpCheckoutAddon()
        {
            WpCheckoutAddOn checkoutAddOn = new WpCheckoutAddOn
            {
                Type = this.OrderCheckoutAddOnType,
                Value = this.Value
            };

            return checkoutAddOn;
        }

        public override bool HasValue => !string.IsNullOrEmpty(this.Value);

        /// <summary>
        /// Each read of the property creates a new Command.
        /// </summary>
        public ICommand SelectDateCommand => new Command(async () => await this.SelectDateAsync());
        async System.Threading.Tasks.Task SelectDateAsync()
        {
            // The dialog opens on the current Date with no minimum or maximum bound.
            var getDateResult = await _dialog.GetDateAsync(this.Date,
                                                           minDate: null,
                                                           maxDate: null);

            // A cancelled dialog leaves Date and Value untouched.
            if (!getDateResult.IsSuccessful)
            {
                return;
            }

            // The time of day is dropped, and SpecifyKind only relabels the kind as Local without
            // converting the value.
            var date = getDateResult.Value.Date;

            date = DateTime.SpecifyKind(date, DateTimeKind.Local);
            this.Date = date;
            // Formats as a four-digit year, two-digit month and two-digit day with no separators.
            this.Value = !this.Date.HasValue ? string.Empty : this.Date?.ToString("yyyyMMdd");
        }

        public ICommand ResetCommand => new Command(() =>
        {
            this.Date = null;
            // Date is null at this point, so Value always becomes empty and the reset button
            // hides.
            this.Value = !this.Date.HasValue ? string.Empty : this.Date?.ToString("yyyyMMdd");
        });
    }
}
