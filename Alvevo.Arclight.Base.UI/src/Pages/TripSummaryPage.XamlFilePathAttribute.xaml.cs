using System.Reactive.Linq;
using Alvevo.Arclight.Base.Core.Models.Alvevo.TripSummary;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Elements;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlFilePath("Pages/TripSummaryPage.xaml")]
    public partial class TripSummaryPage : BaseContentPage<TripSummaryViewModel>
    {
    }
}
