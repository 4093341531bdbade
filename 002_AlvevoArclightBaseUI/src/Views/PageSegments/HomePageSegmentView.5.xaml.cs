using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePageSegmentView : BaseSimpleContentView
    {
    }
}
