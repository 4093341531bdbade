using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class CartPage : BaseContentPage<CartViewModel>
    {
    }
}
