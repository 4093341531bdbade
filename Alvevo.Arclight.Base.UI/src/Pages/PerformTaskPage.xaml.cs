/*
 * Constructs the task page, a compiled-XAML page that its base class ties to a
 * PerformTaskViewModel.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Views.PageSegments;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PerformTaskPage : BaseSimpleContentPage<PerformTaskViewModel>
	{
		public PerformTaskPage()
		{
			// Builds the XAML-declared content.
			InitializeComponent();
		}
	}
}
