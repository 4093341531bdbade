/*
 * Xamarin.Forms page typed to PartialEditOrderViewModel via BaseContentPage, with its layout
 * declared in the paired XAML.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class PartialEditOrderPage : BaseContentPage<PartialEditOrderViewModel>
    {
        public PartialEditOrderPage()
        {
            // Builds the XAML-declared controls; without this call the page shows nothing.
            this.InitializeComponent();
        }
    }
}
