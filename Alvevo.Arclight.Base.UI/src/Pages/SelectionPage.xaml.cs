/*
 * Code-behind for a compiled XAML page typed to SelectionViewModel through its generic base page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Alvevo.Arclight.Base.UI.Behaviors;
namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectionPage : BaseContentPage<Core.ViewModels.SelectionViewModel>
    {
        public SelectionPage()
        {
            // Builds the XAML-declared content; named elements stay null until this call
            // completes.
            InitializeComponent();
        }
    }
}
