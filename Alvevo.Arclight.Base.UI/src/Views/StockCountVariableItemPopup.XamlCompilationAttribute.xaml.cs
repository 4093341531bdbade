#region

using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels;
using Syncfusion.XForms.Buttons;
using DeviceType = Xamarin.Essentials.DeviceType;
using DisplayInfo = Xamarin.Essentials.DisplayInfo;
using DisplayOrientation = Xamarin.Essentials.DisplayOrientation;
using DisplayRotation = Xamarin.Essentials.DisplayRotation;
using MainThread = Xamarin.Essentials.MainThread;
using NavigationPage = Xamarin.Forms.NavigationPage;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

#endregion

namespace Alvevo.Arclight.Base.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockCountVariableItemPopup : BaseContentView<VariableStockCountProductDetailsItemViewModel>
    {
    }
}
