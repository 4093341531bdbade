using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    /// <summary>
    /// Trip Documents Scanning Page
    /// </summary>
    public partial class TripDocumentScanningPage : BaseContentPage<TripDocumentScanningViewModel>
    {
    }
}
