using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Resources
{
    public partial class StylesSmallDevice : ResourceDictionary { public StylesSmallDevice() { InitializeComponent(); } }
}
