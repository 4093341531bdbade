/*
 * Page shown for MonthlyStatementViewModel, which MvvmCross presents wrapped inside a navigation
 * page.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage=true)]
    public partial class MonthlyStatementPage : BaseContentPage<MonthlyStatementViewModel>
    {
        public MonthlyStatementPage()
        {
            // Builds the page's controls from its XAML markup.
            InitializeComponent();
        }
    }
}
