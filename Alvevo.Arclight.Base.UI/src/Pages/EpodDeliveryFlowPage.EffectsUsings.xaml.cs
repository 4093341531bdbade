using MvvmCross;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Effects;
using Alvevo.Arclight.Base.UI.Common;
using Xamarin.Essentials;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class EpodDeliveryFlowPage : BaseContentPage<EpodDeliveryFlowViewModel>
    {
    }
}
