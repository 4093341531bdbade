using Alvevo.Arclight.Base.Core.ViewModels;
using Humanizer;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages {
    public partial class CreateOrUpdateTripPage : BaseContentPage<CreateOrUpdateTripViewModel> {

    }
}
