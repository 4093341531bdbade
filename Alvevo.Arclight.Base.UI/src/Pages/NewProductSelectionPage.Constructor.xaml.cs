/*
 * Page bound to NewProductSelectionViewModel, which MvvmCross presents wrapped in a navigation
 * page.
 */
using MvvmCross.Forms.Presenters.Attributes;
using Alvevo.Arclight.Base.Core.ViewModels;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class NewProductSelectionPage : BaseContentPage<NewProductSelectionViewModel>
    {
        public NewProductSelectionPage()
        {
            // Builds the controls declared in this page's XAML; they stay unset until this call
            // runs.
            InitializeComponent();
        }
    }
}
