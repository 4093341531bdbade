/*
 * Xamarin.Forms page for NewPaymentViewModel, which MvvmCross shows wrapped in a navigation page.
 */
using MvvmCross.Forms.Presenters.Attributes;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
	public partial class NewPaymentPage : BaseContentPage<NewPaymentViewModel> 
	{
		public NewPaymentPage ()
		{
			// Builds the controls declared in the page's XAML.
			InitializeComponent ();
		}
	}
}
