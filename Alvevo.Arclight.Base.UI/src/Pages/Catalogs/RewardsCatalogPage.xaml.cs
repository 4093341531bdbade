/*
 * Displays the rewards catalog for a RewardsCatalogViewModel; MvvmCross presents it inside a
 * navigation page, and its layout comes from the paired XAML file.
 */
using Alvevo.Arclight.Base.Core.ViewModels.Catalogs;
using Alvevo.Arclight.Base.UI.DataTemplateSelectors;
using Alvevo.Arclight.Base.UI.Pages.Catalogs.Templates.GalleryTemplates;
using Alvevo.Arclight.Base.UI.Pages.Catalogs.Templates.ListTemplates;
using Alvevo.Arclight.Base.UI.Views;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages.Catalogs
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class RewardsCatalogPage : BaseContentPage<RewardsCatalogViewModel>
    {
        public RewardsCatalogPage()
        {
            // Builds the XAML-declared visual tree, which must exist before any named element on
            // the page is used.
            InitializeComponent();
        }
    }
}
