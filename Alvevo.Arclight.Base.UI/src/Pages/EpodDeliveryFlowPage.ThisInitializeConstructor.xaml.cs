/*
 * Sets up a page whose layout comes from XAML compiled at build time, typed to its view model
 * through the generic base page.
 */
using FFImageLoading.Forms;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EpodDeliveryFlowPage : BaseContentPage<EpodDeliveryFlowViewModel>
    {
        public EpodDeliveryFlowPage()
        {
            // Creates the controls declared in the XAML; named elements stay null until this call
            // returns.
            this.InitializeComponent();
        }
    }
}
