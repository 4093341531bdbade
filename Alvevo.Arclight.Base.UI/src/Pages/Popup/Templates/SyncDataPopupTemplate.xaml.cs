/*
 * A Syncfusion border view whose content is declared in XAML that is compiled at build time.
 */
using Syncfusion.XForms.Border;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;

namespace Alvevo.Arclight.Base.UI.Pages.Popup.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SyncDataPopupTemplate : SfBorder
    {
        public SyncDataPopupTemplate()
        {
            // Builds the elements declared in the paired XAML file, which is all the constructor
            // does.
            InitializeComponent();
        }
    }
}
