/*
 * Code-behind for a page typed to ZxingBarcodeScannerSettingViewModel through its BaseContentPage
 * base, with its XAML compiled at build time.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ZxingBarcodeScannerSettingPage : BaseContentPage<ZxingBarcodeScannerSettingViewModel>
    {
        public ZxingBarcodeScannerSettingPage()
        {
            // Builds the controls declared in the XAML; named elements stay null until this call
            // returns.
            InitializeComponent();
        }
    }
}
