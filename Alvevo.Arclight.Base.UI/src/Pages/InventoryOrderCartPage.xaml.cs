/*
 * Code-behind for a Xamarin.Forms page whose base page is typed by the inventory order cart view
 * model.
 */
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class InventoryOrderCartPage : BaseContentPage<InventoryOrderCartViewModel>
    {
        public InventoryOrderCartPage()
        {
            // Builds the controls declared in the page's XAML, which do not exist before this
            // call.
            InitializeComponent();
        }
    }
}
