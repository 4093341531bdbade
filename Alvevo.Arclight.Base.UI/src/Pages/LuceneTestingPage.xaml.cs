/*
 * Xamarin.Forms page bound to LuceneTestingViewModel, with its layout declared in XAML that is
 * compiled at build time.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LuceneTestingPage : BaseContentPage<LuceneTestingViewModel>
    {
        public LuceneTestingPage() 
        {
            // Builds the controls declared in the XAML, so named elements stay null until this
            // call runs.
            InitializeComponent();

        }

    }


}
