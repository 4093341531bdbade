using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.Core.ItemViewModels.HistoryItemViewModels;

namespace Alvevo.Arclight.Base.UI.Pages.History.Templates
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class HistoryDocumentSelectionItemView : StackLayout
	{
	}
}
