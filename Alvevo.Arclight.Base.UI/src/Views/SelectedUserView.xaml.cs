/*
 * Code-behind for a Xamarin.Forms content view whose layout comes from XAML.
 */
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Views
{
    public partial class SelectedUserView : ContentView
    {
        public SelectedUserView()
        {
            // Builds the controls declared in the paired XAML markup.
            InitializeComponent();
        }
    }
}
