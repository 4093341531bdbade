using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Services;
using Humanizer;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Common;
using ZXing.Net.Mobile.Forms;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    public partial class HomePageSegmentView : BaseSimpleContentView
    {
    }
}
