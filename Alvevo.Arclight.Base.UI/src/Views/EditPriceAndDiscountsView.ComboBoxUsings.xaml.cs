using Alvevo.Arclight.Base.Core.ItemViewModels;
using Stormlion.PhotoBrowser;
using Syncfusion.XForms.ComboBox;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views
{
    public partial class EditPriceAndDiscountsView : StackLayout
    {
    }
}
