using Alvevo.Arclight.Base.Core.Constants;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Base_Classes;
using Alvevo.SharedLibrary.Helpers;
using MvvmCross.Forms.Presenters.Attributes;
using Syncfusion.SfListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class SuppliersPage : BaseContentPage<SuppliersViewModel>
    {
    }
}
