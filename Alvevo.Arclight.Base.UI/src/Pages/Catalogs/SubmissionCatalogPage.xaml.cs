/*
 * Page shown for SubmissionCatalogViewModel, which MvvmCross presents wrapped in a navigation
 * page, with its layout taken from the paired XAML.
 */
using Alvevo.Arclight.Base.Core.ViewModels.Catalogs;
using MvvmCross.Forms.Presenters.Attributes;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages.Catalogs
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class SubmissionCatalogPage : BaseContentPage<SubmissionCatalogViewModel>
    {
        public SubmissionCatalogPage()
        {
            // Builds the XAML layout, so fields for named elements stay null until this call.
            InitializeComponent();
        }
    }
}
