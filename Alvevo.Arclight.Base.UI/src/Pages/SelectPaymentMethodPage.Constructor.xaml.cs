/*
 * Constructs the payment-method page, typed to its view model through the generic base page.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SelectPaymentMethodPage: BaseContentPage<SelectPaymentMethodViewModel>
	{
		public SelectPaymentMethodPage()
		{
			// Builds the controls declared in the page's XAML, which the attribute compiles at
			// build time.
			InitializeComponent();
		}
	}
}
