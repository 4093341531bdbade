using MvvmCross;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.Core.Client;
using Alvevo.Arclight.Base.Core.Const;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Helpers;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Alvevo.Arclight.Base.UI.CustomComponents;
using Alvevo.Arclight.Base.UI.Effects;
using Alvevo.Arclight.Base.UI.OperationServices;
using Alvevo.Arclight.Base.Core.Utility;
using Alvevo.Arclight.Base.UI.Common;
using Xamarin.Essentials;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EpodDeliveryFlowPage : BaseContentPage<EpodDeliveryFlowViewModel>
    {
    }
}
