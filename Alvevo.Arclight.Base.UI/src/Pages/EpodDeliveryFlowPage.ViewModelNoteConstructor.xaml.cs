/*
 * Gives the EpodDeliveryFlowPage its parameterless constructor, which loads the page's XAML; the
 * generic base page ties it to EpodDeliveryFlowViewModel.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Views.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Mobile;

namespace Alvevo.Arclight.Base.UI.Pages

{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class EpodDeliveryFlowPage : BaseContentPage<EpodDeliveryFlowViewModel>
    {
        public EpodDeliveryFlowPage()
        {
            // Builds the XAML-declared elements, so named controls are null until this runs.
            InitializeComponent();
        }
    }
}
