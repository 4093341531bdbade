/*
 * Declares a XAML page whose generic base class is given PlanogramListViewModel as its type
 * argument.
 */
using Alvevo.Arclight.Base.Core.ViewModels;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class PlanogramListPage : BaseContentPage<PlanogramListViewModel>
    {
        public PlanogramListPage()
        {
            // Builds the controls declared in the page's XAML markup.
            InitializeComponent();
        }
    }
}
