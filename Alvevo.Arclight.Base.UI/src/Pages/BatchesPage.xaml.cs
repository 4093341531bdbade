/*
 * A XAML-compiled page bound to BatchesViewModel, which MvvmCross shows wrapped in a navigation
 * page.
 */
using MvvmCross.Forms.Presenters.Attributes;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class BatchesPage : BaseContentPage<BatchesViewModel>
    {
        public BatchesPage()
        {
            // Builds the controls declared in the page's XAML, so named elements exist only after
            // this call.
            InitializeComponent();
        }
    }
}
