/*
 * Builds the compiled XAML layout of the price page, typed to PriceViewModel through its generic
 * base page.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Services;
using Syncfusion.XForms.Accordion;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PricePage : BaseContentPage<PriceViewModel>
    {
        public PricePage ()
		{
			// Loads the XAML and assigns named element fields, so nothing may use them before this
			// call.
			InitializeComponent ();
		}
	}
}
