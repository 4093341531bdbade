using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.UI.Components;
using Alvevo.Arclight.Base.UI.Components.Cells;
using Alvevo.SharedLibrary.Reports.Enums;
using Alvevo.SharedLibrary.UI;
using Alvevo.SharedLibrary.Interfaces;
using Alvevo.SharedLibrary.Extensions;
using Xamarin.Forms;
using base_ViewModels = Alvevo.Arclight.Base.Core.ViewModels;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class PricePage : BaseContentPage<base_ViewModels.PriceViewModel>
    {
    }
}
