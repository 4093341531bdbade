using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.SharedLibrary.UI.Common;
using System.Resources;
using Alvevo.SharedLibrary.Core.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Xamarin.Forms.Xaml.XamlFilePath("Views/PageSegments/OrdersPageSegmentView.xaml")]
    public partial class OrdersPageSegmentView : BaseSimpleContentView
    {
    }
}
