using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    /// <summary>
    /// Trip Documents Scanning Page
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TripDocumentScanningPage : BaseContentPage<TripDocumentScanningViewModel>
    {
    }
}
