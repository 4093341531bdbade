using Alvevo.Arclight.Base.UI.Pages.Main;
using Alvevo.Arclight.Base.UI.Pages.Markets;
using Alvevo.Arclight.Base.UI.Resources;
using Alvevo.Arclight.Base.UI.ViewCells.Cart;
using Alvevo.Arclight.Base.UI.ViewCells.Checkout;
using Alvevo.Arclight.Base.UI.ViewCells.History;
using Alvevo.Arclight.Base.UI.ViewCells.Loyalty;
using Alvevo.Arclight.Base.UI.Views;
using Alvevo.Arclight.Base.Core.ViewModels;
using ReactiveUI.XamForms;
using Syncfusion.SfListView.XForms;
using System.Reactive.Disposables;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Humanizer;
using Alvevo.SharedLibrary.Models;

namespace Alvevo.Arclight.Base.UI.Pages.History {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	[XamlFilePath("Pages/History/HistoryPageSegmentView.xaml")]
	public partial class HistoryPageSegmentView : BaseSimpleContentView {
	}
}
