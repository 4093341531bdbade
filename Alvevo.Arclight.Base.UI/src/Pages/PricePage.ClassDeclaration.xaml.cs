using Alvevo.Arclight.Base.Core.ItemViewModels;
using Xamarin.Forms;
using base_ViewModels = Alvevo.Arclight.Base.Core.ViewModels;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class PricePage : BaseContentPage<base_ViewModels.PriceViewModel>
    {
    }
}
