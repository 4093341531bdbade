/*
 * Builds the page, which MvvmCross presents wrapped in a navigation page, with its XAML compiled
 * at build time.
 */
using Alvevo.Arclight.Base.Core.CustomArgument;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Services.Interface;
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;

namespace Alvevo.Arclight.Base.UI.Pages
{
	[MvxContentPagePresentation(WrapInNavigationPage = true)]
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SuppliersPage
	{
		public SuppliersPage ()
		{
			// Creates the controls declared in the page's XAML, so this must run before any code
			// touches them.
			InitializeComponent ();
		}
	}
}
