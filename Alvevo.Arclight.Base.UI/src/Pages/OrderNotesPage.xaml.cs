/*
 * Declares a page typed to OrderNotesViewModel, which MvvmCross shows wrapped in a navigation
 * page.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages {
    
    
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
	public partial class OrderNotesPage : BaseContentPage<OrderNotesViewModel> {
		public OrderNotesPage() {
			// Loads the controls declared in this page's XAML.
			this.InitializeComponent();
		}
	}
}
