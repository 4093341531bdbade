using Alvevo.Arclight.Base.UI.Resources;
using Alvevo.Arclight.Base.UI.Views;
using Alvevo.Arclight.Base.Core.ViewModels;
using Syncfusion.SfListView.XForms;
using System.Reactive.Disposables;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Humanizer;
using Alvevo.SharedLibrary.Models;

namespace Alvevo.Arclight.Base.UI.Pages.History {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class HistoryPageSegmentView : BaseSimpleContentView {
	}
}
