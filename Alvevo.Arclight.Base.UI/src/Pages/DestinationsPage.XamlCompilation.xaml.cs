using System.Reactive;
using System.Reactive.Linq;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.UI.Resources;
using FFImageLoading.Forms;
using ReactiveUI;
using Syncfusion.ListView.XForms;
using Syncfusion.ListView.XForms.Control.Helpers;
using Syncfusion.SfPullToRefresh.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ItemsViewModel = Alvevo.Arclight.Base.Core.ItemViewModels.LocationItemViewModel;
using ViewModel = Alvevo.Arclight.Base.Core.ViewModels.DestinationsViewModel;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DestinationsPage : BaseContentPage<ViewModel>
    {
    }
}
