/*
 * Xamarin.Forms page whose markup comes from Pages/DiscountApprovalPage.xaml, with
 * DiscountApprovalViewModel as its base's type argument.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlFilePath("Pages/DiscountApprovalPage.xaml")]
    public partial class DiscountApprovalPage : BaseContentPage<DiscountApprovalViewModel>
    {
        public DiscountApprovalPage()
        {
            // Builds the controls declared in the XAML; without this call the page shows none of
            // them.
            InitializeComponent();
        }
    }
}
