/*
 * Code-behind for a Syncfusion border view whose content is declared in compiled XAML.
 */
using Syncfusion.XForms.Border;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages.Popup.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlertPopupTemplate : SfBorder
    {
        public AlertPopupTemplate()
        {
            // Loads the paired XAML content; without this call the border shows nothing.
            InitializeComponent();
        }
    }
}
