using Alvevo.Callalor.Base.Core.ViewModels;
using Xamarin.Forms.Xaml;

namespace Alvevo.Callalor.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlanogramListPage : BaseContentPage<PlanogramListViewModel>
    {

    }
}
