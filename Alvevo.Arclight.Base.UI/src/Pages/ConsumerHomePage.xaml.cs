/*
 * Declares a page whose layout is compiled from XAML and whose base class is tied to
 * ConsumerHomeViewModel.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConsumerHomePage : BaseContentPage<ConsumerHomeViewModel>
    {
        public ConsumerHomePage()
        {
            // Builds the controls declared in the XAML; until this runs, named elements from the
            // markup are not set.
            InitializeComponent();
        }
    }
}
