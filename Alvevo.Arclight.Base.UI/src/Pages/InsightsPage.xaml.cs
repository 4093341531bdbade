/*
 * Code-behind for a XAML page whose generic base class takes InsightsViewModel as its type
 * argument; the constructor does nothing but build the markup-defined layout.
 */
using System.Runtime.CompilerServices;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Behaviors;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;
using Page = Xamarin.Forms.Page;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InsightsPage : BaseContentPage<InsightsViewModel>
    {
        public InsightsPage()
        {
            // Creates the controls declared in the compiled XAML, so any code that uses named
            // elements must run after this call.
            InitializeComponent();
        }
    }
}
