using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.DebugRainbows;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TripDocumentScanningPage : BaseContentPage<TripDocumentScanningViewModel>
    {
    }
}
