using Alvevo.Arclight.Base.Core.Utility;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Controls;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class UserRewardPage : BaseContentPage<UserRewardViewModel>
    {
    }
}
