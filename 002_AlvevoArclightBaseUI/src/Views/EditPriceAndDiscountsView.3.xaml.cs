using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.SharedLibrary.SfListView;
using Alvevo.SharedLibrary.SfNumericUpDown;
using ReactiveUI.Fody.Helpers;
using Stormlion.PhotoBrowser;
using Syncfusion.XForms.ComboBox;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views
{
    public partial class EditPriceAndDiscountsView : StackLayout
    {
    }
}
