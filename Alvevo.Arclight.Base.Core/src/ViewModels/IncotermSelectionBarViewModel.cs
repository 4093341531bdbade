/*
 * Drives a bar where the user picks an incoterm type plus a from and a to location, using services
 * resolved from the MvvmCross container. Type options come from the site's cloud settings when
 * incoterms are enabled, and starting values come from the session or else from the selected
 * customer's billing address defaults. Each pick goes through an action sheet and is written into
 * the Selected properties. The values are then pushed to the session and the trade agreement
 * service, and a reload message goes to the catalog or cart page named by CurrentPageType. The
 * enabled flag is checked in the constructor and both initializers, but not in the selection or
 * push methods.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using J2N.Collections.Generic.Extensions;
using MvvmCross;
using Xamarin.Forms;
using Task = System.Threading.Tasks.Task;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class IncotermSelectionBarViewModel : BaseItemViewModel
    {
        protected readonly IUserDialogs Dialog;
        protected readonly ISettingsService _settings;
        protected readonly ISessionService _session;
        protected readonly ITradeAgreementService _tradeAgreementService;
        private string _currentPageType;
        private string _selectedIncotermType;
        private string _selectedIncotermFrom;
        private string _selectedIncotermTo;
        /// <summary>
        /// The option lists start as empty instances, so the action sheet and the Add calls never
        /// see null; InitializeIncoterm adds into the type list in place.
        /// </summary>
        private IList<string> _incotermTypeList = new List<string>();
        private IList<string> _incotermFromList = new List<string>();
        private IList<string> _incotermToList = new List<string>();

        /// <summary>
        /// The container must have all four services registered before this is constructed; when
        /// incoterms are disabled, or Site or Incoterm is null, the type list is left empty.
        /// </summary>
        public IncotermSelectionBarViewModel()
        {
            Dialog = Mvx.IoCProvider.Resolve<IUserDialogs>();
            _settings = Mvx.IoCProvider.Resolve<ISettingsService>();
            _session = Mvx.IoCProvider.Resolve<ISessionService>();
            _tradeAgreementService = Mvx.IoCProvider.Resolve<ITradeAgreementService>();

            // Get list of incoterm types
            if (_settings.CloudSettings.Site?.Incoterm?.IsEnabled != true) return;
            InitializeIncoterm();
        }

        public string CurrentPageType
        {
            get => _currentPageType;
            // Ordinal comparison skips notification when the value is unchanged; the stored text
            // is later matched by substring against CatalogPage and CartPage.
            set
            {
                if (string.Equals(_currentPageType, value, StringComparison.Ordinal))
                {
                    return;
                }
                _currentPageType = value;
                RaisePropertyChanged(() => CurrentPageType);
            }
        }

        public string SelectedIncotermType
        {
            get => _selectedIncotermType;
            // DisplayIncotermType is computed from this field, so it is notified along with the
            // raw property; an equal value (ordinal) raises nothing. From and To below follow the
            // same pattern.
            set
            {
                if (string.Equals(_selectedIncotermType, value, StringComparison.Ordinal)) 
                {
                    return;
                }
                _selectedIncotermType = value;
                RaisePropertyChanged(() => DisplayIncotermType);
                RaisePropertyChanged(() => SelectedIncotermType);
            }
        }

        public string SelectedIncotermFrom
        {
            get => _selectedIncotermFrom;
            set
            {
                if (string.Equals(_selectedIncotermFrom, value, StringComparison.Ordinal))
                {
                    return;
                }
                _selectedIncotermFrom = value;
                RaisePropertyChanged(() => DisplayIncotermFrom);
                RaisePropertyChanged(() => SelectedIncotermFrom);
            }
        }

        public string SelectedIncotermTo
        {
            get => _selectedIncotermTo;
            set
            {
                if (string.Equals(_selectedIncotermTo, value, StringComparison.Ordinal))
                {
                    return;
                }
                _selectedIncotermTo = value;
                RaisePropertyChanged(() => DisplayIncotermTo);
                RaisePropertyChanged(() => SelectedIncotermTo);
            }
        }

        /// <summary>
        /// Falls back to the resource label when nothing is chosen, so null or "" (including after
        /// Clear) shows AppResource.IncotermType instead of a blank.
        /// </summary>
        public string DisplayIncotermType => !string.IsNullOrEmpty(SelectedIncotermType) ? SelectedIncotermType : AppResource.IncotermType;

        public string DisplayIncotermFrom => !string.IsNullOrEmpty(SelectedIncotermFrom) ? SelectedIncotermFrom : AppResource.From;

        public string DisplayIncotermTo => !string.IsNullOrEmpty(SelectedIncotermTo) ? SelectedIncotermTo : AppResource.To;

        public IList<string> IncotermTypeList
        {
            get => _incotermTypeList;
            // Equals(object, object) defers to the list's own Equals, which for List<T> is
            // reference identity, so assigning a new list with the same items still raises a
            // change.
            set
            {
                if (Equals(IncotermTypeList, value))
                {
                    return;
                }

                _incotermTypeList = value;
                RaisePropertyChanged(() => IncotermTypeList);
            }
        }

        public IList<string> IncotermFromList
        {
            get => _incotermFromList;
            set
            {
                if (Equals(IncotermFromList, value))
                {
                    return;
                }

                _incotermFromList = value;
                RaisePropertyChanged(() => IncotermFromList);
            }
        }

        public IList<string> IncotermToList
        {
            get => _incotermToList;
            set
            {
                if (Equals(IncotermToList, value))
                {
                    return;
                }

                _incotermToList = value;
                RaisePropertyChanged(() => IncotermToList);
            }
        }

        /// <summary>
        /// Each read of a command property builds a new Command; the lambda is async, so Execute
        /// returns before the sheet is answered.
        /// </summary>
        public ICommand SelectIncotermType => new Command(async () => 
            await SelectIncotermAsync(ItemViewModels.IncotermMode.Type));

        public ICommand SelectIncotermFrom => new Command(async () => 
            await SelectIncotermAsync(ItemViewModels.IncotermMode.From));

        public ICommand SelectIncotermTo => new Command(async () => 
            await SelectIncotermAsync(ItemViewModels.IncotermMode.To));

        /// <summary>
        /// Loads the starting selections; it does nothing when the session has no selected
        /// customer, so it has to run after a customer is chosen.
        /// </summary>
        public void InitializeDefaultIncoterm(string pageType = null)
        {
            // A null or empty pageType keeps the previous CurrentPageType rather than clearing it.
            if (!string.IsNullOrEmpty(pageType))
            {
                CurrentPageType = pageType;
            }

            if (_settings.CloudSettings.Site?.Incoterm?.IsEnabled != true) return;

            // Check if the selected customer object is null
            var selectedCustomer = _session.SelectedCustomer;

            if (selectedCustomer == null) return;

            // Check if session incoterm object is null
            var sessionIncoterm = _session?.IncotermSelection;

            // A stored session selection takes precedence over the customer's defaults for all
            // three fields at once. The ?? applies only to the billing address value, so session
            // values pass through even when null. Example: with no session selection and
            // DefaultIncotermFrom null, From becomes "".
            var selectedIncotermType = sessionIncoterm != null ? 
                sessionIncoterm.SelectedIncotermType : selectedCustomer.BillingAddress.DefaultIncotermType ?? string.Empty;
            
            var selectedIncotermFrom = sessionIncoterm != null ? 
                sessionIncoterm.SelectedIncotermFrom : selectedCustomer.BillingAddress.DefaultIncotermFrom ?? string.Empty;

            var selectedIncotermTo = sessionIncoterm != null ? 
                sessionIncoterm.SelectedIncotermTo : selectedCustomer.BillingAddress.DefaultIncotermTo ?? string.Empty;

            // The setters run before SetIncoterm, so the session and the trade agreement service
            // read the new values from this instance.
            SelectedIncotermType = selectedIncotermType;
            SelectedIncotermFrom = selectedIncotermFrom;
            SelectedIncotermTo = selectedIncotermTo;
            _session.SetIncoterm(this);
            _tradeAgreementService.UpsertTradeAgreementIncotermValidation(SelectedIncotermType, SelectedIncotermFrom, SelectedIncotermTo);
        }
        
        public void InitializeIncoterm()
        {
            // Appends to the current list in place without clearing it first, and adding raises no
            // IncotermTypeList change.
            if (_settings.CloudSettings.Site?.Incoterm?.IsEnabled != true) return;
            
            // A missing item list is treated as empty, so no names are added.
            foreach (var permission in _settings.CloudSettings.Site?.Incoterm?.IncotermType ?? new List<Models.WordPress.CloudSettings.WpIncotermItem>())
            {
                IncotermTypeList.Add(permission.Name);
            }
        }

        public async Task SelectIncotermAsync(ItemViewModels.IncotermMode incotermMode)
        {
            // A mode that matches no case leaves an empty option list and an empty sheet title.
            var itemsSource = Array.Empty<string>();
            var sourceName = string.Empty;

            switch (incotermMode)
            {
                case ItemViewModels.IncotermMode.Type:
                    itemsSource = IncotermTypeList.ToArray();
                    sourceName = AppResource.IncotermType;
                    break;

                case ItemViewModels.IncotermMode.From:
                    itemsSource = IncotermFromList.ToArray();
                    sourceName = AppResource.FromLocation;
                    break;

                case ItemViewModels.IncotermMode.To:
                    itemsSource = IncotermToList.ToArray();
                    sourceName = AppResource.ToLocation;
                    break;
            }

            // The sheet returns the tapped button's text: Cancel, the destructive Clear button, or
            // one of the options; default leaves the cancellation token unset.
            var selectedSource = await Dialog.ActionSheetAsync(sourceName, AppResource.Cancel, AppResource.Clear, default, itemsSource);
            
            // Matching is by substring, so any result containing the Cancel label ends here with
            // nothing changed.
            if (selectedSource.Contains(AppResource.Cancel))
                return;

            // Clear writes an empty string, which the Display properties turn back into their
            // placeholder labels.
            var reset = selectedSource.Contains(AppResource.Clear);

            // An empty result changes nothing and sends no update.
            if (!string.IsNullOrEmpty(selectedSource))
            {
                var resultSource = reset ? string.Empty : selectedSource;
                switch (incotermMode)
                {
                    case ItemViewModels.IncotermMode.Type:
                        SelectedIncotermType = resultSource;
                        break;
                    case ItemViewModels.IncotermMode.From:
                        SelectedIncotermFrom = resultSource;
                        break;
                    case ItemViewModels.IncotermMode.To:
                        SelectedIncotermTo = resultSource;
                        break;
                }

                // Waits 50 ms after the property change before pushing the values on.
                await Task.Delay(50);
                _session.SetIncoterm(this);
                _tradeAgreementService.UpsertTradeAgreementIncotermValidation(SelectedIncotermType, SelectedIncotermFrom, SelectedIncotermTo);

                // CatalogPage is tested first, so a page type containing both names only triggers
                // the catalog reload; any other page type gets no message.
                if (!string.IsNullOrEmpty(CurrentPageType))
                {
                    if (CurrentPageType.Contains("CatalogPage"))
                    {
                        MessagingCenter.Send<object>(this, "CatalogReload");
                    }
                    else if (CurrentPageType.Contains("CartPage"))
                    {
                        MessagingCenter.Send<object, bool>(this, "CartSelectedCustomerReload", true);
                    }
                }
            }
        }

        /// <summary>
        /// Pushes the current values to the session and the trade agreement service and sends the
        /// page reload message, like the tail of SelectIncotermAsync but without the delay; despite
        /// its name, it raises no PropertyChanged itself.
        /// </summary>
        public void RaiseIncotermPropertyChanged()
        {
            _session.SetIncoterm(this);
            _tradeAgreementService.UpsertTradeAgreementIncotermValidation(SelectedIncotermType, SelectedIncotermFrom, SelectedIncotermTo);

            if (!string.IsNullOrEmpty(CurrentPageType))
            {
                if (CurrentPageType.Contains("CatalogPage"))
                {
                    MessagingCenter.Send<object>(this, "CatalogReload");
                }
                else if (CurrentPageType.Contains("CartPage"))
                {
                    MessagingCenter.Send<object, bool>(this, "CartSelectedCustomerReload", true);
                }
            }
        }
    }
}
