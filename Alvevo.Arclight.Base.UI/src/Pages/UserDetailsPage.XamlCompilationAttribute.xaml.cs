using Alvevo.Arclight.Base.UI.Base;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.ViewModels;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserDetailsPage : BaseContentPage<UserDetailsViewModel>
    {
        
    }
}
