using Alvevo.Arclight.Base.Core.ViewModels;
using ZXing;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core;
using Syncfusion.Licensing;
using Alvevo.Arclight.Base.UI.Services;
using Alvevo.Arclight.Base.Core.ItemViewModels;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class SelectCompositeComponentsPage : BaseContentPage<SelectCompositeComponentsViewModel>
    {
    }
}
