using Alvevo.Arclight.Base.Core.ViewModels;
using Syncfusion.ListView.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoAttachmentTaskPage : BaseContentPage<PhotoAttachmentTaskViewModel>
    {
    }
}
