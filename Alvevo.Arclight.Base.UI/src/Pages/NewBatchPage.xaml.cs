/*
 * A page for NewBatchViewModel, built on the generic BaseContentPage with its XAML compiled at
 * build time.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewBatchPage : BaseContentPage<NewBatchViewModel>
    {
        public NewBatchPage()
        {
            // Builds the XAML-defined layout, so named elements are usable only after this call.
            InitializeComponent();
        }
    }
}
