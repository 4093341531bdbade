/*
 * Page that pairs its XAML layout with EpodQrViewModel through the base class's type parameter.
 */
using Alvevo.Arclight.Base.Core.ViewModels;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class EpodQrPage : BaseContentPage<EpodQrViewModel>
    {
        public EpodQrPage()
        {
            // Builds the controls declared in XAML, so named elements exist only after this call.
            InitializeComponent();
        }
    }
}
