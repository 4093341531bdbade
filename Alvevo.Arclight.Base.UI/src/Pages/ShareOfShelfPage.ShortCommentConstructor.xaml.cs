/*
 * Code-behind for a Xamarin.Forms page typed on ShareOfShelfViewModel, with its XAML compiled at
 * build time.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using ReactiveUI;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShareOfShelfPage : BaseContentPage<ShareOfShelfViewModel>
    {
        public ShareOfShelfPage()
        {
            // Builds the XAML-defined elements; code using them must run after this call.
            InitializeComponent();
        }
    }
}
