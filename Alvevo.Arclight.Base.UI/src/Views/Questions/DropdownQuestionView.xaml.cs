/*
 * Code-behind for a view whose layout comes from compiled XAML.
 */
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.Questions
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DropdownQuestionView
    {
        public DropdownQuestionView()
        {
            // Builds the XAML-declared elements before anything uses them.
            InitializeComponent();
        }
    }
}
