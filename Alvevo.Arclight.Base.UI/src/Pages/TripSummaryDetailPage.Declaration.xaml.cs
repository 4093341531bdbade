using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.CommunityToolkit.Extensions;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Syncfusion.SfCalendar.XForms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class TripSummaryDetailPage : BaseContentPage<TripSummaryDetailViewModel>
    {

    }
}
