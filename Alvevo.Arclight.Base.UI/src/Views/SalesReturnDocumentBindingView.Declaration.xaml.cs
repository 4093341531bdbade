using System.Reactive.Disposables;
using System.Reactive.Linq;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.SharedLibrary;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.SfComboBox.XForms;

namespace Alvevo.Arclight.Base.UI.Views
{
    public partial class SalesReturnDocumentBindingView : ContentView
    {
    }
}
