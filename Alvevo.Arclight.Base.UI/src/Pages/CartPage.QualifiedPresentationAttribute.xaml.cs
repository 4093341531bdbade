using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Pages;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvvmCross.Forms.Presenters.Attributes.MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class CartPage : BaseContentPage<CartViewModel>
    {
    }
}
