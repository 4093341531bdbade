/*
 * Code-behind for a Xamarin.Forms content view built from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.Questions
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextQuestionView : ContentView
    {
        public TextQuestionView()
        {
            // Builds the XAML-declared content; without this call the view stays empty.
            InitializeComponent();
        }
    }
}
