/*
 * A Xamarin.Forms content view whose layout is defined entirely in its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Reactive.Linq;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments.SegmentContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConsumerHomePageSegmentContentView : ContentView
    {
        public ConsumerHomePageSegmentContentView()
        {
            // Builds the XAML-defined children; skipping it leaves the view empty.
            InitializeComponent();
        }
    }
}
