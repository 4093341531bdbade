/*
 * Connects the product selection page to its view model when the page activates, and builds list
 * item templates for categories and sales-return cart items. Activation starts the base
 * activation, hands the view model's cart-amount edit command to the retail cart item editor, and
 * returns the base task unchanged.
 */
using Alvevo.Arclight.Base.Core.ViewModels.Catalogs;
using Alvevo.Arclight.Base.UI.Pages.Catalogs.Templates.ListTemplates;
using Alvevo.Arclight.Base.UI.Views.Templates;
using Essential.Interfaces;
using MvvmCross.Forms.Presenters.Attributes;
using Syncfusion.ListView.XForms;
using System.Diagnostics;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages.Catalogs
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class ProductSelectionCatalogPage : BaseContentPage<ProductSelectionCatalogViewModel>
    {
		protected override Task WhenActivated()
		{
			// The base task is kept and returned rather than awaited, so the command assignment
			// below runs without waiting for base activation to finish.
			var baseActivation = base.WhenActivated();

			Debug.WriteLine($"=== {nameof(ProductSelectionCatalogPage)}.{nameof(WhenActivated)} CALLED ===");
			Debug.WriteLine($"  <- {BindingContext.GetType().FullName}");
			// Only logs whether the command exists; the assignment below happens even when it is
			// null.
			Debug.WriteLine($"    <- {nameof(ViewModel.EditCartItemAmountCommand)} != null -> {ViewModel.EditCartItemAmountCommand != null}");
			EditRetailCartItemView.ConfirmCommand = ViewModel.EditCartItemAmountCommand;


			return baseActivation;
		}

		private static DataTemplate CreateCategoryDataTemplate()
		{
			// The factory runs once for each item view the list creates, so no template instance
			// is shared between items.
			return new DataTemplate(() => new CategoryListItemTemplate());
		}

		private static DataTemplate CreateEditSalesReturnCartItemDataTemplate()
		{
			return new DataTemplate(() =>
			{
				var view = new EditSalesReturnCartItemView();
				// These paths are resolved against each view's binding context at runtime, and a
				// misspelled path fails silently instead of throwing.
				view.SetBinding(EditSalesReturnCartItemView.EditSalesReturnCartItemViewModelProperty, "SelectedSalesReturnCartLineItem");
				view.SetBinding(EditSalesReturnCartItemView.ToggleEditSalesReturnMainViewBottomPopupCommandProperty, "ToggleEditSalesReturnMainViewBottomPopupCommand");
				view.SetBinding(EditSalesReturnCartItemView.ConfirmCommandProperty, "ConfirmCommand");
				return view;
			});
		}
	}
}
