using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.ComponentModel.Design;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Services;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class InventoryOrderDetailsPage : BaseContentPage<InventoryOrderDetailsViewModel>
    {
    }
}
