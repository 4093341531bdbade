/*
 * Xamarin.Forms page for UserRewardViewModel, presented by MvvmCross inside a navigation page.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class UserRewardPage : BaseContentPage<UserRewardViewModel>
    {
        public UserRewardPage()
        {
            // Builds the controls declared in the page's XAML markup.
            InitializeComponent();
        }
    }
}
