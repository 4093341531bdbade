/*
 * Xamarin.Forms resource dictionary that gets its entries from its XAML markup.
 */
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Resources
{
    public partial class Styles : ResourceDictionary
    {
        public Styles()
        {
            // Without this call the dictionary stays empty.
            InitializeComponent();
        }
    }
}
