using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;


namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManufacturePage : BaseContentPage<ManufactureViewModel>
    {
    }
}
