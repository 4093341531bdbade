/*
 * Code-behind for a page tied to MoreViewModel through its generic base page.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class MorePage : BaseContentPage<MoreViewModel>
    {
        public MorePage()
        {
            // Builds the controls declared in the page's XAML; without it the page shows nothing.
            InitializeComponent();
        }
    }
}
