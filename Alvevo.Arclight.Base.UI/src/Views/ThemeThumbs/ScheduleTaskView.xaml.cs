/*
 * Code-behind for a XAML content view compiled at build time; it only loads its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.ThemeThumbs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScheduleTaskView : ContentView
    {
        public ScheduleTaskView()
        {
            // Builds the view's elements from the XAML markup.
            InitializeComponent();
        }
    }
}
