using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.UI.Controls;
using Alvevo.Arclight.Base.UI.Models;
using ReactiveUI;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views
{
    [XamlFilePath("Views/WholesaleProductDetailsView.xaml")]
    public partial class WholesaleProductDetailsView : BaseContentView<WholesaleProductDetailsItemViewModel>
    {
    }
}
