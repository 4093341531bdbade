/*
 * Code-behind for the page bound to LanguageSettingsViewModel, which MvvmCross shows inside a
 * navigation page.
 */
using MvvmCross.Forms.Presenters.Attributes;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class LanguageSettingsPage : BaseContentPage<Alvevo.Arclight.Base.Core.ViewModels.LanguageSettingsViewModel>
    {
        public LanguageSettingsPage()
        {
            // Builds the controls defined in XAML before anything uses them.
            InitializeComponent();
        }
    }
}
