using Alvevo.Arclight.Base.Core.Constants.IoC;
using Alvevo.Arclight.Base.Core.Helpers;
using Alvevo.Arclight.Base.Core.Interfaces.Nav;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.SharedService.Interfaces;
using Alvevo.Arclight.Base.UI.Views;
using Alvevo.SharedLibrary.Enums;
using Alvevo.SharedLibrary.Types;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using Xamarin.Forms.PlatformConfiguration;
using XF = Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EpodDeliveryFlowPage : BaseContentPage<EpodDeliveryFlowViewModel> {
    }
}
