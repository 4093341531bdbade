using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.ViewModels;
using ReactiveUI;
using Alvevo.Arclight.Base.Core.Models;
using Syncfusion.ListView.XForms;
using MvvmCross.Forms.Presenters.Attributes;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class CatalogPage : BaseContentPage<CatalogViewModel>
    {

    }
}
