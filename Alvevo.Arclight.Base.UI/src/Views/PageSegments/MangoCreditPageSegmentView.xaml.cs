/*
 * Code-behind for a Xamarin.Forms view whose content is declared in paired XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    public partial class MangoCreditPageSegmentView : ContentView
    {
        public MangoCreditPageSegmentView()
        {
            // Builds the XAML-declared children; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
