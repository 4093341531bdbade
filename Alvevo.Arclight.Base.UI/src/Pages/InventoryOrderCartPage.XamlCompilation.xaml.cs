using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.UI.Views;
using System.Reactive;
using System.Reactive.Linq;

using ReactiveUI;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InventoryOrderCartPage : BaseContentPage<InventoryOrderCartViewModel>
    {

        #region - XAML Bindable Elements -

        #endregion
    }
}
