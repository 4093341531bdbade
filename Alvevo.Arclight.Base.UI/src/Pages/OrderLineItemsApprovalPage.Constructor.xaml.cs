/*
 * Builds the page's XAML controls, then ties the page title and search box to the view model so
 * typing and pressing return drive its search.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.SharedLibrary;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OrderLineItemsApprovalPage : BaseContentPage<OrderLineItemsApprovalViewModel>
	{
		public OrderLineItemsApprovalPage()
		{
			// Must run first, since it creates SearchEntry.
			InitializeComponent();

			this.Bind(() => ViewModel.Title, () => Title);

			// Two-way, so view model changes also show in the box.
			SearchEntry.SetBinding(Entry.TextProperty, nameof(OrderLineItemsApprovalViewModel.SearchText), BindingMode.TwoWay);
			SearchEntry.SetBinding(Entry.ReturnCommandProperty, nameof(OrderLineItemsApprovalViewModel.SearchCommand));
		}
	}
}
