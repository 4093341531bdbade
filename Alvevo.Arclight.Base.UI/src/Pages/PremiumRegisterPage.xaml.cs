/*
 * Xamarin.Forms page built from XAML, typed to PremiumRegisterViewModel through its generic base
 * page.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;


namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class PremiumRegisterPage : BaseContentPage<PremiumRegisterViewModel>
    {
        public PremiumRegisterPage()
        {
            // Loads the XAML-defined controls; they don't exist until this runs.
            InitializeComponent();
        }
    }
}
