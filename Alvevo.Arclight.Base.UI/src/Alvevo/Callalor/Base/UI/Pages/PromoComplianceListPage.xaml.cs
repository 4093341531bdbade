using Alvevo.Callalor.Base.Core.Models.WordPress.Tasks;
using Alvevo.Callalor.Base.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Callalor.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PromoComplianceListPage : BaseContentPage<PromoComplianceListViewModel>
    {
    }
}
