/*
 * Code-behind for a XAML-defined StackLayout; the constructor builds its child views with
 * InitializeComponent.
 */
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Views.Controls
{
    public partial class MultiSelectionFilterPresentation : StackLayout
    {
        public MultiSelectionFilterPresentation()
        {
            InitializeComponent();
        }
    }
}
