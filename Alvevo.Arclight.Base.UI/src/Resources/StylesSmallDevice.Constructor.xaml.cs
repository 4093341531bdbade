/*
 * Code-behind for a resource dictionary whose entries come from its paired XAML, compiled at build
 * time.
 */
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Resources
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StylesSmallDevice : ResourceDictionary
    {
        public StylesSmallDevice()
        {
            // Fills this dictionary from that XAML.
            InitializeComponent();
        }
    }
}
