using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Views;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using Xamarin.Forms.PlatformConfiguration;
using XF = Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages {
    public partial class EpodDeliveryFlowPage : BaseContentPage<EpodDeliveryFlowViewModel> {
    }
}
