/*
 * Code-behind for a Xamarin.Forms page whose XAML is compiled at build time, typed to
 * SelectFinancialProductViewModel.
 */
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
	using Alvevo.Arclight.Base.Core.ViewModels;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SelectFinancialProductPage : BaseContentPage<SelectFinancialProductViewModel>
	{
		public SelectFinancialProductPage()
		{
			// Builds the page's XAML-declared elements, which must exist before any code touches
			// them.
			InitializeComponent();
		}
	}
}
