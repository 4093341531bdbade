using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.SharedLibrary;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockOperationCartPageSegmentView : BaseSimpleContentView {}
}
