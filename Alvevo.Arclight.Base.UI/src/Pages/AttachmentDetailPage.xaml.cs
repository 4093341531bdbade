/*
 * Code-behind for a XAML-compiled page typed to AttachmentDetailViewModel through the generic
 * BaseContentPage base; its only code is the constructor that loads the page's XAML.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Elements;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using ReactiveUI;
using Syncfusion.SfRotator.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AttachmentDetailPage : BaseContentPage<AttachmentDetailViewModel>
    {
        public AttachmentDetailPage()
        {
            // Builds the elements declared in the XAML, so named elements exist only after this
            // call returns.
            InitializeComponent();
        }
    }
}
