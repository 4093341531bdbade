/*
 * Xamarin.Forms code-behind for the users page, tied to UsersViewModel through its generic base
 * class.
 */
using Xamarin.Forms;
using Syncfusion.ListView.XForms;
using Alvevo.Arclight.Base.Core.Icons;
using Alvevo.Arclight.Base.Core.ViewModels;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class UsersPage : BaseContentPage<UsersViewModel>
	{

		public UsersPage()
		{
			// Loads the XAML markup; named elements stay null before this call.
			InitializeComponent();
		}
	}
}
