/*
 * Registers two two-way bindable properties for a view that edits an inventory order line item,
 * one holding the line item's view model and one holding its parent, and builds the view's layout
 * when an instance is created.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Interfaces;
using System.Runtime.ExceptionServices;
using Alvevo.Arclight.Base.Core.Services;

using Xamarin.Essentials;
using Xamarin.Forms;
using ReactiveUI;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.UI.Interfaces;
using Syncfusion.SfCalendar.XForms;
using FFImageLoading.Svg.Forms;
using Alvevo.Arclight.Base.UI.Helpers;
using Xamarin.Forms.Xaml;
using Syncfusion.SfBadgeView.XForms.Internals;
using Alvevo.Arclight.Base.Core.Enums;

namespace Alvevo.Arclight.Base.UI.Views.Templates
{
	public partial class EditInventoryOrderLineItemView : ContentView
	{
		/// <summary>
		/// A static constructor runs once, before the type is first used, so both properties are
		/// registered before any instance binds to them.
		/// </summary>
		static EditInventoryOrderLineItemView()
		{
			// The TwoWay default sends values changed on the view back to the bound source, so
			// individual bindings need not set a mode.
			InventoryOrderLineItemViewModelProperty =
				 BindableProperty.Create(
					 "InventoryOrderLineItemViewModel",
					 typeof(InventoryOrderLineItemViewModel),
					 typeof(EditCartItemView),
					 defaultBindingMode: BindingMode.TwoWay);

			// Registered the same way, so a binding can supply the parent object alongside the
			// line item view model.
			IEditInventoryOrderLineItemViewModelParentProperty =
				 BindableProperty.Create(
					 "IEditInventoryOrderLineItemViewModelParent",
					 typeof(IEditInventoryOrderLineItemViewModelParent),
					 typeof(EditCartItemView),
					 defaultBindingMode: BindingMode.TwoWay);
		}

		/// <summary>
		/// Constructs an instance of this <see cref="EditInventoryOrderLineItemView" />.
		/// </summary>
		public EditInventoryOrderLineItemView()
		{
			// Loads the XAML-defined layout, and it must run before any named element of the view
			// is used.
			InitializeComponent();
		}
	}
}
