using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.ComponentModel.Design;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.UI.Helper;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlFilePath("Pages/InventoryOrderDetailsPage.xaml")]
    public partial class InventoryOrderDetailsPage : BaseContentPage<InventoryOrderDetailsViewModel>
    {
    }
}
