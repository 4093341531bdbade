using Alvevo.Arclight.Base.Core.ItemViewModels.HistoryItemViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages.History.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoryDocumentSelectionItemView : StackLayout
    {
    }
}
