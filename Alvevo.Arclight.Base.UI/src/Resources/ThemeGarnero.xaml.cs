/*
 * Resource dictionary whose entries come from its paired XAML when constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Resources
{
    public partial class ThemeGarnero : ResourceDictionary
    {
        public ThemeGarnero()
        {
            // Without this call the dictionary holds none of the XAML-declared resources.
            InitializeComponent();
        }
    }
}
