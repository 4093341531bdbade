/*
 * Xamarin.Forms page for SalesReturnDocumentBindingViewModel, which MvvmCross shows wrapped in a
 * navigation page; the page itself adds no logic beyond loading its XAML.
 */
using Xamarin.CommunityToolkit.Effects;
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross;
using MvvmCross.Forms.Presenters.Attributes;
using Syncfusion.SfNumericUpDown.XForms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class SalesReturnDocumentBindingPage : BaseContentPage<SalesReturnDocumentBindingViewModel>
    {
        public SalesReturnDocumentBindingPage()
        {
            // Builds the controls declared in the companion XAML, so named elements exist only
            // after this call.
            InitializeComponent();
        }
    }
}
