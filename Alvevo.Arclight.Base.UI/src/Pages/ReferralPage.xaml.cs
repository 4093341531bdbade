/*
 * Page typed to ReferralViewModel through its generic base; its constructor only loads the paired
 * XAML layout.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class ReferralPage : BaseContentPage<ReferralViewModel>
    {
        public ReferralPage()
        {
            // Without this call the XAML-declared controls are never created.
            InitializeComponent();
        }
    }
}
