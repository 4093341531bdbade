using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Alvevo.Arclight.Base.Core;
using Alvevo.Arclight.Base.Core.ApiRequests;
using Alvevo.Arclight.Base.Core.Extensions;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Services;
using Alvevo.Shared.Responses;
using Xamarin.CommunityToolkit.Extensions;
using System.Reactive.Disposables;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlFilePath("Pages/ManufacturePage.xaml")]
    public partial class ManufacturePage : BaseContentPage<ManufactureViewModel>
    {
        
    }
}
