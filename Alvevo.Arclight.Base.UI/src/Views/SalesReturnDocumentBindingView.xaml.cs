/*
 * Xamarin.Forms content view backed by XAML markup that is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SalesReturnDocumentBindingView : ContentView {
        public SalesReturnDocumentBindingView() {
            // Loads and builds the controls declared in the view's XAML.
            InitializeComponent();
        }
    }
}
