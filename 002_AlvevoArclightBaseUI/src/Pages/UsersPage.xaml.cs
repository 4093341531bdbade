using Xamarin.Forms;
using Xamarin.CommunityToolkit.Extensions;
using Syncfusion.ListView.XForms;
using Alvevo.Arclight.Base.Core.Icons;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Extensions;
using Alvevo.Arclight.Base.Core.Controls;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class UsersPage : BaseContentPage<UsersViewModel>
	{

		public UsersPage()
		{
			InitializeComponent();
		}
	}
}
