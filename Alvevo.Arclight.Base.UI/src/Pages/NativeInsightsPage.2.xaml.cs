using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class NativeInsightsPage : BaseContentPage<NativeInsightsViewModel>
    {
    }
}
