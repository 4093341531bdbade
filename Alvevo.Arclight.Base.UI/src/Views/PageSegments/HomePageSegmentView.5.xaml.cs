using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    public partial class HomePageSegmentView : BaseSimpleContentView
    {
    }
}
