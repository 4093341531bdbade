/*
 * A StackLayout template view whose content comes from compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatementItemView : StackLayout
    {
        public StatementItemView()
        {
            // Builds the children defined in XAML; without this call the layout stays empty.
            InitializeComponent();
        }
    }
}
