using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Syncfusion.SfRotator.XForms;
using Xamarin.Forms.Xaml;
namespace Alvevo.Arclight.Base.UI.Pages;
public partial class InventoryOrderDetailsPage : BaseContentPage<InventoryOrderDetailsViewModel>
{
}
