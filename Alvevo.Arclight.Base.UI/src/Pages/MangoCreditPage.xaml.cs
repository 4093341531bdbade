/*
 * Page bound to MangoCreditViewModel, which MvvmCross presents wrapped in a navigation page.
 */
namespace Alvevo.Arclight.Base.UI.Pages
{
    using MvvmCross.Forms.Presenters.Attributes;

    using Alvevo.Arclight.Base.Core.ViewModels;

    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class MangoCreditPage : BaseSimpleContentPage<MangoCreditViewModel>
    {
        public MangoCreditPage()
        {
            // Loads the layout declared in the page's XAML, which the page needs before it is
            // shown.
            InitializeComponent();
        }
    }
}
