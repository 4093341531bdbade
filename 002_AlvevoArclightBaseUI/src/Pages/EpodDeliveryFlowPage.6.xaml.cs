using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EpodDeliveryFlowPage : BaseContentPage<EpodDeliveryFlowViewModel>
    {
    }
}
