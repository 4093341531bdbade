/*
 * Backs a checkout add-on field whose value is a customer id. The constructor seeds Value from the
 * add-on, then tries to resolve the customer in two ways: from the session's in-memory list of
 * customer checkout items, and from the order through the fetch service. Both lookups end in
 * UpdateSelectedCustomer, which sets SelectedCustomer and SelectedText. For editable items, the
 * select command opens a customer picker, stores the pick in the session list and writes its id
 * into Value. Value changes feed GetObservable, and ConvertToWpCheckoutAddon exports the
 * selection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using MvvmCross;
using MvvmCross.Navigation;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
	public class CheckoutAddonCustomerItemViewModel : CheckoutAddonTextItemViewModel
	{
		WpUser selectedCustomer;
		string selectedText;


		public CheckoutAddonCustomerItemViewModel(string name, Models.WordPress.WpCheckoutAddOn checkoutAddOn, bool isRequired, string cartName, Models.WordPress.WpOrder order, bool isVisible, bool isEditable = false)
			: base(name, checkoutAddOn, isRequired, isEditable)
		{
			// The services are resolved before the reads below, because those reads use Session
			// and FetchService.
			Navigation = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
			Dialog = Mvx.IoCProvider.Resolve<IUserDialogs>();
			Session = Mvx.IoCProvider.Resolve<ISessionService>();
			FetchService = Mvx.IoCProvider.Resolve<IFetchService>();

			Order = order;
			CartName = cartName;
			OrderCheckoutAddOnType = "customer";
			IsVisible = isVisible;

			// A null add-on means no customer is looked up and Value is not assigned here.
			if (checkoutAddOn != null)
			{
				Value = checkoutAddOn.Value;
				// Both lookups run in this order, so a customer found through the order replaces
				// one found in the session list.
				ReadFromRamBasedOnCartName();
				ReadFromApiBasedOnOrder();
			}
		}

		/// <summary>
		/// An add-on stored under this item's Key decides the id, even over the order's
		/// FulfillerId; for example, value "42" with FulfillerId 7 fetches user 42. With neither
		/// source present, this returns false.
		/// </summary>
		bool ReadFromApiBasedOnOrder()
		{
			try
			{
				if (Order == null) return false;
				int customerId;
				var customerCheckoutAddOns = Order.CheckoutAddOns ?? new Dictionary<string, Models.WordPress.WpCheckoutAddOn>();
				int customerIdAtOrderRoot = Order.FulfillerId ?? 0;
				var mustLookInSubMenu = customerCheckoutAddOns.ContainsKey(Key);
				if (mustLookInSubMenu)
				{
					var customerCheckoutAddOnModel = customerCheckoutAddOns[Key];
					// An unparsable value leaves customerId at 0, and that 0 is still passed to
					// the fetch.
					int.TryParse(customerCheckoutAddOnModel.Value, out customerId);
				}
				else if (customerIdAtOrderRoot > 0)
				{
					customerId = customerIdAtOrderRoot;
				}
				else
				{
					return false;
				}

				var supplier = Session.Supplier;
				// Blocks on the task's Result; a null task or a null user gives false.
				var foundCustomer = FetchService.GetUserAsync(supplier, customerId)?.Result;

				if (foundCustomer == null) return false;
				return UpdateSelectedCustomer(this, foundCustomer);
			}
			catch (Exception ex)
			{
				// Exceptions are printed and the method falls through to return false.
				PrintingService.PrintDebugInfo(ex);
			}

			return false;
		}

		/// <summary>
		/// For a non-editable item the company name also replaces Value, so Value then holds text
		/// rather than an id.
		/// </summary>
		static bool UpdateSelectedCustomer(CheckoutAddonCustomerItemViewModel updated, WpUser foundCustomer)
		{
			if (foundCustomer == null) return false;

			updated.SelectedCustomer = foundCustomer;
			var text = foundCustomer.CompanyName;
			updated.SelectedText = text;
			if (updated.IsEditable == false)
			{
				updated.Value = text;
			}

			return true;
		}

		/// <summary>
		/// Runs only when a cart name is set. It parses the current Value as an id (0 if
		/// unparsable) and looks for a session item with the same customer id, cart name and Key.
		/// </summary>
		bool ReadFromRamBasedOnCartName()
		{
			try
			{
				if (string.IsNullOrEmpty(CartName)) return false;

				int.TryParse(Value, out var customerId);

				var foundItem = Session.CustomerCheckoutItems.FirstOrDefault(i => i.Customer.Id == customerId && i.CartName == CartName && i.Key == Key);
				var foundCustomer = foundItem?.Customer;

				return UpdateSelectedCustomer(this, foundCustomer);
			}
			catch (Exception ex)
			{
				PrintingService.PrintDebugInfo(ex);
			}

			return false;
		}

		/// <summary>
		/// A new Command instance is created on every read of this property.
		/// </summary>
		public Command SelectCustomerCommand => new Command(async () => await SelectCustomersPageAsync());

		/// <summary>
		/// Because this goes through SelectedCustomerId, a hidden item counts as having a value
		/// whenever the session's current user has a positive id.
		/// </summary>
		public override bool HasValue => SelectedCustomerId > 0;

		public WpUser SelectedCustomer
		{
			get => selectedCustomer;
			private set
			{
				if (Equals(selectedCustomer, value)) return;
				selectedCustomer = value;
				RaisePropertyChanged(nameof(SelectedCustomerId));
				RaisePropertyChanged(nameof(HasValue));
				RaisePropertyChanged(nameof(SelectedCustomer));
			}
		}

		public string SelectedText
		{
			get => selectedText;
			set
			{
				if (string.Equals(selectedText, value, StringComparison.Ordinal))
				{
					return;
				}
				selectedText = value;
				RaisePropertyChanged(nameof(SelectedText));
			}
		}

		/// <summary>
		/// Visible items report the chosen customer's id, or 0 when none is chosen. Hidden items
		/// ignore the selection and report the session's current user id, or 0.
		/// </summary>
		public int SelectedCustomerId
		{
			get
			{
				var id = SelectedCustomer?.Id ?? 0;
				if (IsVisible) return id;


				id = Session.CurrentUser?.Id ?? 0;
				return id;
			}
		}

		IMvxNavigationService Navigation { get; }

		IUserDialogs Dialog { get; }

		public ISessionService Session { get; }

		public IFetchService FetchService { get; }

		public WpOrder Order { get; }

		public string CartName { get; }

		public bool IsVisible { get; }

		/// <summary>
		/// Emits this item once at subscription, then again on each PropertyChanged for Value.
		/// Subscribing attaches a handler, and disposing the subscription detaches it.
		/// </summary>
		public override IObservable<BaseCheckoutAddonItemViewModel> GetObservable()
		{
			return Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
				ev => PropertyChanged += ev,
				ev => PropertyChanged -= ev)
				.Where(x => x.EventArgs.PropertyName == nameof(Value))
				.Select(x => this)
				.StartWith(this);
		}

		async Task SelectCustomersPageAsync()
		{
			// Non-editable items ignore the command. A picker result that leaves
			// SelectedCustomerId at 0 or below stops here, leaving Value and the session list
			// unchanged.
			if (IsEditable == false) return;

			try
			{
				SelectedCustomer = await Navigation.GoToCustomersPageAsync(NorroVoEnum.CustomerCheckoutAddon, true, AppResource.SelectOutlet);
				if (SelectedCustomerId <= 0) return;

				// The session list is updated before Value is set, so subscribers reacting to
				// Value find it already current.
				SaveValueInRam();
				// This path only runs for editable items, so UpdateSelectedCustomer below keeps
				// this id in Value; ReadFromRamBasedOnCartName parses it back later.
				Value = SelectedCustomerId.ToString();

				UpdateSelectedCustomer(this, SelectedCustomer);
				await RaisePropertyChanged(() => SelectedText);
				await RaisePropertyChanged(() => Value);

				Dialog.AlertDebugInfo($"todo: debug: after selecting, user?.Id:[{SelectedCustomerId}], user?.GetFullName():[{SelectedCustomer?.GetFullName()}]");
			}
			catch (Exception ex)
			{
				PrintingService.PrintDebugInfo(ex);
			}
		}

		/// <summary>
		/// Keeps one entry per cart name and Key pair: a match gets the new customer, otherwise a
		/// new entry is added. The list is then assigned back to Session.
		/// </summary>
		void SaveValueInRam()
		{
			var items = Session.CustomerCheckoutItems;

			var matchingItem = items.FirstOrDefault(i => i.CartName == CartName && i.Key == Key);

			if (matchingItem == null)
			{
				matchingItem = new CustomerCheckoutAddonItem
				{
					CartName = CartName,
					Customer = SelectedCustomer,
					Key = Key
				};
				items.Add(matchingItem);
			}
			else
			{
				matchingItem.CartName = CartName;
				matchingItem.Customer = SelectedCustomer;
				matchingItem.Key = Key;
			}

			Session.CustomerCheckoutItems = items;
		}

		public override WpCheckoutAddOn ConvertToWpCheckoutAddon()
		{
			var addOn = base.ConvertToWpCheckoutAddon();
			addOn.SelectedText = SelectedText;
			// Uses SelectedCustomerId, so a hidden item exports the current user's id.
			addOn.SelectedValue = SelectedCustomerId.ToString();

			return addOn;
		}
	}
}
