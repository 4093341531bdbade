/*
 * Grid-derived view whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.Questions
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionTitleView : Grid
    {
        public QuestionTitleView()
        {
            // Loads the XAML-declared children into this grid.
            InitializeComponent();
        }
    }
}
