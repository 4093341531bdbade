/*
 * Constructs a Xamarin.Forms content view whose layout comes from XAML compiled at build time.
 */
using System.Diagnostics.CodeAnalysis;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.ThemeThumbs
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class ScheduleTaskView : ContentView
    {
        public ScheduleTaskView ()
        {
            // Creates the XAML-declared controls, which do not exist before this call.
            InitializeComponent ();
        }
    }
}
