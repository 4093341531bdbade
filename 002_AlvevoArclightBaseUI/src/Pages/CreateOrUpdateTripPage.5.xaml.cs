using Alvevo.Arclight.Base.Core.Data;
using Alvevo.Arclight.Base.Core.Definitions;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Definitions;
using Alvevo.Arclight.Base.UI.Utilities;
using Alvevo.Arclight.Base.UI.Widgets;
using Alvevo.Common.Core.Interfaces;
using Alvevo.Common.Core.Utilities;
using Humanizer;
using ReactiveUI;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DictionaryItem = Alvevo.Arclight.Base.Core.Data.DictionaryItem;

namespace Alvevo.Arclight.Base.UI.Pages {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateOrUpdateTripPage : BaseContentPage<CreateOrUpdateTripViewModel> {

    }
}
