using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.ListView.XForms;
using Syncfusion.SfPullToRefresh.XForms;
using Alvevo.Arclight.Base.Core.Models.Alvevo.TripSummary;
using Alvevo.Arclight.Base.UI.Utility.Helpers;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TripSummaryPage : BaseContentPage<TripSummaryViewModel>
    {
    }
}
