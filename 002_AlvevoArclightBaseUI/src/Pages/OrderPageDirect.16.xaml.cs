using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Helpers;
using MvvmCross;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderPageDirect : BaseContentPage<OrderViewModelDirect>
    {

    }
}
