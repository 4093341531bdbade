/*
 * Xamarin.Forms page typed through its generic base to SelectDocumentViewModel; its constructor
 * only builds the layout declared in XAML.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class SelectDocumentPage : BaseContentPage<SelectDocumentViewModel>
    {
        public SelectDocumentPage()
        {
            // This must run before any element named in the XAML is used.
            InitializeComponent();
        }
    }
}
